/*
 * Unity UI view for the music mixer panel. Init must run before any refresh, because the model
 * reference stays null until then. On each UI update it polls the model and writes to the buttons,
 * dropdown, sliders and track label with the WithoutNotify setters, so refreshing never fires the
 * change callbacks that would send values back into the model. User actions reach the model only
 * through the public handlers. The dropdown index-to-mix mapping appears in both OnMixChanged and
 * OnUiUpdate, and the two must stay in step.
 */
using Game;
using Game.Hud;
using Game.Hud.InGame.InfoPanel;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Context = Game.Context;

namespace Mods.MusicPlayer
{
    public class MusicPlayerPanelView : InfoPanelView
    {
        /// <summary>
        /// Width the panel uses when expanded. The model's CanExpand is false.
        /// </summary>
        public override float ExpandedWidth => 600;

        [SerializeField] private TextMeshProUGUI disabledByStory;
        [SerializeField] private GameObject content;
        [SerializeField] private TMP_Dropdown mixDropdown;
        [SerializeField] private ToggleButton playButton;
        [SerializeField] private ToggleButton pauseButton;
        [SerializeField] private NormalButton stopButton;
        [SerializeField] private TextMeshProUGUI trackName;
        [SerializeField] private Utils.CachedLocalizedString LsNone;

        [Space]
        [SerializeField] private Slider layer1;
        [SerializeField] private Slider layer2;
        [SerializeField] private Slider layer3;
        [SerializeField] private Slider layer4;
        [SerializeField] private Slider layer5;

        [SerializeField] private GameObject advancedSection;

        private MusicPlayerPanelModel musicPlayerPanelModel = null;
        private InfoPanelWithTitlebarView titleBarView;

        protected override void Awake()
        {
            base.Awake();
            titleBarView = GetComponent<InfoPanelWithTitlebarView>();
            // The advanced section with the layer sliders starts hidden. Only SettingClicked shows
            // it.
            advancedSection.SetActive(false);
        }

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            // Init expects a MusicPlayerPanelModel. With any other model type this cast yields
            // null.
            musicPlayerPanelModel = model as MusicPlayerPanelModel;
            titleBarView.Init(model);
        }

        public void OnMixChanged()
        {
            // Silent is also the result for any dropdown index outside 0 to 4.
            var mix = MusicController.MixType.Silent;
            switch (mixDropdown.value)
            {
                case 0:
                    mix = MusicController.MixType.Default;
                    break;
                case 1:
                    mix = MusicController.MixType.SoloLayer;
                    break;
                case 2:
                    mix = MusicController.MixType.MultiLayer;
                    break;
                case 3:
                    mix = MusicController.MixType.Silent;
                    break;
                case 4:
                    mix = MusicController.MixType.Custom;
                    break;
            }
            musicPlayerPanelModel.SetAutoMix(mix);
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Play shows as on only while playing and not paused. Pause follows the paused state,
            // so at most one of the two appears on.
            playButton.SetIsOnWithoutNotify(musicPlayerPanelModel.Playing && !musicPlayerPanelModel.Paused);
            pauseButton.SetIsOnWithoutNotify(musicPlayerPanelModel.Paused);
            // Stop can be clicked only while something is playing.
            stopButton.Interactable = musicPlayerPanelModel.Playing;

            switch (musicPlayerPanelModel.CurrentMix)
            {
                case MusicController.MixType.Default:
                    mixDropdown.SetValueWithoutNotify(0);
                    break;
                case MusicController.MixType.SoloLayer:
                    mixDropdown.SetValueWithoutNotify(1);
                    break;
                case MusicController.MixType.MultiLayer:
                    mixDropdown.SetValueWithoutNotify(2);
                    break;
                case MusicController.MixType.Silent:
                    mixDropdown.SetValueWithoutNotify(3);
                    break;
                case MusicController.MixType.Custom:
                    mixDropdown.SetValueWithoutNotify(4);
                    break;
            }

            layer1.SetValueWithoutNotify(musicPlayerPanelModel.Layer1Intensity);
            layer2.SetValueWithoutNotify(musicPlayerPanelModel.Layer2Intensity);
            layer3.SetValueWithoutNotify(musicPlayerPanelModel.Layer3Intensity);
            layer4.SetValueWithoutNotify(musicPlayerPanelModel.Layer4Intensity);
            layer5.SetValueWithoutNotify(musicPlayerPanelModel.Layer5Intensity);

            // Falls back to the localized "none" text when the controller has no track name.
            trackName.text = Context.Ctx.Deps.MusicController.TrackName ?? LsNone.GetLocalizedString();

            disabledByStory.gameObject.SetActiveWithCheck(musicPlayerPanelModel.IsLockedByStory);
            content.SetActiveWithCheck(!musicPlayerPanelModel.IsLockedByStory);
        }

        public void PlayClicked() => musicPlayerPanelModel.Play();

        public void PauseClicked() => musicPlayerPanelModel.Pause();

        /// <summary>
        /// Toggles the advanced section on each click.
        /// </summary>
        public void SettingClicked() => advancedSection.SetActive(!advancedSection.activeSelf);

        public void StopClicked() => musicPlayerPanelModel.Stop();
        public void PrevClicked() => musicPlayerPanelModel.Prev();
        public void NextClicked() => musicPlayerPanelModel.Next();

        /// <summary>
        /// Sends all five slider values together, so moving any one slider rewrites every layer and
        /// switches the mix to Custom through the model.
        /// </summary>
        public void LayerIntensityChanged()
        {
            musicPlayerPanelModel.LayerIntensity(
                layer1.value,
                layer2.value,
                layer3.value,
                layer4.value,
                layer5.value);
        }
    }
}
