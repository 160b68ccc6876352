/*
 * Serializable saved state for the music player panel. Load builds a new model at the saved panel
 * location and then lets LoadBase restore the base panel fields.
 */
using System;
using Game.Hud.InGame.InfoPanel;

namespace Mods.MusicPlayer
{
    [Serializable]
    public class SavedMusicPlayerPanelModel : InfoPanelModel.SavedInfoPanelModel
    {
        private SavedMusicPlayerPanelModel()
        {
        }

        public SavedMusicPlayerPanelModel(MusicPlayerPanelModel model) : base(model)
        {
        }

        public override InfoPanelModel Load()
        {
            // The model is created with the saved location first, because LoadBase fills in an
            // existing model rather than creating one.
            var loaded = new MusicPlayerPanelModel(CurrentPanelLocation);
            LoadBase(loaded);
            return loaded;
        }
    }
}
