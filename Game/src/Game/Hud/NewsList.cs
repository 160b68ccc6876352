/*
 * Fetches in-game news whenever the panel is enabled. The loader shows while a coroutine downloads
 * the live config. Downloaded lines go to the NewsItem, and the NewsItem being active afterwards
 * counts as success. Failure and a missing page both hide the loader and show the error object.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Hud.Score;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    public class NewsList : MonoBehaviour
    {
        public GameObject NewsLoader;
        public GameObject CantLoadNews;
        public GameObject NewsHeader;
        public NewsItem NewsItem;

        private void OnEnable()
        {
            CantLoadNews.SetActive(false);
            // The item is hidden first so that the activeSelf check in ProcessLines reflects only
            // what this download's SetItem did.
            NewsItem.gameObject.SetActive(false);
            NewsLoader.SetActive(true);
            StartCoroutine(DownloadNews());
        }

        public void Tutorials()
        {
            Application.OpenURL("https://tutorials.example/RailRouteGameTutorials");
        }

        private IEnumerator DownloadNews()
        {
            // The three callbacks receive the downloaded lines, an error message, and the
            // not-found case, in that order.
            yield return NetworkingUtils.DownloadLiveConfig("https://game-site.example/ingame-news/", ProcessLines, 
                DisplayError, () => DisplayError("News not found"));
        }
        
        private void ProcessLines(IList<string> relevantLines)
        {
            NewsItem.SetItem(relevantLines);
            if (NewsItem.gameObject.activeSelf)
            {
                NewsLoader.SetActive(false);
            }
            else 
                DisplayError("Malformed news");
        }

        private void DisplayError(string error)
        {
            Debug.Log(error);
            NewsLoader.SetActive(false);
            CantLoadNews.SetActive(true);
        }

    }
}
