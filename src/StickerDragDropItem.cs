/*
 * Handles one sticker in the creative section's side panel. A sticker is locked or open depending
 * on level progress and purchases. Locked stickers refuse to drag and only pass clicks to
 * creativeLocation for unlocking. Dragging an open sticker marks it placed (isClone), registers it
 * with creativeLocation and raises it above the others. Releasing it below the panel's top border
 * returns it to the panel; otherwise it stays placed, and every release saves the location.
 */
using System;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Stickers on the left to drag and drop.
/// </summary>
public class StickerDragDropItem : UIDragDropItemWithPause
{
    public CreativeLocation creativeLocation;
    
    public UISprite sprite;
    public UISprite scrollTopBorder;

    public UIAtlas[] atlasesBig;
    public UIAtlas[] atlasesSmall;
    public UIAtlas[] atlasesSmallGreen;

    private Transform parentTransform;
    private UIButton uiButton;

    public bool isOpen { get; private set; }
    public bool isClone { get; private set; }
    public int numSticker { get; private set; }
    /// <summary>
    /// Highest level index found incomplete during Init, or 0 when every level is complete.
    /// </summary>
    public int lastOpenedLevel { get; private set; }
    public CreativeLocation.StickerData stickerData { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        isClone = false;
        isOpen = true;
        uiButton = gameObject.GetComponent<UIButton>();
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    /// <param name="nSticker">Sticker number.</param>
    /// <param name="sData">Sticker data.</param>
    public void Init(int nSticker, CreativeLocation.StickerData sData)
    {
        numSticker = nSticker;
        parentTransform = transform.parent;
        stickerData = sData;
        isOpen = true;
        lastOpenedLevel = 0;
        if (stickerData != null)
        {
            // Scans from the highest level down and stops at the first one not completed with or
            // without help. With maxLevel 5 and only levels 1 and 3 incomplete, the scan ends at
            // 3, so lastOpenedLevel is 3 and the sticker is locked.
            for (int i = stickerData.maxLevel - 1; i >= 0; i--)
            {
                if (CoreData.Instance.GetLevelStatus(stickerData.miniGame, i)
                    != CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP &&
                    CoreData.Instance.GetLevelStatus(stickerData.miniGame, i)
                    != CoreData.eLevelStatus.COMPLETE_WITH_HELP)
                {
                    lastOpenedLevel = i;
                    isOpen = false;
                    break;
                }
            }

            // A purchase opens the sticker whatever the levels say. With null data the sticker
            // stays open.
            isOpen = isOpen || CoreData.Instance.IsStickerPurchased(numSticker);
        }

        UpdateSprite();
    }

    /// <summary>
    /// Marks a sticker as open and updates the sprite.
    /// </summary>
    public void Unlock()
    {
        if (isOpen)
        {
            return;
        }

        isOpen = true;
        UpdateSprite();
        gameObject.GetComponent<UIButton>().normalSprite = sprite.spriteName;
    }

    /// <summary>
    /// Places the sticker on the surface in the creative section.
    /// </summary>
    /// <param name="newPosition">Position</param>
    /// <param name="depth">Sprite depth</param>
    public void PlaceOnSurface(Vector2 newPosition, int depth)
    {
        //make 'clone'
        isClone = true;
        isOpen = true;
        // Placed stickers move freely. When a sticker returns to the panel, its restriction goes
        // back to vertical.
        restriction = Restriction.None;

        sprite.depth = depth;

        //clone position
        mTrans = transform;
        mTrans.parent = UIDragDropRoot.root;
        mTrans.localPosition = new Vector3(newPosition.x, newPosition.y, 0);
        UpdateSprite();

        NGUITools.MarkParentAsChanged(gameObject);

        //add to list
        creativeLocation.AddSticker(this);
    }

    private void UpdateSprite()
    {
        // Sticker number 4 gives sprite 5_0 when open and 5_2 when locked.
        sprite.spriteName = (numSticker + 1) + (isOpen ? "_0" : "_2");
        sprite.MakePixelPerfect();
        uiButton.normalSprite = sprite.spriteName;
    }

    protected override void Start()
    {
        base.Start();
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<UISprite>();
        }
    }

    /// <summary>
    /// Called if the sticker is just clicked, but not dragged.
    /// </summary>
    public void OnClick()
    {
        if (!isOpen)
        {
            creativeLocation.UnlockSticker(this);
        }
    }

    protected override void StartDragging()   
    {
        // Locked stickers cannot be dragged; clicks on them go through OnClick instead.
        if (!isOpen)
        {
            return;
        }

        base.StartDragging();
    }

    protected override void OnDragDropStart()
    {
        // Only the first drag from the panel registers the sticker; dragging a sticker that is
        // already placed just raises it.
        if (!creativeLocation.ContainsSticker(this))
        {
            //make 'clone'
            isClone = true;
            UpdateSprite();
            creativeLocation.AddSticker(this);
        }

        MoveOnTopSprite();

        base.OnDragDropStart();

        creativeLocation.UpdatePositions();
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        if (isClone)
        {
            GetComponent<BoxCollider2D>().enabled = true;

            restriction = Restriction.None;
        }

        //if released below the top border of the sticker list, take it off the surface
        if (UICamera.mainCamera.WorldToScreenPoint(scrollTopBorder.transform.position).y
            > UICamera.mainCamera.WorldToScreenPoint(sprite.transform.position).y)
        {
            isClone = false;
            creativeLocation.RemoveSticker(this);

            //return sticker to left panel
            sprite.depth = 1;
            UpdateSprite();

            // The panel parent and vertical restriction are set after the base release, so they
            // are the values that remain.
            base.OnDragDropRelease(surface);

            restriction = Restriction.Vertical;

            mParent = parentTransform;

            transform.parent = mParent;
            NGUITools.MarkParentAsChanged(gameObject);
            creativeLocation.UpdatePositions();
        }
        else
        {
            MoveOnTopSprite();
        }

        mDragScrollView.scrollView.Scroll(-0.001f);

        // Saved after every release, whichever branch ran.
        creativeLocation.SaveLocation();
    }

    private int MaxStickersDepth()
    {
        // The extra 0 keeps Max from throwing on an empty list and sets the floor at 0.
        return creativeLocation.Stickers
            .Select(s => s.sprite.depth)
            .Concat(new[] { 0 }).Max();
    }

    private void MoveOnTopSprite()
    {
        // Raises this sticker above all others, then sorts and renumbers. If this sticker is at 3
        // and the others are at 7 and 5, it goes to 8, and renumbering gives 2, 1 and 0
        // respectively.
        int maxStickerDepth = MaxStickersDepth();

        sprite.depth = maxStickerDepth + 1;

        SortStickersByDepth();
        UpdateStickerDepth();
    }

    private void SortStickersByDepth()
    {
        creativeLocation.Stickers.Sort(ByDepth);
    }

    private int ByDepth(StickerDragDropItem x, StickerDragDropItem y)
    {
        return x.sprite.depth.CompareTo(y.sprite.depth);
    }

    private void UpdateStickerDepth()
    {
        for (int i = 0; i < creativeLocation.Stickers.Count; i++)
        {
            // Each depth equals the sticker's position in the sorted list, which keeps depths
            // small and without gaps.
            creativeLocation.Stickers[i].sprite.depth = i;
        }
    }
}
