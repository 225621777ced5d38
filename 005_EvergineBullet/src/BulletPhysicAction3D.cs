using System;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    /// <summary>
    /// Base Bullet physic action 3D.
    /// </summary>
    /// <seealso cref="IPhysicAction3D" />
    public abstract class BulletPhysicAction3D : IPhysicAction3D, IDisposable
    {
        /// <summary>
        /// The world this action is added to and removed from.
        /// </summary>
        internal BulletPhysicManager3D Simulation3D;
        /// <summary>
        /// Set by the derived class. It is null until a controller exists.
        /// </summary>
        internal BulletSharp.IAction action;

        #region Implements IPhysicAction3D

        /// <inheritdoc />
        public object UserData { get; set; }

        /// <inheritdoc />
        public object InternalController
        {
            get
            {
                return this.action;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletPhysicAction3D"/> class.
        /// </summary>
        public BulletPhysicAction3D(BulletPhysicManager3D simulation3D)
        {
            this.Simulation3D = simulation3D;
        }

        /// <summary>
        /// Destroys the action.
        /// </summary>
        internal void DestroyAction()
        {
            // Does nothing when no action exists or the world is gone. The reference is kept, so
            // callers overwrite it when rebuilding.
            if (this.action != null)
            {
                this.Simulation3D?.World?.RemoveAction(this.action);
            }
        }

        /// <summary>
        /// Releases the resources used by the action.
        /// </summary>
        public virtual void Dispose()
        {
            // NOTHING BY DEFAULT
        }
    }
}
