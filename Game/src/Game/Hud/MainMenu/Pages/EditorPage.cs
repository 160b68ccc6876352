/*
 * Handles the editor menu page: opening the level editor, importing a map from a pasted map
 * string, and switching mod.io on or off. Text edits set two flags, and Update uses them to wait
 * until a frame passes without changes before ProcessMapString parses the text. A parse failure
 * shows an error, a uuid already in community storage shows the add-as-new or overwrite choice,
 * and any other level is saved at once. SaveLevel stores the level, raises LevelAdded and opens
 * its map detail. Enabling mod.io fetches the terms of use, shows them in a modal and then
 * authenticates with an email security code or a Steam app ticket.
 */
using System;
using System.Threading.Tasks;
using Game.Context;
using Game.Hud.Modals;
using Game.Level;
using ModIO;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using CanvasGroup = UnityEngine.CanvasGroup;
using Result = ModIO.Result;
using SystemLanguage = UnityEngine.SystemLanguage;

namespace Game.Hud.MainMenu.Pages {
    public class EditorPage : MenuPage {
        [SerializeField] private GameObject disabledSection;
        [SerializeField] private GameObject createNewSection;
        [SerializeField] private GameObject steamSection;
        [SerializeField] private GameObject modIoSection;
        [SerializeField] private GameObject mapStringSection;

        [Space]
        [SerializeField] private TMP_InputField levelText;
        [SerializeField] private GameObject inputField;
        [SerializeField] private GameObject mapExistsSection;
        [SerializeField] private GameObject errorInvalidFormat;
        [SerializeField] private GameObject errorWriteFailed;
        [SerializeField] private GameObject modIoDisabledLabel;
        [SerializeField] private GameObject modIoEnabledLabel;
        [SerializeField] private GameObject modIoLoader;
        [SerializeField] private TextMeshProUGUI ModIoUserName;

        [SerializeField] private CachedLocalizedString lsOk;
        [SerializeField] private CachedLocalizedString lsError;

        /// <summary>
        /// Set when non-blank text arrives and cleared once Update hands that text to processing.
        /// </summary>
        private bool unprocessedMapString;
        /// <summary>
        /// Cleared by Update; while it keeps being set again, processing is delayed, so text that
        /// still changes from frame to frame is not parsed until it settles.
        /// </summary>
        private bool mapStringChanged;

        /// <summary>
        /// Resets the errors and the loader and shows every import section each time the page
        /// opens.
        /// </summary>
        public override void ShowPage() {
            base.ShowPage();
            errorInvalidFormat.SetActive(false);
            errorWriteFailed.SetActive(false);
            mapExistsSection.SetActive(false);
            modIoLoader.SetActive(false);
            disabledSection.SetActive(false);

            createNewSection.SetActive(true);
            steamSection.SetActive(true);
            mapStringSection.SetActive(true);
            UpdateModIoVisibility();
        }

        private void UpdateModIoVisibility() {
            bool modIoEnabled = PlayerSettings.GetModIoEnabled();
            modIoDisabledLabel.gameObject.SetActive(!modIoEnabled);
            modIoEnabledLabel.gameObject.SetActive(modIoEnabled);
            ModIoUserName.gameObject.SetActive(modIoEnabled);

            // The user name arrives asynchronously through the callback and is shown in
            // parentheses.
            if (modIoEnabled) {
                ModIOUnity.GetCurrentUser(user => {
                    ModIoUserName.text = "(" + user.value.username + ")";
                });
            }
        }

        /// <summary>
        /// Example: a text change in frame 1 sets both flags, frame 2 clears mapStringChanged, and
        /// frame 3 processes the text, unless another change in frame 2 set the flag again.
        /// </summary>
        private void Update() {
            if (!unprocessedMapString) {
                return;
            }

            if (mapStringChanged) {
                mapStringChanged = false;
                return;
            }
            
            unprocessedMapString = false;

            ProcessMapString(levelText.text);
        }

        public async void AddAsNewClicked() {
            Level.Level newLevel = MapStringUtils.MapStringToLevel(levelText.text);
            // A fresh GUID lets the imported level be saved beside the existing map that has the
            // same uuid.
            newLevel.LevelDefinition.Uuid = Guid.NewGuid().ToString();
            await SaveLevel(newLevel);
        }

        public async void OverwriteExistingClicked() {
            // Keeps the parsed uuid, so the level is saved under the uuid of the community map
            // found by ProcessMapString.
            Level.Level overwritingLevel = MapStringUtils.MapStringToLevel(levelText.text);
            await SaveLevel(overwritingLevel);
        }

        public void CancelClicked() {
            ControlUIVisibility(true);
        }

        public void EditorClicked() {
            SceneController.Get().EditLevel();
        }

        public void LevelTextChanged() {
            // Blank or whitespace-only text is ignored and never processed.
            if (StringUtils.IsNullEmptyOrWhiteSpace(levelText.text)) {
                return;
            }

            unprocessedMapString = true;
            mapStringChanged = true;
        }

