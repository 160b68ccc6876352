/*
 * A saved node reference, stored in full or by name and resolved with GetNode.
 */
using MessagePack;

namespace Game.Railroad
{
    [Union(0, typeof(SavedNodeFull))]
    [Union(1, typeof(SavedNodeNameReference))]
    public interface SavedNodeReference
    {
        Node GetNode();
    }
}
