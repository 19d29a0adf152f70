/*
 * Error-checkable controller holding a controlled object; SetControlledObject reports success as a
 * bool.
 */
namespace ZaldeLix
{
	public interface IController : IErrorCheck
	{
        bool SetControlledObject(object obj);
        object ControlledObject { get; set; }
    }
}
