namespace Evergine.Framework.Services
{
    /// <summary>
    /// Base of the application services. A service registered in the application container is
    /// attached (its bindings resolved), activated and started when it is instanced.
    /// </summary>
    public abstract class Service : AttachableObject
    {
        /// <summary>
        /// Runs the life cycle of a service that has just been instanced.
        /// </summary>
        internal void BaseInitialize()
        {
            if (this.Attach())
            {
                this.Activate();
                this.BaseStart();
            }
        }
    }
}
