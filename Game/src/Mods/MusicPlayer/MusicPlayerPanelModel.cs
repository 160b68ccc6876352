/*
 * Model behind the music mixer info panel. It keeps no music state of its own: every property
 * reads from the shared MusicController through Context.Ctx.Deps, and every action is forwarded to
 * it. The view polls these properties to refresh itself and calls the action methods on user
 * input. GetSavedState turns the panel into a SavedMusicPlayerPanelModel for saving, and that
 * type's Load rebuilds the panel.
 */
using System;
using Game;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.InfoPanel;
using Context = Game.Context;

namespace Mods.MusicPlayer
{
    public class MusicPlayerPanelModel : InfoPanelModel
    {
        public override Type ViewType => typeof(MusicPlayerPanelView);
        public override bool HasHint => false;
        public override bool HasSettings => true;

        public override bool CanExpand => false;

        public override string PanelIcon => "\uF3B5";

        public override PanelLocation PreferredInstantiateLocation => InfoPanelModel.PanelLocation.Left;

        /// <summary>
        /// Layer indices passed to the controller are 1 to 5. Each LayerNIntensity property reads
        /// one of them.
        /// </summary>
        public float Layer1Intensity
            => Context.Ctx.Deps.MusicController.GetLayerIntensity(1);

        public float Layer2Intensity
            => Context.Ctx.Deps.MusicController.GetLayerIntensity(2);

        public float Layer3Intensity
            => Context.Ctx.Deps.MusicController.GetLayerIntensity(3);

        public float Layer4Intensity
            => Context.Ctx.Deps.MusicController.GetLayerIntensity(4);

        public float Layer5Intensity
            => Context.Ctx.Deps.MusicController.GetLayerIntensity(5);

        public bool Playing => Context.Ctx.Deps.MusicController.IsPlaying;
        public bool Paused => Context.Ctx.Deps.MusicController.IsPaused;

        /// <summary>
        /// Always false, so the view always shows the player content and never the story notice.
        /// </summary>
        public bool IsLockedByStory => false;

        public MusicController.MixType CurrentMix => Context.Ctx.Deps.MusicController.CurrentMix;

        public MusicPlayerPanelModel(PanelLocation panelLocation = PanelLocation.Preferred) : base(panelLocation, PanelOwnership.User)
        {
        }

        public override InfoPanelModel.SavedInfoPanelModel GetSavedState() => new SavedMusicPlayerPanelModel(this);

        /// <summary>
        /// When paused, Play resumes the current track. Otherwise it starts a random track by name.
        /// </summary>
        public void Play()
        {
            if (Paused)
            {
                Context.Ctx.Deps.MusicController.ResumeMusic();
                return;
            }
            Context.Ctx.Deps.MusicController.PlayByName(Context.Ctx.Deps.MusicController.GetRandomTrackName(), 0);
        }

        /// <summary>
        /// Acts as a toggle: it resumes when paused and pauses when not.
        /// </summary>
        public void Pause()
        {
            if (Context.Ctx.Deps.MusicController.IsPaused)
            {
                Context.Ctx.Deps.MusicController.ResumeMusic();
            }
            else
            {
                Context.Ctx.Deps.MusicController.PauseMusic();
            }
        }

        public void Stop()
        {
            Context.Ctx.Deps.MusicController.Stop();
        }

        /// <summary>
        /// Switches the mix to Custom before writing all five intensities, so any manual slider
        /// change leaves the mixer in Custom. The view's dropdown then shows index 4 on its next
        /// refresh.
        /// </summary>
        public void LayerIntensity(float layer1Value, float layer2Value, float layer3Value, float layer4Value, float layer5Value)
        {
            Context.Ctx.Deps.MusicController.ChangeMixTo(MusicController.MixType.Custom, false);

            Context.Ctx.Deps.MusicController.SetLayerIntensity(1, layer1Value);
            Context.Ctx.Deps.MusicController.SetLayerIntensity(2, layer2Value);
            Context.Ctx.Deps.MusicController.SetLayerIntensity(3, layer3Value);
            Context.Ctx.Deps.MusicController.SetLayerIntensity(4, layer4Value);
            Context.Ctx.Deps.MusicController.SetLayerIntensity(5, layer5Value);
        }

        public void SetAutoMix(MusicController.MixType newMix)
            => Context.Ctx.Deps.MusicController.ChangeMixTo(newMix, false);
        public void Prev() => Context.Ctx.Deps.MusicController.Prev();
        public void Next() => Context.Ctx.Deps.MusicController.Next();
    }
}
