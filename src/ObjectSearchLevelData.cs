/*
 * Inspector data: a pool of item names, and for each level the indices of the names it uses.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectSearchLevelData : MonoBehaviour
{
	[System.Serializable]
	public class OSLevelData
	{
		public List<int> items = new List<int>();
	}

	public List<string> items;
	public List<OSLevelData> levels;
}
