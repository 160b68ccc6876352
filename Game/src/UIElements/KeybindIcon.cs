/*
 * Shows the key, button or text for one input action's binding, in edit mode and at runtime.
 * ShowIconForInputAction asks an InputController for sprites, then picks one of three displays:
 * full icon sprites, the bound control's name as text on fallback sprites, or the unbound state.
 * It runs on enable, when the control scheme changes, when a keybind is updated, and when the
 * shown action is set. An optional child KeybindIcon with a plus object shows the modifier part of
 * a composite binding. Colors come from the shared color profile unless each one is overridden,
 * and hint icons use a separate border color and no shadow.
 */
using Game.Configuration;
using Game.Context;
using Game.Controller;
using InputControl;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Game.Context.Ctx;

namespace UIElements
{
    [ExecuteInEditMode]
    public class KeybindIcon : AbstractUiView
    {
        [Header("Ui Elements")]
        [SerializeField]
        private Image keybindBackgroundImage;
        [SerializeField]
        private Image keybindShadowImage;
        [SerializeField]
        private Image keybindBorderImage;
        [SerializeField]
        private Image keybindIconImage;
        [SerializeField]
        private Image keybindIconImageAlternative;
        [SerializeField]
        private TextMeshProUGUI fallbackKeybindName;

        [Space]
        [SerializeField]
        private RectTransform boundKeybind;
        [SerializeField]
        private RectTransform unboundTextRect;
        [SerializeField]
        private TextMeshProUGUI unboundText;

        [Space]
        [SerializeField]
        private KeybindIcon keybindIconHintModifier;
        [SerializeField]
        private GameObject keybindIconHintModifierPlus;

        [Header("State")]
        [SerializeField]
        private InputActionReference shownInputAction;
        [SerializeField]
        [Tooltip("Hint icons have 3 static colors and dont act as buttons")]
        private bool hintIcon;

        public InputActionReference ShownInputAction
        {
            get { return shownInputAction; }
            // The modifier child is updated before the equality check, so it is given the value
            // even when this icon's action is unchanged.
            set
            {
                if (keybindIconHintModifier != null)
                    keybindIconHintModifier.ShownInputAction = value;

                if (shownInputAction == value)
                {
                    return;
                }
                shownInputAction = value;
                // The refresh only runs when the view is shown; a hidden icon picks up the new
                // action on its next OnEnable.
                if (IsShownSelf())
                {
                    ShowIconForInputAction();
                }
            }
        }

        public bool HintIcon
        {
            get { return hintIcon; }

            // Only a switch to a button icon refreshes the profile colors. Both directions then
            // reapply colors, move the bound keybind to y 0 for hints or y 10 for buttons, and
            // show the shadow only on buttons.
            set
            {
                if (value == hintIcon)
                    return;

                hintIcon = value;
                if (!hintIcon)
                {
                    UpdateColorProfile();
                }

                ResetColors();
                boundKeybind.anchoredPosition = new Vector3(0, hintIcon ? 0 : 10);
                keybindShadowImage.gameObject.SetActiveWithCheck(!HintIcon);
            }
        }

        public Color KeybindButtonColor
        {
            get
            {
                return keybindIconImage.color;
            }

            // Sets the unbound text, fallback name, border and icon to one color, and the getter
            // reads the icon image's color. The background keeps its own color.
            set
            {
                unboundText.color = fallbackKeybindName.color = keybindBorderImage.color = keybindIconImage.color = value;
            }
        }

        /// <summary>
        /// When a modifier child is assigned, HandleCompositeBinding overwrites this index with 0
        /// or 1 on every refresh, so the serialized value only matters without a modifier.
        /// </summary>
        public int ShownCompositeBindingIndex { get => shownCompositeBindingIndex; set => shownCompositeBindingIndex = value; }

        [Header("Configuration")]
        [SerializeField]
        protected ColorsProfile defaultColors;
        [SerializeField]
        [Tooltip("When true nothing will show when assigned binding is unbound")]
        private bool hideKeybindIfUnbound = true;

        [Space]
        [SerializeField]
        private bool overrideBackgroundColor;
        [SerializeField]
        private bool overrideBorderColor;
        [SerializeField]
        private bool overrideIconColor;
        [SerializeField]
        private Color backgroundColor;
        [SerializeField]
        private Color borderColor;
        [SerializeField]
        private Color iconColor;

        [SerializeField]
        private Sprite fallbackBackgroundSprite;
        [SerializeField]
        private Sprite fallbackBorderSprite;

        [Space]
        [SerializeField]
        private bool overrideShownInputDevice;
        /// <summary>
        /// Used only when overrideShownInputDevice is true, as the device or control scheme name
        /// passed to the controller. Otherwise an empty string is passed.
        /// </summary>
        [HideInInspector]
        public string inputDevice;

