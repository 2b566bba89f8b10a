/*
 * Shows the active sprite's object only when Init receives unlocked true.
 */
using UnityEngine;

public class StickerLevelSelectIcon : MonoBehaviour {

	public UISprite spriteActive;

	public void Init(bool unlocked)
	{
		spriteActive.gameObject.SetActive(unlocked);
	}
}
