// Working replacement: the ImGuizmo calls the callers make, as a small transform gizmo drawn on ImGui's foreground draw list and dragged with ImGui's mouse (no served package offers ImGuizmo).
using System.Numerics;
using ImGuiNET;

namespace Evergine.Bindings.Imguizmo
{
    /// <summary>
    /// Gizmo operations; the values of the ImGuizmo C API. Each axis has its own bit: translate
    /// X/Y/Z are 1/2/4, rotate X/Y/Z 8/16/32 (64, the screen rotation, gets no handle), scale
    /// X/Y/Z 128/256/512.
    /// </summary>
    [Flags]
    public enum OPERATION
    {
        TRANSLATE = 7,
        ROTATE = 120,
        SCALE = 896,
        BOUNDS = 1024,
    }

    /// <summary>
    /// The axes the translate and rotate handles follow: the matrix's own axes or the world axes.
    /// Scale handles always follow the matrix's own axes.
    /// </summary>
    public enum MODE
    {
        LOCAL = 0,
        WORLD = 1,
    }

    /// <summary>
    /// The ImGuizmo C API as the callers use it. Matrices are 16 floats of row-vector, row-major
    /// matrices (clip = world * view * projection, depth 0..1), read as System.Numerics matrices,
    /// which share that layout. Handles are drawn on ImGui's foreground draw list, projected into
    /// the rect of <see cref="ImGuizmo_SetRect"/>; a left press near one starts a drag that updates
    /// the matrix until the button is released. deltaMatrix, snap and boundsSnap are not used (the
    /// callers pass null).
    /// </summary>
    public static unsafe class ImguizmoNative
    {
        private const float PickPixels = 8f;
        private const int RingSegments = 32;
        private const uint ActiveColor = 0xFF00E0FF;
        private const uint BoundsColor = 0xFFD0D0D0;
        private static readonly uint[] AxisColors = { 0xFF4040E0, 0xFF40E040, 0xFFE04040 };
        private static readonly string[] FaceLabels = { "X", "-X", "Y", "-Y", "Z", "-Z" };

        private static Vector2 rectMin, rectSize;
        private static bool isOrthographic;
        private static Matrix4x4 viewProjection, inverseViewProjection;
        private static int overFrame = -1;
        private static bool isOver;

        private enum Drag { None, Translate, Rotate, Scale, Bounds }

        // The drag in progress: what is dragged (an axis 0..2, or for bounds a face axis * 2 + 1 for
        // the max side), by which call (its operation), and the state when the press landed.
        private static Drag drag;
        private static int dragIndex;
        private static OPERATION dragOwner;
        private static Matrix4x4 dragStart;
        private static Vector3 lineOrigin, lineDirection, lastArm;
        private static float startParameter, movedSide, fixedSide, sweep;
        private static Vector2 centre, screenAxis;

        public static void ImGuizmo_SetRect(float x, float y, float width, float height)
        {
            rectMin = new Vector2(x, y);
            rectSize = new Vector2(width, height);
        }

        /// <summary>
        /// Tells whether the camera is orthographic. Manipulate reads the projection it is given; the
        /// flag chooses how the view cube is drawn.
        /// </summary>
        public static void ImGuizmo_SetOrthographic(bool isOrthographic) => ImguizmoNative.isOrthographic = isOrthographic;

        /// <summary>
        /// True while the mouse was over a handle, or a drag was going on, in the latest frame's
        /// Manipulate calls.
        /// </summary>
        public static bool ImGuizmo_IsOver_Nil() => isOver;

