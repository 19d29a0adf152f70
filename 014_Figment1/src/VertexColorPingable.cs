/*
 * Fades this object's mesh vertex colors between per-vertex origin colors and a target color whose
 * masked channels replace the origin's. Awake copies the mesh, takes the origin colors and applies
 * the start state. Pings and loaded state change targetT, and Update moves t toward it at
 * 1/fadeTime per second, rewriting colors each frame. GetState and SetState store both values so a
 * saved fade resumes mid-way.
 */
using System;
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;

public class VertexColorPingable : PingableStateBehaviour {
	
	[Flags]
	public enum ColorChannel{
		Red = 1,
		Green = 2,
		Blue = 4,
		Alpha = 8
	}

	public enum TDestination{
		Origin,
		Destination
	}
	
	[Tooltip("The color channels which will be overwritten by the Target Color.")]
    [EnumFlag]
	public ColorChannel colorMask = (ColorChannel)~0;
	
	[Tooltip("If true, origin colors will be whatever is defined by the mesh. If false, origin colors will the value of \"Origin Color\".")]
	public bool useMeshColorsAsOriginColor = true;
	
	[Tooltip("Color used as origin color if \"Use Mesh Colors As Origin Color\" is false.")]
    [Optional("useMeshColorsAsOriginColor", true)]
	public Color32 originColor;
	
	[Tooltip("The color which overwrites the mesh colors. Color Mask specifies which channels are overwritten.")]
	public Color32 targetColor = new Color32(255, 0, 0, 255);
	
	[Tooltip("Amount of time in seconds required to fade from the mesh color to the Target Color.")]
	public float fadeTime = 1f;
	
	[Tooltip("The starting state. If origin, the pingable will start as \"disabled\" with origin colors. If destination, the pingable will start as \"enabled\" with destination colors.")]
	public TDestination startState;
	
	private float t;
	private float targetT;
	
	private Color32[] originColors;
	private Mesh cachedMesh;

	const string DISABLE_VERTEX_COLOR_PINGABLE = "DISABLE_VERTEX_COLOR_PINGABLE";
	void Awake () {
		if (ZaldeLix.Versioning.Version.Metadata.ContainsKey(DISABLE_VERTEX_COLOR_PINGABLE)) {
			return;
		}
		if (GetComponent<MeshFilter>() != null) {
			// In Unity, MeshFilter.mesh gives this object its own copy of the mesh, so color edits
			// leave the shared asset alone; the skinned branch makes that copy explicitly and
			// assigns it back.
			cachedMesh = GetComponent<MeshFilter>().mesh;
		} else {
			Mesh copiedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
			cachedMesh = Instantiate(copiedMesh);
			GetComponent<SkinnedMeshRenderer>().sharedMesh = cachedMesh;
		}
		cachedMesh.MarkDynamic();

		originColors = GetOriginColors();
		if (startState == TDestination.Destination) {
			targetT = 1f;
		} else {
			targetT = 0f;
		}
		// Setting t equal to targetT means no fade plays on load, and Update stays idle until
		// targetT changes.
		t = targetT;
		SetColors();
	}
	
	Color32[] GetOriginColors() {
		// One color per vertex; a mesh without vertex colors returns an empty colors32 array, and
		// the length mismatch makes the copy fail, which selects opaque white.
		Color32[] originColors = new Color32[cachedMesh.vertexCount];
		
		if (useMeshColorsAsOriginColor) {
			if (!SetColors(cachedMesh.colors32, originColors)) {//if there were no color present, the return value will be false
				SetColors(new Color32(255, 255, 255, 255), originColors);
			}
		} else {
			SetColors(originColor, originColors);
		}
		
		return originColors;
	}
	
	static void SetColors(Color32 origin, Color32[] destination) {
		for (int i = 0; i < destination.Length; i++) {
			destination[i] = origin;
		}
	}
	
