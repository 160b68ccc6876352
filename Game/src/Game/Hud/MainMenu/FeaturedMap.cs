using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.LevelStorage;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

namespace Game.Hud.MainMenu
{
    public class FeaturedMap : AbstractUiView
    {
        [SerializeField] private MapItemFeatured featuredMapItem = null!;
        [SerializeField] private CanvasGroup featuredMapItemGroup = null!;
        [SerializeField] private GameObject loadingIcon = null!;
        /// <summary>
        /// Set only after ProcessLines has filled the item; Awake checks it so an already-filled
        /// view does not reset its alpha or download again.
        /// </summary>
        private bool itemLoaded;

        protected override void Awake()
        {
            base.Awake();
            if (itemLoaded) return;
            // The item stays invisible and the spinner stays visible until ProcessLines fades the
            // item in, or a failure path hides the whole view.
            featuredMapItemGroup.alpha = 0;
            loadingIcon.SetActive(true);

            StartCoroutine(Download());
        }

        private IEnumerator Download()
        {
            // ProcessLines receives the config lines, OnError receives any error text, and Hide is
            // passed as a further callback.
            var source = NetworkingUtils.DownloadLiveConfig("https://maps.example/featured-map/", ProcessLines, OnError, Hide);
            yield return source;
        }

        private void ProcessLines(IList<string> relevantLines)
        {
            
            if (!ShallDisplayNow(relevantLines))
            {
                Hide();
                return;
            }
            
            // Indexes 3 and 4 are read below, so an entry with fewer than five lines cannot be
            // shown.
            if (relevantLines.Count < 5)
            {
                Debug.LogWarning("Invalid contest " + string.Join("\n", relevantLines));
                Hide();
                return;
            }

            // Turns the &quot; entities back into quotes and adds a trailing newline before
            // decoding.
            var levelDefinition = Codec.ExtractLevelDefinition(relevantLines[4].Replace("&quot;","\"") + "\n");
            featuredMapItem.SetItem(levelDefinition, false);
            // The screenshot loads on its own coroutine, so the item is shown with its definition
            // before the image arrives.
            StartCoroutine(SetImage(relevantLines[3]));
            itemLoaded = true;
            featuredMapItemGroup.DOFade(1, 0.5f).Play();
            loadingIcon.SetActive(false);
        }

        /// <summary>
        /// Both bounds are inclusive: with a start of 10:00 and an end of 12:00, both exactly 10:00
        /// and exactly 12:00 return true. Local time from DateTime.Now is compared with whatever
        /// DateTime.Parse yields from the text.
        /// </summary>
        private bool ShallDisplayNow(IList<string> relevantLines)
        {
            DateTime displayAfter;
            DateTime displayBefore;
            
            
            try
            {
                displayAfter =  DateTime.Parse(relevantLines[1]);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing displayAfter {relevantLines[1]}, cause: {e}");
                return false;
            }

            try
            {
                displayBefore =  DateTime.Parse(relevantLines[2]);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error parsing displayBefore {relevantLines[2]}, cause: {e}");
                return false;
            }

            var now = DateTime.Now;
            if (displayAfter > now)
            {
                return false;
            }
            if (now > displayBefore)
            {
                return false;
            }
            
            return true;
        }

        private IEnumerator SetImage(string imageUrl)
        {
            var request = UnityWebRequestTexture.GetTexture(imageUrl);
            yield return request.SendWebRequest();
            // Only connection and protocol errors stop here; any other result goes on to read the
            // downloaded texture.
            if (request.result is UnityWebRequest.Result.ConnectionError or UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error loading contest level image" + request.error);
                yield break;
            }

            featuredMapItem.SetCustomScreenshot(((DownloadHandlerTexture) request.downloadHandler).texture);
        }
        

        /// <summary>
        /// Download errors are logged as warnings and the featured slot is hidden.
        /// </summary>
        private void OnError(string error)
        {
            Debug.LogWarning(error);
            Hide();
        }
    }
}
