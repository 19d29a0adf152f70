/*
 * Receiver of an interpolation value T, which can only be written.
 */
namespace Brivono.Launcher
{
    interface IInterpolatee
    {
        float T { set; }
    }
}
