/*
 * Map list entry for tutorials that, after the base setup in Awake, always shows details and marks
 * the map as neither downloaded nor authored by the player.
 */
using System;
using DG.Tweening;
using FMOD.Studio;
using Game.Level;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hud.MainMenu
{
    public class MapItemTutorial : MapItem
    {
        protected override void Awake()
        {
            base.Awake();

            DetailsShown = true;
            MapIsDownloaded = false;
            IsAuthor = false;
        }
    }
}
