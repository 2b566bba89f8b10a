using UnityEngine;

/// <summary>
/// IsHD returns true unconditionally, whatever the device.
/// </summary>
public class UIHelper  {
	public static bool IsHD  {
		get {
			return true;
		}
	}
}
