using System.Collections.Generic;
using System;



public class iCloudData {

	private string _key;
	private string _val;
	private bool _IsEmpty = false;


	public iCloudData(string k, string v) {
		_key = k;
		_val = v;
		
		if(_val.Equals("null")) {
			if(!IOSNativeSettings.Instance.DisablePluginLogs) {
#if UNITY_IPHONE && !UNITY_EDITOR
				IOSNative.Log("attempt in get value for key: " + _key + ", but key is empty");
#endif
			}
			_IsEmpty = true;
		}
	}

	public string key {
		get {
			return _key;
		}
	}


	public string stringValue {
		get {
			if(_IsEmpty) {
				return null;
			}

			return _val;
		}
	}


	public float floatValue {
		get {
			if(_IsEmpty) {
				return 0f;
			}

			return Convert.ToSingle(_val, System.Globalization.CultureInfo.InvariantCulture);
		}
	}


	public byte[] bytesValue {
		get {
			if(_IsEmpty) {
				return null;
			}

			string[] values = _val.Split(","[0]);
			List<byte> b = new List<byte>();
			foreach(string v in values) {
				b.Add(Convert.ToByte(v));
			}

			return b.ToArray();
		}
	}

	public bool IsEmpty {
		get {
			return _IsEmpty;
		}
	}

}
