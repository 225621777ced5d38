namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// Geometries is a reference, so a default struct holds null until it is assigned.
    /// </summary>
    public struct BottomLevelASDescription
    {
        /// <summary>
        /// Specifies an array of AccelerationStructureGeometry
        /// <note type="node">
        ///   In DirectX 12 all buffers used for geometries must be in the same memory type either UploadHeap or DefaultHeap."
        /// </note>
        /// </summary>
        public AccelerationStructureGeometry[] Geometries;
    }
}