        public static bool ImGuizmo_Manipulate(float* view, float* projection, OPERATION operation, MODE mode, float* matrix, float* deltaMatrix, float* snap, float* localBounds, float* boundsSnap)
        {
            if (ImGui.GetFrameCount() != overFrame)
            {
                overFrame = ImGui.GetFrameCount();
                isOver = false;
            }

            viewProjection = *(Matrix4x4*)view * *(Matrix4x4*)projection;
            if (!Matrix4x4.Invert(viewProjection, out inverseViewProjection))
            {
                return false;
            }

            ref Matrix4x4 m = ref *(Matrix4x4*)matrix;
            Vector2 mouse = ImGui.GetIO().MousePos;
            bool changed = false;
            if (drag != Drag.None && dragOwner == operation)
            {
                if (ImGui.IsMouseDown(ImGuiMouseButton.Left))
                {
                    Matrix4x4 moved = Dragged(mouse);
                    changed = moved != m;
                    m = moved;
                }
                else
                {
                    drag = Drag.None;
                }
            }

            // The handles are a fixed share of the rect's height long, whatever the distance.
            Vector3 origin = m.Translation;
            if (!Project(origin, out Vector2 o) || !Project(origin + new Vector3(view[0], view[4], view[8]), out Vector2 right))
            {
                return changed;
            }

            float pixels = 0.12f * rectSize.Y, length = pixels / Vector2.Distance(o, right);
            var localAxes = new Vector3[3];
            var axes = new Vector3[3];
            for (int i = 0; i < 3; i++)
            {
                localAxes[i] = Vector3.Normalize(Row(ref m, i));
                axes[i] = mode == MODE.LOCAL ? localAxes[i] : Unit(i);
            }

            // Screen geometry of every handle. A handle whose points fall behind the camera is left out,
            // and so is one seen end-on (an arrow pointing at the camera, a ring seen edgewise).
            Vector2? Visible(Vector2? end) => end is Vector2 e && Vector2.Distance(e, o) > 0.2f * pixels ? end : null;
            var translateEnds = new Vector2?[3];
            var scaleEnds = new Vector2?[3];
            var rings = new Vector2[3][];
            var corners = new Vector2?[8];
            var faces = new Vector2?[6];
            for (int i = 0; i < 3; i++)
            {
                if (((int)operation & (1 << i)) != 0)
                {
                    translateEnds[i] = Visible(Screen(origin + axes[i] * length));
                }

                if (((int)operation & (128 << i)) != 0)
                {
                    scaleEnds[i] = Visible(Screen(origin + localAxes[i] * length));
                }

                if (((int)operation & (8 << i)) != 0)
                {
                    Vector3 u = axes[(i + 1) % 3], v = axes[(i + 2) % 3];
                    rings[i] = new Vector2[RingSegments + 1];
                    for (int k = 0; k <= RingSegments && rings[i] != null; k++)
                    {
                        float a = k * 2 * MathF.PI / RingSegments;
                        if (!Project(origin + (u * MathF.Cos(a) + v * MathF.Sin(a)) * length, out rings[i][k]))
                        {
                            rings[i] = null;
                        }
                    }

                    if (rings[i] != null && Math.Abs(Cross(rings[i][0] - o, rings[i][RingSegments / 4] - o)) < 0.1f * pixels * pixels)
                    {
                        rings[i] = null;
                    }
                }
            }

            bool bounds = (operation & OPERATION.BOUNDS) != 0 && localBounds != null;
            if (bounds)
            {
                for (int c = 0; c < 8; c++)
                {
                    corners[c] = Screen(Vector3.Transform(BoundsPoint(localBounds, c & 1, (c >> 1) & 1, (c >> 2) & 1), m));
                }

                for (int f = 0; f < 6; f++)
                {
                    faces[f] = Screen(Vector3.Transform(FaceCentre(localBounds, f), m));
                }
            }

            // The handle nearest the mouse, within a few pixels, is hovered.
            Drag hover = Drag.None;
            int hoverIndex = 0;
            float best = PickPixels;
            void Consider(Drag kind, int index, float distance)
            {
                if (drag == Drag.None && distance < best)
                {
                    (hover, hoverIndex, best) = (kind, index, distance);
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (translateEnds[i] is Vector2 t)
                {
                    Consider(Drag.Translate, i, SegmentDistance(mouse, o, t));
                }

                if (scaleEnds[i] is Vector2 s)
                {
                    Consider(Drag.Scale, i, Vector2.Distance(mouse, s) - 3);
                }

                for (int k = 0; rings[i] != null && k < RingSegments; k++)
                {
                    Consider(Drag.Rotate, i, SegmentDistance(mouse, rings[i][k], rings[i][k + 1]));
                }
            }

            for (int f = 0; f < 6; f++)
            {
                if (faces[f] is Vector2 p)
                {
                    Consider(Drag.Bounds, f, Vector2.Distance(mouse, p) - 2);
                }
            }

            uint Color(Drag kind, int index, uint color) =>
                (hover == kind && hoverIndex == index) || (drag == kind && dragIndex == index && dragOwner == operation) ? ActiveColor : color;

            ImDrawListPtr draw = ImGui.GetForegroundDrawList();
            for (int c = 0; c < 8; c++)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((c & bit) == 0 && corners[c] is Vector2 a && corners[c | bit] is Vector2 b)
                    {
                        draw.AddLine(a, b, BoundsColor, 1.5f);
                    }
                }
            }

