/*
 * Abstract addressable placeable for the bottom bar, whose height defaults to 175 and can be
 * overridden.
 */
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Hud.InGame.BottomBar
{

public abstract class BottomBarPlaceable : AddressablePlaceable
{
    public virtual float BottomBarHeight { get; } = 175f;

    protected BottomBarPlaceable(string address) : base(address)
    {
    }
}
}
