/*
 * ErrorCheck receives a StringBuilder and returns a StringBuilder.
 */
using System.Text;

namespace ZaldeLix
{
	public interface IErrorCheck
	{
		StringBuilder ErrorCheck (StringBuilder builder);
	}
}