        [SerializeField]
        [Tooltip("Shown key index when action has composite binding")]
        private int shownCompositeBindingIndex = 0;
        [SerializeField]
        [Tooltip("When true and the assigned binding is unbound on given control scheme, a binding on gamepad will be be searched for")]
        private bool tryFallbackToGamepadIfUnbound;
        [SerializeField]
        [Tooltip("When true and the assigned binding is unbound on given control scheme, a binding on keyboard will be be searched for")]
        private bool tryFallbackToKeyboardIfUnbound;

        protected override void OnEnable()
        {
            base.OnEnable();

            // Event subscriptions happen only in play mode. In edit mode the component refreshes
            // once per enable through the unconditional call below.
            if (Application.isPlaying)
            {
                Deps.EventManager.CurrentControlSchemeChanged += OnCurrentControlSchemeChanged;
                Deps.EventManager.KeybindUpdated += ShowIconForInputAction;
            }

            ShowIconForInputAction();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Must mirror OnEnable: unsubscribing only in play mode matches the play-mode-only
            // subscription.
            if (!Application.isPlaying)
                return;
            Deps.EventManager.CurrentControlSchemeChanged -= OnCurrentControlSchemeChanged;
            Deps.EventManager.KeybindUpdated -= ShowIconForInputAction;
        }

        protected override void Awake()
        {
            base.Awake();
            // The modifier child gets the same device override string so both halves of a
            // composite show the same device.
            if (keybindIconHintModifier != null)
            {
                keybindIconHintModifier.inputDevice = inputDevice;
            }

            // The profile is read first so ResetColors applies the final values.
            UpdateColorProfile();
            ResetColors();
        }

        /// <summary>
        /// Fills each color that is not overridden in the inspector from Deps.Colors. Overridden
        /// colors keep their serialized values.
        /// </summary>
        private void UpdateColorProfile()
        {
            if (!overrideBackgroundColor)
                backgroundColor = Deps.Colors.ContentPanelSolidColor;
            if (!overrideBorderColor)
                borderColor = Deps.Colors.ContentPanelBorderColor;
            if (!overrideIconColor)
                iconColor = Deps.Colors.SurfaceContentColor;
        }

        private void ResetColors()
        {
            //Background
            keybindBackgroundImage.color = backgroundColor;
            // Hint icons use a separate border color. Button icons give the border, icon and
            // fallback text the icon color, so a button's outline matches its glyph.
            if (HintIcon)
            {
                keybindBorderImage.color = borderColor;
                keybindIconImage.color = iconColor;
                fallbackKeybindName.color = iconColor;
            }
            else
            {
                keybindIconImage.color = fallbackKeybindName.color = keybindBorderImage.color = iconColor;
            }
        }

        private void OnCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme)
        {
            ShowIconForInputAction();
        }

