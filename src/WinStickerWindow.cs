/*
 * Sticker reward popup. Init sets the sprite and bounces two transforms from half to full size.
 * Closing is allowed only after that intro finishes. CloseClick shrinks them back before closing,
 * and Update spins the rotating part.
 */
using UnityEngine;
using Zenrivia;
using DG.Tweening;

public class WinStickerWindow : Window {
	public Transform mTransformRotation;
	public Transform mTransformBack;
	public UISprite spriteSticker;
	
	bool isClose = false;
	bool allowClose = false;
	
	public void Init(int numSticker) {
		// Example: numSticker 7 selects sprite "8_0".
		spriteSticker.spriteName = (numSticker+1)+"_0";
		spriteSticker.MakePixelPerfect();
		isClose = false;
		allowClose = false;

		mTransformRotation.localScale = Vector3.one/2;
		mTransformBack.localScale = Vector3.one/2;
		Sequence seq = DOTween.Sequence();
		// SetUpdate(true) runs these scale tweens on unscaled time, so they play even when
		// timeScale is 0.
		seq.Join (mTransformRotation.DOScale(Vector3.one,1.3f).SetEase(Ease.OutBounce).SetUpdate (true));
		seq.Join (mTransformBack.DOScale(Vector3.one,1.3f).SetUpdate (true).SetEase(Ease.OutBounce));
		seq.OnComplete (AllowClose);
		seq.Play ();
		 
	}
	
	protected override void Update() {
		base.Update ();
		// Spins at 70 degrees per second of scaled time, so it stops while timeScale is 0.
		mTransformRotation.Rotate(Vector3.forward,Time.deltaTime*70);
	}
	
	void AllowClose() {
		allowClose = true;
	}
	
	/// <summary>
	/// DOKill(true) completes any scale tween still running, so the transforms end at that tween's
	/// target.
	/// </summary>
	public override void Close () {
		base.Close ();
		// Kill DOScale animations
		mTransformRotation.DOKill (true);
		mTransformBack.DOKill (true);
	}
	
	public void CloseClick() {
		// Clicks are ignored until the intro finishes and after the first accepted click, so the
		// close animation runs only once.
		if (isClose || !allowClose)
			return;
		
		isClose = true;
		Sequence seq = DOTween.Sequence();
		seq.Join (mTransformRotation.DOScale(Vector3.one/2,1f).SetEase(Ease.InBounce).SetUpdate (true));
		seq.Join (mTransformBack.DOScale(Vector3.one/2,1f).SetUpdate (true).SetEase(Ease.InBounce));
		seq.OnComplete (Close);
		seq.Play ();
	}
}
