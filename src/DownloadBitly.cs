/*
 * Drives a download button. It shows the publisher name, then, if the network is reachable,
 * fetches an image from Image and then link text from Link. A successfully downloaded image
 * becomes the button sprite, hides the name text and activates the light object. ButtonClick opens
 * whichever link is current, which is a store search for the publisher unless the downloaded link
 * text replaced it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DownloadBitly : MonoBehaviour
{
    public string Image = string.Empty;
    public string Link = string.Empty;
    public string publisherName;

    private Texture2D downloadedImage;
    private string downloadedLink;

    private GameObject ImageLight;
    private Image DownloadButtonImage;
    private GameObject DownloadButton;
    private Text publisherText;

    /// <summary>
    /// A failed lookup, such as a missing Download_Button, is caught and ignored, so that reference
    /// and every later one in the block stay null.
    /// </summary>
    void Awake()
    {
        try
        {
            ImageLight = GameObject.Find("Download_Light_Animation");
            DownloadButton = GameObject.Find("Download_Button");
            DownloadButtonImage = DownloadButton.gameObject.GetComponent<Image>();
            publisherText = GameObject.Find("Download_Button_Publisher_Text").gameObject.GetComponent<Text>();
        }
        catch (System.Exception)
        {
        }
    }

    IEnumerator Start()
    {
        if (publisherText)
            publisherText.text = publisherName.ToString();
        // This default target stays in place when the network is unreachable or the link download
        // reports an error.
        downloadedLink = "market://search?q=pub:" + publisherName;

        // Downloads run one after another. A download that fails is not used; the text returned
        // from Link replaces the click target.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            WWW www = new WWW(Image);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
                downloadedImage = www.texture;
            www.Dispose();

            WWW wwwLink = new WWW(Link);
            yield return wwwLink;
            if (string.IsNullOrEmpty(wwwLink.error))
                downloadedLink = wwwLink.text;
            wwwLink.Dispose();

            if (downloadedImage != null && downloadedLink != null)
            {
                // The sprite covers the whole texture, with its pivot at the center.
                DownloadButtonImage.sprite = Sprite.Create(downloadedImage, new Rect(0, 0, downloadedImage.width, downloadedImage.height), new Vector2(0.5f, 0.5f));
                if (publisherText)
                    publisherText.enabled = false;
                ImageLight.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Logs and opens the current link, which is the default store search until a successful link
    /// download replaces it.
    /// </summary>
    public void ButtonClick()
    {
        Debug.Log(downloadedLink);
        Application.OpenURL(downloadedLink);
    }
}
