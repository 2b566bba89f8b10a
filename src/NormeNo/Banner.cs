/*
 * Runs one banner from show to close. Show hooks the view's click and close events and the
 * optional parental control's AgeConfirmed. It then loads the cached picture through a file URL
 * and sends a show-tracking request before displaying. A tap either goes through the parental gate
 * or opens the destination directly. Opening sends click tracking, opens the URL, raises
 * PageOpened and then closes. Coroutines run on NormeNoMain.Instance, which must exist before Show
 * or a click.
 */
using System;
using System.Collections;
using UnityEngine;

namespace NormeNo
{
    internal class Banner
    {
        public event Action InternetNotReachable;
        public event Action Closed;
        public event Action PageOpened;
        public string Id
        {
            get
            {
                return _bannerInfo.Id;
            }
        }

        #region Privates

        private readonly BannerInfo _bannerInfo;

        private GameObject _bannerInstance;

        private IParentalControl _parentalControl;

        #endregion

        #region Public

        public Banner(BannerInfo bannerInfo)
        {
            _bannerInfo = bannerInfo;
        }

        /// <summary>
        /// True when PictureCache resolves the banner's filename to a local path.
        /// </summary>
        public bool IsPictureInCache()
        {
            return PictureCache.GetPathByFilename(_bannerInfo.Filename) != null;
        }

        /// <summary>
        /// Throws when bannerInstance has no IBannerView in its children;
        /// NormeNoMain.ShowBannerIfPossible catches this and cleans up its side.
        /// </summary>
        public void Show(IParentalControl parentalControl, GameObject bannerInstance)
        {
            _parentalControl = parentalControl;
            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed += OpenDestPage;
            }
        
            var bannerView = bannerInstance.GetComponentInChildren<IBannerView>();
            if (bannerView == null)
            {
                throw new Exception("Can't find BannerView component");
            }

            _bannerInstance = bannerInstance;

            bannerView.BannerClicked += Tap;
            bannerView.CloseClicked += CloseClicked;

            NormeNoMain.Instance.StartCoroutine(LoadPictureAndShow(bannerView));
        }

        /// <summary>
        /// Without network the banner only raises InternetNotReachable and stays open. With a
        /// parental control, the page opens later through its AgeConfirmed event.
        /// </summary>
        public void Tap()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                DispatchEvent(InternetNotReachable);
                return;
            }

            if (_parentalControl != null)
            {
                _parentalControl.ShowParentalControl();
            }
            else
            {
                OpenDestPage();
            }
        }

        /// <summary>
        /// A second call returns early because _bannerInstance is cleared below. Handlers are
        /// removed before Hide so the view cannot call back into this banner.
        /// </summary>
        public void Close()
        {
            if (_bannerInstance == null)
            {
                return;
            }

            var view = _bannerInstance.GetComponentInChildren<IBannerView>();
            if (view != null)
            {
                view.BannerClicked -= Tap;
                view.CloseClicked -= CloseClicked;
            }

            if (_parentalControl != null)
            {
                _parentalControl.AgeConfirmed -= OpenDestPage;
            }

            _bannerInstance.GetComponentInChildren<IBannerView>().Hide();

            _bannerInstance = null;

            DispatchEvent(Closed);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// If the picture fails to load, a warning is logged, nothing is shown and no show tracking
        /// is sent.
        /// </summary>
        private IEnumerator LoadPictureAndShow(IBannerView view)
        {
            var pictureUrl = "file://" + PictureCache.GetPathByFilename(_bannerInfo.Filename);
            var wwwPic = new WWW(pictureUrl);
            yield return wwwPic;
            if (!string.IsNullOrEmpty(wwwPic.error))
            {
                Debug.LogWarning("Can't download picture: " + wwwPic.error);
                yield break;
            }

            SendShowStatistics();

            view.Show(wwwPic.texture);
        }

        /// <summary>
        /// Close runs last, so PageOpened is raised before Closed.
        /// </summary>
        private void OpenDestPage()
        {
            SendClickStatistics();
            Application.OpenURL(_bannerInfo.Curl);
            DispatchEvent(PageOpened);
            Close();
        }


        #endregion

        private void SendClickStatistics()
        {
            NormeNoMain.Instance.StartCoroutine(SendStatisticsCoroutine(_bannerInfo.Turl));
        }

        private void SendShowStatistics()
        {
            NormeNoMain.Instance.StartCoroutine(SendStatisticsCoroutine(_bannerInfo.Surl));
        }

        /// <summary>
        /// Sends the request and only logs an error; the outcome does not affect the banner.
        /// </summary>
        private IEnumerator SendStatisticsCoroutine(string trackingUrl)
        {
            var www = new WWW(trackingUrl);
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("Error sending tracking request: " + www.error);
            }
        }

        private void CloseClicked()
        {
            Close();
        }

        /// <summary>
        /// An event with no subscribers is null, hence the check.
        /// </summary>
        private void DispatchEvent(Action evt)
        {
            if (evt != null)
            {
                evt();
            }
        }
    }
}
