/*
 * Switches a patrolling object between its position tweens every 30 seconds in round-robin order.
 * Each switch turns it 180° about Y, so it faces the way it now moves.
 */
using System.Collections;
using UnityEngine;

namespace MiniGames.ObjectSearch
{
	public class Patrol : MonoBehaviour
	{
		private ITweenPosition[] tweens;

		void Start()
		{
			tweens = transform.GetComponents<ITweenPosition>();
			StartCoroutine(ChangeTween(30.0f));
		}

		private IEnumerator ChangeTween(float duration)
		{
			int x = 0;
			int len = tweens.Length;

			while (true)
			{
				foreach (var tw in tweens)
					tw.enabled = false;

				tweens[x % len].enabled = true;
				++x;
				transform.Rotate(0, 180, 0);
				yield return new WaitForSeconds(duration);
			}
		}
	}
}
