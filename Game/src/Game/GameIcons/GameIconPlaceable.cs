/*
 * Base logic for board icons: holds the texts and colours the view reads, plus hover and selection
 * state. Each instance subscribes to three EventManager events in its constructor and unsubscribes
 * in Destroy, so Destroy must run to release it. Selection is exclusive: a click raises
 * GameIconPlaceableClicked before selecting itself, every other icon deselects on that event, and
 * all icons deselect on an empty primary action or when a train becomes selected. Deselecting also
 * clears the highlight.
 */
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Train;
using MessagePack;
using UnityEngine;

namespace Game.GameIcons
{
	/// <summary>
	/// <see cref="GameIconPlaceable"/> is logic part of the icons that appear, they have text, and carry out different functions.
	/// </summary>
	public abstract class GameIconPlaceable : AddressablePlaceable, IAutoPositionPlaceable
	{
        /* == Internal variables == */

        protected bool isSelected = false;

		/* == Methods == */

		public override bool ShouldBeSaved => GameObject != null;

        public virtual bool HasToBeDestroyed => false;

        public virtual string Title { get; }
		public virtual string Detail { get; }
		public virtual string Tooltip { get; }
		public virtual string BackgroundIcon => null;

		public virtual Color DefaultColor => Ctx.Deps.Colors.ContentDefaultColor;
		public virtual Color BorderColor { get { return DefaultColor; } }
        public virtual Color Background { get; } 
        public virtual Color Highlighted => Ctx.Deps.Colors.HighlightedColor;

		public virtual Vector3 PlacingPosition { get; set; }

		public virtual bool IsHighlighted { get; protected set; }
		public virtual bool IsSelected
		{
			get => isSelected;
			protected set
			{
				isSelected = value;
				if (!isSelected) IsHighlighted = false;
			}
		}

		public virtual bool IsHidden => false;

        /// <summary>
        /// The base constructor takes address and uuid in the reverse order of this constructor's
        /// parameters.
        /// </summary>
        protected GameIconPlaceable(string uuid, string address) : base(address, uuid) 
        {
            Ctx.Deps.EventManager.TrainSelectedStateChanged += OnTrainSelectedStateChanged;
            Ctx.Deps.EventManager.EmptyPrimaryAction += OnEmptyPrimaryAction;
            Ctx.Deps.EventManager.GameIconPlaceableClicked += OnGameIconPlaceableClicked;
        }

        protected virtual void OnGameIconPlaceableClicked(GameIconPlaceable placeable)
        {
            if (placeable == this)
                return;

            IsSelected = false;
        }

        protected virtual void OnEmptyPrimaryAction()
        {
            IsSelected = false;
        }

        protected virtual void OnTrainSelectedStateChanged(Train.Train train)
        {          
            // Only a train becoming selected clears icon selection; train deselection leaves it
            // unchanged.
            if (train.IsSelected)
                IsSelected = false;
        }

		public virtual void OnPointerEnter() 
		{
			IsHighlighted = true;
		}
		public virtual void OnPointerExit()
		{
			IsHighlighted = false;
		}
		public virtual void OnPointerClick()
		{
            // The event fires before IsSelected is set, and this icon ignores its own event, so it
            // ends up selected while the others deselect.
            Ctx.Deps.EventManager.TriggerGameIconPlaceableClicked(this);
			IsSelected = true;
		}

        public override void Destroy()
        {
            base.Destroy();

            Ctx.Deps.EventManager.TrainSelectedStateChanged -= OnTrainSelectedStateChanged;
            Ctx.Deps.EventManager.EmptyPrimaryAction -= OnEmptyPrimaryAction;
            Ctx.Deps.EventManager.GameIconPlaceableClicked -= OnGameIconPlaceableClicked;
        }
    }
}
