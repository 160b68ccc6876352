/*
 * Shows a general-purpose dialog described by a fluent builder. Callers chain ModalDialogBuilder
 * methods and call its Show, which passes the builder to the controller it was made with.
 * GenericModal.Show runs a coroutine that resolves the localized title, text and up to two button
 * labels one after another, waiting for each lookup. It then builds the buttons, applies the
 * sizing and layering flags and shows the modal. A button click runs its stored action once,
 * clears it and hides the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;
using UnityEngine.Localization.Tables;

namespace Game.Hud.Modals
{
    public class GenericModal : AbstractModal {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI ContentText;

        public GameObject CrossButton;

        [SerializeField] private TextMeshProUGUI firstButtonText;
        [SerializeField] private TextMeshProUGUI secondButtonText;

        [SerializeField] private NormalButton firstButton;
        [SerializeField] private NormalButton secondButton;
        
        /// <summary>
        /// These hold the actions taken from builder index 1 and index 0 and are replaced each time
        /// BuildButtons runs.
        /// </summary>
        public Action SecondButtonAction;
        public Action FirstButtonAction;
        
        /// <summary>
        /// A coroutine is used because each localized string is waited on through WaitForString
        /// before the dialog is filled in.
        /// </summary>
        public void Show(ModalDialogBuilder builder) {
            StartCoroutine(WaitAndShow(builder));
        }

        private IEnumerator WaitAndShow(ModalDialogBuilder builder) {
            // The fill callbacks write into these locals. They stay null when no localized string
            // was given, and the plain builder values are used later.
            string title = null;
            string text = null;

            // One flag drives both the visible cross button and closing with Escape.
            CrossButton.SetActive(builder.Closable);
            ClosableWithEscape = builder.Closable;
            
            if (builder.TitleLocalized != null) {
                
                // The params overload is used only when arguments were supplied through
                // WithTitle(template, args).
                if (builder.TitleParams == null) {
                    builder.TitleLocalized.FillLocalizedString(
                        s => title = s);
                }
                else {
                    builder.TitleLocalized.FillLocalizedString(
                        s => title = s, builder.TitleParams);
                }
                
                yield return builder.TitleLocalized.WaitForString();
            }

            if (builder.TextLocalized != null) {

                if (builder.TextParams == null) {
                    // When TextHighlighted is set, the resolved text goes through
                    // StringUtils.ReplaceHighlight before it is stored.
                    builder.TextLocalized.FillLocalizedString(
                        s => text = builder.TextHighlighted ? StringUtils.ReplaceHighlight(s): s);
                }
                else {
                    builder.TextLocalized.FillLocalizedString(
                        s => text = builder.TextHighlighted ? StringUtils.ReplaceHighlight(s): s, builder.TextParams);
                }

                yield return builder.TextLocalized.WaitForString();
            }

            // Button texts are filled from index 1 down to 0. Only entries with a localized text
            // are filled; a DefaultButton adds an empty localized entry and keeps its plain text.
            if (builder.ButtonLocalizedTexts.Count > 1 && builder.ButtonLocalizedTexts[1] != null) {
                builder.ButtonLocalizedTexts[1].FillLocalizedString(
                    s => builder.ButtonTexts[1] = s);
                
                // Waits for the lookup before the buttons are built.
                yield return builder.ButtonLocalizedTexts[1].WaitForString();
            }

            if (builder.ButtonLocalizedTexts.Count > 0 && builder.ButtonLocalizedTexts[0] != null) {
                builder.ButtonLocalizedTexts[0].FillLocalizedString(
                    s => builder.ButtonTexts[0] = s);
                
                yield return builder.ButtonLocalizedTexts[0].WaitForString();
            }
            
            // Buttons are built only after every wait, so ButtonTexts already holds the resolved
            // labels.
            BuildButtons(builder);
            
            // The localized result wins; the plain Title or Text is the fallback.
            TitleText.text = title ?? builder.Title;
            ContentText.text = text ?? builder.Text;

            if (builder.Width.HasValue) {
                Content.RectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                    builder.Width.Value);
            }

            // Sibling index 0 puts the dialog first among its siblings, so in Unity UI it is drawn
            // beneath the later ones.
            if (!builder.ShowOnTop) {
                transform.SetSiblingIndex(0);
            }
            
            // The focus and main-menu flags are copied before Show so they are in place when the
            // base modal is shown.
            ShownOverMainMenu = builder.ShowOverMainMenu;
            PreventsClosingMainMenu = builder.PreventsClosingMainMenu;
            HideOtherUIForFocus = builder.HideOtherUIForFocus;

            Show();
        }

        /// <summary>
        /// Builder index 1 drives the second button and index 0 the first; any entries past index 1
        /// are never read. The four button lists are indexed in parallel, which holds because
        /// WithButton and DefaultButton each add one entry to all of them. With one button, the
        /// first is shown and the second is hidden.
        /// </summary>
        private void BuildButtons(ModalDialogBuilder builder) {
            
            if (builder.ButtonTexts.Count > 1) {
                if (secondButtonText != null) secondButtonText.text = builder.ButtonTexts[1];
                if (secondButton != null) { 
                    secondButton.gameObject.SetActive(true);
                    secondButtonText.text = builder.ButtonTexts[1];
                    // An empty icon code leaves the button's current icon unchanged.
                    if (!string.IsNullOrEmpty(builder.ButtonIconCodes[1])) secondButton.IconCode = builder.ButtonIconCodes[1];
                    StartCoroutine(secondButton.RefreshTextSizes());
                }
                // The action is stored even when no button object is assigned.
                SecondButtonAction = builder.ButtonActions[1];
            }
            else {
                secondButton?.gameObject.SetActive(false);
            }
            
            if (builder.ButtonTexts.Count > 0) {
                if (firstButtonText != null) firstButtonText.text = builder.ButtonTexts[0];
                if (firstButton != null) { 
                    firstButton.gameObject.SetActive(true);
                    firstButtonText.text = builder.ButtonTexts[0];
                    if (!string.IsNullOrEmpty(builder.ButtonIconCodes[0])) firstButton.IconCode = builder.ButtonIconCodes[0];
                    StartCoroutine(firstButton.RefreshTextSizes());
                }
                FirstButtonAction = builder.ButtonActions[0];
            }
            else {
                firstButton?.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The action runs before Hide and is cleared afterwards, so a later click without a
        /// rebuilt dialog invokes nothing.
        /// </summary>
        public void SecondButtonClicked() {
            Debug.Log("Modal second button clicked");
            SecondButtonAction?.Invoke();
            SecondButtonAction = null;
            Hide();
        }

        public void FirstButtonClicked() {
            Debug.Log("Modal first button clicked");
            FirstButtonAction?.Invoke();
            FirstButtonAction = null;
            Hide();
        }

        /// <summary>
        /// Collects the dialog settings. Each configuration method returns the same instance so
        /// calls can be chained, and Show hands the result to the controller.
        /// </summary>
        public class ModalDialogBuilder {

            public string Title { get; private set; }
            
            public CachedLocalizedString TitleLocalized { get; private set; }
            
            public object[] TitleParams { get; private set; }
            
            public string Text { get; private set; }
            
            public CachedLocalizedString TextLocalized { get; private set; }
            
            public object[] TextParams { get; private set; }
            
            public bool TextHighlighted { get; private set; }

            public int? Width { get; private set; }

            public bool Closable { get; private set; }

            public bool ShowOnTop { get; private set; }
            
            public bool ShowOverMainMenu { get; private set; }

            public bool PreventsClosingMainMenu { get; private set; }
            
            public bool HideOtherUIForFocus { get; private set; }

            /// <summary>
            /// These lists are parallel: entry i of each belongs to button i, in the order the
            /// buttons were added.
            /// </summary>
            public List<Action> ButtonActions = new List<Action>();
            
            public List<string> ButtonTexts = new List<string>();
            
            public List<string> ButtonIconCodes = new List<string>();

            public List<CachedLocalizedString> ButtonLocalizedTexts = new List<CachedLocalizedString>();

            private readonly ModalDialogUiController modalDialog;

            public ModalDialogBuilder(ModalDialogUiController modalDialog) {
                this.modalDialog = modalDialog;
            }

            /// <summary>
            /// Unlike WithText, this overload does not clear earlier TitleParams.
            /// </summary>
            public ModalDialogBuilder WithTitle(CachedLocalizedString title) {
                TitleLocalized = title;
                return this;
            }

            public ModalDialogBuilder WithTitle(CachedLocalizedString titleLocalizedTemplate, params object[] args) {
                TitleLocalized = titleLocalizedTemplate;
                TitleParams = args;
                return this;
            }

            public ModalDialogBuilder WithTitle(TableReference tableReference, string key) {
                return WithTitle(new CachedLocalizedString(tableReference, key));
            }

            /// <summary>
            /// Clears earlier params, so the text is filled without arguments. It does not reset
            /// TextHighlighted.
            /// </summary>
            public ModalDialogBuilder WithText(CachedLocalizedString text) {
                TextLocalized = text;
                TextParams = null;
                return this;
            }

            public ModalDialogBuilder WithHighlightedText(CachedLocalizedString text) {
                TextLocalized = text;
                TextParams = null;
                TextHighlighted = true;
                return this;
            }

            public ModalDialogBuilder WithText(CachedLocalizedString textLocalizedTemplate, params object[] args) {
                TextLocalized = textLocalizedTemplate;
                TextParams = args;
                return this;
            }

            public ModalDialogBuilder WithText(TableReference tableReference, string key) {
                return WithText(new CachedLocalizedString(tableReference, key));
            }
            
            /// <summary>
            /// The empty label is a placeholder that WaitAndShow overwrites once the localized
            /// string resolves.
            /// </summary>
            public ModalDialogBuilder WithButton(CachedLocalizedString text, Action action = null, string buttonIconCode = "") {
                ButtonLocalizedTexts.Add(text);
                ButtonTexts.Add("");
                ButtonActions.Add(action);
                ButtonIconCodes.Add(buttonIconCode);
                return this;
            }
            
            public ModalDialogBuilder WithButton(TableReference tableReference, string key, Action action = null, string buttonIconCode = "") {
                return WithButton(new CachedLocalizedString(tableReference, key), action, buttonIconCode);
            }
            
            /// <summary>
            /// Adds an empty localized entry, so "Continue" is shown untranslated. With no action the
            /// dialog also becomes closable, so it can still be dismissed.
            /// </summary>
            public ModalDialogBuilder DefaultButton(Action defaultAction = null) {
                ButtonLocalizedTexts.Add(null);
                ButtonTexts.Add("Continue");
                ButtonActions.Add(defaultAction);
                ButtonIconCodes.Add(string.Empty);

                // Closable is only ever set to true here, so an earlier IsCloseable(false) is
                // overridden when no action is given.
                if (defaultAction == null)
                    Closable = true;

                return this;
            }

            public ModalDialogBuilder WithWidth(int width) {
                Width = width;
                return this;
            }

            /// <summary>
            /// A later call can turn closability off again, even after DefaultButton set it.
            /// </summary>
            public ModalDialogBuilder IsCloseable(bool isCloseable) {
                Closable = isCloseable;
                return this;
            }

            public ModalDialogBuilder OnTop(bool showOnTop) {
                ShowOnTop = showOnTop;
                return this;
            }

            public ModalDialogBuilder OverMainMenu(bool showOverMainMenu = true) {
                ShowOverMainMenu = showOverMainMenu;
                return this;
            }

            public ModalDialogBuilder PreventsClosingOfMainMenu(bool preventClosing = true) {
                PreventsClosingMainMenu = preventClosing;
                return this;
            }

            public ModalDialogBuilder HidesOtherUIForFocus(bool hideOtherUI) {
                HideOtherUIForFocus = hideOtherUI;
                return this;
            }

            /// <summary>
            /// Hands the finished builder to the controller passed to the constructor.
            /// </summary>
            public void Show() {
                modalDialog.Show(this);
            }
            
        }
    }
}