        private void ShowIconForInputAction()
        {
            // Without an assigned action the display is left as it was.
            if (ShownInputAction == null)
                return;

            KeybindIcons.KeybindIconSprites sprites = new KeybindIcons.KeybindIconSprites();
            bool IsBound = false;
            string boundControl = string.Empty;

            // The action is looked up by id in the shared InputActions. If Deps is null the
            // null-conditional chain yields null.
            InputAction inputAction = Deps?.InputActions.FindAction(ShownInputAction.action.id.ToString());

            if (!Application.isPlaying)
            {
                // In edit mode a fresh InputActions instance is created to resolve the id when
                // Deps gave no result.
                if (inputAction == null)
                {
                    inputAction = new InputControl.InputActions().FindAction(ShownInputAction.action.id.ToString());
                }

                // The scene controller may be null. HandleCompositeBinding then falls back to
                // Deps, and without a controller the sprites stay empty and IsBound stays false,
                // so the unbound state is shown.
                InputController inputControllerInEditor = FindObjectOfType<InputController>();
                HandleCompositeBinding(inputAction, inputControllerInEditor);

                if (inputControllerInEditor != null)
                {
                    //If controller in editor
                    sprites = inputControllerInEditor.GetKeybindIconForAction(inputAction, out IsBound, out boundControl, overrideShownInputDevice ? inputDevice : "", ShownCompositeBindingIndex,
                        tryFallbackToGamepadIfUnbound, tryFallbackToKeyboardIfUnbound);
                }
            }
            else
            {
                // Composite handling runs before the lookup because it may change
                // ShownCompositeBindingIndex, which is passed on here.
                HandleCompositeBinding(inputAction);
                // An empty device string leaves the choice to the controller. The two fallback
                // flags let it search gamepad or keyboard bindings when the current scheme has
                // none.
                sprites = Deps.InputController.GetKeybindIconForAction(inputAction, out IsBound, out boundControl, overrideShownInputDevice ? inputDevice : "", ShownCompositeBindingIndex,
                    tryFallbackToGamepadIfUnbound, tryFallbackToKeyboardIfUnbound);
            }

            // The shadow is reset on every refresh because the unbound branch below turns it off.
            keybindShadowImage.gameObject.SetActiveWithCheck(!HintIcon);

            // Case one: the controller returned sprites. The alternative icon is shown only when
            // one was supplied.
            if (!sprites.IsNullOrEmpty())
            {
                boundKeybind.gameObject.SetActiveWithCheck(true);
                unboundTextRect.gameObject.SetActiveWithCheck(false);

                //Set Alternative
                keybindIconImageAlternative.sprite = sprites.keybindIconAlternative;
                keybindIconImageAlternative.gameObject.SetActiveWithCheck(sprites.keybindIconAlternative != null);

                // If there are sprites but no exact key glyph, the control's name is written as
                // text on the fallback background and border.
                if (sprites.keybindIcon == null)
                {
                    //No Exact Icon found, lets use the Key name as text
                    keybindBackgroundImage.sprite = keybindShadowImage.sprite = fallbackBackgroundSprite;
                    keybindBorderImage.sprite = fallbackBorderSprite;
                    keybindIconImage.gameObject.SetActiveWithCheck(false);

                    fallbackKeybindName.text = boundControl;
                    fallbackKeybindName.gameObject.SetActiveWithCheck(true);
                }
                else
                {
                    // A glyph with a missing background or border still renders. The missing part
                    // uses the fallback sprite and a warning names the control and device.
                    if (sprites.keybindBackground == null)
                    {
                        Debug.LogWarning($"Missing background sprite for {boundControl} on {inputDevice}");
                        keybindBackgroundImage.sprite = keybindShadowImage.sprite = fallbackBackgroundSprite;
                    } else
                    {
                        keybindBackgroundImage.sprite = keybindShadowImage.sprite = sprites.keybindBackground;
                    }

                    if (sprites.keybindBorder == null)
                    {
                        Debug.LogWarning($"Missing border sprite for {boundControl} on {inputDevice}");
                        keybindBorderImage.sprite = fallbackBorderSprite;
                    }
                    else
                    {
                        keybindBorderImage.sprite = sprites.keybindBorder;
                    }

                    // The glyph replaces the text name, so exactly one of the icon image and the
                    // fallback text is active.
                    keybindIconImage.sprite = sprites.keybindIcon;
                    keybindIconImage.gameObject.SetActiveWithCheck(true);
                    fallbackKeybindName.gameObject.SetActiveWithCheck(false);
                }
            }
            else
            {
                //Keybind isBound
                if (IsBound)
                {
                    boundKeybind.gameObject.SetActiveWithCheck(true);
                    unboundTextRect.gameObject.SetActiveWithCheck(false);

                    keybindBackgroundImage.sprite = keybindShadowImage.sprite = fallbackBackgroundSprite;
                    keybindBorderImage.sprite = fallbackBorderSprite;
                    keybindIconImage.gameObject.SetActiveWithCheck(false);

                    keybindIconImageAlternative.gameObject.SetActiveWithCheck(false);

                    fallbackKeybindName.text = boundControl;
                    fallbackKeybindName.gameObject.SetActiveWithCheck(true);
                }
                else
                {
                    //Keybind not bound
                    keybindShadowImage.gameObject.SetActiveWithCheck(false);
                    boundKeybind.gameObject.SetActiveWithCheck(false);
                    if (hideKeybindIfUnbound)
                    {
                        unboundTextRect.gameObject.SetActiveWithCheck(false);
                    }
                    else
                    {
                        unboundTextRect.gameObject.SetActiveWithCheck(true);
                    }
                }
            }
        }

        /// <summary>
        /// Only acts when a modifier child is assigned. It checks whether the action has a
        /// composite binding in the shown scheme, which is the override device or else the player's
        /// current control scheme. If one is found, this icon shows part 1 and the modifier child
        /// and plus object are shown. Otherwise the index is 0 and both are hidden.
        /// </summary>
        private void HandleCompositeBinding(InputAction inputAction, InputController inputController = null)
        {
            if (keybindIconHintModifier != null)
            {
                if (inputController == null)
                {
                    // With no controller passed in, the runtime controller from Deps is cast to
                    // the concrete InputController type.
                    inputController = (InputController)Ctx.Deps.InputController;
                }

                string shownControlScheme = overrideShownInputDevice ? inputDevice : inputController.PlayerInput.currentControlScheme;
                bool compositeBindingFound = inputController.ActionHasCompositeBinding(inputAction, shownControlScheme);
                ShownCompositeBindingIndex = compositeBindingFound ? 1 : 0;
                keybindIconHintModifier.gameObject.SetActiveWithCheck(compositeBindingFound);
                keybindIconHintModifierPlus.SetActiveWithCheck(compositeBindingFound);
            }
        }
    }
}
