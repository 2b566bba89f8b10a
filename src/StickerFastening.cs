/*
 * Counters its parent's movement in local space and tilts toward the parent's horizontal offset
 * from its start.
 */
using UnityEngine;

public class StickerFastening : MonoBehaviour
{
    private Vector2 size;
    
    private Transform mTransform;
    private Transform mParentTransform;

    private Vector3 startPosition;
    private Vector3 parentStartPosition;

    void Awake()
    {
        mTransform = transform;
        startPosition = mTransform.localPosition;
        
        mParentTransform = mTransform.parent;
        parentStartPosition = mParentTransform.localPosition;
        
        size = GetComponent<UISprite>().localSize;
    }

    void Update()
    {
        // -Mathf.Rad2Deg converts radians to degrees; with no parent offset Atan2(-h, 0) is -90°,
        // giving 90 + 270 = 360, i.e. upright.
        float angle = -Mathf.Rad2Deg * Mathf.Atan2(-size.y, parentStartPosition.x - mParentTransform.localPosition.x ) + 270;
        
        // A parent moved 30 right lowers this local x by 30. With height 100 and the parent 100
        // right, the angle is 135 + 270 = 405, i.e. 45°.
        mTransform.localPosition = parentStartPosition + startPosition - mParentTransform.localPosition;
        mTransform.localEulerAngles = new Vector3(0, 0, angle);
    }
}