            for (int f = 0; f < 6; f++)
            {
                if (faces[f] is Vector2 p)
                {
                    draw.AddCircleFilled(p, 6, Color(Drag.Bounds, f, BoundsColor));
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (translateEnds[i] is Vector2 t && t != o)
                {
                    uint color = Color(Drag.Translate, i, AxisColors[i]);
                    Vector2 along = Vector2.Normalize(t - o), across = new Vector2(-along.Y, along.X) * 6;
                    draw.AddLine(o, t, color, 3);
                    draw.AddTriangleFilled(t + along * 14, t + across, t - across, color);
                }

                if (scaleEnds[i] is Vector2 s)
                {
                    uint color = Color(Drag.Scale, i, AxisColors[i]);
                    draw.AddLine(o, s, color, 3);
                    draw.AddRectFilled(s - new Vector2(6), s + new Vector2(6), color);
                }

                for (int k = 0; rings[i] != null && k < RingSegments; k++)
                {
                    draw.AddLine(rings[i][k], rings[i][k + 1], Color(Drag.Rotate, i, AxisColors[i]), 2.5f);
                }
            }

            if (hover != Drag.None && ImGui.IsMouseClicked(ImGuiMouseButton.Left))
            {
                (drag, dragIndex, dragOwner, dragStart, centre) = (hover, hoverIndex, operation, m, o);
                switch (drag)
                {
                    case Drag.Translate:
                        (lineOrigin, lineDirection) = (origin, axes[dragIndex]);
                        startParameter = LineParameter(mouse);
                        break;
                    case Drag.Rotate:
                        (lineOrigin, lineDirection, sweep) = (origin, axes[dragIndex], 0);
                        lastArm = PlaneArm(mouse);
                        break;
                    case Drag.Scale:
                        screenAxis = scaleEnds[dragIndex].Value - o;
                        startParameter = Vector2.Dot(mouse - o, screenAxis);
                        break;
                    case Drag.Bounds:
                        // The mouse moves the face along the box axis, in the bounds' own units.
                        int axis = dragIndex / 2, side = dragIndex % 2;
                        (lineOrigin, lineDirection) = (Vector3.Transform(FaceCentre(localBounds, dragIndex), m), Row(ref m, axis));
                        (movedSide, fixedSide) = (localBounds[axis + 3 * side], localBounds[axis + 3 * (1 - side)]);
                        startParameter = LineParameter(mouse);
                        break;
                }
            }

            isOver |= hover != Drag.None || (drag != Drag.None && dragOwner == operation);
            return changed;
        }

