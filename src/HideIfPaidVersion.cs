/*
 * A MonoBehaviour holding only an OnEnable hook with an empty body.
 */
using UnityEngine;

public class HideIfPaidVersion : MonoBehaviour
{
	void OnEnable()
	{
	}
}
