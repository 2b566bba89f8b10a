/*
 * Converts a world position to a point on a canvas measured from the canvas center, using a
 * camera's viewport coordinates and the canvas RectTransform size.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CanvasExtensions
{
	public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 world_position, Camera camera = null)
	{
		if (camera == null)
		{
			camera = Camera.main;
		}
		Vector3 viewportPoint = camera.WorldToViewportPoint(world_position);
		RectTransform rectTransform = canvas.GetComponent<RectTransform>();
		// Example: a viewport x of 0.75 on a canvas 800 wide gives 0.75*800 - 400 = 200.
		return new Vector2(viewportPoint.x * rectTransform.sizeDelta.x - rectTransform.sizeDelta.x * 0.5f, viewportPoint.y * rectTransform.sizeDelta.y - rectTransform.sizeDelta.y * 0.5f);
	}

	public static void AddTouchCollider(this GameObject obj)
	{
		obj.GetOrAddComponent<Text>();
	}
}
