namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface that represents a Sphere collision shape
    /// </summary>
    public interface ISphereColliderShape3D : IColliderShape3D
    {
        /// <summary>
        /// Gets or sets the sphere radius.
        /// </summary>
        float Radius { get; set; }
    }
}
