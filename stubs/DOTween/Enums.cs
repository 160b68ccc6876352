// Stand-in for DOTween (DG.Tweening): the enums the game names. Own code; see README.
namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        Flash,
        InFlash,
        OutFlash,
        InOutFlash
    }

    /// <summary>
    /// LoopType lacks DOTween's Incremental, and LogBehaviour and LinkBehaviour below also list
    /// fewer values than DOTween's enums.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum AutoPlay
    {
        None,
        AutoPlaySequences,
        AutoPlayTweeners,
        All
    }

    public enum LogBehaviour
    {
        Default
    }

    public enum LinkBehaviour
    {
        KillOnDisable,
        KillOnDestroy
    }

    public delegate void TweenCallback();
}
