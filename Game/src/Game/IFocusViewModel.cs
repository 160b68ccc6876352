namespace Game
{
    /// <summary>
    /// Marks a model object that a focus view can be opened on (IFocusView&lt;T&gt;).
    /// </summary>
    public interface IFocusViewModel
    {
    }
}
