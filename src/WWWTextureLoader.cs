/*
 * Create makes a dedicated GameObject holding a loader. LoadTexture starts a WWW request for the
 * URL. OnLoad receives the texture, or null if the request reported an error.
 */
using UnityEngine;
using System.Collections;

public class WWWTextureLoader : MonoBehaviour {

		private string _url;
		/// <summary>
		/// The empty default delegate lets OnLoad be invoked without a null check.
		/// </summary>
		public event System.Action<Texture2D> OnLoad = delegate {};

		public static WWWTextureLoader Create() {
				return new GameObject("WWWTextureLoader").AddComponent<WWWTextureLoader>();
		}

		public void LoadTexture(string url) {
				_url = url;
				StartCoroutine(LoadCoroutin());
		}

		private IEnumerator LoadCoroutin() {
				WWW www = new WWW(_url);

				yield return www;

				if(www.error == null) {
						OnLoad(www.texture);
				} else {
						OnLoad(null);
				}
		}
}
