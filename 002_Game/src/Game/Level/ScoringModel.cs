using Core.Meta;
using Core.Meta.Story;
using Core.Timetable;
using Rendania.Services;
using Rendania.View.Cameras;
using Rendania.WorldMap;
using Game.Contract;
using Game.Railroad;
using Game.Schedule.TrainBuilder;
using UnityEngine;
using UnityEngine.Localization;
using Utils;

namespace Game.Level
{
    public enum ScoringModel
    {
        /// <summary>
        /// None is declared last, so it is not the default value of this enum.
        /// </summary>
        Score,
        Economy,
        RushHour,
        None
    }
}
