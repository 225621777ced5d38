/*
 * Whether vertex data advances per vertex or per instance; per vertex is 0.
 */
namespace Evergine.Common.Graphics
{
    public enum VertexStepFunction
    {
        PerVertexData,
        PerInstanceData,
    }
}
