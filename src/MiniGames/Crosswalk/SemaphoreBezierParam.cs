/*
 * Serialized pair of start and end Bézier parameters tied to a semaphore.
 */
using System;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    [Serializable]
    public class SemaphoreBezierParam
    {
	   public float StartSemaphoreBezierParam;
	   public float EndSemaphoreBezierParam;
    }
}
