/*
 * Wagon display object. Init shows only the number child matching its number and renames the
 * GameObject to that number. The door methods swap the renderer's material when a renderer is
 * assigned.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Wagon : MonoBehaviour {
	
	public  Renderer mRenderer;
	public Material closedMaterial;
	public Material openMaterial;
	public Transform doorTransform;
	
	public List<GameObject> numbersGOs;

	public void Init(int number)
	{
		for (int i = 0; i < numbersGOs.Count; i++)
		{
			numbersGOs[i].SetActive(i == number);
		}
		name = number.ToString();
	}

	public void CloseDoor()
	{
		if (mRenderer != null)
			mRenderer.material = closedMaterial;
	}

	public void OpenDoor()
	{
		if (mRenderer != null)
			mRenderer.material = openMaterial;
	}
}
