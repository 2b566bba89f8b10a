/*
 * Captures the full screen into an RGB24 texture once the frame has finished rendering and passes
 * it to OnScreenshotReady. The texture is created fresh on each call.
 */
using UnityEngine;
using System.Collections;

public  class SA_ScreenShotMaker : SA_Singleton<SA_ScreenShotMaker> {


		public System.Action<Texture2D> OnScreenshotReady;

		public void GetScreenshot() {
				StartCoroutine(SaveScreenshot());
		}


		IEnumerator SaveScreenshot() {
				
				// Waiting for the end of the frame lets ReadPixels see the completed frame.
				yield return new WaitForEndOfFrame();

				int width = Screen.width;
				int height = Screen.height;


				Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
				tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
				tex.Apply();

				if(OnScreenshotReady != null) {
						OnScreenshotReady(tex);
				}


		}
}
