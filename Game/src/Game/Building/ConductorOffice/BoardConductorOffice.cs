/*
 * Ties the conductor office model to the generic board office base type.
 */
using Game.Board.Build;
using Game.Building.Office;
using UnityEngine;

namespace Game.Building.ConductorOffice
{
    public class BoardConductorOffice : BoardOffice<ConductorOffice>
    {
    }
}
