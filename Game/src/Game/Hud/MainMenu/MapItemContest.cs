/*
 * Shows a downloaded contest as a map entry in the main menu, or hides the entry when the contest
 * is not current, does not fit or fails to load. Awake starts the live-config download.
 * ProcessLines gets the config lines, moves the entry to the top and checks the time window with
 * ShallDisplayNow. SetItem then reads the lines by index: 0 is the title, 1 and 2 are the start
 * and end times, 3 is the image URL, 4 is the encoded level and 5 is an optional seed.
 * PlayNewClicked and DetailsClicked pass on the startSettings built in SetItem, so they rely on
 * SetItem having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMOD.Studio;
using Game.Level;
using Game.LevelStorage;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hud.MainMenu
{
    public class MapItemContest : MapItemBase<LevelDefinition>
    {
        [Header("Contest - UI Elements")]
        [SerializeField]
        private TextMeshProUGUI endDate;
        [SerializeField]
        private TextMeshProUGUI contestTitle;
        [SerializeField]
        private Tooltip contestDurationTooltip;
        [SerializeField]
        private MapList encompassingMapList;
        [Space]
        [SerializeField]
        private CachedLocalizedString lsContestDuration;

        private MapStartSettings startSettings;

        protected override void Awake()
        {
            base.Awake();
            // The download runs as a coroutine, so the entry keeps its prefab state until one of
            // the callbacks fires.
            StartCoroutine(Download());
        }

        private IEnumerator Download()
        {
            // ProcessLines receives the config lines on success, and OnError logs the message and
            // hides the entry; Hide is handed over as a further callback.
            yield return NetworkingUtils.DownloadLiveConfig("https://contest-host.example/ingame-contest/", ProcessLines, OnError, Hide);
        }

        private void ProcessLines(IList<string> relevantLines)
        {
            // The entry is moved to the top of its parent before the time check, so even an entry
            // that ends up hidden is reordered.
            transform.SetAsFirstSibling();
            
            if (!ShallDisplayNow(relevantLines))
            {
                Hide();
                return;
            }
            
            SetItem(relevantLines);
        }

        /// <summary>
        /// Returns true only when displayAfter &lt;= now &lt;= displayBefore, with both ends
        /// inclusive; a start of 10:00 and an end of 12:00 still show the entry at 12:00 and hide
        /// it at 12:01. A parse failure is logged and counts as not showing.
        /// </summary>
        private bool ShallDisplayNow(IList<string> relevantLines)
        {
            DateTime displayAfter;
            DateTime displayBefore;

            try
            {
                displayAfter = DateTime.Parse(relevantLines[1]);
            } catch (Exception e) {
                Debug.LogError($"Error parsing displayAfter {relevantLines[1]}, cause: {e}");
                return false;
            }
            
            try
            {
                displayBefore = DateTime.Parse(relevantLines[2]);
            } catch (Exception e) {
                Debug.LogError($"Error parsing displayBefore {relevantLines[2]}, cause: {e}");
                return false;
            }

            // DateTime.Parse converts strings that carry a zone offset to local time, and DateTime
            // comparison looks only at ticks, so the window is checked against the local clock.
            DateTime now = DateTime.Now;
            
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
            UnityWebRequest request = UnityWebRequestTexture.GetTexture(imageUrl);
            
            yield return request.SendWebRequest();
            
            if (request.result is UnityWebRequest.Result.ProtocolError or UnityWebRequest.Result.ConnectionError)
            {
                Debug.Log("Error loading contest level image" + request.error);
                yield break;
            }

            // The cast holds because UnityWebRequestTexture.GetTexture attaches a
            // DownloadHandlerTexture.
            mapScreenshot.Image.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;
            
            mapScreenshot.Refresh();
        }

        private void OnError(string error)
        {
            Debug.LogWarning(error);
            Hide();
        }

        /// <summary>
        /// Needs at least five lines (indexes 0 to 4); with fewer, the entry is logged as invalid
        /// and hidden.
        /// </summary>
        private void SetItem(IList<string> dataLines)
        {
            if (dataLines.Count < 5)
            {
                Debug.LogWarning("Invalid contest " + string.Join("\n", dataLines));
                Hide();
                return;
            }

            string base64CodedLevel = dataLines[4];

            // Turns the HTML entity &quot; back into a literal double quote and appends a newline,
            // so the codec gets the text in that form.
            base64CodedLevel = base64CodedLevel.Replace("&quot;", "\"") + "\n";
            
            // Item is assigned before the category check below, so a hidden entry still holds the
            // decoded level.
            Item = Codec.ExtractLevelDefinition(base64CodedLevel);
            //don't allow the player to save their progress
            Item.SaveLoadPossible = false;
            Even = false;

            // Inside a map list showing another category the entry hides itself; with no list
            // assigned, the category is not checked.
            if (encompassingMapList != null && encompassingMapList.DisplayedCategory != Item.LevelCategory)
            {
                Hide();
                return;
            }
            
            contestTitle.text = dataLines[0];

            string seed = null;
            MapStartSettings.MapSettingsBuilder startSettingsBuilder = new MapStartSettings.MapSettingsBuilder().ContestParticipation();
            
            // A sixth line fixes the random seed, so the run is not randomised; without it the
            // playthrough is randomised and no seed is set.
            if (dataLines.Count > 5)
            {
                seed = dataLines[5];
                startSettingsBuilder.RandomGeneratorSeed(seed);
                RandomisedPlaytough = false;
            }
            else
            {
                RandomisedPlaytough = true;
            }
            
            // The randomised icon is activated in both branches.
            randomisedIcon.gameObject.SetActive(true);
            
            startSettings = startSettingsBuilder.Build();
            
            // The seed, or null when there is none, is stored as the Discriminator.
            Discriminator = seed;

            mapNameText.text = Item.Name;
            
            Difficulty = Item.Difficulty;
            // All four listed scoring models get a hidden 0-of-3 completion; any other model
            // throws here and skips the rest of SetItem, including the image and dates.
            switch (Item.ScoringModel)
            {
                case ScoringModel.Score:
                case ScoringModel.Economy:
                case ScoringModel.RushHour:
                case ScoringModel.None:
                    Completion = new Tuple<int, int>(0, 3);
                    CompletionShown = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The map counts as downloaded only when it comes from Steam or mod.io storage.
            switch (Item.Storage)
            {
                case Storage.Steam:
                case Storage.ModIo:
                    MapIsDownloaded = true;
                    break;
                default:
                    MapIsDownloaded = false;
                    break;
            }

            IsAuthor = false;
            // The favorite flag comes from the player's stored favorites, matched by the level's
            // Uuid.
            Favorited = PlayerSettings.GetFavoriteMaps().Contains(Item.Uuid);

            // The image loads in its own coroutine and may finish after SetItem has returned.
            StartCoroutine(SetImage(dataLines[3]));

            // Waves, Endless and Timetable map to their own detail panels, and every other
            // category maps to None.
            mapDetail.ActiveMapDetail = Item.LevelCategory switch
            {
                LevelCategory.Waves => MapDetailType.RushHour,
                LevelCategory.Endless => MapDetailType.Endless,
                LevelCategory.Timetable => MapDetailType.Timetable,
                _ => MapDetailType.None
            };
            mapDetail.SetItem(Item);

            // The dates are parsed again here for display; a failure returns early, leaving the
            // end text and duration tooltip unset.
            string beginning, end;
            try
            {
                DateTime beginningDate = DateTime.Parse(dataLines[1]);
                beginning = beginningDate.ToLongDateString() + " " + beginningDate.ToLongTimeString();
            } catch (Exception e) {
                Debug.LogError($"Error parsing displayAfter {dataLines[1]}, cause: {e}");
                return;
            }
            
            try
            {
                DateTime endDate = DateTime.Parse(dataLines[2]);
                end = endDate.ToLongDateString() + " " + endDate.ToLongTimeString();
                
                // `this.endDate` is needed because the local DateTime named endDate shadows the
                // text field inside this block.
                Deps.LocalizationController.LocalizeEndsIn(endDate, DateTime.Now, s =>
                {
                    this.endDate.text = s;
                });
            } catch (Exception e) {
                Debug.LogError($"Error parsing displayBefore {dataLines[2]}, cause: {e}");
                return;
            }
            
            // The tooltip text is filled with the formatted beginning and end.
            lsContestDuration.FillLocalizedString(s => contestDurationTooltip.Text = s, beginning, end);
        }

        /// <summary>
        /// Yields nothing, so the screenshot comes only from SetImage.
        /// </summary>
        protected override IEnumerator UpdateScreenshot(LevelDefinition levelDefinition)
        {
            yield break;
        }

        protected override void SelectMap()
        {
            base.SelectMap();
            
            // Selecting the contest entry also reveals its action buttons.
            ActionsShown = true;
        }

        public override void PlayClicked()
        {
            base.PlayClicked();

            Play(Item);
        }

        public override void ContinueClicked()
        {
            base.ContinueClicked();

            Continue(Item);
        }

        public override void PlayNewClicked()
        {
            base.PlayNewClicked();

            SceneController.Get().StartNewGameWithoutReloadingScene(Item, startSettings, true);
        }

        public override void DetailsClicked()
        {
            base.DetailsClicked();

            // The details view gets the contest start settings and the texture SetImage has loaded
            // so far.
            Details(Item, startSettings, mapScreenshot.Image.texture);
        }
    }
}
