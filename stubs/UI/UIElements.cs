// Stand-in for Unity UI Toolkit (UnityEngine.UIElements): the two enums the game uses as plain values; see README.
namespace UnityEngine.UIElements
{
    public enum SliderDirection
    {
        Horizontal
    }

    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1
    }
}
