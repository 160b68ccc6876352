/*
 * A GameIcon subclass with no members of its own.
 */
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.GameIcons.MissingSignal
{
    public class MissingSignalIcon : GameIcon
    {
    }
}