        private void ControlUIVisibility(bool adding) {
            // Setting the text without notification keeps LevelTextChanged from queueing the
            // emptied field; when adding, the input is focused again for the next entry.
            levelText.SetTextWithoutNotify("");
            errorInvalidFormat.SetActive(false);
            errorWriteFailed.SetActive(false);
            ControlConflictResolutionButtonsVisibility(false);

            if (adding) {
                levelText.Select();
                levelText.ActivateInputField();
            }
        }

        private void ControlConflictResolutionButtonsVisibility(bool visible) {
            inputField.SetActive(!visible);
            mapExistsSection.SetActive(visible);
        }

        private async Task ProcessMapString(string mapString) {
            Level.Level newLevel = MapStringUtils.MapStringToLevel(mapString);

            bool wasError = newLevel == null;
            errorInvalidFormat.SetActive(wasError);


            if (wasError) {
                return;
            }

            // A uuid already present in community storage is not saved; the input is swapped for
            // the conflict buttons so the user can choose add-as-new or overwrite.
            if (Deps.StorageController.GetLevelDefinition(Storage.Community, newLevel.LevelDefinition.Uuid) != null) {
                ControlConflictResolutionButtonsVisibility(true);
                return;
            }
            
            try {
                await SaveLevel(newLevel);
            }
            catch (Exception e) {
                Debug.LogError(e);
                errorWriteFailed.SetActive(true);
            }
        }

        /// <summary>
        /// Initializes mod.io for the Steam user and fetches the terms of use. The terms modal's
        /// callback runs EnableModIoAfterTerms as a coroutine with the hash of those terms, and a
        /// failure to get the terms shows an error dialog with mod.io's message.
        /// </summary>
        private async Task EnableModIo() {
            ModIOUnity.InitializeForUser(SteamClient.Name);
            ResultAnd<TermsOfUse> response = await ModIOUnityAsync.GetTermsOfUse();
            if (response.result.Succeeded()) {
                Debug.Log("Mod.io: Successfully retrieved the terms of use: " + response.value.termsOfUse);

                ModalDialogUiController.CreateCustom<ModIoTerms>()?.Show(response.value, (string email, string code) => { StartCoroutine(EnableModIoAfterTerms(response.value.hash, email, code).AsIEnumerator()); });
            } else {
                Debug.Log("Mod.io: Failed to retrieve the terms of use");
                ModalDialogUiController.CreateTopmostModalDialog()
                                       .WithTitle(lsError)
                                       .WithText(response.result.message)
                                       .WithButton(lsOk)
                                       .OverMainMenu()
                                       .Show();
            }
        }

        private async Task EnableModIoAfterTerms(TermsHash termsOfUseHash, string email, string code) {
            modIoLoader.SetActive(true);

            // A blank email is passed on as null.
            if (string.IsNullOrWhiteSpace(email)) {
                email = null;
            }

            Result auth;

            // A security code means email authentication; without one, the Steam encrypted app
            // ticket is sent together with the accepted terms hash.
            if (code != null) {
                auth = await ModIOUnityAsync.SubmitEmailSecurityCode(code);
            } else {
                string authToken = null;
                authToken = await Ctx.Deps.SteamController.GetEncryptedAppTicket();

                if (authToken == null) {
                    Debug.LogWarning("Mod.io: Cannot get the token for auth");
                    return;
                }
                
                auth = await ModIOUnityAsync.AuthenticateUserViaSteam(authToken, email, termsOfUseHash);
            }

            modIoLoader.SetActive(false);


            // Only a successful authentication stores the enabled setting and activates mod.io
            // storage.
            if (auth.Succeeded()) {
                PlayerSettings.SetModIoEnabled(true);
                UpdateModIoVisibility();
                Ctx.Deps.UgcStorageController.ActivateModIo();
                Debug.Log("Mod.io: Successfully authenticated user");
            } else {
                Debug.Log("Mod.io: Failed to authenticate");
            }
        }

        private static async Task DisableModIo() {
            await ModIOUnityAsync.Shutdown();
        }

        /// <summary>
        /// Disabling updates the setting and the labels before mod.io shuts down; enabling changes
        /// the setting only after authentication succeeds.
        /// </summary>
        public void ModIoClicked() {
            if (PlayerSettings.GetModIoEnabled()) {
                PlayerSettings.SetModIoEnabled(false);
                UpdateModIoVisibility();
                StartCoroutine(DisableModIo().AsIEnumerator());
            } else {
                StartCoroutine(EnableModIo().AsIEnumerator());
            }
        }

        /// <summary>
        /// LevelAdded is raised only after the save succeeds; any exception shows the write error
        /// instead and leaves the input as it is.
        /// </summary>
        private async Task SaveLevel(Level.Level level) {
            try {
                await Deps.StorageController.SaveLevel(level);

                Deps.EventManager.TriggerEvent(Deps.EventManager.LevelAdded, level);

                ControlUIVisibility(false);
                Deps.MenuController.GameMenu.ShowMapDetail(level.LevelDefinition, new DefaultSettings());
            }
            catch (Exception e) {
                Debug.LogError(e);
                errorWriteFailed.SetActive(true);
            }
        }
    }
}
