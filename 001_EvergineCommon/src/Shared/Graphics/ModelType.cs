/*
 * Built-in primitive model shapes stored in a byte, with Custom as 0, the default.
 */
namespace Evergine.Common.Shared.Graphics
{
    public enum ModelType : byte
    {
        Custom,
        Capsule,
        Cone,
        Cube,
        Cylinder,
        Plane,
        Pyramid,
        Sphere,
        Teapot,
        Torus,
    }
}
