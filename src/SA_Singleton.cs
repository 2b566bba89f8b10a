/*
 * Lazily supplies one component of type T: it first looks for an existing one in the scene and
 * otherwise creates a GameObject named after the type. After OnApplicationQuit, Instance returns
 * null instead of creating anything.
 */
using UnityEngine;



public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	
	private static bool applicationIsQuitting = false;

	[System.Obsolete("instance is deprectaed, plase use Instance instaed")]
	public static T instance {
		get {
			return Instance;
		}
	}

	public static T Instance {
		get { 
			if (applicationIsQuitting) {
				return null;
			}
			if (_instance == null) {  
				_instance = FindObjectOfType(typeof(T)) as T;  
				if (_instance == null) {
					_instance = new GameObject().AddComponent<T>();

					_instance.gameObject.name = _instance.GetType().Name;
				}
			}  
			
			return _instance; 
		}
	}



	/// <summary>
	/// HasInstance is false until Instance has been read at least once, even if a T already sits in
	/// the scene.
	/// </summary>
	public static bool HasInstance {
		get {
			return !IsDestroyed;
		}
	}

	public static bool IsDestroyed {
		get {
			if(_instance == null) {
				return true;
			} else {
				return false;
			}
		}
	}



	
	/// <summary>
	/// Clears the cache only when this object is the cached instance, so destroying a duplicate
	/// keeps the real one.
	/// </summary>
	protected virtual void OnDestroy() {
		if (_instance == this) {
			_instance = null;
		}
	}


	protected virtual void OnApplicationQuit() {
		_instance = null;
		applicationIsQuitting = true;
	}
	
	
	private static T _instance;
}
