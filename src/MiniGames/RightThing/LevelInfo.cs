/*
 * Serializable level setup: a background prefab, an audio clip key and ordered stages.
 */
using System;
using UnityEngine;

namespace MiniGames.RightThing
{
	[Serializable]
	public class LevelInfo
	{
		public GameObject MainBackgroundPrefab;

		public string AudioFileClipKey;

		public Stage[] Stages;
	}
}
