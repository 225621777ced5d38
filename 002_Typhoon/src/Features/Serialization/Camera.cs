/*
 * Serialized camera record that holds only a transform matrix.
 */
using Evergine.Mathematics;

namespace Typhoon.Features.Serialization;

public struct Camera
{
    public Matrix4x4 Transform;
}
