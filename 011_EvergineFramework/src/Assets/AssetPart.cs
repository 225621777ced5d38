using System.IO;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Base class for AssetParts.
    /// </summary>
    public abstract class AssetPart : Common.IdentifiableObject
    {
        /// <summary>
        /// Write implementation method.
        /// </summary>
        /// <param name="writer">Binary writer.</param>
        public abstract void Write(BinaryWriter writer);
    }
}
