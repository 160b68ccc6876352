/*
 * Each frame, after the base update, destroys the attached placeable once it reports it has to be
 * destroyed, and does nothing while none is attached.
 */
using Game.Placeables;

namespace Game.GameIcons.IncomingServiceLoco
{
    public class IncomingServiceLocoIcon : GameIcon
    {
        protected override void Update()
        {
            base.Update();
            if (Placeable == null)
            {
                return;
            }

            if (((GameIconPlaceable)Placeable).HasToBeDestroyed)
            {
                Placeable.Destroy();
            }
        }
    }
}
