/*
 * A decoration controller whose only operation is clearing.
 */
namespace Game.Decoration
{
    public interface IDecorationController
    {
        void Clear();
    }
}
