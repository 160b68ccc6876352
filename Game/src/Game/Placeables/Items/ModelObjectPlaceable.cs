using System;
using Game.GameIcons;
using Game.Hud;
using Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using EventSystem = UnityEngine.EventSystems.EventSystem;

namespace Game.Placeables.Items
{
    /// <summary>
    /// A <see cref="Placeable"/> that holds a model object, which is linked to the actual board game object.
    /// </summary>
    public abstract class ModelObjectPlaceable<T> : AddressablePlaceable, IAutoPositionPlaceable, ModelObjectPlaceable
    {
        /// <summary>
        /// May be null, since the constructors accept null.
        /// </summary>
        protected T modelObject;
        
        public abstract Vector3 PlacingPosition { get; }
        
        /// <summary>
        /// Actions to be executed when this <see cref="Placeable"/> is placed on the board.
        /// </summary>
        protected abstract void Interlink();

        /// <summary>
        /// A null uuid is passed on to the base class.
        /// </summary>
        protected ModelObjectPlaceable(T modelObject, string address) : this(null, modelObject, address)
        {
        }

        protected ModelObjectPlaceable(string uuid, T modelObject, string address) : base(address, uuid)
        {
            this.modelObject = modelObject;
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            // The base placement may have destroyed this placeable, so Interlink must not run on a
            // dead object.
            if (!destroyed)
            {
                Interlink();
            }
        }
        
        /// <summary>
        /// Returns null when the model is null or is not of type T1; it never throws.
        /// </summary>
        public T1 ModelObject<T1>() where T1 : class
        {
            return modelObject as T1;
        }
    }

    public interface ModelObjectPlaceable
    {
        /// <summary>
        /// Constrained to classes; the caller names the expected model type.
        /// </summary>
        T ModelObject<T>() where T : class;
    }
}
