namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A class to represent a 3D static body.
    /// </summary>
    public class StaticBody3D : PhysicBody3D<IStaticBody3D, StaticBodyDef3D>
    {
        /// <summary>
        /// All behaviour is inherited. Only the body and definition types are fixed.
        /// </summary>
        public StaticBody3D()
            : base()
        {
        }
    }
}
