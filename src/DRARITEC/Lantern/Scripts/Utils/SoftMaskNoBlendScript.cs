using UnityEngine;
using UnityEngine.UI;

namespace DRARITEC.Lantern.Scripts.Utils
{
	/// <summary>
	/// Masks the graphics under this object by the alpha of AlphaMask, without blending with a
	/// parent mask. SetMask applies the current AlphaMask; call it again after the mask changes.
	/// </summary>
	public class SoftMaskNoBlendScript : MonoBehaviour
	{
		public Texture AlphaMask;

		private Material _material;

		public void SetMask()
		{
			if (_material == null)
				_material = new Material(Shader.Find("UI/SoftMaskNoBlend"));
			_material.SetTexture("_AlphaMask", AlphaMask);
			foreach (var graphic in GetComponentsInChildren<Graphic>())
				graphic.material = _material;
		}
	}
}
