/*
 * The board-side object for a dispatcher office, using the generic office board behaviour
 * unchanged.
 */
using Game.Board;
using Game.Building.Office;

namespace Game.Building.DispatcherOffice
{
    public class BoardDispatcherOffice : BoardOffice<DispatcherOffice> { }
}
