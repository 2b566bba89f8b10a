/*
 * Serializable stage: the choices shown together on the cards.
 */
using System;

namespace MiniGames.RightThing
{
	[Serializable]
	public class Stage
	{
		public Choice[] Choices;
	}
}
