/*
 * Converts Unity colors to and from HSV, HSL and plain RGBA vectors, and builds interpolation,
 * smoothing and distance on those conversions. Each blending method converts both colors into the
 * chosen space, works on the Vector4, then converts back, so hue stays in degrees and alpha rides
 * in w. Blending reduces the gap to two numbers, the length of the channel difference and the
 * alpha difference, and moves along that pair. Parsing tries a Unity color name first, then a hex
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class ColorUtility
	{
		/// <summary>
		/// Hue is held in degrees; HALF_360 divides hue gaps so a 180° difference weighs as much as
		/// a full unit of saturation, value or lightness.
		/// </summary>
		private const float ANGLE_360 = 360f;
		private const float HALF_360 = 180f;

		private const string RED = "RED";
		private const string GREEN = "GREEN";
		private const string BLUE = "BLUE";
		private const string ALPHA = "ALPHA";
		private const string HEX = "[0-9A-F]{2}";
		/// <summary>
		/// Accepts optional leading whitespace and '#', then exactly six or eight hex digits read
		/// as red, green, blue and an optional alpha; HEX_REGEX ignores case.
		/// </summary>
		private const string HEX_REGEX_PATTERN =
			"^\\s*#?\\s*" +
			"(?<RED>" + HEX + ")" +
			"(?<GREEN>" + HEX + ")" +
			"(?<BLUE>" + HEX + ")" +
			"(?<ALPHA>" + HEX + ")?" +
		"$";

		/// <summary>
		/// Keys come from nameof, so all are lowercase, and both gray spellings are present.
		/// </summary>
		private static readonly Dictionary<string, Color> NAME_TO_COLOR_MAP = new Dictionary<string, Color>
		{
			{ nameof(Color.black), Color.black },
			{ nameof(Color.blue), Color.blue},
			{ nameof(Color.clear), Color.clear },
			{ nameof(Color.cyan), Color.cyan},
			{ nameof(Color.gray), Color.gray },
			{ nameof(Color.green), Color.green },
			{ nameof(Color.grey), Color.grey },
			{ nameof(Color.magenta), Color.magenta },
			{ nameof(Color.red), Color.red },
			{ nameof(Color.white), Color.white},
			{ nameof(Color.yellow), Color.yellow }
		};

		private static readonly Regex HEX_REGEX = new Regex(HEX_REGEX_PATTERN, RegexOptions.IgnoreCase);

		/// <summary>
		/// Any ColorSpace other than Hsva or Hsla is treated as RGBA, mapping r, g, b, a straight
		/// into x, y, z, w.
		/// </summary>
		public static Vector4 ColorToColorSpace(ColorSpace destination, Color color)
		{
			switch (destination)
			{
				case ColorSpace.Hsva:
					return ColorToHsva(color);
				case ColorSpace.Hsla:
					return ColorToHsla(color);
				default:
					return ColorToVector4(color);
			}
		}

		public static Color ColorSpaceToColor(ColorSpace origin, Vector4 color)
		{
			switch (origin)
			{
				case ColorSpace.Hsva:
					return HsvaToColor(color);
				case ColorSpace.Hsla:
					return HslaToColor(color);
				default:
					return Vector4ToColor(color);
			}
		}

		public static Vector3 ColorToHsv(Color color)
		{
			Color.RGBToHSV(color, out float h, out float s, out float v);
			return new Vector3(h * ANGLE_360, s, v);
		}

		public static Vector4 ColorToHsva(Color color)
		{
			Vector3 hsv = ColorToHsv(color);
			return new Vector4(hsv.x, hsv.y, hsv.z, color.a);
		}

		public static Color HsvaToColor(Vector4 hsva) => HsvToColor(hsva.xyz()).ReplaceA(hsva.w);

		/// <summary>
		/// Hue is wrapped by 360 with MathUtility.Mod and scaled to Unity's 0–1 range, so 450
		/// arrives as 0.25, the same as 90.
		/// </summary>
		public static Color HsvToColor(Vector3 hsv) => Color.HSVToRGB(MathUtility.Mod(hsv.x, ANGLE_360) / ANGLE_360, hsv.y, hsv.z);

		/// <summary>
		/// Lightness is the midpoint of the largest and smallest channel, saturation the spread
		/// over 1 - |2l - 1|. For (1, 0.5, 0): l = 0.5, delta = 1, s = 1, red is largest so h = 0.5
		/// sextants, 30°.
		/// </summary>
		public static Vector3 ColorToHsl(Color color)
		{
			Vector3 rgb = ColorToVector3(color);
			float min = rgb.MinComponent();
			float max = rgb.MaxComponent();

			float l = (max + min) * 0.5f;

			float delta = max - min;
			float s = delta == 0 ? 0 : delta / (1 - Mathf.Abs(2 * l - 1));

			float h;
			if (delta == 0)
			{
				h = 0;
			}
			else if (max == rgb.x)
			{
				h = (rgb.y - rgb.z) / delta % 6;
			}
			else if (max == rgb.y)
			{
				h = (rgb.z - rgb.x) / delta + 2;
			}
			else
			{
				h = (rgb.x - rgb.y) / delta + 4;
			}

			// Hue is in sextants, so times 60 gives degrees, and Mod folds negatives: (1, 0, 0.5)
			// gives -30°, stored as 330°. Clamping bounds s and l for inputs outside 0–1.
			return new Vector3(MathUtility.Mod(h * 60, ANGLE_360), s.Clamp01(), l.Clamp01());
		}

		public static Vector4 ColorToHsla(Color color)
		{
			Vector3 hsl = ColorToHsl(color);
			return new Vector4(hsl.x, hsl.y, hsl.z, color.a);
		}

		/// <summary>
		/// c is the chroma, x the middle channel within the sector and m the lift to the right
		/// lightness. Tracing (30°, 1, 0.5): c = 1, x = 0.5, m = 0, sector 0, giving (1, 0.5, 0),
		/// the inverse of the ColorToHsl example.
		/// </summary>
		private static Color HslToColor(Vector3 hsl)
		{
			float c = (1 - Mathf.Abs(2 * hsl.z - 1)) * hsl.y;
			float x = c * (1 - Mathf.Abs(MathUtility.Mod(hsl.x / 60, 2) - 1));
			float m = hsl.z - c * 0.5f;

			Vector3 result;
			// Sector is floor(hue / 60) after wrapping; sector 0 falls to default, where the
			// two-argument Vector3 leaves blue at 0.
			switch (Mathf.FloorToInt(MathUtility.Mod(hsl.x, ANGLE_360) / 60))
			{
				default:
					result = new Vector3(c, x);
					break;
				case 1:
					result = new Vector3(x, c);
					break;
				case 2:
					result = new Vector3(0, c, x);
					break;
				case 3:
					result = new Vector3(0, x, c);
					break;
				case 4:
					result = new Vector3(x, 0, c);
					break;
				case 5:
					result = new Vector3(c, 0, x);
					break;
			}

			return new Color(result.x + m, result.y + m, result.z + m);
		}

		public static Color HslaToColor(Vector4 hsla) => HslToColor(hsla.xyz()).ReplaceA(hsla.w);

		public static Vector3 ColorToVector3(Color color) => new Vector3(color.r, color.g, color.b);

		public static Vector4 ColorToVector4(Color color) => new Vector4(color.r, color.g, color.b, color.a);

		public static Color Vector3ToColor(Vector3 vector) => new Color(vector.x, vector.y, vector.z, 1f);

		public static Color Vector4ToColor(Vector4 vector) => new Color(vector.x, vector.y, vector.z, vector.w);

		/// <summary>
		/// LerpUnclamped means t outside 0–1 extrapolates; hues that leave 0–360 are wrapped again
		/// on the way back to Color.
		/// </summary>
		public static Color Lerp(ColorSpace colorSpace, Color a, Color b, float t)
		{
			Vector4 hxxa = ColorToColorSpace(colorSpace, a);
			Vector4 hxxb = ColorToColorSpace(colorSpace, b);

			Vector4 lerp;
			switch (colorSpace)
			{
				case ColorSpace.Hsva:
				case ColorSpace.Hsla:
					lerp = LerpHxxa(hxxa, hxxb, t);
					break;
				default:
					lerp = LerpXxxa(hxxa, hxxb, t);
					break;
			}

			return ColorSpaceToColor(colorSpace, lerp);
		}

		private static Vector4 LerpHxxa(Vector4 a, Vector4 b, float t)
		{
			// DistanceHxx takes b first, so saturation and value or lightness read a minus b like
			// LerpXxxa, while hue uses SignedDeltaAngle instead of subtraction.
			Vector3 delta = DistanceHxx(b.xyz(), a.xyz());
			delta.x /= HALF_360;
			float xxMagnitude = delta.magnitude;
			float aDistance = a.w - b.w;

			Vector2 distance = new Vector2(xxMagnitude, aDistance);

			// Lerping distance to zero and subtracting distance leaves -t times distance, so each
			// channel moves t of the way toward b; Unity normalizes a zero vector to zero, so
			// equal colors stay put.
			Vector2 lerped = Vector2.LerpUnclamped(distance, Vector2.zero, t) - distance;

			Vector3 hsvDelta = delta.normalized * lerped.x;
			float aDelta = lerped.y;

			return a + new Vector4(hsvDelta.x * HALF_360, hsvDelta.y, hsvDelta.z, aDelta);
		}

		private static Vector4 LerpXxxa(Vector4 a, Vector4 b, float t)
		{
			Vector4 distance = a - b;

			Vector3 xxDistance = distance.xyz();
			Vector2 distanceParsed = new Vector2(xxDistance.magnitude, distance.w);

			// Same reduction as LerpHxxa: red going 0 to 1 at t = 0.25 has gap -1, step (0.25, 0,
			// 0), landing at 0.25.
			Vector2 lerped = Vector2.LerpUnclamped(distanceParsed, Vector2.zero, t) - distanceParsed;

			Vector3 delta = xxDistance.normalized * lerped.x;
			float alphaDelta = lerped.y;

			return a + new Vector4(delta.x, delta.y, delta.z, alphaDelta);
		}

		public static Color SmoothDamp(ColorSpace colorSpace, Color current, Color target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, Clock updateMode) =>
			SmoothDamp(colorSpace, current, target, ref currentVelocity, smoothTime, maxSpeed, updateMode.GetDeltaTime());

		/// <summary>
		/// currentVelocity lives in the (channel distance, alpha distance) plane, not per channel,
		/// so the caller keeps one variable per transition and passes it back each frame.
		/// </summary>
		public static Color SmoothDamp(ColorSpace colorSpace, Color current, Color target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			Vector4 hxxCurrent = ColorToColorSpace(colorSpace, current);
			Vector4 hxxTarget = ColorToColorSpace(colorSpace, target);

			Vector4 damped;
			switch (colorSpace)
			{
				case ColorSpace.Hsva:
				case ColorSpace.Hsla:
					damped = SmoothDampHxxa(hxxCurrent, hxxTarget, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
					break;
				default:
					damped = SmoothDampXxxa(hxxCurrent, hxxTarget, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
					break;
			}

			return ColorSpaceToColor(colorSpace, damped);
		}

		private static Vector4 SmoothDampHxxa(Vector4 current, Vector4 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			Vector3 delta = DistanceHxx(target.xyz(), current.xyz());
			delta.x /= HALF_360;
			float xxMagnitude = delta.magnitude;
			float aDistance = current.w - target.w;

			Vector2 distance = new Vector2(xxMagnitude, aDistance);

			// Vector2Utility.SmoothDamp moves the gap toward zero; subtracting the old gap leaves
			// the step, applied along the current direction with the same hue scaling as LerpHxxa.
			Vector2 damped = Vector2Utility.SmoothDamp(distance, Vector2.zero, ref currentVelocity, smoothTime, maxSpeed, deltaTime) - distance;

			Vector3 hsvDelta = delta.normalized * damped.x;
			float aDelta = damped.y;

			return current + new Vector4(hsvDelta.x * HALF_360, hsvDelta.y, hsvDelta.z, aDelta);
		}

		private static Vector4 SmoothDampXxxa(Vector4 current, Vector4 target, ref Vector2 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			Vector4 distance = current - target;

			Vector3 xxDistance = distance.xyz();
			Vector2 distanceParsed = new Vector2(xxDistance.magnitude, distance.w);

			Vector2 damped = Vector2Utility.SmoothDamp(distanceParsed, Vector2.zero, ref currentVelocity, smoothTime, maxSpeed, deltaTime) - distanceParsed;

			Vector3 delta = xxDistance.normalized * damped.x;
			float alphaDelta = damped.y;

			return current + new Vector4(delta.x, delta.y, delta.z, alphaDelta);
		}

		/// <summary>
		/// Result is half the length of (channel gap, alpha gap): black to white in RGB gives √3 ≈
		/// 1.732 and 0, about 0.866; opaque black to Color.clear gives 0.5.
		/// </summary>
		public static float Distance(ColorSpace colorSpace, Color a, Color b)
		{
			Vector3 xxA = ColorToColorSpace(colorSpace, a);
			Vector3 xxB = ColorToColorSpace(colorSpace, b);
			float aDistance = b.a - a.a;

			Vector3 xxDistance;
			switch (colorSpace)
			{
				case ColorSpace.Hsva:
				case ColorSpace.Hsla:
					xxDistance = DistanceHxx(xxA, xxB);
					xxDistance.x /= HALF_360;
					break;
				default:
					xxDistance = xxB - xxA;
					break;
			}

			return (new Vector2(xxDistance.magnitude, aDistance) * 0.5f).magnitude;
		}

		public static bool TryParse(string value, out Color color) => TryParseColorByName(value, out color) || TryParseColorByHex(value, out color);

		/// <summary>
		/// Lowercasing with the invariant culture lets "Red" or "RED" match the lowercase keys.
		/// </summary>
		public static bool TryParseColorByName(string value, out Color color) => NAME_TO_COLOR_MAP.TryGetValue(value.ToLower(CultureInfo.InvariantCulture), out color);

		public static bool TryParseColorByHex(string value, out Color color)
		{
			color = default(Color);

			Match match = HEX_REGEX.Match(value);
			if (!match.Success)
			{
				return false;
			}

			GroupCollection groups = match.Groups;
			// Each group holds two hex digits, so a base-16 byte always fits; "#FF8000" yields
			// (255, 128, 0).
			byte r = Convert.ToByte(groups[RED].Value, 16);
			byte g = Convert.ToByte(groups[GREEN].Value, 16);
			byte b = Convert.ToByte(groups[BLUE].Value, 16);
			// Without an alpha pair the color is opaque.
			byte a = groups[ALPHA].Success ? Convert.ToByte(groups[ALPHA].Value, 16) : byte.MaxValue;

			color = new Color32(r, g, b, a);
			return true;
		}
		private static Vector3 DistanceHxx(Vector3 a, Vector3 b) => new Vector3(a.x.SignedDeltaAngle(b.x), b.y - a.y, b.z - a.z);
	}
}
