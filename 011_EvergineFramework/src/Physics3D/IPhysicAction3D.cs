namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a 3D physic action.
    /// </summary>
    public interface IPhysicAction3D
    {
        /// <summary>
        /// Gets or sets custom data to store with the material.
        /// </summary>
        object UserData { get; set; }

        /// <summary>
        /// Gets the internal 3d physic actions.
        /// </summary>
        object InternalController { get; }
    }
}
