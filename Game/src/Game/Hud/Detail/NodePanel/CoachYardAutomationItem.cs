/*
 * Lets the player set, for one train type, how far ahead a coach yard auto-dispatches and whether
 * auto-dispatch is on. Init and SetCoachYard must both run before the first Update, because Update
 * reads the yard's per-type dictionaries every frame. Update copies the model into the UI: the
 * minutes label and the minus button change only when the advance changes, and the checkbox is
 * mirrored from the model. IncreaseAdvance and OnToggleToggled write user input back to the same
 * dictionaries.
 */
using System;
using Game.Contract;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.Detail.NodePanel
{
    public class CoachYardAutomationItem : MonoBehaviour
    {
        public CustomCheckbox ToggleButton;
        public TextMeshProUGUI Advance;
        public CustomButton MinusOneMinuteButton;

        private TrainType trainType;
        private CoachYard coachYard;
        /// <summary>
        /// Last advance drawn to the label; the label and minus button are rewritten only when the
        /// yard's value differs from this.
        /// </summary>
        private TimeSpan oldAdvance = TimeSpan.FromMinutes(20);

        public void Init(TrainType trainType)
        {
            this.trainType = trainType;
        }

        public void SetCoachYard(CoachYard coachYard)
        {
            this.coachYard = coachYard;
        }

        private void Update()
        {
            var advance = coachYard.AutoDispatchingAdvance[trainType];
            if (oldAdvance != advance)
            {
                Advance.text = $"{advance.TotalMinutes}";
                // Disables the minus button once the advance is at or below the floor that
                // IncreaseAdvance clamps to.
                MinusOneMinuteButton.Interactable = advance > CoachYard.MinimalAdvance;
                oldAdvance = advance;
            }
            
            if (ToggleButton.IsOn != coachYard.AutoDispatchingEnabled[trainType])
            {
                // Updates the checkbox without raising its callback, so syncing from the model
                // does not call OnToggleToggled and write the same value back.
                ToggleButton.SetIsOnWithoutNotify(coachYard.AutoDispatchingEnabled[trainType]);
            }
        }

        [UsedImplicitly]
        public void IncreaseAdvance(int diff)
        {
            // Holding the secondary modifier multiplies the step by ten, so a diff of -1 becomes
            // -10 minutes.
            if (Context.Ctx.Deps.InputController.SecondaryModifKeyPressed())
                diff *= 10;
            
            coachYard.AutoDispatchingAdvance[trainType] += TimeSpan.FromMinutes(diff);

            // If a step pushes the advance below CoachYard.MinimalAdvance, it is reset to that
            // floor, so a large negative step stops at the minimum.
            if (coachYard.AutoDispatchingAdvance[trainType] < CoachYard.MinimalAdvance)
            {
                coachYard.AutoDispatchingAdvance[trainType] = CoachYard.MinimalAdvance;
            }
        }
        
        [UsedImplicitly]
        public void OnToggleToggled()
        {
            coachYard.AutoDispatchingEnabled[trainType] = ToggleButton.IsOn;
        }
    }
}
