/*
 * Base panel that stores the object to display, shows itself and raises DetailPanelShown with it.
 */
using Game.Controller;

namespace Game.Hud.Panels
{
	public abstract class DetailPanel : AbstractUiView
	{
		public object Model;

		public virtual void SetObjectToDisplay(object obj)
		{
			Model = obj;
			Show();
			Deps.EventManager.TriggerEvent(Deps.EventManager.DetailPanelShown, Model);
		}
	}
}
