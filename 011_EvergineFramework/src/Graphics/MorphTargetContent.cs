using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Contains the info of a morph target
    /// </summary>
    public class MorphTargetContent
    {
        /// <summary>
        /// Name of the morph target
        /// </summary>
        public string Name;

        /// <summary>
        /// Vertex buffers containing the vertex buffer diffs
        /// </summary>
        public VertexBuffer[] VertexBuffers;

        /// <summary>
        /// Name starts empty rather than null.
        /// </summary>
        public MorphTargetContent()
        {
            this.Name = string.Empty;
        }
    }
}