	static bool SetColors(Color32[] origin, Color32[] destination) {
		if (origin.Length != destination.Length) {
			return false;
		}
		for (int i = 0; i < destination.Length; i++) {
			destination[i] = origin[i];
		}
		return true;
	}
	
	protected virtual void Update () {
		if (t != targetT) {//an animation is currently playing
			// With fadeTime 1 at 60 frames per second, t moves about 0.0167 per frame and reaches
			// 1 after about 60 frames; a fadeTime of 0 makes Speed infinite, so MoveTowards snaps
			// straight to targetT.
			t = Mathf.MoveTowards(t, targetT, Speed * Time.deltaTime);
			SetColors();
		} 
	}

	void SetColors() {
		if (ZaldeLix.Versioning.Version.Metadata.ContainsKey(DISABLE_VERTEX_COLOR_PINGABLE)) {
			return;
		}
		Color32[] colors = cachedMesh.colors32;
		if (colors.Length != originColors.Length) {
			colors = new Color32[originColors.Length];
		}
		for (int i = 0; i < colors.Length; i++) {
			// Example: origin (10,20,30,40), target (255,0,0,255), mask Red|Alpha gives masked
			// color (255,20,30,255), and at t = 0.5 the vertex becomes about (132,20,30,147).
			colors[i] = Color32.Lerp(originColors[i], GetMaskedColor(originColors[i], targetColor, colorMask), t);
		}
		cachedMesh.colors32 = colors;
	}
	
	float Speed {
		get {
			return 1f / fadeTime;
		}
	}

	public override void Ping(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
		if (parameter.parameterType == PingParameterType.Bool) {
			base.Ping(sender, parameter, animationDelay, index);
		} else {
			LogWrongTypeError(parameter);
		}
	}

	public override void AppearPinged(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter) {
		if (parameter.parameterType == PingParameterType.Bool) {
			targetT = parameter.boolParameter ? 1 : 0;
			// Only targetT changes here, so this redraws at the current t, and Update then drives
			// the visible fade.
			SetColors();
		} else {
			LogWrongTypeError(parameter);
		}
	}
	
	static Color32 GetMaskedColor(Color32 original, Color32 overwrite, ColorChannel mask) {
		return new Color32(GetMaskedChannel(original.r, overwrite.r, ColorChannel.Red, mask), 
		                   GetMaskedChannel(original.g, overwrite.g, ColorChannel.Green, mask),
		                   GetMaskedChannel(original.b, overwrite.b, ColorChannel.Blue, mask), 
		                   GetMaskedChannel(original.a, overwrite.a, ColorChannel.Alpha, mask));
	}
	
	static byte GetMaskedChannel(byte original, byte overwrite, ColorChannel channel, ColorChannel mask) {
		if ((channel & mask) != 0) {
			return overwrite;
		} else {
			return original;
		}
	}

	public override void GetState(IWriter writer) {
		byte packed = 0;
        packed = BooleanPacker.Set(packed, 0, targetT != 0);
		// Bit 0 holds the target end, bit 1 whether t sits exactly at 0 or 1, and bit 2 whether t
		// is nonzero; a mid-fade t such as 0.3 clears bit 1 and appends the float after the byte.
		bool jumpedToEnd = t == 0 || t == 1;
        packed = BooleanPacker.Set(packed, 1, jumpedToEnd);

        packed = BooleanPacker.Set(packed, 2, t != 0);

		writer.Write(packed);
		if (!jumpedToEnd) {//special case sending only one bit
			writer.Write(t);
		}
	}
	
	public override void SetState(IReader reader) {
		// Reads in the same order GetState writes, the byte first and the float only when bit 1 is
		// clear.
		byte packed = reader.ReadByte();

		targetT = BooleanPacker.Get(packed, 0) ? 1 : 0;
		bool jumpToEnd = BooleanPacker.Get(packed, 1);
		if (jumpToEnd) {
            t = BooleanPacker.Get(packed, 2) ? 1 : 0;
		} else {
			t = reader.ReadSingle();
		}
		SetColors();
	}
}
