// Plain stand-in: debug drawing hooks of the physics engine; the world draws object bounds through them (ray and sweep tests elsewhere in this stand-in are computed for real).
using System;
using Evergine.Mathematics;

namespace BulletSharp
{
    [Flags]
    public enum DebugDrawModes
    {
        None = 0,
        DrawWireframe = 1,
        DrawAabb = 2,
        DrawFeaturesText = 4,
        DrawContactPoints = 8,
        NoDeactivation = 16,
        NoHelpText = 32,
        DrawText = 64,
        ProfileTimings = 128,
        EnableSatComparison = 256,
        DisableBulletLcp = 512,
        EnableCcd = 1024,
        DrawConstraints = 2048,
        DrawConstraintLimits = 4096,
        FastWireframe = 8192,
        DrawNormals = 16384,
        DrawFrames = 32768,
    }

    public struct DefaultColors
    {
        public Vector3 ActiveObject;
        public Vector3 DeactivatedObject;
        public Vector3 WantsDeactivationObject;
        public Vector3 DisabledDeactivationObject;
        public Vector3 DisabledSimulationObject;
        public Vector3 Aabb;
        public Vector3 ContactPoint;

        public static DefaultColors Default => new DefaultColors
        {
            ActiveObject = new Vector3(1, 1, 1),
            DeactivatedObject = new Vector3(0, 1, 0),
            WantsDeactivationObject = new Vector3(0, 1, 1),
            DisabledDeactivationObject = new Vector3(1, 0, 0),
            DisabledSimulationObject = new Vector3(1, 1, 0),
            Aabb = new Vector3(1, 0, 0),
            ContactPoint = new Vector3(1, 1, 0),
        };
    }

    public abstract class DebugDraw : IDisposable
    {
        public DebugDrawModes DebugMode { get; set; }

        public DefaultColors DefaultColors { get; set; } = DefaultColors.Default;

        public abstract void DrawLine(ref Vector3 from, ref Vector3 to, ref Vector3 color);

        public abstract void Draw3DText(ref Vector3 location, string textString);

        public abstract void ReportErrorWarning(string warningString);

        /// <summary>
        /// Draws nothing in this stub, while Bullet's default sphere drawing builds the sphere from
        /// line segments sent through DrawLine.
        /// </summary>
        public virtual void DrawSphere(float radius, ref Matrix4x4 transform, ref Vector3 color)
        {
        }

        public virtual void DrawAabb(ref Vector3 from, ref Vector3 to, ref Vector3 color)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    // Each of the 12 edges runs along one axis from a corner on the min side.
                    var a = new Vector3(
                        axis == 0 ? from.X : ((i & 1) == 0 ? from.X : to.X),
                        axis == 1 ? from.Y : (axis == 0 ? ((i & 1) == 0 ? from.Y : to.Y) : ((i & 2) == 0 ? from.Y : to.Y)),
                        axis == 2 ? from.Z : ((i & 2) == 0 ? from.Z : to.Z));
                    var b = new Vector3(axis == 0 ? to.X : a.X, axis == 1 ? to.Y : a.Y, axis == 2 ? to.Z : a.Z);
                    this.DrawLine(ref a, ref b, ref color);
                }
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Debug drawer whose colours are set through the engine side.
    /// </summary>
    public abstract class EvergineDebugDraw : DebugDraw
    {
    }
}
