/*
 * Scales this Transform by comparing the screen's aspect ratio to a UITexture's. It reruns in edit
 * mode and at runtime whenever the texture or the screen size changes.
 */
using UnityEngine;


[ExecuteInEditMode]
public class UICameraFillByTexture : MonoBehaviour {

	public Camera uiCamera;
	public UITexture texture;
	private UITexture prevTexture;
	private int prevWidth, prevHeight;

	[ContextMenu("Execute")]
	void Execute() {
		float screenAspectRatio = (float)Screen.width / Screen.height;
		// Example: a 1920x1080 screen (about 1.778) with a texture aspect of 1.333 gives scale
		// 1.333. A texture aspect of 2.0, which exceeds 1.778, takes the next branch and gets
		// scale 1.
		float scale = screenAspectRatio / texture.aspectRatio;
		if (texture.aspectRatio > screenAspectRatio) {
			scale = 1.0f;
		}
		transform.localScale = new Vector3(scale, scale, 1);
		prevWidth = Screen.width;
		prevHeight = Screen.height;
	}
	
	void Update () {
		if (texture != null && (prevTexture != texture || prevHeight != Screen.height || prevWidth != Screen.width)) {
			prevTexture = texture;
			Execute();
		}
	}
}
