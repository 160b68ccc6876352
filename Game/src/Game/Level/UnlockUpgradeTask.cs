/*
 * Empty subclass of the HUD Notification, marked Obsolete so any remaining reference is flagged at
 * build time.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Game.Level
{
    [Obsolete]
    public class UnlockUpgradeTask : global::Game.Hud.Notification.Notification
    {
    }
}
