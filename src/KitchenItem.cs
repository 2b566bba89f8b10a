/*
 * Describes a kitchen object: its category, quest flag, audio clip keys, and a Sprite name read
 * from its own UISprite component.
 */
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
public class KitchenItem : MonoBehaviour 
{
	public enum eType
	{
		NO_EATABLE,
		TOY,
		PRODUCT,
		FRUIT,
		VEGETABLE,
		BERRY,
		DRINK,
		SWEETNESS,
		MEAT,
		DAIRY
	};

	public bool IsQuest;

	public eType type;
	public string ClipKey;
	public string DescClipKey;

	[UsedImplicitly]
	public string Sprite
	{
		get { return GetComponent<UISprite>().spriteName; }
	}
}
