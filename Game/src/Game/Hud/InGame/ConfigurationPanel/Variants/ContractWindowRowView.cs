/*
 * Edits one contract window, held as a start and an end time of day, and lets the user rename it,
 * delete it, or move either end by 30 minutes, or by one hour while the secondary modifier key is
 * held. Bind must run first: it stores the id, both times and a list-changed callback, and sets
 * the flag that every handler checks. Each accepted change refreshes the time labels and stepper
 * states, then sends an upsert command with the name field text and both times as ticks. Delete
 * sends a delete command and then calls the callback. Times wrap on a 24-hour circle, so a window
 * may span midnight, and any step that would leave it shorter than one hour is refused.
 */
namespace Game.Hud.InGame.ConfigurationPanel.Variants {
    using System;
    using Game.Context;
    using Multiplayer.Commands.Game.Contracts;
    using TMPro;
    using UIElements;
    using UnityEngine;
    using UnityEngine.Localization.Components;
    using Utils;

    /// <summary>
    /// One contract-complete window row: a name field and Start/End steppers plus a
    /// delete button. Every change sends an UpsertContractWindowCommand.
    /// </summary>
    public class ContractWindowRowView : MonoBehaviour {
        /// <summary>
        /// Modulus used by Wrap, so every stored time stays in [0, 24h).
        /// </summary>
        private static readonly TimeSpan Day = TimeSpan.FromHours(24);
        private static readonly TimeSpan StepAmountSmall = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan StepAmountLarge = TimeSpan.FromHours(1);
        /// <summary>
        /// Smallest allowed forward distance from start to end, measured around midnight by Length.
        /// </summary>
        private static readonly TimeSpan MinLength = TimeSpan.FromHours(1);

        [SerializeField]
        private TMP_InputField nameInput;
        [SerializeField]
        private TextMeshProUGUI startLabel;
        [SerializeField]
        private TextMeshProUGUI endLabel;
        [SerializeField]
        private NormalButton startDownButton;
        [SerializeField]
        private NormalButton startUpButton;
        [SerializeField]
        private NormalButton endDownButton;
        [SerializeField]
        private NormalButton endUpButton;
        [SerializeField]
        private NormalButton deleteButton;

        private string uuid;
        private TimeSpan start;
        private TimeSpan end;
        private Action onListChanged;
        /// <summary>
        /// Stays false until Bind runs, so prefab clicks or edits that arrive before then return
        /// early and send nothing.
        /// </summary>
        private bool bound;

        /// <summary>
        /// SetTextWithoutNotify fills the field without firing its change events; the labels and
        /// steppers are refreshed before the flag is set.
        /// </summary>
        public void Bind(string uuid, string name, TimeSpan start, TimeSpan end, Action onListChanged) {
            this.uuid = uuid;
            this.start = start;
            this.end = end;
            this.onListChanged = onListChanged;

            if (nameInput != null) {
                nameInput.SetTextWithoutNotify(name ?? "");
            }
            RefreshTimeLabels();
            RefreshSteppers();
            bound = true;
        }

        // Button onClick handlers wired in the prefab.

        public void OnStartDownClicked()
            => StepStart(-1, Ctx.Deps.InputController.SecondaryModifKeyPressed());

        public void OnStartUpClicked()
            => StepStart(1, Ctx.Deps.InputController.SecondaryModifKeyPressed());

        public void OnEndDownClicked()
            => StepEnd(-1, Ctx.Deps.InputController.SecondaryModifKeyPressed());

        public void OnEndUpClicked()
            => StepEnd(1, Ctx.Deps.InputController.SecondaryModifKeyPressed());

