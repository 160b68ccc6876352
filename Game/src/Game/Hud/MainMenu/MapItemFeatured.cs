/*
 * Map entry that keeps whatever screenshot is already shown, since UpdateScreenshot does nothing,
 * and opens its details with fresh DefaultSettings without calling the base DetailsClicked.
 */
using System;
using System.Collections;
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
    public class MapItemFeatured : MapItem
    {
        protected override IEnumerator UpdateScreenshot(LevelDefinition levelDefinition)
        {
            yield break;
        }

        public override void DetailsClicked()
        {
            Details(Item, new DefaultSettings(), mapScreenshot.Image.texture);
        }
    }
}
