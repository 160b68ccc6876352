/*
 * Shows one news entry built from text lines: a title, a link opened on click, and an image
 * downloaded in a coroutine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Game.Hud.Score
{
public class NewsItem : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI newsTitle;
    [SerializeField] private ImageView newsImage;

    private string link;
    
    public void SetItem(IList<string> dataLines)
    {
        // Needs at least three lines, in the order title, link, image URL. Extra lines are
        // ignored; fewer are logged without activating the item.
        if (dataLines.Count < 3)
        {
            Debug.Log($"Invalid news item {string.Join("\n", dataLines)}");
            return;
        }
        gameObject.SetActive(true);
        
        newsTitle.text = dataLines[0];
        link = dataLines[1];
        StartCoroutine(SetImage(dataLines[2]));
    }
    

    private System.Collections.IEnumerator SetImage(string imageUrl)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return request.SendWebRequest();

        // On a connection or protocol error the image is hidden; otherwise the downloaded texture
        // replaces it and the image is shown.
        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log($"Error loading news image" + request.error);
            newsImage.gameObject.SetActive(false);
            yield break;
        }
        
        newsImage.Image.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
        newsImage.Refresh();
        
        newsImage.gameObject.SetActive(true);
    }

    public void OnClick()
    {
        Application.OpenURL(link);
    }
}
}
