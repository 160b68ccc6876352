/*
 * Shows the focused service route in the bottom bar: an editable name, one chip per route step,
 * and an error line. SetPlaceable stores the route placeable and hides the chip template, then
 * Refresh rebuilds the whole view from the placeable. Chip clicks and hovers, and name edits, go
 * back to the placeable's callbacks with the step index.
 */
using System.Collections.Generic;
using Game.Placeables;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class ServiceRouteFocusBottomBarView : FocusBottomBarView
    {
        [SerializeField] private CustomInputField nameField;
        [SerializeField] private RectTransform chipContainer;
        [SerializeField] private ServiceRouteStepChipView chipTemplate;
        [SerializeField] private TMPro.TextMeshProUGUI errorLabel;

        /// <summary>
        /// Set by the cast in SetPlaceable, so a model of any other type throws there.
        /// </summary>
        private ServiceRouteFocusBottomBarPlaceable routePlaceable;

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            routePlaceable = (ServiceRouteFocusBottomBarPlaceable)model;

            if (chipTemplate != null)
            {
                // The template stays in the container as a hidden prototype, and only its clones
                // are shown.
                chipTemplate.gameObject.SetActive(false);
            }

            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (routePlaceable == null)
            {
                return;
            }

            if (nameField != null && nameField.InputField != null)
            {
                // Set without notify so refreshing doesn't trigger OnNameEdit and send the name
                // back.
                nameField.InputField.SetTextWithoutNotify(routePlaceable.RouteName);
            }

            if (chipContainer != null)
            {
                // Goes backwards over the children and skips the template. Unity destroys objects
                // at the end of the frame, so the old chips vanish only then.
                for (int i = chipContainer.childCount - 1; i >= 0; i--)
                {
                    if (chipTemplate != null && chipContainer.GetChild(i) == chipTemplate.transform)
                    {
                        continue;
                    }
                    Destroy(chipContainer.GetChild(i).gameObject);
                }
            }

            IReadOnlyList<ServiceRouteFocusBottomBarPlaceable.StepRow> steps = routePlaceable.Steps;
            if (steps != null && chipTemplate != null && chipContainer != null)
            {
                for (int i = 0; i < steps.Count; i++)
                {
                    // A per-iteration copy, so each chip's callbacks keep their own index rather
                    // than the loop's final value.
                    int stepIndex = i;
                    ServiceRouteFocusBottomBarPlaceable.StepRow row = steps[i];
                    ServiceRouteStepChipView chip = Instantiate(chipTemplate, chipContainer);
                    chip.gameObject.SetActive(true);
                    // Ordinals start at 1 for display, while callbacks get the zero-based step
                    // index.
                    chip.Bind(stepIndex + 1, row.Kind, row.Label,
                              () => routePlaceable.OnTruncateFrom?.Invoke(stepIndex),
                              () => routePlaceable.OnStepHoverStart?.Invoke(stepIndex),
                              () => routePlaceable.OnStepHoverEnd?.Invoke());
                }
            }

            if (errorLabel != null)
            {
                LocalizeStringEvent localize = errorLabel.GetComponent<LocalizeStringEvent>();
                if (localize != null)
                {
                    // Turned off so localisation can't overwrite the route-specific error text set
                    // next.
                    localize.enabled = false;
                }
                errorLabel.text = routePlaceable.ErrorText;
                // Hidden whenever the error text is null or empty.
                errorLabel.gameObject.SetActive(!string.IsNullOrEmpty(routePlaceable.ErrorText));
            }
        }

        public void OnNameEdit()
        {
            routePlaceable?.OnNameChanged?.Invoke(nameField.InputField.text);
        }
    }
}
