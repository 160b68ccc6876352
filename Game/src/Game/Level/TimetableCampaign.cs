/*
 * Timetable campaign level. Its script derives directly from LevelScript, so unlike the mini
 * tutorials it leaves save/load alone; Start logs and registers WakefieldChapter with the story
 * controller.
 */
using Game.Context;
using Game.Story.Tutorial;
using UnityEngine;

namespace Game.Level {
    public class TimetableCampaign : Level {
        public TimetableCampaign() {
            LevelScript = new TimetableCampaignScript();
        }

        public class TimetableCampaignScript : LevelScript {
            protected override void Start() {
                Debug.Log("Starting the timetable campaign");
                Ctx.Deps.StoryController.RegisterChapter(new WakefieldChapter());
            }
        }
    }
}
