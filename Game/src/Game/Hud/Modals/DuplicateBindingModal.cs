/*
 * Warns about colliding key bindings. Show opens the modal, stores the yes and no callbacks and
 * adds one text line per duplicate binding, made of the localized control section, a dash and the
 * localized action name. Each button runs its callback and then closes the modal.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using Utils;

namespace Game.Hud.Modals
{
    public class DuplicateBindingModal : AbstractModal
    {
        [SerializeField] private RectTransform duplicateBindingItemsLocation;
        [SerializeField] private TextMeshProUGUI bindingListingTextPrefab;

        [Space]
        [SerializeField] private CachedLocalizedString lsControlsTime;
        [SerializeField] private CachedLocalizedString lsControlsCamera;
        [SerializeField] private CachedLocalizedString lsControlsUi;
        [SerializeField] private CachedLocalizedString lsControlsGame;

        [SerializeField] private UnityEngine.Localization.LocalizedStringTable keybindsStringTable;
        [SerializeField] private UnityEngine.Localization.Locale fallbackLocale;

        Action yesClickedCallback;
        Action noClickedCallback;

        public void Show(Action onYesClicked, Action onNoClicked, List<InputBinding> duplicateBindings)
        {
            Show();
            yesClickedCallback = onYesClicked;
            noClickedCallback = onNoClicked;
            foreach (InputBinding binding in duplicateBindings)
            {
                TextMeshProUGUI bindingText = Instantiate(bindingListingTextPrefab, duplicateBindingItemsLocation);
                // Maps the binding's action map to a section label; GameControls and Modifiers
                // share the game label, and any other map gives an empty string, producing a line
                // such as " - name".
                string bindingMap = Game.Context.Ctx.Deps.InputActions.FindAction(binding.action).actionMap.name switch
                {
                    "GameControls" => lsControlsGame.GetLocalizedString(),
                    "Modifiers" => lsControlsGame.GetLocalizedString(),
                    "TimeControls" => lsControlsTime.GetLocalizedString(),
                    "CameraControls" => lsControlsCamera.GetLocalizedString(),
                    "UIControls" => lsControlsUi.GetLocalizedString(),
                    _ => string.Empty
                };
                // The action name is looked up under keybind_ plus the action, for example
                // keybind_Pause, in the current locale's table; a missing entry gives an empty
                // string.
                string localizedBindingName = keybindsStringTable.GetTable().GetEntry($"keybind_{binding.action}")?.Value ?? string.Empty;
                // A blank result retries the same key in the fallback locale, and a null result
                // there also becomes empty.
                if (StringUtils.IsNullEmptyOrWhiteSpace(localizedBindingName))
                    localizedBindingName = LocalizationSettings.StringDatabase.GetLocalizedString(keybindsStringTable.TableReference, $"keybind_{binding.action}", fallbackLocale) ?? string.Empty;

                bindingText.text = $"{bindingMap} - {localizedBindingName}";
            }
        }

        public void YesClicked()
        {
            yesClickedCallback();
            Hide();
        }

        public void NoClicked()
        {
            noClickedCallback();
            Hide();
        }
    }
}
