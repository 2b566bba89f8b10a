/*
 * Previews a captured photo scaled to fit the dialog's original texture area. OK stores it as the
 * single saved photo and hands it to the carousel, while Cancel destroys it.
 */
using UnityEngine;


public class PhotoDialog : MonoBehaviour
{
    public UITexture uiTexture;

    private CarouselBackgrondsScroll scrollElements;

    // The widget's size before the first photo; every photo is fitted into it.
    private int maxWidth;
    private int maxHeight;

    public void Show(Texture2D texture, CarouselBackgrondsScroll scroll)
    {
        scrollElements = scroll;

        uiTexture.mainTexture = texture;

        if (maxWidth == 0)
        {
            maxWidth = uiTexture.width;
            maxHeight = uiTexture.height;
        }

        // The larger of the two ratios fits the photo inside the box with its aspect kept; a
        // 1600x900 photo in an 800x600 box gives divider 2 and shows at 800x450. Smaller photos
        // get a divider below 1 and are scaled up.
        float divider = Mathf.Max((float) texture.width  / maxWidth,
                                  (float) texture.height / maxHeight);
        uiTexture.width  = Mathf.RoundToInt(texture.width / divider);
        uiTexture.height = Mathf.RoundToInt(texture.height / divider);
        
        gameObject.SetActive(true);
    }


    public void OnCancel()
    {
        gameObject.SetActive(false);

        // Cancel destroys the texture it was given, then forces collection and unloads unused
        // assets.
        Object.Destroy(uiTexture.mainTexture);
        uiTexture.mainTexture = null;
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }


    public void OnOK()
    {
        
        // The carousel's DeletePhoto runs before the new PNG is written to PhotoName's path.
        scrollElements.DeletePhoto();
        #region Save
        Texture2D tex = uiTexture.mainTexture as Texture2D;
        byte[] bytes = tex.EncodeToPNG();
        string pngPath = PhotoManager.PhotoName();
        System.IO.File.WriteAllBytes(pngPath, bytes);
        #endregion

        scrollElements.SavePhoto(tex);
        
        gameObject.SetActive(false);

        // The texture is only unassigned here, not destroyed, because it was passed on to
        // SavePhoto.
        uiTexture.mainTexture = null;
    }

}
