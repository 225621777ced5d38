/*
 * Builds a square pyramid that fits a cube of edge Size centred on the origin, cached under a hash
 * of Size. Build emits 16 vertices, four for the base and three for each side, so every face has
 * its own flat normal and UVs. These are joined by six triangles indexed 0–15 in order.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    public class PyramidMesh : PrimitiveBaseMesh
    {
        private float size;

        [RenderPropertyAsFInput(float.Epsilon, float.MaxValue)]
        public float Size
        {
            get
            {
                return this.size;
            }

            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(Size));
                }

                this.size = value;
                this.NotifyPropertyChange();
            }
        }

        public PyramidMesh()
        {
            this.size = 1;
        }

        protected override int GetPrimitiveHashCode()
        {
            return -1803920452 + this.size.GetHashCode();
        }

        protected override void Build(Components.Primitives.PrimitiveModelBuilder builder)
        {
            // With unitY = (0,-1,0), second becomes (-1,0,0) and the cross product perpendicular
            // is (0,0,-1). The ± combinations below therefore place base corners at (±length,
            // -length, ±length), for example (0.5,-0.5,0.5) for Size 1.
            Vector3 unitY = Vector3.Down;
            float length = this.size * 0.5f;

            // Create a second unit vector
            Vector3 second = new Vector3(unitY.Y, unitY.Z, unitY.X);

            // Generate perpendicular vector
            Vector3 perpendicular = Vector3.Cross(unitY, second);

            // Locate indices
            builder.AddIndex(0);
            builder.AddIndex(1);
            builder.AddIndex(2);

            builder.AddIndex(0);
            builder.AddIndex(2);
            builder.AddIndex(3);

            builder.AddIndex(4);
            builder.AddIndex(5);
            builder.AddIndex(6);

            builder.AddIndex(7);
            builder.AddIndex(8);
            builder.AddIndex(9);

            builder.AddIndex(10);
            builder.AddIndex(11);
            builder.AddIndex(12);

            builder.AddIndex(13);
            builder.AddIndex(14);
            builder.AddIndex(15);

            // Create the 5 faces of a pyramid
            Vector3 normal = Vector3.Down;
            // Base quad, vertices 0–3, facing down and split into triangles 0,1,2 and 0,2,3.
            builder.AddVertex((unitY - second - perpendicular) * length, normal, new Vector2(1, 0));
            builder.AddVertex((unitY - second + perpendicular) * length, normal, new Vector2(1, 1));
            builder.AddVertex((unitY + second + perpendicular) * length, normal, new Vector2(0, 1));
            builder.AddVertex((unitY + second - perpendicular) * length, normal, new Vector2(0, 0));

            // Each side rises Size over a horizontal run of Size/2, so its normal leans 0.5 toward
            // +Y per unit outward. This first side is the +Z face, followed by the -X, -Z and +X
            // faces.
            normal = new Vector3(0, 0.5f, 1);
            normal.Normalize();
            builder.AddVertex((unitY - second - perpendicular) * length, normal, new Vector2(1, 1));
            builder.AddVertex((unitY + second - perpendicular) * length, normal, new Vector2(0, 1));
            // unitY * (-size/2) is the apex at (0, Size/2, 0), directly above the base centre.
            builder.AddVertex(unitY * (-size / 2f), normal, new Vector2(0.5f, 0));

            normal = new Vector3(-1, 0.5f, 0);
            normal.Normalize();
            builder.AddVertex((unitY + second - perpendicular) * length, normal, new Vector2(1, 1));
            builder.AddVertex((unitY + second + perpendicular) * length, normal, new Vector2(0, 1));
            builder.AddVertex(unitY * (-size / 2f), normal, new Vector2(0.5f, 0));

            normal = new Vector3(0, 0.5f, -1);
            normal.Normalize();
            builder.AddVertex((unitY + second + perpendicular) * length, normal, new Vector2(1, 1));
            builder.AddVertex((unitY - second + perpendicular) * length, normal, new Vector2(0, 1));
            builder.AddVertex(unitY * (-size / 2f), normal, new Vector2(0.5f, 0));

            normal = new Vector3(1, 0.5f, 0);
            normal.Normalize();
            builder.AddVertex((unitY - second + perpendicular) * length, normal, new Vector2(1, 1));
            builder.AddVertex((unitY - second - perpendicular) * length, normal, new Vector2(0, 1));
            builder.AddVertex(unitY * (-size / 2f), normal, new Vector2(0.5f, 0));
        }
    }
}
