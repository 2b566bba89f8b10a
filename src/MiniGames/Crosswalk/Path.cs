/*
 * Serialized car path: control points, semaphores and crosswalks along it, a stop place, and a car
 * limit.
 */
using System;
using UnityEngine;

namespace MiniGames.Crosswalk
{
	[Serializable]
	public class Path
	{
		public int index { get; set; }
		public UnityEngine.GameObject[] ControlPoints;
		public SemaphoreState[] Semaphores; 
		public CrossWalksInst[] CrossWalks; 
		public SemaphoreStopPlace _semaphoreStopPlace;
		public float _nearestPlaceToSemaphore;
		public int maxCarOnPath;
		

	}
}
