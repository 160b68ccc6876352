/*
 * One row of the subtask list: it shows a subtask's description, explanation, key-bind icons and a
 * status icon, plus optional markers on the game board and in the UI. SetItem clears the previous
 * subtask's markers, resets state and, when the subtask tags a board area, places a TaskPlaceable
 * asynchronously. OnUiUpdate then runs repeatedly, switching status icons, animating and sounding
 * transitions, and creating or clearing the UI icon and highlighter as the tagged element changes.
 * The firstRoundUpdate flag keeps the first update after SetItem silent, so a subtask already done
 * or pending when shown plays no sound. OnDisable removes every marker.
 */
using Game.Hud;
using System;
using Game.Context;
using Game.Placeables;
using Game.Tasks.SubTasks;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utils;
using DG.Tweening;

namespace Game.Tasks.Visuals {

    public class SubTaskPanelItem : Game.Hud.LeftPanel.AbstractListPanelItem<SubTask>, IPointerEnterHandler, IPointerExitHandler {

        [Header("Task Icons")]
        public GameObject SuspendedIcon;
        public GameObject FulfilledIcon;
        public GameObject ErrorIcon;
        public GameObject NotFulfilledIcon;
        public GameObject LoadingIcon;

        [Header("KeyBind Icons")]
        public KeybindIcon FirstKeybindIcon;
        public KeybindIcon SecondKeybindIcon;
        
        [Header("Task Info")]
        public TextMeshProUGUI Description;
        public TextMeshProUGUI Explanation;
        
        [Header("Sounds")]
        public FMODUnity.StudioEventEmitter SuccessSound;
        public FMODUnity.StudioEventEmitter NegativeSound;
        public FMODUnity.StudioEventEmitter NewTaskSound;
        
        [Space]
        public TaskUiIcon UiIconPrefab;

        /// <summary>
        /// Points to whichever object marks "not fulfilled": NotFulfilledIcon for subtasks that
        /// require an action, LoadingIcon for those that do not.
        /// </summary>
        private GameObject notFulfilledIconProxy;

        private TaskPlaceable gameBoardIcon;
        private TaskUiIcon uiIcon;
        /// <summary>
        /// True from SetItem until the end of the next OnUiUpdate; while set, no sounds, fulfilled
        /// event or vibration are triggered.
        /// </summary>
        private bool firstRoundUpdate;

        private Tweener changeBackgroundTween;
        private Highlighter highlighter;
        /// <summary>
        /// UI element tagged during the previous OnUiUpdate, compared with the current one to
        /// detect a change of target.
        /// </summary>
        private GameObject uiElementToTag;

