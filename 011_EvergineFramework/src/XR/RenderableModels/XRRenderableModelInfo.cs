namespace Evergine.Framework.XR.RenderableModels
{
    /// <summary>
    /// Information about a renderable model entity.
    /// </summary>
    public struct XRRenderableModelInfo
    {
        /// <summary>
        /// The model entity.
        /// </summary>
        public Entity Entity;

        /// <summary>
        /// Indicates whether the entity is placed as a child of the device.
        /// </summary>
        public bool EntityAsDeviceChild;

        /// <summary>
        /// Initializes a new instance of the <see cref="XRRenderableModelInfo"/> struct.
        /// </summary>
        /// <param name="entity">The model entity.</param>
        /// <param name="entityAsDeviceChild">Whether the entity is placed as a child of the device.</param>
        public XRRenderableModelInfo(Entity entity, bool entityAsDeviceChild = true)
        {
            // EntityAsDeviceChild defaults to true, so passing only an entity places it as a child
            // of the device.
            this.Entity = entity;
            this.EntityAsDeviceChild = entityAsDeviceChild;
        }
    }
}
