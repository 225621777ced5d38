namespace Evergine.Common.Graphics
{
    /// <summary>
    /// None is 0, so an unset value reads as no multiview support.
    /// </summary>
    public enum MultiviewStrategy
    {
        None,
        InstancingWithRenderTargetIndex,
        InstancingWithViewportIndex,
        Instancing,
    }
}