        /// <summary>
        /// True only when a second input action exists and the scheme is "Gamepad" or "Keyboard"
        /// with that scheme's flag set; any other scheme hides the icon.
        /// </summary>
        private bool ShowSecondKeyBind {
            get => Item?.SecondInputAction != null
                && (((Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Gamepad") &&
                Item?.ShowSecondKeyBindOnGameBad == true) ||
                (Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Keyboard" &&
                Item?.ShowSecondKeyBindOnKeyboard == true));
        }

        protected override void Awake() {
            base.Awake();
            // Gives the proxy a value before any SetItem call.
            notFulfilledIconProxy = NotFulfilledIcon;
        }

        public override async void SetItem(SubTask item, bool even) {
            // Removes markers of the subtask being replaced before the base class swaps Item.
            if (Item != null) {
                ClearIcon();
            }

            firstRoundUpdate = true;
            base.SetItem(item, even);
            notFulfilledIconProxy = Item.RequiresAction ? NotFulfilledIcon : LoadingIcon;
            // Both candidates start hidden; OnUiUpdate shows whichever one the proxy selects.
            NotFulfilledIcon.SetActive(false);
            LoadingIcon.SetActive(false);
            FirstKeybindIcon.gameObject.SetActive(Item.RequiresAction);
            if (Item.RequiresAction) {
                FirstKeybindIcon.ShownInputAction = InputActionReference.Create(item.FirstInputAction);
                SecondKeybindIcon.ShownCompositeBindingIndex = item.SecondActionBindingIndex;
                SecondKeybindIcon.ShownInputAction = InputActionReference.Create(item.SecondInputAction);
                SecondKeybindIcon.gameObject.SetActive(ShowSecondKeyBind);
            }
            Description.text = item.Description;
            Explanation.text = item.ActionToDo;
            
            // SetItem is async void, so the caller continues once this await yields; the new-task
            // sound plays only after placement completes.
            if (Item.GameBoardAreaToTag != null) {
                gameBoardIcon = new TaskPlaceable(Item);
                await Ctx.Deps.PlaceableController.PlaceTask(gameBoardIcon, null);
            }

            if (NewTaskSound) {
                NewTaskSound.Play();
            }
        }

        private void OnDisable() {
            ClearIcon();
        }

        private void ClearIcon() {
            if (Item == null) {
                return;
            }
            if (gameBoardIcon != null) {
                gameBoardIcon.Destroy();
                gameBoardIcon = null;
            }

            ClearUiIcon();
            ClearHighlighter();
        }

        private void ClearHighlighter() {
            if (highlighter != null) {
                highlighter.Clear();
                highlighter = null;
            }
        }

        private void ClearUiIcon() {
            if (uiIcon != null) {
                Destroy(uiIcon.gameObject);
                uiIcon = null;
            }
        }

        protected override void OnUiUpdate() {
            // While the main menu is shown nothing updates, so firstRoundUpdate stays set until a
            // real update runs.
            if (Deps.MenuController.MainMenuShown) {
                return;
            }
            SecondKeybindIcon.gameObject.SetActiveWithCheck(ShowSecondKeyBind);
            // The UI icon is created only when the tagged element is the same as in the previous
            // update, active in the hierarchy and on an enabled canvas. A change of target clears
            // the icon first, and it is recreated on a later update.
            if (Item.UiElementToTag != null && Item.UiElementToTag == uiElementToTag) {
                if (uiIcon == null && Item.UiElementToTag.activeInHierarchy && Item.UiElementToTag.GetComponentInParent<Canvas>().enabled) {
                    uiIcon = Instantiate(UiIconPrefab, Item.UiElementToTag.transform);
                    uiIcon.SubTask = Item;
                    uiIcon.Target = Item.UiElementToTag;
                }
            }
            else {
                ClearUiIcon();
            }

            if (Item.IsOk()) {
                // Effects run once, when the fulfilled icon turns on, not on every update while
                // the subtask stays fulfilled.
                if (!FulfilledIcon.activeSelf) {
                    FulfilledIcon.SetActive(true);
                    if (ButtonBg != null) {
                        var buttonBgColors = ButtonBg.colors;
                        // Completing a running tween first keeps two tweens from writing the
                        // button color at once.
                        if (changeBackgroundTween != null) {
                            changeBackgroundTween.Complete();
                        }
                        // With From(), the color starts at HighlightedColor and eases back to the
                        // current normal color over one second; each step writes the whole
                        // captured ColorBlock copy back to the button.
                        changeBackgroundTween = DOTween.To(() => ButtonBg.colors.normalColor,
                                value => {
                                    buttonBgColors.normalColor = value;
                                    ButtonBg.colors = buttonBgColors;
                                }, Ctx.Deps.Colors.HighlightedColor, 1f)
                            .From().SetEase(Ease.OutQuint);
                    }

                    FulfilledIcon.transform.DOShakeScale(0.1f, .8f, 10);

                    if (!firstRoundUpdate) { // It should play only if item is fulfilled after first round update
                        SuccessSound.Play();
                        Ctx.Deps.EventManager.TriggerSubTaskFulfilled(Item);
                        Deps.InputController.VibrateController(.3f, 200);
                    }
                }

                SuspendedIcon.SetActive(false);
                ErrorIcon.SetActive(false);
                notFulfilledIconProxy.SetActive(false);
            }
            else {
                // Suspended and Erroneous each show their own icon; any other status that is not
                // ok shows the not-fulfilled proxy.
                switch (Item.Status) {
                    case SubTask.SubTaskStatus.Suspended:
                        SuspendedIcon.SetActive(true);
                        ErrorIcon.SetActive(false);
                        FulfilledIcon.SetActive(false);
                        notFulfilledIconProxy.SetActive(false);
                        break;
                    case SubTask.SubTaskStatus.Erroneous:
                        SuspendedIcon.SetActive(false);
                        ErrorIcon.SetActive(true);
                        FulfilledIcon.SetActive(false);
                        notFulfilledIconProxy.SetActive(false);
                        break;
                    default:
                        // The negative sound plays only when the proxy turns on after the first
                        // round, for example when a fulfilled subtask stops being fulfilled.
                        if (!notFulfilledIconProxy.activeSelf && !firstRoundUpdate) {
                            NegativeSound.Play();
                        }
                        FulfilledIcon.SetActive(false);
                        ErrorIcon.SetActive(false);
                        SuspendedIcon.SetActive(false);
                        notFulfilledIconProxy.SetActive(true);
                        break;
                }
            }

            // The explanation is shown only for the subtask marked FirstToDo that also has action
            // text.
            Explanation.gameObject.SetActive(Item.FirstToDo && !string.IsNullOrEmpty(Item.ActionToDo));

            if (Item.WithHighlighter) {
                if (Item.FirstToDo && Item.RequiresAction) {
                    // A changed UI target drops the old highlighter so a new one is built for the
                    // new element.
                    if (Item.UiElementToTag != uiElementToTag) {
                        ClearHighlighter();
                    }

                    if (highlighter == null) {
                        if (Item.GameBoardAreaToTag != null) {
                            highlighter = Ctx.Deps.HighlightController.Highlight(Item.GameBoardAreaToTag);
                        }

                        // A UI highlight replaces any board-area highlight made just above, so the
                        // UI element wins when both are set.
                        if (Item.UiElementToTag != null && Item.UiElementToTag.activeInHierarchy) {
                            ClearHighlighter();
                            highlighter = Ctx.Deps.HighlightController.Highlight(Item.UiElementToTag.RectTransform());
                        }
                    }
                }
                else {
                    ClearHighlighter();
                }
            }

            if (firstRoundUpdate) {
                firstRoundUpdate = false;
            }

            // Recorded last, so the next update compares against this update's target.
            uiElementToTag = Item.UiElementToTag;
        }

        public void OnPointerEnter(PointerEventData eventData) {
        }

        public void OnPointerExit(PointerEventData eventData) {
        }
    }
}
