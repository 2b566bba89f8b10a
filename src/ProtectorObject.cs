using UnityEngine;
/// <summary>
/// Компонент, отвечающий за месторасположение опасного предмета
/// </summary>
public class ProtectorObject : MonoBehaviour {
	/// <summary>
	/// A click on this object is reported as a click on this dangerous object.
	/// </summary>
	public DangerousObject dangetpus;
}
