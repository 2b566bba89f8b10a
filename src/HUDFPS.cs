/*
 * Shows frames per second in a GUIText, averaged over updateInterval seconds and coloured red
 * below 10, yellow below 30 and green otherwise. It disables itself when no GUIText is present.
 */
using UnityEngine;

/// Attach this GUITexts to a GameObject. Make sure to have a GUIText component enabled.
public class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5f;

	private float accum = 0;
	private int frames = 0;
	private float timeleft;

	private void Start()
	{
		if (!GetComponent<GUIText>())
		{
			enabled = false;
			return;
		}
		timeleft = updateInterval;
	}


	private void Update()
	{
		timeleft -= Time.deltaTime;
		// Sums the per-frame rates scaled by timeScale; for example, 30 frames of 1/60 s give
		// accum 1800 and fps 60.
		accum += Time.timeScale/Time.deltaTime;
		++frames;

		if (timeleft <= 0.0) 
		{
			float fps = accum/frames;
			string text = System.String.Format("{0:F2} FPS", fps);
			GetComponent<GUIText>().text = text;

			if (fps < 10)
				GetComponent<GUIText>().material.color = Color.red;
			else if (fps < 30)
				GetComponent<GUIText>().material.color = Color.yellow;
			else
				GetComponent<GUIText>().material.color = Color.green;

			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
