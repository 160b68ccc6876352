/*
 * A map list entry for one level definition. Each click handler first runs the base handler, then
 * passes Item to the matching base helper: Play, Continue, PlayNew or Details, the last with fresh
 * DefaultSettings. Selecting a map also sets ActionsShown after the base selection has run, and
 * the three visibility overrides only call the base.
 */
using Game.Context;
using Game.Level;
using UnityEngine;

namespace Game.Hud.MainMenu
{
	[ExecuteInEditMode]
	public class MapItem : MapItemBase<LevelDefinition>
	{
		public override void SetItem(LevelDefinition item, bool even = false)
		{
			base.SetItem(item, even);
			SetItemLevelDefinition(item, even);
		}

		protected override void SetDetailVisibility(bool shown)
		{
			base.SetDetailVisibility(shown);
		}

		protected override void SetCompletionVisibility(bool shown)
		{
			base.SetCompletionVisibility(shown);
		}

		protected override void SetDifficultyVisibility(bool shown)
		{
			base.SetDifficultyVisibility(shown);
		}

		protected override void SelectMap()
		{
			base.SelectMap();

			ActionsShown = true;
		}

		public override void PlayClicked()
		{
			base.PlayClicked();
			Play(Item);
		}

		public override void ContinueClicked()
		{
			base.ContinueClicked();
			Continue(Item);
		}

		public override void PlayNewClicked()
		{
			base.PlayNewClicked();
			PlayNew(Item);
		}

		public override void DetailsClicked()
		{
			base.DetailsClicked();
			Details(Item, new DefaultSettings());
		}
	}
}
