namespace Cyvanix.AppSteroid
{
    /// <summary>
    /// The SDK's name for iTween: the same tween (EaseType, Hash, ValueTo).
    /// </summary>
    public class FasTween : iTween
    {
    }
}
