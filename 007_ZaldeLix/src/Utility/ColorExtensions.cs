/*
 * Extension methods that return a copy of a Color with one channel replaced, or format a Color as
 * a lowercase hex string.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class ColorExtensions
	{
		public static Color ReplaceR( this Color color, float r )
		{
			return new Color( r, color.g, color.b, color.a );
		}

		public static Color ReplaceG( this Color color, float g )
		{
			return new Color( color.r, g, color.b, color.a );
		}

		public static Color ReplaceB( this Color color, float b )
		{
			return new Color( color.r, color.g, b, color.a );
		}

		public static Color ReplaceA( this Color color, float a )
		{
			return new Color( color.r, color.g, color.b, a );
		}
		
		public static string ToHexValue( this Color color, bool writeAlpha = false ) {
			// The Color32 conversion maps each 0..1 channel to a byte, so white gives #ffffff, or
			// #ffffffff with writeAlpha.
			var color32 = ( Color32 ) color;
			var alphaHex = writeAlpha ? string.Format( "{0:x2}", color32.a ) : string.Empty;
			return string.Format( "#{0:x2}{1:x2}{2:x2}{3}", color32.r, color32.g, color32.b, alphaHex );
		}
	}
}
