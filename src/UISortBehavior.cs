/*
 * Keeps this renderer drawn just above an NGUI widget by setting its materials' render queue to
 * one more than the widget's each LateUpdate.
 */
using UnityEngine;

public class UISortBehavior : MonoBehaviour 
{
	public UIWidget widgetInBackOfMe;
	[System.NonSerialized] private  Renderer         m_renderer;
	private Material m_widgetMaterial;

	void  Awake()
	{
		m_renderer = GetComponent<Renderer>();

		// This fallback material is captured once here. It is used only when the widget has no
		// draw call.
		Renderer widgetRenderer = widgetInBackOfMe ? widgetInBackOfMe.GetComponent<Renderer>() : null;
		if(widgetRenderer)
			m_widgetMaterial = widgetRenderer.material;
	}

	void  LateUpdate()
	{
		if(widgetInBackOfMe != null)
		{
			if(widgetInBackOfMe.drawCall != null)
			{
				// Example: a draw-call queue of 3000 gives every material here a queue of 3001.
				int renderQueue = widgetInBackOfMe.drawCall.renderQueue + 1;
				foreach (Material mat in this.m_renderer.materials)
					mat.renderQueue = renderQueue;
			}
			else
			if(m_widgetMaterial != null)
			{
				foreach (Material mat in this.m_renderer.materials)
					mat.renderQueue = m_widgetMaterial.renderQueue + 1;
			}
		}
	}
}
