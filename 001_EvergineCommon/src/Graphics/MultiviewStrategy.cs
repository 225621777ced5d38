namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Unsupported is 0, so an unset value reads as no multiview support.
    /// </summary>
    public enum MultiviewStrategy
    {
        Unsupported,
        RenderTargetIndex,
        ViewIndex,
    }
}
