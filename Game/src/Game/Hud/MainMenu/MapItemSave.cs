/*
 * Map list entry for a save file. It shows the save's name, detail panel and screenshot, and
 * offers continue, delete with confirmation, overwrite and rename actions. SaveCreationMode picks
 * between an overwrite-only action set and continue plus delete. Each visibility change runs as a
 * DOTween sequence that first completes any running one, so quick toggles never leave two fades on
 * the same group. Detail, completion and difficulty visibility are pinned by overrides no matter
 * what the base class requests, and a rename goes through the storage controller and then through
 * SetItem again.
 */
using System;
using System.Collections;
using DG.Tweening;
using FMOD.Studio;
using Game.Level;
using Game.LevelStorage;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hud.MainMenu
{
    public class MapItemSave : MapItemBase<Level.StorageController.SaveFile>
    {
        [Header("Save - UI Elements")]
        [SerializeField]
        private UIElements.NormalButton continueSaveButton;
        [SerializeField]
        private UIElements.NormalButton deleteSaveButton;
        [SerializeField]
        private UIElements.NormalButton overwriteSaveButton;
        [SerializeField]
        private UIElements.NormalButton deleteConfirmationButton;
        [SerializeField]
        private UIElements.NormalButton deleteCancelButton;
        [SerializeField]
        private CanvasGroup saveActionsGroup;
        [SerializeField]
        private CanvasGroup deleteConfirmationActionsGroup;
        [Space]
        [SerializeField]
        private UIElements.NormalButton renameSaveButton;
        [SerializeField]
        private CanvasGroup renameInputFieldGroup;
        [SerializeField]
        private TMP_InputField renameInputField;
        [SerializeField]
        private UIElements.CustomInputField renameInputFieldComponent;
        
        [Header("Save - State")]
        [SerializeField]
        protected bool renameFieldShown;
        
        /// <summary>
        /// Read whenever the actions are shown: true shows only the overwrite button; false shows
        /// continue and delete.
        /// </summary>
        public bool SaveCreationMode = false;
        
        public bool RenameFieldShown
        {
            get => renameFieldShown;
            set
            {
                // Setting the same value again does not restart the fade, so the false assignment
                // in Awake does nothing while the field is already false.
                if (renameFieldShown == value)
                {
                    return;
                }
                
                renameFieldShown = value;
                RenameFieldVisibilityChanged();
            }
        }

        /// <summary>
        /// Called directly with the current Item by OverwriteSaveClicked, so it must be assigned
        /// before that button can be pressed.
        /// </summary>
        public Action<StorageController.SaveFile> OverwriteSaveAction;

        /// <summary>
        /// The running rename fade; each completion callback resets it to null.
        /// </summary>
        private Sequence renameAnimation;

        protected const float RenameAnimationTime = 0.4f;
        
        protected override void Awake()
        {
            base.Awake();

            mapDetail.ActiveMapDetail = MapDetailType.SaveItem;
            
            DetailsShown = true;
            CompletionShown = false;
            DifficultyShown = false;
            MapIsDownloaded = false;
            IsAuthor = false;
            Favorited = false;
            RandomisedPlaytough = false;
            RenameFieldShown = false;
            
            // don't show rename field
            renameSaveButton.gameObject.SetActive(false);
            // The base class's main action group stays hidden, because saves use their own save
            // and delete-confirmation groups.
            mainActionsGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// The requested value is ignored: details stay visible for saves.
        /// </summary>
        protected override void SetDetailVisibility(bool shown)
        {
            DetailsShown = true;
        }

        /// <summary>
        /// The requested value is ignored: saves never show completion.
        /// </summary>
        protected override void SetCompletionVisibility(bool shown)
        {
            CompletionShown = false;
        }

        /// <summary>
        /// The requested value is ignored: saves never show difficulty.
        /// </summary>
        protected override void SetDifficultyVisibility(bool shown)
        {
            DifficultyShown = false;
        }

        protected override void ActionsVisibilityChanged()
        {
            // Completing with callbacks lets the previous sequence's deactivation run before the
            // new state is applied, instead of firing after the groups are shown again.
            actionsAnimation?.Complete(true);
            actionsAnimation = DOTween.Sequence().OnComplete(() =>
            {
                actionsAnimation = null;
            });

            mapDetail.ActiveMapDetailChanged(ActionsShown);
            
            if (ActionsShown)
            {
                overwriteSaveButton.gameObject.SetActiveWithCheck(SaveCreationMode);
                continueSaveButton.gameObject.SetActiveWithCheck(!SaveCreationMode);
                deleteSaveButton.gameObject.SetActiveWithCheck(!SaveCreationMode);
                
                saveActionsGroup.alpha = 1;
                deleteConfirmationActionsGroup.alpha = 0;
                saveActionsGroup.gameObject.SetActive(true);
                deleteConfirmationActionsGroup.gameObject.SetActive(false);
                
                // Navigation focus goes to the first visible button: overwrite in creation mode,
                // otherwise continue.
                Deps?.InputController.SetNavigationIfActive(SaveCreationMode ? overwriteSaveButton.gameObject : continueSaveButton.gameObject);
                actionsSelected = true;
                
                actionsAnimation.Join(actionsSectionGroup.DOFade(1, PressAnimationTime)
                        .SetEase(Ease.InOutSine))
                    .Play();
            }
            else
            {
                // The groups are deactivated only after the fade-out finishes, so the buttons stay
                // visible while fading.
                actionsAnimation.Join(actionsSectionGroup.DOFade(0, PressAnimationTime)
                        .SetEase(Ease.InOutSine))
                    .AppendCallback(() =>
                    {
                        saveActionsGroup.gameObject.SetActive(false);
                        deleteConfirmationActionsGroup.gameObject.SetActive(false);
                    })
                    .Play();
            }
        }

        private void RenameFieldVisibilityChanged()
        {
            if (RenameFieldShown)
            {
                // The field is prefilled with the current save name, or null when no save is set
                // yet.
                renameInputField.text = Item?.SaveName;
                
                renameAnimation?.Complete(true);
            
                renameInputFieldGroup.gameObject.SetActive(true);

                renameAnimation = DOTween.Sequence()
                    .Join(renameInputFieldGroup.DOFade(1, RenameAnimationTime))
                    .OnComplete(() =>
                    {
                        renameAnimation = null;
                    })
                    .Play();
            }
            else
            {
                renameAnimation?.Complete(true);

                renameAnimation = DOTween.Sequence()
                    .Join(renameInputFieldGroup.DOFade(0, RenameAnimationTime))
                    .AppendCallback(() =>
                    {
                        renameInputFieldGroup.gameObject.SetActive(false);
                    })
                    .OnComplete(() =>
                    {
                        renameAnimation = null;
                    })
                    .Play();
                
                // While the field hides, navigation returns to the entry itself.
                Deps?.InputController.SetNavigationIfActive(gameObject);
            }
        }

        public override void SetItem(StorageController.SaveFile item, bool even = false)
        {
            // Skips null and an unchanged redraw. After a rename, NameChanged passes the same
            // Item, but mapNameText still shows the old name, so the names differ and the redraw
            // goes ahead.
            if (item == null || (Item == item && Item.SaveName == mapNameText.text))
            {
                return;
            }

            // the item hasn't moved away, so it stays selected but that means we must redraw the buttons
            OnPointerExit(null);
            
            base.SetItem(item, even);

            mapNameText.text = Item.SaveName;
            mapNameTooltip.Text = Item.SaveName;
            // The tooltip and the screenshot are refreshed in coroutines that finish after SetItem
            // returns.
            StartCoroutine(RefreshMapNameTooltip());
            mapDetail.SetItem(Item);
            StartCoroutine(LoadScreenshot(Item));
            
            // Setting the text without notify keeps the input field's change events from firing
            // for this refresh.
            renameInputField.SetTextWithoutNotify(Item.SaveName);
            
            DetailsShown = true;
            CompletionShown = false;
            DifficultyShown = false;
            MapIsDownloaded = false;
            IsAuthor = false;
            Favorited = false;
            RandomisedPlaytough = false;
            // Every new or renamed item starts with the rename field hidden.
            RenameFieldShown = false;
        }

        private IEnumerator LoadScreenshot(StorageController.SaveFile save)
        {
            // Loading waits while the menu controller's IsEnoughForFrame is true and starts once
            // it turns false.
            yield return new WaitUntil(()=> !Deps.MenuController.IsEnoughForFrame);

            var screenshot = Deps.StorageController.LoadScreenshot(save);
            
            mapScreenshot.Image.texture = screenshot;
            mapScreenshot.Refresh();
            
            yield return null;
        }

        protected override void SelectMap()
        {
            base.SelectMap();
            
            // The rename button is only active while the entry is selected, and OnPointerExit
            // turns it off again.
            renameSaveButton.gameObject.SetActive(true);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            
            renameSaveButton.gameObject.SetActive(false);
        }

        public override void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            // The base is not called here. The actions stay open and Esc no longer closes the menu
            // until CheckAnyActionStillSelected sees focus leave the save buttons.
            keepInSelectState = true;
            ActionsShown = true;

            Deps.InputController.PreventEscClosingMenu = true;
        }

        public override void ContinueClicked()
        {
            base.ContinueClicked();

            SceneController.Get().LoadSavedGame(Item);
        }

        public void DeleteClicked()
        {
            // Save actions fade out over 0.2 s, then the confirmation fades in over 0.2 s; only
            // after both is focus moved to the cancel button.
            secondaryActionsAnimation?.Complete(true);
            
            deleteConfirmationActionsGroup.gameObject.SetActive(true);

            secondaryActionsAnimation = DOTween.Sequence()
                .Join(saveActionsGroup.DOFade(0, 0.2f))
                .Append(deleteConfirmationActionsGroup.DOFade(1, 0.2f))
                .AppendCallback(() =>
                {
                    saveActionsGroup.gameObject.SetActive(false);
                    Deps.InputController.SetNavigationIfActive(deleteCancelButton.gameObject);
                    deleteSaveButton.OnPointerExit(null);
                })
                .OnComplete(() =>
                {
                    actionsAnimation = null;
                })
                .Play();
        }

        public void CancelDeleteClicked()
        {
            CancelSecondaryActions();
        }

        public void ConfirmDeleteClicked()
        {
            // The confirm button is cleared as the last selection before the save is deleted.
            Deps.InputController.ClearLastSelected(deleteConfirmationButton.gameObject);
            
            // telling the storage controller to delete the save
            Deps.StorageController.DeleteSave(Item);
        }

        /// <summary>
        /// Reverses DeleteClicked with the same two 0.2 s fades, moving focus back to the continue
        /// button.
        /// </summary>
        public override void CancelSecondaryActions()
        {
            secondaryActionsAnimation?.Complete(true);
            
            saveActionsGroup.gameObject.SetActive(true);

            secondaryActionsAnimation = DOTween.Sequence()
                .Join(deleteConfirmationActionsGroup.DOFade(0, 0.2f))
                .Append(saveActionsGroup.DOFade(1, 0.2f))
                .AppendCallback(() =>
                {
                    deleteConfirmationActionsGroup.gameObject.SetActive(false);
                    Deps.InputController.SetNavigationIfActive(continueSaveButton.gameObject);
                    deleteCancelButton.OnPointerExit(null);
                })
                .OnComplete(() =>
                {
                    actionsAnimation = null;
                })
                .Play();
        }

        protected override IEnumerator CheckAnyActionStillSelected()
        {
            // Waiting one frame lets the EventSystem settle on the newly selected object before it
            // is checked.
            yield return null;

            // Actions close and Esc works again only when something outside the six save buttons
            // is selected; a null selection leaves them open.
            if (EventSystem.current.currentSelectedGameObject != null &&
                EventSystem.current.currentSelectedGameObject != continueSaveButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != deleteSaveButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != overwriteSaveButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != deleteConfirmationButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != deleteCancelButton.gameObject &&
                EventSystem.current.currentSelectedGameObject != renameSaveButton.gameObject)
            {
                keepInSelectState = false;
                ActionsShown = false;

                Deps.InputController.PreventEscClosingMenu = false;
            }
        }
        
        public void OverwriteSaveClicked()
        {
            OverwriteSaveAction(Item);
        }

        public void RenameClicked()
        {
            // After showing the field, a simulated pointer enter and submit on the custom input
            // field start editing right away.
            RenameFieldShown = true;

            renameInputFieldComponent.OnPointerEnter(null);
            renameInputFieldComponent.OnSubmit();
        }

        public void NameChanged()
        {
            // An unchanged name only closes the field; any other name is applied through the
            // storage controller, and the returned save replaces Item before the redraw.
            renameInputFieldComponent.InputFieldEditExited();

            if (renameInputField.text == Item.SaveName)
            {
                RenameFieldShown = false;
                return;
            }
            
            Item = Deps.StorageController.Rename(Item, renameInputField.text);
            SetItem(Item, Even);
        }
    }
}