        /// <summary>
        /// Example: start 23:30, end 01:00, small step up gives Wrap(24:00) = 00:00, and
        /// Length(00:00, 01:00) = 1h, which is accepted. A further step gives 00:30 with length
        /// 0:30, which is refused, and nothing is sent.
        /// </summary>
        private void StepStart(int dir, bool largeStep) {
            if (!bound) {
                return;
            }
            TimeSpan step = largeStep ? StepAmountLarge : StepAmountSmall;
            // dir is -1 or 1; Wrap brings a negative or 24h-plus sum back into the day.
            TimeSpan candidate = Wrap(start.Ticks + dir * step.Ticks);
            if (Length(candidate, end) < MinLength) {
                return; // would collapse the window below the minimum
            }
            start = candidate;
            RefreshTimeLabels();
            RefreshSteppers();
            SendUpsert();
        }

        private void StepEnd(int dir, bool largeStep) {
            if (!bound) {
                return;
            }
            TimeSpan step = largeStep ? StepAmountLarge : StepAmountSmall;
            // Example: start 06:00, end 07:00, end down 30 minutes gives 06:30, length 0:30 < 1h,
            // so the step is refused.
            TimeSpan candidate = Wrap(end.Ticks + dir * step.Ticks);
            if (Length(start, candidate) < MinLength) {
                return;
            }
            end = candidate;
            RefreshTimeLabels();
            RefreshSteppers();
            SendUpsert();
        }

        // Fired by the InputField's onEndEdit.
        public void OnNameEndEdit() {
            if (!bound) {
                return;
            }
            SendUpsert();
        }

        public void OnDeleteClicked() {
            if (!bound) {
                return;
            }
            // onListChanged is the panel's Rebuild, so deleting one row rebuilds the whole list.
            Ctx.Deps.CommandController.SendCommand(new DeleteContractWindowCommand { Uuid = uuid });
            onListChanged?.Invoke();
        }

        /// <summary>
        /// The name is read from the field at send time, so a stepper change also sends whatever
        /// text is currently in the field.
        /// </summary>
        private void SendUpsert() {
            Ctx.Deps.CommandController.SendCommand(new UpsertContractWindowCommand {
                Uuid = uuid,
                Name = nameInput != null ? nameInput.text : "",
                StartTicks = start.Ticks,
                EndTicks = end.Ticks
            });
        }

        private void RefreshTimeLabels() {
            SetText(startLabel, start.TimeHHMM());
            SetText(endLabel, end.TimeHHMM());
        }

        /// <summary>
        /// Buttons are judged on the 30-minute step only, so a one-hour step through an enabled
        /// button can still be refused by the check in StepStart or StepEnd.
        /// </summary>
        private void RefreshSteppers() {
            if (startDownButton != null) {
                startDownButton.Interactable = Length(Wrap(start.Ticks - StepAmountSmall.Ticks), end) >= MinLength;
            }
            if (startUpButton != null) {
                startUpButton.Interactable = Length(Wrap(start.Ticks + StepAmountSmall.Ticks), end) >= MinLength;
            }
            if (endDownButton != null) {
                endDownButton.Interactable = Length(start, Wrap(end.Ticks - StepAmountSmall.Ticks)) >= MinLength;
            }
            if (endUpButton != null) {
                endUpButton.Interactable = Length(start, Wrap(end.Ticks + StepAmountSmall.Ticks)) >= MinLength;
            }
        }

        // Wrap a tick count into [0, 24h).
        private static TimeSpan Wrap(long ticks) {
            // C# % keeps the sign of the dividend: -30 minutes of ticks % one day is still -30
            // minutes, and adding one day gives 23:30.
            long total = Day.Ticks;
            long wrapped = ticks % total;
            if (wrapped < 0) {
                wrapped += total;
            }
            return new TimeSpan(wrapped);
        }

        // Forward circular length from start → end, in [0, 24h).
        private static TimeSpan Length(TimeSpan s, TimeSpan e)
            => Wrap(e.Ticks - s.Ticks);

        /// <summary>
        /// A missing label is skipped.
        /// </summary>
        private static void SetText(TextMeshProUGUI t, string s) {
            if (t == null) {
                return;
            }
            var localized = t.GetComponent<LocalizeStringEvent>();
            if (localized != null) {
                localized.enabled = false; // else it overwrites our .text
            }
            t.text = s;
        }
    }
}
