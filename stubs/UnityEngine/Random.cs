// Stand-in for UnityEngine.Random (Unity engine): seeded pseudo-random values (System.Random underneath, not Unity's xorshift).
namespace UnityEngine
{
	public static partial class Random
	{
		[System.Serializable] public struct State { public int seed; public int draws; }
		static System.Random s_Rng = new System.Random();
		static State s_State = new State { seed = System.Environment.TickCount };
		static float Next() { s_State.draws++; return (float)s_Rng.NextDouble(); }

		public static void InitState(int seed) { s_Rng = new System.Random(seed); s_State = new State { seed = seed }; }
		[System.Obsolete] public static int seed { get => s_State.seed; set => InitState(value); }
		public static State state
		{
			get => s_State;
			// Restores a state by re-seeding and then replaying its recorded number of draws, so
			// the cost grows with the draw count; Unity copies its generator's internal state
			// directly.
			set { InitState(value.seed); for (int i = 0; i < value.draws; i++) Next(); }
		}
		public static float value => Next();
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * Next();
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive) return minInclusive;
			s_State.draws++;
			return s_Rng.Next(minInclusive, maxExclusive);
		}
		public static Vector2 insideUnitCircle { get { float a = Next() * Mathf.PI * 2f, r = Mathf.Sqrt(Next()); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); } }
		public static Vector3 onUnitSphere { get { float z = Next() * 2f - 1f, a = Next() * Mathf.PI * 2f, r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
		public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(Next(), 1f / 3f);
		public static Quaternion rotation => Quaternion.Euler(Next() * 360f, Next() * 360f, Next() * 360f);
		/// <summary>
		/// This is the same as rotation, whose three Euler angles are drawn evenly; that is not
		/// spread evenly over all rotations, whereas Unity's rotationUniform is.
		/// </summary>
		public static Quaternion rotationUniform => rotation;
		public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			var c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, Next()), Mathf.Lerp(saturationMin, saturationMax, Next()), Mathf.Lerp(valueMin, valueMax, Next()), true);
			c.a = Mathf.Lerp(alphaMin, alphaMax, Next());
			return c;
		}
	}
}
