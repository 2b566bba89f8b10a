/*
 * Passes level lookups through to the assigned GameData component.
 */
using UnityEngine;

namespace MiniGames.RightThing
{
	public class LevelInfoFactory : MonoBehaviour
	{
		[SerializeField]
		private GameData _gameData;

		public LevelInfo GetLevelInfo(int level)
		{
			return _gameData.GetLevelInfo(level);
		}
	}
}
