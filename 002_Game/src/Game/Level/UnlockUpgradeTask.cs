using System;
using DG.Tweening;
using Game.Communication;
using Game.Context;
using Game.Graph;
using Game.Hud.Dialog;
using Game.Hud.Popups;
using Game.Hud.Util.TweenAnimation;
using Game.Map;
using Game.Railroad;
using Game.Schedule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Game.Localization;
using Game.Audio;
using Game.Heroes;

namespace Game.Level
{
    /// <summary>
    /// Kept only as an empty type marked obsolete; it adds nothing to Notification.
    /// </summary>
    [Obsolete]
    public class UnlockUpgradeTask : global::Game.Hud.Notification.Notification
    {
    }
}
