/*
 * Names the kinds of GPU query; Timestamp is 0, the default.
 */
namespace Evergine.Common.Graphics
{
    public enum QueryType
    {
        Timestamp,
        Occlusion,
        BinaryOcclusion,
    }
}
