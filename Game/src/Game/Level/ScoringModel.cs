/*
 * Names the scoring models a level can use, with None as an explicit option.
 */
using Game.Contract;
using Game.Railroad;
using static Game.Schedule.TrainBuilder;
using UnityEngine;
using UnityEngine.Localization;
using Utils;

namespace Game.Level
{
    public enum ScoringModel
    {
        Score,
        Economy,
        RushHour,
        None
    }
}
