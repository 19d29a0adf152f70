/*
 * Named value with a settable T and a fixed-time requirement flag.
 */
namespace ZaldeLix.Interpolation
{
    public interface IInterpolatee
    {
        string Name { get; }
        float T { get; set; }
        bool RequiresFixedTime { get; }       
    }
}
