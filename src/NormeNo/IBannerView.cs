using System;
using UnityEngine;

namespace NormeNo
{
    /// <summary>
    /// Shows a banner picture and reports clicks on it and on its close button.
    /// </summary>
    public interface IBannerView
    {
        event Action BannerClicked;
        event Action CloseClicked;

        void Show(Texture2D texture);
        void Hide();
    }
}
