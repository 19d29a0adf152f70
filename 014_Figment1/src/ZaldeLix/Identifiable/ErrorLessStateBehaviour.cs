/*
 * A state behaviour base whose ErrorCheck ignores the builder and returns null.
 */
using System.Text;

namespace ZaldeLix.Identifiable
{
    public abstract class ErrorLessStateBehaviour : StateBehaviour
    {
        public override StringBuilder ErrorCheck(StringBuilder builder) => null;
    }
}
