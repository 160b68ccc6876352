/*
 * Lists played narration subtitles in reverse order and pauses game time while the panel is open.
 * HidePanel resumes time only if it was running when the panel was shown. OnUiUpdate rebuilds the
 * text when the subtitle count changes.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using TMPro;
using UnityEngine;

namespace Game.Hud {
	public class MessageLogPanel : AbstractUiView {
		[SerializeField]
		TextMeshProUGUI messagesText;

		bool wasTimePaused;
		List<string> lastShownSubtitles;

		protected override void OnShow() {
			base.OnShow();
			wasTimePaused = Ctx.Deps.GameControllers.TimeController.Paused;
			Ctx.Deps.GameControllers.TimeController.PauseTime(false);
			RefreshSubtitles();
		}

		protected override void OnUiUpdate() {
			base.OnUiUpdate();

			if (!IsShown()) return;

			// Only the counts are compared, so a change in content that keeps the count the same
			// is not picked up.
			if (lastShownSubtitles.Count != Ctx.Deps.NarrationController.GetPlayedNarrationSubtitles().Count) {
				RefreshSubtitles();
			}
		}

		void RefreshSubtitles() {
			lastShownSubtitles = Ctx.Deps.NarrationController.GetPlayedNarrationSubtitles().ToList();
			// Reverses the order returned by the narration controller before the text is built.
			lastShownSubtitles.Reverse();

			messagesText.text = string.Empty;
			foreach (string subtitle in lastShownSubtitles) {
				messagesText.text = messagesText.text + subtitle.Trim() + "\n";
			}
		}

		public void HidePanel() {
			Ctx.Deps.MenuController.HideMessageLog();
			if (!wasTimePaused) {
				Ctx.Deps.GameControllers.TimeController.ResumeTime();
			}
		}
	}
}
