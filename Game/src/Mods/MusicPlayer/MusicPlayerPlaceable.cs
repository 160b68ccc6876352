/*
 * Places the music mixer info panel from its prefab on a canvas and creates a new
 * MusicPlayerPanelModel each time.
 */
using Game.FocusViews.Placeables;
using Game.Hud.InGame.InfoPanel;

namespace Mods.MusicPlayer
{
    public class MusicPlayerPlaceable : InfoPanelPlaceable
    {
        public MusicPlayerPlaceable() : base("Assets/Mods/MusicPlayer/Music Mixer Info Panel.prefab")
        {
        }

        public override bool UsingCanvas => true;

        protected override InfoPanelModel CreateModel() => new MusicPlayerPanelModel();
    }
}
