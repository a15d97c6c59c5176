using UnityEngine;

public class FadeOverlay : MonoBehaviour {
	public Texture2D fadeOutTexture; // the texture that will be faded in and out
	public bool fade;
	public float fadeSpeed = 2f; // fading speed

	private float alpha = 1.0f; // the texture's alpha value
	private int fadeDir = 1; // the direction to fade: in = -1 or out = 1
	private int drawDepth = 10000; // the texture order in the draw hierarchy; a low number means render on Top

	void Start() {
	}

	// fade the screen
	void OnGUI() {
		if ( fade ) {
			alpha += fadeDir * fadeSpeed * Time.deltaTime;
			// Clamping holds alpha at 0 or 1 once reached. fade stays true, so the texture keeps
			// drawing at that alpha.
			alpha = Mathf.Clamp01(alpha);

			GUI.color = new Color( GUI.color.r, GUI.color.g, GUI.color.b, alpha );
			GUI.depth = drawDepth;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture );
			
		}
	}

	/// <summary>
	/// A negative direction starts opaque and fades out to clear; anything else starts clear and
	/// fades in. Returns fadeSpeed. At 2, a full fade lasts 1/2 = 0.5 s.
	/// </summary>
	public float BeginFade(int direction) {
		if ( direction < 0 ) {
			alpha = 1f;
		} else {
			alpha = 0f;
		}
		this.fade = true;
		this.fadeDir = direction;
		return fadeSpeed;
	}
}
