/*
 * Connects the scheduler office model to the shared board office behaviour, with no additions.
 */
namespace Game.Building.SchedulerOffice;

using Office;

public class BoardSchedulerOffice : BoardOffice<SchedulerOffice> { }
