/*
 * Wraps one carousel item: it exposes the panel width and location number, shows a background
 * texture with an aspect-ratio rule, and sets the panel's draw depth.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class BackScrollElement : MonoBehaviour {
    [SerializeField]
    private UITexture _uiTexture;
    [SerializeField]
    private int _locationNumber;

    private UIPanel _panel;

    public int LocationNumber
    {
        get { return _locationNumber; }
    }

    public int Width
    {
        // _panel is assigned in Awake, so Width can only be read after this component has awoken.
        get { return (int)_panel.width; }
    }

    void Awake()
    {
        _panel = GetComponent<UIPanel>();
    }

    public void SetTexture(Texture2D texture)
    {
        if (_uiTexture)
        {
            _uiTexture.mainTexture = texture;
            float rate = (float)texture.width / texture.height;
            // Images narrower than 3:2 keep their aspect from width, wider ones from height. For
            // example, 1024x768 gives 1.33, so BasedOnWidth.
            if (rate < 1.5f)
                _uiTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            else
                _uiTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            _uiTexture.aspectRatio = rate;
        }
    }

    public void SetDepth(int depth)
    {
        if (_panel)
            _panel.depth = depth;
    }

}