        /// <summary>
        /// Draws a cube turned as the view is, in the given corner rect. A click on a face places the
        /// camera on that side of the point <paramref name="length"/> in front of it, looking back at
        /// that point, and writes the new view matrix.
        /// </summary>
        public static void ImGuizmo_ViewManipulate_Float(float* view, float length, Evergine.Mathematics.Vector2 position, Evergine.Mathematics.Vector2 size, uint backgroundColor)
        {
            Vector2 min = new Vector2(position.X, position.Y), max = min + new Vector2(size.X, size.Y);
            Vector2 middle = (min + max) * 0.5f, mouse = ImGui.GetIO().MousePos;
            float scale = Math.Min(size.X, size.Y) * 0.25f;
            Matrix4x4 rotation = *(Matrix4x4*)view;
            rotation.Translation = Vector3.Zero;
            Vector2 CubePoint(Vector3 p)
            {
                Vector3 q = Vector3.TransformNormal(p, rotation);
                return middle + new Vector2(q.X, -q.Y) * scale * (isOrthographic ? 1 : 4 / (4 - q.Z));
            }

            ImDrawListPtr draw = ImGui.GetForegroundDrawList();
            draw.AddRectFilled(min, max, backgroundColor);
            for (int f = 0; f < 6; f++)
            {
                int axis = f / 2;
                Vector3 normal = Unit(axis) * (f % 2 == 0 ? 1 : -1), u = Unit((axis + 1) % 3), v = Unit((axis + 2) % 3);
                if (Vector3.TransformNormal(normal, rotation).Z <= 0.01f)
                {
                    continue;
                }

                Vector2[] q = { CubePoint(normal + u + v), CubePoint(normal - u + v), CubePoint(normal - u - v), CubePoint(normal + u - v) };
                bool inside = true;
                for (int k = 0; k < 4; k++)
                {
                    inside &= Cross(q[(k + 1) % 4] - q[k], mouse - q[k]) * Cross(q[(k + 1) % 4] - q[k], q[(k + 2) % 4] - q[k]) > 0;
                }

                uint color = inside ? ActiveColor : f % 2 == 0 ? AxisColors[axis] : (AxisColors[axis] & 0x00FFFFFF) | 0xA0000000;
                draw.AddQuadFilled(q[0], q[1], q[2], q[3], color);
                draw.AddQuad(q[0], q[1], q[2], q[3], 0xFF202020, 1.5f);
                draw.AddText(CubePoint(normal) - ImGui.CalcTextSize(FaceLabels[f]) * 0.5f, 0xFFFFFFFF, FaceLabels[f]);
                if (inside && ImGui.IsMouseClicked(ImGuiMouseButton.Left))
                {
                    Matrix4x4.Invert(*(Matrix4x4*)view, out Matrix4x4 camera);
                    Vector3 pivot = camera.Translation - Vector3.Normalize(Row(ref camera, 2)) * length;
                    Vector3 up = axis == 1 ? new Vector3(0, 0, -normal.Y) : Vector3.UnitY;
                    *(Matrix4x4*)view = Matrix4x4.CreateLookAt(pivot + normal * length, pivot, up);
                }
            }
        }

        // The matrix for the mouse at its current place, from the matrix when the drag started.
        private static Matrix4x4 Dragged(Vector2 mouse)
        {
            Matrix4x4 result = dragStart;
            switch (drag)
            {
                case Drag.Translate:
                    result.Translation += lineDirection * (LineParameter(mouse) - startParameter);
                    break;
                case Drag.Rotate:
                    // The angle swept about the axis by the point under the mouse on the ring's plane.
                    Vector3 arm = PlaneArm(mouse);
                    sweep += MathF.Atan2(Vector3.Dot(lineDirection, Vector3.Cross(lastArm, arm)), Vector3.Dot(lastArm, arm));
                    lastArm = arm;
                    result.Translation = Vector3.Zero;
                    result *= Matrix4x4.CreateFromAxisAngle(lineDirection, sweep);
                    result.Translation = dragStart.Translation;
                    break;
                case Drag.Scale:
                    float factor = Math.Max(0.01f, Vector2.Dot(mouse - centre, screenAxis) / startParameter);
                    result = Matrix4x4.CreateScale(Vector3.One + Unit(dragIndex) * (factor - 1)) * dragStart;
                    break;
                case Drag.Bounds:
                    // The dragged face follows the mouse; the opposite face stays where it is.
                    int axis = dragIndex / 2;
                    float stretch = Math.Max(0.01f, (movedSide + LineParameter(mouse) - startParameter - fixedSide) / (movedSide - fixedSide));
                    result = Matrix4x4.CreateScale(Vector3.One + Unit(axis) * (stretch - 1), Unit(axis) * fixedSide) * dragStart;
                    break;
            }

            return result;
        }

