/*
 * Serializable answer option holding display text, a sprite and whether it is correct.
 */
using System;
using UnityEngine;

namespace MiniGames.RightThing
{
	[Serializable]
	public class Choice
	{
		public string Text;

		public Sprite Sprite;

		public bool IsCorrect;
	}
}
