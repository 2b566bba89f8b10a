/*
 * Shows a blocking window whenever the screen is portrait or its width-to-height ratio falls
 * outside the open range between _minAspect and _maxAspect. It checks again whenever the
 * resolution changes.
 */
using UnityEngine;

public class IncorrectAspectRatio : MonoBehaviour
{

    [SerializeField]
    private GameObject _blockWindow;
    private int _cachedWidth;
    private int _cachedHeight;
    [SerializeField]
    private float _minAspect = 1.33f;
    [SerializeField]
    private float _maxAspect = 1.8f;

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        CheckAspect();
    }

    private void CheckAspect()
    {
        var aspect = (float)Screen.width / Screen.height;
        // Both bounds are exclusive: 1920x1080 gives about 1.78 and passes, while 2:1 gives 2.0
        // and is blocked.
        if (Screen.width < Screen.height || aspect <= _minAspect || aspect >= _maxAspect)
        {
            _blockWindow.SetActive(true);
        }
        else
        {
            _blockWindow.SetActive(false);
        }
        _cachedWidth = Screen.width;
        _cachedHeight = Screen.height;
    }

    private void Update()
    {
        // The ratio is recomputed only when the cached size differs.
        if (Screen.width != _cachedWidth || Screen.height != _cachedHeight)
        {
            CheckAspect();
        }
    }
}
