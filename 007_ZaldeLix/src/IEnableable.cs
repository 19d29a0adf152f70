/*
 * Anything exposing a readable and writable Enabled flag.
 */
namespace ZaldeLix
{
	public interface IEnableable 
	{
		bool Enabled { get; set; }
	}
}
