/*
 * Moves a panel along local X as it is dragged, at most 100 units either side of its start, while
 * Update shifts and tilts two rope sprites to follow it. DragablePanelObject passes NGUI press,
 * drag and release on to Select, Drag and Deselect. Select takes a static lock so that only one
 * panel is held at a time, and it makes the panel's Rigidbody2D kinematic until Deselect. The drag
 * sound starts once the panel is more than 10 units from where it was pressed, and Update stops it
 * after 2 seconds.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Перетаскиваемый компонент.
/// Перемещает объект по оси X.
/// </summary>
public class DragablePanel : MonoBehaviour
{
	public Transform ropeLeftTransform;
	public Transform ropeRightTransform;
	/// <summary>
	/// Captured in Start; the clamp in Drag, the rope math in Update and the spring target in
	/// OnCenter are all measured from it.
	/// </summary>
	private Vector3 startPosition;
	private Transform mTransform;

	public UICenterOnChild centerOnChild;
	public UIScrollView scrollView;
	
	private Vector3 ropeLStartPos;
	private Vector3 ropeRStartPos;
	private Vector2 ropeSize;
	/// <summary>
	/// Panel position at Select; Drag waits for 10 units of movement from it before starting the
	/// sound.
	/// </summary>
	private Vector3 selectPosition;

    public AudioManager.eSound soundDrag;
    private bool plaingSound;

    /// <summary>
    /// Set when Update stops the sound, so the next Drag restarts it at once without the 10-unit
    /// threshold.
    /// </summary>
    private bool replaySound;

    private float timeWithoutDrag;

    private IEnumerator StopSoundCoroutine;

	void Start ()
	{
		mTransform = transform;
		startPosition = mTransform.localPosition;

		ropeLStartPos = ropeLeftTransform.localPosition;
		ropeRStartPos = ropeRightTransform.localPosition;

		ropeSize = ropeLeftTransform.GetComponent<UISprite>().localSize;

		centerOnChild.onCenter += OnCenter;
	}

	/// <summary>
	/// Static, so it is shared by every panel: while one panel holds it, Select on any other
	/// returns early, and disabling any panel clears it.
	/// </summary>
	private static GameObject goSelected = null;

	private void OnDisable()
	{
		goSelected = null;
	}

    /// <summary>
    /// Обработка перетаскивания.
    /// </summary>
    public void Drag(Vector2 delta)
    {
        if(replaySound)
        {
            replaySound = false;
            plaingSound = true;
            timeWithoutDrag = 0;
            AudioManager.StopSound(soundDrag);
            AudioManager.PlaySound(soundDrag);
        }

        if(!plaingSound)
        {
            if(Mathf.Abs(selectPosition.x - mTransform.localPosition.x) > 10f)
            {
                timeWithoutDrag = 0;
                plaingSound = true;
                AudioManager.PlaySound(soundDrag);
            }
        }
		const float MAX_OFFSET_X = 100;

		// Clamps the step so the result stays within startPosition.x ± 100. Example: start 0,
		// current 80, delta 50 gives min(20, 50) = 20, then max(-180, 20) = 20, so the panel stops
		// at 100.
		float newX = Mathf.Max(startPosition.x - MAX_OFFSET_X - mTransform.localPosition.x, 
			Mathf.Min(startPosition.x + MAX_OFFSET_X - mTransform.localPosition.x, delta.x));

		mTransform.localPosition = new Vector3(mTransform.localPosition.x + newX, mTransform.localPosition.y, mTransform.localPosition.z);
	}

    /// <summary>
    /// Обработка выделения элемента (клика).
    /// </summary>
    public void Select()
	{
        if (goSelected != null) return;
        selectPosition = mTransform.localPosition;
        goSelected = this.gameObject;
        GetComponent<Rigidbody2D>().isKinematic = true;
	}

	/// <summary>
	/// Обработка deselect элемента (клика).
	/// </summary>
	public void Deselect()
	{
        if (timeWithoutDrag > 0)
        {
            AudioManager.StopSound(soundDrag);
            AudioManager.PlaySound(soundDrag);
        }

		goSelected = null;
        GetComponent<Rigidbody2D>().isKinematic = false;
    }

    private IEnumerator WaitAndStopSound(float time)
    {
        yield return new WaitForSeconds(time);
        plaingSound = false;
        if (goSelected == gameObject || goSelected == null)
        {
            AudioManager.StopSound(soundDrag);
        }
    }

	private void OnCenter(GameObject go)
	{
		if (go == gameObject)
		{
			// When the centering component picks this panel, the spring aims at the negated start
			// position, so a dragged offset does not change where the scroll view settles.
			var springPanel = scrollView.GetComponent<SpringPanel>();
			if (springPanel)
				springPanel.target = -startPosition;
		}
	}

    /// <summary>
    /// Анимация веревок.
    /// </summary>
    void Update ()
    {
        if(plaingSound)
        {
            timeWithoutDrag += Time.deltaTime;
            // Counts from when the sound started, so the sound stops 2 seconds later and
            // replaySound lets the next Drag restart it.
            if(timeWithoutDrag >= 2)
            {
                timeWithoutDrag = 0;
                plaingSound = false;
                AudioManager.StopSound(soundDrag);
            }
            if(!plaingSound)
            {
                replaySound = true;
            }
        }
		
		float angleCoef = -Mathf.Rad2Deg;
		float a = -ropeSize.y;
		float b = startPosition.x;

		// Tilt from the panel's offset against the rope height. At the start position atan2(-h, 0)
		// is -90 degrees, giving 90 + 270 = 360, which is upright.
		float angle = angleCoef * Mathf.Atan2(a, b - mTransform.localPosition.x) + 270;

		// Shifts the ropes by the negative of the panel's displacement from its start.
		ropeLeftTransform.localPosition = ropeLStartPos + startPosition - mTransform.localPosition;
		ropeRightTransform.localPosition = ropeRStartPos + startPosition - mTransform.localPosition;
		
		ropeLeftTransform.localEulerAngles = ropeRightTransform.localEulerAngles = new Vector3(0, 0, angle);
	}
}
/// <summary>
/// Данный объект отслеживает состояние выделения мыши и передает его на перетаскиваемый объект.
/// </summary>
[RequireComponent(typeof(UIEventTrigger))]
public class DragablePanelObject : MonoBehaviour
{
	public DragablePanel target;

	void Awake()
	{
		// Delegates are bound by method name, so renaming OnSelect or OnDeselect would stop press
		// and release from reaching the panel.
		GetComponent<UIEventTrigger>().onPress.Add(new EventDelegate(this, "OnSelect"));
		GetComponent<UIEventTrigger>().onRelease.Add(new EventDelegate(this, "OnDeselect"));
	}

	void OnEnable()
	{
		UIEventListener.Get(gameObject).onDrag += onDrag;
	}

	void OnDisable()
	{
		UIEventListener.Get(gameObject).onDrag -= onDrag;
	}

	private void onDrag(GameObject go, Vector2 delta)
	{
		if (target)
			target.Drag(delta);
	}

	public void OnSelect()
	{
        // Select runs only while NGUI still reports this object as pressed.
        if (UICamera.IsPressed(gameObject))
            target.Select();
	}

	public void OnDeselect()
	{
		target.Deselect();
	}
}