        // Where the mouse ray passes nearest the line lineOrigin + t * lineDirection, as t.
        private static float LineParameter(Vector2 mouse)
        {
            MouseRay(mouse, out Vector3 near, out Vector3 ray);
            Vector3 w = lineOrigin - near;
            float a = Vector3.Dot(lineDirection, lineDirection), b = Vector3.Dot(lineDirection, ray), c = Vector3.Dot(ray, ray);
            float denominator = a * c - b * b;
            return denominator <= 1e-6f * a * c ? startParameter : (b * Vector3.Dot(ray, w) - c * Vector3.Dot(lineDirection, w)) / denominator;
        }

        // Where the mouse ray meets the plane through lineOrigin across lineDirection, from lineOrigin.
        private static Vector3 PlaneArm(Vector2 mouse)
        {
            MouseRay(mouse, out Vector3 near, out Vector3 ray);
            float across = Vector3.Dot(ray, lineDirection);
            return Math.Abs(across) < 1e-6f * ray.Length() ? lastArm : near + ray * (Vector3.Dot(lineOrigin - near, lineDirection) / across) - lineOrigin;
        }

        private static void MouseRay(Vector2 mouse, out Vector3 near, out Vector3 direction)
        {
            Vector2 ndc = new Vector2((mouse.X - rectMin.X) / rectSize.X * 2 - 1, 1 - (mouse.Y - rectMin.Y) / rectSize.Y * 2);
            Vector4 a = Vector4.Transform(new Vector4(ndc, 0, 1), inverseViewProjection), b = Vector4.Transform(new Vector4(ndc, 0.5f, 1), inverseViewProjection);
            near = new Vector3(a.X, a.Y, a.Z) / a.W;
            direction = new Vector3(b.X, b.Y, b.Z) / b.W - near;
        }

        private static bool Project(Vector3 point, out Vector2 screen)
        {
            Vector4 clip = Vector4.Transform(new Vector4(point, 1), viewProjection);
            screen = rectMin + new Vector2(clip.X / clip.W * 0.5f + 0.5f, 0.5f - clip.Y / clip.W * 0.5f) * rectSize;
            return clip.W > 1e-5f;
        }

        private static Vector2? Screen(Vector3 point) => Project(point, out Vector2 screen) ? screen : null;

        private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = ab == Vector2.Zero ? 0 : Math.Max(0, Math.Min(1, Vector2.Dot(p - a, ab) / ab.LengthSquared()));
            return Vector2.Distance(p, a + ab * t);
        }

        private static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

        private static Vector3 Row(ref Matrix4x4 m, int row) =>
            row == 0 ? new Vector3(m.M11, m.M12, m.M13) : row == 1 ? new Vector3(m.M21, m.M22, m.M23) : new Vector3(m.M31, m.M32, m.M33);

        private static Vector3 Unit(int axis) => axis == 0 ? Vector3.UnitX : axis == 1 ? Vector3.UnitY : Vector3.UnitZ;

        // localBounds is min x, y, z then max x, y, z; each side picks min (0) or max (1) per axis.
        private static Vector3 BoundsPoint(float* b, int x, int y, int z) => new Vector3(b[3 * x], b[1 + 3 * y], b[2 + 3 * z]);

        private static Vector3 FaceCentre(float* b, int face)
        {
            Vector3 centre = (BoundsPoint(b, 0, 0, 0) + BoundsPoint(b, 1, 1, 1)) * 0.5f;
            Vector3 side = BoundsPoint(b, face % 2, face % 2, face % 2);
            return face / 2 == 0 ? new Vector3(side.X, centre.Y, centre.Z) : face / 2 == 1 ? new Vector3(centre.X, side.Y, centre.Z) : new Vector3(centre.X, centre.Y, side.Z);
        }
    }
}
