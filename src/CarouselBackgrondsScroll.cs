/*
 * Drives a horizontal background-selection carousel. Start marks the creative-location mini-game
 * active, shows the photo button only when a camera exists, and sets up the elements, loading a
 * saved photo into an extra element. Each frame, Update scales every active element by its
 * distance from the view centre, gives the nearly full-size one its collider and top depth, and
 * plays a drag sound when that centred index changes. Choosing an element stores its index and
 * loads the location scene. Photos go through PhotoManager and PhotoDialog, and SavePhoto keeps a
 * single photo location and recentres on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class CarouselBackgrondsScroll : MonoBehaviour {

    /// <summary>
    /// Depth of the centred element. Every other element gets this value minus its index distance
    /// from the centre.
    /// </summary>
    private const int MaxItemDepth = 10;

	[SerializeField]
	private UIScrollView _scrollView;
	[SerializeField]
	private List<BackScrollElement> _scrollElements;
	[SerializeField]
	private UIGrid _grid;
    [SerializeField]
    private GameObject _btnPhoto;
    [SerializeField]
    private PhotoManager _photoManager;
    [SerializeField]
    private BackScrollElement _photoScrollElement;
    [SerializeField]
    private PhotoDialog _photoDialog;
    [SerializeField]
    private List<BackScrollElement> _hideIfNotBought;

	/// <summary>
	/// Falloff unit for scaling in Update. Every element is measured against this one width.
	/// </summary>
	private int _elementWidth;
    /// <summary>
    /// Index of the element last seen at full size. Update compares against it to detect a change.
    /// </summary>
    private int _numPrevActiveBack;
    /// <summary>
    /// Subscription for a running capture. While it is non-null, TakePhoto does nothing and Escape
    /// calls CancelCamera.
    /// </summary>
    private IDisposable _takingPhoto;

	private CoreData CoreData
	{
		get { return CoreData.Instance; }
	}

	private void InitScrollElements()
	{
		_numPrevActiveBack = CoreData.nActiveLevel;
		// First() needs at least one element in _scrollElements.
		_elementWidth = _scrollElements.First().Width;
        bool isBought = CoreData.IsPurchased(StoreManager.ePurchase.BACKS_PACK1);
        // Hidden elements stay in _scrollElements, and Update skips them because they are
        // inactive.
        foreach (var element in _hideIfNotBought)
        {
            element.gameObject.SetActive(isBought);
        }

        // The photo arrives asynchronously. The callback appends the photo element, creates a
        // photo location with numLocation 0 if none exists, saves, and lays out the grid again.
        _photoManager.LoadPhoto()
            .Subscribe(x => 
            {
                AddPhotoScrollElement(x);
                if (CoreData.creativeLocationsData.photoLocations.Count < 1)
                {
                    CoreData.LocationData locationData = new CoreData.LocationData
                    {
                        numLocation = 0
                    };
                    CoreData.creativeLocationsData.photoLocations.Add(locationData);
                }
                CoreData.SaveCreativeLocationsData();
                _grid.Reposition();
            },
            error => 
            {
                Debug.LogWarningFormat("Error while loading: {0}", error.Message);
            });

        // Layout and centring run right away without waiting for the photo. The photo callback
        // repositions the grid again later.
        _grid.Reposition();
		CenterOnCurrentLocation();
	}

	private void Start () 
	{
		CoreData.activeMiniGame = CoreData.eMiniGame.CREATIVE_LOCATION;
        _btnPhoto.SetActive(_photoManager.CameraCount() > 0);
		InitScrollElements();
	}

	private void CenterOnCurrentLocation()
	{
		int numActiveBack = CoreData.nActiveLevel;
		// Indices outside the list, such as -1, leave the position unchanged.
		if (numActiveBack >= 0 && numActiveBack < _scrollElements.Count) 
		{
			Transform _selectedBackgroundElement = _scrollElements[numActiveBack].transform;
			// Moving the grid's parent by the element's negative x brings that element to the
			// origin. For example, an element at x=600 puts the parent at -600.
			_grid.transform.parent.localPosition = new Vector3(-_selectedBackgroundElement.localPosition.x, 0, 0);
		}
	}

    private void Update () 
    {
		int numActiveBack = _numPrevActiveBack;
        for (int i = 0; i < _scrollElements.Count; i++)
        {
            BackScrollElement element = _scrollElements[i];
			if (!element.gameObject.activeSelf)
				continue;

			// The sum of the three local x values is the element's offset from the centre. Scale
			// falls linearly from 1 to 0 over two element widths, and Lerp clamps beyond that. For
			// example, with width 400 and offset 200, scl = 1 - 200/800 = 0.75.
			float scl = Mathf.Lerp(
				1.0f, 
				0.0f, 
				Mathf.Abs(element.transform.localPosition.x + _scrollView.transform.localPosition.x + transform.localPosition.x) / (_elementWidth * 2.0f));			
			// Elements more than 1.5 widths from the centre drop straight to zero scale.
			if (scl < 0.25f)
				scl = 0;
			element.transform.localScale = new Vector3(scl, scl, scl);

			if (element.gameObject.activeSelf)
			{
				// Only scale above 0.98 counts as centred, which means an offset under 0.04
				// widths. If no element qualifies, the previous index is kept.
				if (element.transform.localScale.x > 0.98f)
				{
					numActiveBack = i;
					element.GetComponent<BoxCollider2D>().enabled = true;
                    element.SetDepth(MaxItemDepth);
				}
				else
					element.GetComponent<BoxCollider2D>().enabled = false;				
			}
			else
				element.GetComponent<BoxCollider2D>().enabled = false;
        }

        for (int i = 0; i < _scrollElements.Count; i++) 
        {
            // Depth drops by one per step away from the centred index. For example, with centre 2,
            // element 0 gets 8 and element 5 gets 7.
            int depth = Mathf.Abs(numActiveBack - i);
            BackScrollElement backgroundElement = _scrollElements[i];
            backgroundElement.SetDepth(MaxItemDepth - depth);
        }

		if (numActiveBack != _numPrevActiveBack)
		{
			_numPrevActiveBack = numActiveBack;
			// Stopping first restarts the sound instead of layering a second copy.
			AudioManager.StopSound(AudioManager.eSound.MENU_LEVEL_SELECT_SCROLL_DRAG);
			AudioManager.PlaySound(AudioManager.eSound.MENU_LEVEL_SELECT_SCROLL_DRAG);
		}

		// Escape is ignored while a window is open. Otherwise it cancels a running capture first,
		// then closes the photo dialog, and only then leaves the scene.
		if (Input.GetKeyDown(KeyCode.Escape) && !WindowManager.Instance.activeWindow)
		{
            if (_takingPhoto != null)
            {
                CancelCamera();
            }
            else if (_photoDialog.gameObject.activeInHierarchy)
            {
                _photoDialog.OnCancel();
            }
            else
			    Back();
		}
	}

    public void CancelCamera()
    {
        // Disposing ends the capture subscription, and its Finally sets _takingPhoto back to null.
        if (_takingPhoto != null)
            _takingPhoto.Dispose();
    }

	public void Back()
	{
		SceneFadeTransition.LoadLevel(CoreData.SceneNameForMiniGame(CoreData.eMiniGame.MAIN_MENU));
		GVStatistics.Instance.ExitFromCreativeLocationEvent();
	}

	public void PlayClick()
	{
		AudioManager.PlaySound(AudioManager.eSound.MENU_ICON_CLICK, -1);
		// Disabling the scroll view stops dragging while the coroutine picks the centred element.
		_scrollView.enabled = false;
		StartCoroutine(WaitAndLoadCreativeLocation());
	}

    public void OpenShop()
    {
        GameObject window = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL);
        // The shop loads only when the parental check succeeds. A failed check shows a
        // wrong-number info window.
        window.GetComponent<ParentControlWindow>().SetCallbacks(OnParentControlSuccess, OnParentControlFailed);
    }

    private void OnParentControlSuccess()
    {
        SceneFadeTransition.LoadLevel("Shop");
    }

    private void OnParentControlFailed()
    {
        GameObject window = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
        window.GetComponent<InfoWindow>().Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);
    }

    public void OpenOptions()
    {
        WindowManager.OpenWindow(WindowManager.eWindow.OPTIONS);
        GVStatistics.Instance.OpenSettingsEvent();
    }


    public void LocationClick(int numActiveBack) 
    {
        LoadLevel(numActiveBack);
    }

    private IEnumerator WaitAndLoadCreativeLocation()
    {
        SpringPanel sp = _scrollView.GetComponent<SpringPanel>();
        // Waits for any SpringPanel easing to finish so that element scales have settled.
        while (sp != null && sp.enabled)
        {
            yield return null;
        }

        // Falls back to index 0 when no active element is above 0.98. If several are, the last one
        // wins.
        int numActiveBack = 0;
        for (int i = 0; i < _scrollElements.Count; i++)
        {
            BackScrollElement scrollElemet = _scrollElements[i];
            if (scrollElemet.gameObject.activeSelf)
            {
                if (scrollElemet.transform.localScale.x > 0.98f)
                {
                    numActiveBack = i;
                }
            }    
        }

        LoadLevel(numActiveBack);
    }

    private void LoadLevel(int numActiveBack)
    {
        // Stores the index before logging the event and loading the location scene, so the loaded
        // scene can read the selection.
        CoreData.SetNumActiveLevel(numActiveBack);
        GVStatistics.Instance.OpenCreativeLocationEvent(numActiveBack);
        SceneFadeTransition.LoadLevel(CoreData.SceneNameForMiniGame(CoreData.eMiniGame.CREATIVE_LOCATION));
    }

    public void SavePhoto(Texture2D texture)
    {
        Debug.Log("SavePhoto");
        // Only one photo location is kept: the first entry is created or overwritten with
        // numLocation 0.
        CoreData.LocationData locationData = new CoreData.LocationData
        {
            numLocation = 0
        };
        if (CoreData.creativeLocationsData.photoLocations.Count < 1)
        {
            CoreData.creativeLocationsData.photoLocations.Add(locationData);
        }
        else
        {
            CoreData.creativeLocationsData.photoLocations[0] = locationData;
        }
        CoreData.SaveCreativeLocationsData();

        AddPhotoScrollElement(texture);
        _grid.Reposition();
        // Centres on the photo element with the same negative-offset rule as
        // CenterOnCurrentLocation.
        _grid.transform.parent.localPosition = new Vector3(-_photoScrollElement.transform.localPosition.x, 0, 0);
    }

    public void DeletePhoto()
    {
        _photoManager.DeletePhoto();
    }

    public void TakePhoto()
    {
        if (_takingPhoto != null)
            return;

        // Finally clears _takingPhoto when the capture ends or is disposed. A CameraException
        // supplies its own info-window type, and any other error shows PHOTO_ERROR.
        _takingPhoto = _photoManager.TakePhoto()
            .Finally(() => _takingPhoto = null)
            .Subscribe(x =>
            {
                _photoDialog.Show(x, this);
            },
            error => 
            {
                GameObject window = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
                InfoWindow.eType error_type = InfoWindow.eType.PHOTO_ERROR;
                if (error is CameraException)
                {
                    error_type = ((CameraException)error).Error;
                }
                window.GetComponent<InfoWindow>().Init(error_type);
            });
    }

    private void AddPhotoScrollElement(Texture2D texture)
    {
        _photoScrollElement.gameObject.SetActive(true);
        if (texture != null)
        {
            _photoScrollElement.SetTexture(texture);
        }
        // Replaces the last character of the object name with 0, so a name ending in 7 ends in 0
        // instead.
        _photoScrollElement.name = _photoScrollElement.name.Substring(0, _photoScrollElement.name.Length - 1) + 0;
        // The Contains check stops repeated loads or saves from adding the photo element twice.
        if (!_scrollElements.Contains(_photoScrollElement))
        {
            _scrollElements.Add(_photoScrollElement);
        }
    }
}
