/*
 * Holds four Unity-serialized colors for default, possible-build, impossible-build and selected
 * grid states.
 */
using UnityEngine;

namespace Game.Board.Build
{
    public class GridColors : MonoBehaviour
    {
        public Color DefaultColor;
        public Color PossibleBuildColor;
        public Color ImpossibleBuildColor;
        public Color SelectedColor;
    }
}
