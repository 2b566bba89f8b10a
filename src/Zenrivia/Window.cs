/*
 * Windows that open and close themselves through the WindowManager singleton. Escape closes a
 * window only when the manager reports it as the active window.
 */
using UnityEngine;

namespace Zenrivia
{
	public class Window : MonoBehaviour
	{
		public bool loadableFromResources = true;

		public virtual void Show(bool closeActiveWindows = false)
		{
			WindowManager.Instance.Open(gameObject, closeActiveWindows);
		}

		public virtual void Close()
		{
			WindowManager.Instance.Close(gameObject);
		}

		protected virtual void Update()
		{
			// Close by escape button key
			if(Input.GetKeyDown(KeyCode.Escape) && WindowManager.Instance.activeWindow == gameObject)
				Close();
		}
	}
}
