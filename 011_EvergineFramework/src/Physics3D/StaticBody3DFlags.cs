using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Collision flags of a body; the values match the native collision flags bit by bit.
    /// </summary>
    [Flags]
    public enum StaticBody3DFlags
    {
        None = 0,
        StaticObject = 1,
        KinematicObject = 2,
        NoContactResponse = 4,
        CustomMaterialCallback = 8,
        CharacterObject = 16,
        DisableVisualizeObject = 32,
    }
}
