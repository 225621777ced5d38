namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Represents the method that will handle the Ray Cast Event.
    /// </summary>
    /// <param name="hit">The raycast hit.</param>
    /// <returns>True if more hits needs to be processed or False to stop finding other hits of the same ray cast.</returns>
    public delegate bool RayCastCallbackDelegate(ref Physics3D.HitResult3D hit);
}
