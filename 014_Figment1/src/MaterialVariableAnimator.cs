using System.Collections;
using UnityEngine;

public enum MaterialVariable {
	Float,
	Color
}

/// Animates a material variable from a start to end value, depending on what variable is chosen.
public sealed class MaterialVariableAnimator : MonoBehaviour {

	/// The kind of variable we will affect
	public MaterialVariable materialVariable;
	/// The variable to affect
	public string variableName = "_Var";

	/// Float for a Float type variable.
	public float startFloat, endFloat;
	/// Color for a Color type variable.
	public Color startColor = Color.white, endColor = Color.black;

	/// How long to wait in between animations
	public float timeBetweenAnim;
	/// Random variation applied to the time between animations.
	public float randomTime;
	
	/// <summary>
	/// Curve time units per second: one animation pass takes 1/animationSpeed seconds, with the
	/// curve read over 0 to 1.
	/// </summary>
	public float animationSpeed = 1f;
	/// Curve of animation between variable start and end values.
	public AnimationCurve animationCurve;

	Renderer thisRenderer;
	float _timeBetweenAnim;

	void Awake() {
		thisRenderer = GetComponent<Renderer>();
		StartCoroutine(Animate());
	}

	/// Animation coroutine
	IEnumerator Animate() {
		while (true) {
			// Make a random value if we randomise the time
			_timeBetweenAnim = timeBetweenAnim + (Random.value - 0.5f) * randomTime;

			float timer = 0f;
			while (timer < 1f) {

				float lerpParam = animationCurve.Evaluate(timer);
				switch(materialVariable) {
					case MaterialVariable.Float: {
						// Renderer.material gives this renderer its own material instance, so
						// other objects sharing the material are not changed.
						thisRenderer.material.SetFloat(variableName, Mathf.Lerp(startFloat, endFloat, lerpParam));
						break;
					}
					
					case MaterialVariable.Color: {
						thisRenderer.material.SetColor(variableName, Color.Lerp(startColor, endColor, lerpParam));
						break;
					}
				}
				
				yield return null;
				// The timer advances after the yield, so the first frame always shows the curve at
				// 0 and the value at exactly 1 is never applied.
				timer += Time.deltaTime * animationSpeed;
			}

			// Wait in between animations
			yield return new WaitForSeconds(Mathf.Clamp(_timeBetweenAnim, 0f, float.MaxValue));
		}
		
	}

}
