/*
 * Empty notification subclass marked obsolete; its message names a new task system.
 */
using Game.Hud.Notification;
using Game.Context;

namespace Game.Level
{

	[System.Obsolete("New Task system will be used")]
	public class DispatchTrainsTask : Notification
	{
	}
}
