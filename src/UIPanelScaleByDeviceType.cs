/*
 * Enlarges touch targets on phones and tablets in different ways, using scaleForPhone.
 */
using UnityEngine;

public class UIPanelScaleByDeviceType : MonoBehaviour 
{
	public float scaleForPhone = 1.5f;

	void Start () 
	{
		// On tablets only the BoxCollider2D of each child button sprite is enlarged, and inactive
		// children are included. Auto-resize is turned off first so the sprite does not size its
		// collider back.
		if(CoreData.Instance.isTablet)
        {
            UIButton[] uiButtons = GetComponentsInChildren<UIButton>(true);
            foreach(UIButton uiButton in uiButtons)
            {
                var uiSprite = uiButton.GetComponent<UISprite>();
                if(uiSprite)
                {
                    uiSprite.autoResizeBoxCollider = false;
                    var collider = uiSprite.GetComponent<BoxCollider2D>();
                    if(collider)
                        collider.size = collider.size * scaleForPhone;
                }
            }
        }
		else
            transform.localScale = new Vector3(scaleForPhone, scaleForPhone, scaleForPhone);
	}
}
