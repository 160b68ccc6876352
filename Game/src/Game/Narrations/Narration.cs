/*
 * Models a voiceover narration with a delay, an optional time-speed constraint and subtitles keyed
 * by display time, identified only by its Uuid. SavedNarration persists the full state and
 * rebuilds an equal copy, while SavedNarrationReference keeps just the Uuid and resolves the live
 * instance through the narration controller.
 */
using System;
using System.Collections.Generic;
using Game.Context;

namespace Game.Narrations {
	public class Narration {
		public string Uuid { get; }

		public string Voiceover { get; }
		private Dictionary<TimeSpan, string> subtitles = new Dictionary<TimeSpan, string>();
		public bool Finished { get; set;}
		public bool Dequeued { get; set; }

		public float Delay { get; }
		public int? TimeSpeedConstraint { get; }

		public Narration (string voiceover, float delay = 0f, int? timeSpeedConstraint = null, string uuid = null) {
			// Passing a uuid preserves identity across save and load; otherwise a fresh Guid is
			// used.
			this.Uuid = uuid ?? Guid.NewGuid().ToString();
			this.Voiceover = voiceover;
			this.Delay = delay;
			this.TimeSpeedConstraint = timeSpeedConstraint;
		}

		/// <summary>
		/// A second subtitle at the same display time replaces the first.
		/// </summary>
		public void AddSubtitle(TimeSpan displayTime, string localizedString) => subtitles[displayTime] = localizedString;

		#region Equality members

		protected bool Equals (Narration other) {
			return Uuid == other.Uuid;
		}

		public override bool Equals (object obj) {
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Exact type match, so a subclass never equals a base Narration sharing its Uuid.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((Narration) obj);
		}

		public override int GetHashCode () {
			return (Uuid != null ? Uuid.GetHashCode() : 0);
		}

		public static bool operator == (Narration left, Narration right) {
			// The static object.Equals handles null operands before reaching the override.
			return Equals(left, right);
		}

		public static bool operator != (Narration left, Narration right) {
			return !Equals(left, right);
		}

		#endregion
		
		[Serializable]
		public class SavedNarration {
			private readonly string uuid;
			private readonly string voiceover;
			private readonly float delay;
			private readonly int? timeSpeedConstraint;
			private readonly Dictionary<TimeSpan, string> subtitles;

			private SavedNarration() {}
			
			public SavedNarration(Narration item) {
				uuid = item.Uuid;
				voiceover = item.Voiceover;
				// Shares the dictionary instance. Finished and Dequeued are not saved, so loaded
				// narrations start with both false.
				subtitles = item.subtitles;
				delay = item.Delay;
				timeSpeedConstraint = item.TimeSpeedConstraint;
			}

			public Narration Load() {
				return new Narration(voiceover, delay, timeSpeedConstraint, uuid) {
					subtitles = subtitles,
				};
			}
		}
		
		[Serializable]
		public class SavedNarrationReference {
			private readonly string uuid;

			private SavedNarrationReference() {}
			
			public SavedNarrationReference(Narration narration) {
				uuid = narration.Uuid;
			}

			public Narration Load() {
				// The controller must know this uuid when Load runs.
				return Ctx.Deps.NarrationController.GetNarrationByUuid(uuid);
			}
		}
	}
}
