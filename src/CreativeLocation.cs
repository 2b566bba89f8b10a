/*
 * Runs the sticker-decorating scene: it loads a background (a built-in image or the saved photo),
 * builds a horizontal strip of draggable stickers, and restores the stickers saved for this
 * location. Start waits for Load before InitScrollElements, because the strip reads saveData to
 * re-place saved stickers. Placed stickers are tracked in their own list, through AddSticker and
 * RemoveSticker. SaveLocation turns that list back into saveData and stores it in CoreData. Buying
 * or unlocking stickers re-checks the purchase, unlocks every strip sticker and re-lays the strip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UniRx;


public class CreativeLocation : MonoBehaviour
{
	/// <summary>
	/// Stickers placed on the background; only these are saved and listed in screenshots.
	/// </summary>
	[HideInInspector] private List <StickerDragDropItem> stickers = new List <StickerDragDropItem>();
	/// <summary>
	/// Every sticker in the strip, including ones already placed, in creation order;
	/// UpdatePositions lays them out in this order.
	/// </summary>
	private List <StickerDragDropItem> scrollStickers = new List <StickerDragDropItem>();

	public StickerDragDropItem scrollSticker;
    public UISprite btnBuyAllStickers;
    public UISprite scrollableContentSprite;
	public UITexture background;
	public int stickerOffsetX = 10;
	public GameObject scrollGO;
	public ScreenshotDialog screenshotDialog;
    public List <GameObject> disableElementsForScreenshot;
	public List <StickerData> stickersData;

    [Serializable]
    public class StickerData
    {
        public CoreData.eMiniGame miniGame;
        public int maxLevel;
    }

    public List <StickerDragDropItem> Stickers
    {
		get { return stickers; }
	}

    private CoreData coreData;
    private Texture _texture;
    

    /// <summary>
    /// The location index comes from the active level, and the strip stays hidden until
    /// InitScrollElements has filled it.
    /// </summary>
    void Awake()
    {
        coreData = CoreData.Instance;
        coreData.activeMiniGame = CoreData.eMiniGame.CREATIVE_LOCATION;
        numLocation = coreData.nActiveLevel;
		scrollGO.SetActive (false);
	}

    void OnDestroy()
    {
        // Only the built-in background branch of Load assigns _texture, so a photo location
        // unloads nothing here.
        if (_texture)
        {
            Resources.UnloadAsset(_texture);
        }
    }

	IEnumerator Start ()
    {
        yield return StartCoroutine(Load());
        InitScrollElements();
    }

    private CoreData.LocationData saveData;

    public int numLocation;

    private IEnumerator Load()
    {
        // Indexes at or above NUM_CREATIVE_LOCATION_BACKGROUNDS are photo locations, with photo
        // index numLocation minus that constant; a value two above the constant gives photo 2. The
        // photo texture itself always comes from the single path PhotoName returns, and it arrives
        // through the subscription, possibly after InitScrollElements has run.
        if (numLocation >= CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS)
        {
            int numPhoto = numLocation - CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS;
            saveData = coreData.GetPhotoLocationData(numPhoto);
            PhotoManagerWebCamera.LoadPhoto(PhotoManager.PhotoName()).Subscribe(texture => SetTexture(texture)).AddTo(gameObject);
            yield return null;
        }
        else
        {
            // Built-in backgrounds load synchronously and always use a fixed 1.6 aspect rather
            // than the texture's own size.
            _texture = Resources.Load("background " + numLocation) as Texture;
            SetTexture(_texture, 1.6f);
            saveData = coreData.GetLocationData(numLocation);
        }

        if (saveData == null)
        {
            // A location with no saved data gets an empty record under the same index rule that
            // SaveLocation later uses to find and replace it.
            saveData = new CoreData.LocationData() { numLocation = numLocation >= CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS ? numLocation - CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS : numLocation };
        }
    }

    /// <summary>
    /// A negative aspectRatio means the ratio is taken from the texture. A background narrower than
    /// the screen is sized by width, otherwise by height; for example 1.6 against a 16:9 camera
    /// (about 1.78) picks BasedOnWidth.
    /// </summary>
    private void SetTexture(Texture texture, float aspectRatio = -1)
    {
        background.mainTexture = texture;
        float ratio = aspectRatio;
        if (aspectRatio < 0)
        {
            ratio = (float) texture.width / texture.height;
        }
        
        if (ratio < Camera.main.aspect)
        {
            background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
        }
        else
        {
            background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
        }

        background.aspectRatio = ratio;
    }

	void InitScrollElements ()
    {
		Transform parentSticker = scrollSticker.transform.parent;
		
		// Starting at -10 creates ten stickers with no StickerData, followed by one per
		// stickersData entry, so the strip holds 10 + stickersData.Count items with numSticker
		// values from -10 upward.
		for (int i = -10; i < stickersData.Count; i++)
        {
            StickerDragDropItem sticker = Instantiate(scrollSticker);
			sticker.transform.parent = parentSticker;
            sticker.transform.localScale = Vector3.one;

            sticker.Init(i, i < 0 ? null : stickersData[i]);
            scrollStickers.Add (sticker);

            // Saved data is three parallel lists indexed alike. Only the first saved entry with
            // this sticker's number is restored, because the loop breaks on the first match.
            for (int j = 0; j < saveData.numStickers.Count; j++)
			{
				if (saveData.numStickers [j] == i)
				{
					sticker.PlaceOnSurface (new Vector2 (saveData.posX [j], saveData.posY [j]), saveData.depth[j]);
					break;
				}
			}
            NGUITools.MarkParentAsChanged(sticker.gameObject);
		}
		// The template has already been cloned for every sticker, so it is hidden rather than
		// shown in the strip.
		scrollSticker.gameObject.SetActive (false);
		
		UpdatePositions ();
        // CheckAndUnlockAllStickers also calls UpdatePositions, which corrects the buy button
        // shown by the call above.
        CheckAndUnlockAllStickers();

		scrollGO.SetActive (true);

        LoaderBlocker.Complete();
    }


	/// <summary>
	/// Lays out non-clone stickers left to right, each centred at newPosX plus half its width, with
	/// stickerOffsetX between them. With widths 100 and 80 and offset 10, the centres fall at 50
	/// and 150 and newPosX ends at 200. botBorder also adds the first centre, giving 250. The
	/// scroll content and its collider take that width, plus the button's width when any sticker is
	/// still locked.
	/// </summary>
	public void UpdatePositions ()
    {
		float newPosX = 0f;
        float botBorder = 0f;
        bool showBuyAllStickersButton = false;
        bool isFirst = true;
		for (int i = 0; i < scrollStickers.Count; i++)
        {
            StickerDragDropItem sticker = scrollStickers[i];
            if (!sticker.isClone)
            {
                sticker.transform.localPosition = new Vector3(newPosX + sticker.sprite.localSize.x / 2f, scrollSticker.transform.localPosition.y, 0f);
                if (!sticker.isOpen)
                {
                    showBuyAllStickersButton = true;
                }
                newPosX += sticker.sprite.localSize.x + stickerOffsetX;
                botBorder += sticker.sprite.localSize.x + stickerOffsetX;
                if (isFirst)
                {
                    botBorder += sticker.transform.localPosition.x;
                    isFirst = false;
                }
            }
        }

        scrollableContentSprite.width = Mathf.RoundToInt(botBorder + (showBuyAllStickersButton ? btnBuyAllStickers.localSize.x : 0));

        BoxCollider2D box = scrollableContentSprite.transform.GetComponent <BoxCollider2D>();
		if (box)
        {
			box.size = new Vector2 (scrollableContentSprite.width, box.size.y);
			// Offsetting by half the width makes the collider run from local x 0 to the full width
			// instead of being centred on the pivot.
			box.offset = new Vector2 (box.size.x * 0.5f, 0f);
		}

        btnBuyAllStickers.gameObject.SetActive(showBuyAllStickersButton);
        // The buy button sits just after the last sticker, whether or not it is shown.
        btnBuyAllStickers.transform.localPosition = new Vector3(newPosX + btnBuyAllStickers.localSize.x / 2f, scrollSticker.transform.localPosition.y, 0f);
    }


	public void SaveLocation ()
    {
		// The lists are rebuilt from scratch, so entry i of numStickers, posX, posY and depth all
		// describe the same placed sticker.
		saveData.numStickers = new List <int> ();
		saveData.posX = new List <float> ();
        saveData.posY = new List<float>();
        saveData.depth = new List<int>();
        for (int i = 0; i < stickers.Count; i++)
        {
			saveData.numStickers.Add (stickers[i].numSticker);
			saveData.posX.Add (stickers[i].transform.localPosition.x);
			saveData.posY.Add (stickers[i].transform.localPosition.y);
		    saveData.depth.Add(stickers[i].sprite.depth);
		}

        if (numLocation >= CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS)
        {
            // The first stored record with the same index is removed and saveData is appended,
            // which leaves one record per location. The loop breaks right after the removal, so
            // the foreach never continues over the changed list.
            foreach (CoreData.LocationData location in coreData.creativeLocationsData.photoLocations)
            {
                if (location.numLocation == numLocation - CoreData.NUM_CREATIVE_LOCATION_BACKGROUNDS)
                {
                    coreData.creativeLocationsData.photoLocations.Remove(location);
                    break;
                }
            }
            coreData.creativeLocationsData.photoLocations.Add(saveData);
        }
        else
        {
            foreach (CoreData.LocationData location in coreData.creativeLocationsData.locations)
            {
                if (location.numLocation == numLocation)
                {
                    coreData.creativeLocationsData.locations.Remove(location);
                    break;
                }
            }
            coreData.creativeLocationsData.locations.Add(saveData);
        }

		coreData.SaveCreativeLocationsData ();
	}

    void Update()
    {
        // Escape leaves the scene only when no window is open, and leaving always saves first.
        if (Input.GetKeyDown(KeyCode.Escape) && !WindowManager.Instance.activeWindow)
        {
            BackToMenu();
        }
    }

    public void BackToMenu()
    {
        SaveLocation();
        SceneFadeTransition.LoadLevel("CreativeBackSelect", true);
    }

	public void TakeScreenShot ()
    {
		TakeShot();
    }

	private void TakeShot()
    {
		// Renders the main camera once into a screen-sized render texture and copies it into a
		// readable Texture2D. The camera target and active render texture are reset only after the
		// dialog has been given the image and the numbers of the placed stickers.
		RenderTexture rt = new RenderTexture (Screen.width, Screen.height, 0);
		Camera.main.targetTexture = rt;
		Camera.main.Render ();
		RenderTexture.active = rt;
		Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
		screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenshot.Apply();

        List<int> list = stickers.Select(s => s.numSticker).ToList();

        screenshotDialog.Show(ref screenshot, list);

        RenderTexture.active = null;
		Camera.main.targetTexture = null;
		rt.Release();
		Destroy(rt);
	}


	public void BuyAllStickers ()
    {
        // Both buying all stickers and unlocking one sticker report success to the same handler,
        // which re-checks the purchase state.
        GameObject g = WindowManager.OpenWindow(WindowManager.eWindow.BUY_ALL_STICKERS, false);
        g.GetComponent<BuyAllStickersWindow>().SetCallbacks(OnSuccessPurchaseAllStickers);
	}


    public void UnlockSticker(StickerDragDropItem sticker)
    {
        GameObject g = WindowManager.OpenWindow(WindowManager.eWindow.UNLOCK_STICKER, false);
        g.GetComponent <UnlockStickerWindow>().Init(sticker, OnSuccessPurchaseAllStickers);
    }


    void OnSuccessPurchaseAllStickers(List<StoreManager.ePurchase> purchases)
    {
        GameObject g = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
        g.GetComponent<InfoWindow>().Init(InfoWindow.eType.BUY_ALL_STICKERS_SUCCESS);

        CheckAndUnlockAllStickers();
    }

    void CheckAndUnlockAllStickers()
    {
        // Stickers are unlocked only when the STICKERS purchase is recorded. Player data is saved
        // and the button hidden either way, and UpdatePositions then shows the button again if any
        // sticker is still locked.
        if (coreData.IsPurchased(StoreManager.ePurchase.STICKERS))
        {
            foreach (StickerDragDropItem sticker in scrollStickers)
            {
                sticker.Unlock();
            }
        }

        coreData.SavePlayerData();

        btnBuyAllStickers.gameObject.SetActive(false);
        UpdatePositions();
    }
	
	
	public void AddSticker (StickerDragDropItem sticker)
    {
		stickers.Add (sticker);
		// The statistics event receives the raw numLocation, so photo locations report the offset
		// index.
		GVStatistics.Instance.UseStickerEvent (sticker.numSticker, numLocation);
	}


	public bool ContainsSticker (StickerDragDropItem stickerDragDropItem)
    {
		return stickers.Contains (stickerDragDropItem);
	}

	public void RemoveSticker (StickerDragDropItem stickerDragDropItem)
    {
		stickers.Remove (stickerDragDropItem);
	}

}
