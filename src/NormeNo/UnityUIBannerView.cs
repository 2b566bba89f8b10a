/*
 * Unity UI version of the banner view. Show places this object under a canvas, shows the given
 * texture, and wires the banner and close buttons to BannerClicked and CloseClicked. Hide destroys
 * the object, and OnDestroy then removes the listeners Show added.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NormeNo
{
    public class UnityUIBannerView : MonoBehaviour, IBannerView
    {
        [SerializeField]
        private GameObject _banner;

        [SerializeField]
        private Button _closeButton;

        private Texture2D Picture { get; set; }

        public event Action BannerClicked;
        public event Action CloseClicked;

        public void Show(Texture2D texture)
        {
            // A missing texture or serialized reference logs an error and returns, so the view is
            // not shown and no listeners are wired.
            if (texture == null)
            {
                Debug.LogError("Picture not set!");
                return;
            }
            if (_banner == null)
            {
                Debug.LogError("Background reference not set!");
                return;
            }
            if (_closeButton == null)
            {
                Debug.LogError("CloseButton reference not set!");
                return;
            }
            Picture = texture;
            var canvas = GetCanvas();
            // Keeping local layout values (false) and then zeroing the position centres the view
            // under whichever Canvas FindObjectOfType returns.
            transform.SetParent(canvas.transform, false);
            transform.localPosition = Vector3.zero;
            _closeButton.onClick.AddListener(OnCloseButtonClicked);
            var rawImage = _banner.GetComponentInChildren<RawImage>();
            rawImage.texture = Picture;
            var bannerButton = _banner.GetComponentInChildren<Button>();
            bannerButton.onClick.AddListener(OnBannerClicked);
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        public void Update()
        {
            // Escape raises CloseClicked as the close button does, even before Show, because
            // Update runs whenever the component is active and enabled.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnCloseButtonClicked();
            }
        }

        public void OnDestroy()
        {
            if (_closeButton != null)
                _closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            if (_banner != null)
            {
                var bannerButton = _banner.GetComponentInChildren<Button>();
                if (bannerButton != null) bannerButton.onClick.RemoveListener(OnBannerClicked);
            }
        }

        private Canvas GetCanvas()
        {
            return FindObjectOfType<Canvas>();
        }

        private void OnCloseButtonClicked()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot make it null.
            var handler = CloseClicked;
            if (handler != null) handler();
        }

        private void OnBannerClicked()
        {
            var handler = BannerClicked;
            if (handler != null) handler();
        }
    }
}
