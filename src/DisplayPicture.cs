using System.IO;
using Welsano.Helpers;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One picture of the memories gallery ("Picture" prefab). A locked picture shows the lock and
/// no image until it is unlocked in a chapter.
/// </summary>
public class DisplayPicture : MonoBehaviour
{
    public Image imgPicture;
    public AspectRatioFitter aspectRatio;
    public Text txtName;
    public GameObject imgLock;

    string imageUrl;

    public void DisplayPictureData(PicturePageResponse.Items item)
    {
        txtName.text = item.name;
        imgLock.SetActive(!item.unlocked);

        imgPicture.sprite = null;
        imgPicture.enabled = false;
        imageUrl = item.image;

        if (!item.unlocked || string.IsNullOrEmpty(imageUrl))
            return;

        string key = PictureKey(imageUrl);
        string requestedUrl = imageUrl;
        AssetCache.Instance.EnqueueOneResAndWait(key, imageUrl, (success) =>
        {
            // The tile may have been removed or given another picture in the meantime.
            if (this == null || requestedUrl != imageUrl)
                return;

            if (!success)
            {
                Debug.Log("DisplayPicture: could not load " + requestedUrl);
                return;
            }

            imgPicture.sprite = AssetCache.Instance.LoadSprite(key);
            imgPicture.enabled = imgPicture.sprite != null;
            if (imgPicture.sprite != null)
            {
                aspectRatio.aspectRatio = (float)imgPicture.sprite.texture.width / imgPicture.sprite.texture.height;
            }
        }, false, key);
    }

    /// <summary>
    /// Cache key and local file name: a prefix keeps gallery files apart from other downloads.
    /// </summary>
    static string PictureKey(string url)
    {
        return "picture_" + Path.GetFileName(url);
    }
}
