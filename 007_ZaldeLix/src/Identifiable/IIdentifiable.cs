/*
 * Anything carrying a readable and settable short Identifier value.
 */
using ZaldeLix.State;

namespace ZaldeLix.Identifiable
{
    public interface IIdentifiable
    {
        short Identifier { get; set; }
    }
}
