/*
 * Callback surface through which the 3D physics simulation draws debug text, lines and circles and
 * reports warnings.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    public interface ISimulationDebugDraw3D
    {
        void Draw3dText(ref Vector3 location, string textString);

        void DrawLine(ref Vector3 from, ref Vector3 to, ref Color color);

        /// <summary>
        /// The circle's placement and orientation come from the transform matrix; only the radius
        /// is passed by value.
        /// </summary>
        void DrawCircle(float radius, ref Matrix4x4 transform, ref Color color);

        void ReportErrorWarning(string warningString);
    }
}
