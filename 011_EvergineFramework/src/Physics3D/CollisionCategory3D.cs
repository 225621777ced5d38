using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Define the collision category.
    /// </summary>
    [Flags]
    public enum CollisionCategory3D
    {
        /// <summary>
        /// Category 1.
        /// </summary>
        Cat1 = 1,

        /// <summary>
        /// Category 2.
        /// </summary>
        Cat2 = 2,

        /// <summary>
        /// Category 3.
        /// </summary>
        Cat3 = 4,

        /// <summary>
        /// Category 4.
        /// </summary>
        Cat4 = 8,

        /// <summary>
        /// Category 5.
        /// </summary>
        Cat5 = 16,

        /// <summary>
        /// Category 6.
        /// </summary>
        Cat6 = 32,

        /// <summary>
        /// Category 7.
        /// </summary>
        Cat7 = 64,

        /// <summary>
        /// Category 8.
        /// </summary>
        Cat8 = 128,

        /// <summary>
        /// Category 9.
        /// </summary>
        Cat9 = 256,

        /// <summary>
        /// Category 10.
        /// </summary>
        Cat10 = 512,

        /// <summary>
        /// Category 11.
        /// </summary>
        Cat11 = 1024,

        /// <summary>
        /// Category 12.
        /// </summary>
        Cat12 = 2048,

        /// <summary>
        /// Category 13.
        /// </summary>
        Cat13 = 4096,

        /// <summary>
        /// Category 14.
        /// </summary>
        Cat14 = 8192,

        /// <summary>
        /// Category 15.
        /// </summary>
        Cat15 = 16384,

        /// <summary>
        /// Category 16.
        /// </summary>
        Cat16 = 32768,

        /// <summary>
        /// No category.
        /// </summary>
        None = 0,

        /// <summary>
        /// All categories.
        /// </summary>
        All = 65535,
    }
}
