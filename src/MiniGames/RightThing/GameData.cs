/*
 * Holds the inspector-set levels and returns one by its zero-based index.
 */
using UnityEngine;

namespace MiniGames.RightThing
{
	public class GameData : MonoBehaviour
	{
		[SerializeField]
		private LevelInfo[] LevelInfo;

		public LevelInfo GetLevelInfo(int level)
		{
			return LevelInfo[level];
		}
	}
}
