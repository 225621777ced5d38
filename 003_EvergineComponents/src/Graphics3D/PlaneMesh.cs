/*
 * Generates a flat rectangular quad as a cached primitive model, optionally with a back-facing
 * copy. Each setter stores its value and calls the base NotifyPropertyChange. That call compares
 * GetPrimitiveHashCode with the last value and, when it differs, has the model cache run Build.
 * Build lays out four corners in the local XY plane around the Origin pivot, rotates them toward
 * the chosen normal axis, then emits two triangles with offset, tiled and optionally mirrored UVs.
 */
using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    public class PlaneMesh : PrimitiveBaseMesh
    {
        /// <summary>
        /// Selects which signed axis the front face points along; GetNormalVector maps each member
        /// to a unit vector.
        /// </summary>
        public enum NormalAxis
        {
            XPositive,

            YPositive,

            ZPositive,

            XNegative,

            YNegative,

            ZNegative,
        }

        private NormalAxis planeNormal;
        private float width;
        private float height;
        private bool twoSides;
        private bool uMirror;
        private bool vMirror;
        private float uTile;
        private float vTile;
        private float uOffset;
        private float vOffset;
        private Vector2 origin;

        public NormalAxis PlaneNormal
        {
            get
            {
                return this.planeNormal;
            }

            set
            {
                this.planeNormal = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Zero or negative values throw before the field is assigned, so the previous width stays
        /// in place rather than being clamped.
        /// </summary>
        [RenderPropertyAsFInput(float.Epsilon, float.MaxValue)]
        public float Width
        {
            get
            {
                return this.width;
            }

            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(Width));
                }

                this.width = value;
                this.NotifyPropertyChange();
            }
        }

        [RenderPropertyAsFInput(float.Epsilon, float.MaxValue)]
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                if (value <= 0)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(Height));
                }

                this.height = value;
                this.NotifyPropertyChange();
            }
        }

        public bool TwoSides
        {
            get
            {
                return this.twoSides;
            }

            set
            {
                this.twoSides = value;
                this.NotifyPropertyChange();
            }
        }

        public bool UMirror
        {
            get
            {
                return this.uMirror;
            }

            set
            {
                this.uMirror = value;
                this.NotifyPropertyChange();
            }
        }

        public bool VMirror
        {
            get
            {
                return this.vMirror;
            }

            set
            {
                this.vMirror = value;
                this.NotifyPropertyChange();
            }
        }

        public float UOffset
        {
            get
            {
                return this.uOffset;
            }

            set
            {
                this.uOffset = value;
                this.NotifyPropertyChange();
            }
        }

        public float VOffset
        {
            get
            {
                return this.vOffset;
            }

            set
            {
                this.vOffset = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// UVs run from UOffset to UOffset + UTile across the width, so a value of 2 spans two UV
        /// units.
        /// </summary>
        public float UTile
        {
            get
            {
                return this.uTile;
            }

            set
            {
                this.uTile = value;
                this.NotifyPropertyChange();
            }
        }

        public float VTile
        {
            get
            {
                return this.vTile;
            }

            set
            {
                this.vTile = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Gets or sets the origin used to locate UV in relative space into the 
        /// quad where (0,0) is the lower left corner and (1,1) the upper right corner
        /// of the quad. By default this value is (0.5,0.5) meaning the centre of the quad.
        /// Is fixed and can not be changed using the uMirror and vMirror attributes.
        /// </summary>
        public Vector2 Origin
        {
            get
            {
                return this.origin;
            }

            set
            {
                // Each component is clamped to [0,1] first, so (1.5, -0.2) is stored as (1, 0); a
                // value that clamps to the current origin triggers no rebuild.
                value = Vector2.Clamp(value, Vector2.Zero, Vector2.One);
                if (this.origin != value)
                {
                    this.origin = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        public PlaneMesh()
        {
            // Fields are assigned directly, so no rebuild is requested here; the first model is
            // built when the base OnAttached calls NotifyPropertyChange.
            this.planeNormal = NormalAxis.YPositive;
            this.width = 1;
            this.height = 1;
            this.twoSides = false;
            this.uMirror = false;
            this.vMirror = false;
            this.uOffset = 0;
            this.vOffset = 0;
            this.uTile = 1;
            this.vTile = 1;
            this.origin = Vector2.Center;
        }

        /// <summary>
        /// Values outside the six enum members reach the default branch and yield a zero vector.
        /// </summary>
        private Vector3 GetNormalVector(NormalAxis value)
        {
            switch (value)
            {
                case NormalAxis.XPositive:
                    return Vector3.UnitX;
                case NormalAxis.YPositive:
                    return Vector3.UnitY;
                case NormalAxis.ZPositive:
                    return Vector3.UnitZ;
                case NormalAxis.XNegative:
                    return -Vector3.UnitX;
                case NormalAxis.YNegative:
                    return -Vector3.UnitY;
                case NormalAxis.ZNegative:
                    return -Vector3.UnitZ;
                default:
                    return Vector3.Zero;
            }
        }

        protected override int GetPrimitiveHashCode()
        {
            // The multiply-and-add chain wraps on overflow instead of throwing. The base class
            // treats an unchanged result as unchanged parameters and skips the rebuild, so every
            // field Build reads must be folded in here.
            unchecked
            {
                int hashCode = 893729072;
                hashCode = (hashCode * -1521134295) + this.planeNormal.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.width.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.height.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.twoSides.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.uMirror.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.vMirror.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.uOffset.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.vOffset.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.uTile.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.vTile.GetHashCode();
                hashCode = (hashCode * -1521134295) + this.origin.GetHashCode();
                return hashCode;
            }
        }

        protected override void Build(Components.Primitives.PrimitiveModelBuilder builder)
        {
            // Compute the plane front face
            var normal = this.GetNormalVector(this.planeNormal);

            // The quad is built unrotated in the z = 0 plane and then turned by a quaternion
            // derived from the normal, so the face points along the selected axis.
            Quaternion rotation = default(Quaternion);
            Quaternion.CreateFromTwoVectors(ref normal, out rotation);

            // Origin is the fraction of the quad lying left of and below the pivot: v0 lower-left,
            // v1 upper-left, v2 upper-right, v3 lower-right. With width 2, height 1 and origin
            // (0.5,0.5) the corners are (-1,-0.5), (-1,0.5), (1,0.5) and (1,-0.5); with origin
            // (0,0) v0 sits at the pivot and v2 at (2,1).
            Vector3 v0 = new Vector3(-this.width * this.origin.X, -this.height * this.origin.Y, 0);
            Vector3 v1 = new Vector3(-this.width * this.origin.X, this.height * (1.0f - this.origin.Y), 0);
            Vector3 v2 = new Vector3(this.width * (1.0f - this.origin.X), this.height * (1.0f - this.origin.Y), 0);
            Vector3 v3 = new Vector3(this.width * (1.0f - this.origin.X), -this.height * this.origin.Y, 0);
            Vector3.Transform(ref v0, ref rotation, out v0);
            Vector3.Transform(ref v1, ref rotation, out v1);
            Vector3.Transform(ref v2, ref rotation, out v2);
            Vector3.Transform(ref v3, ref rotation, out v3);

            // Front face as two triangles sharing the v0–v2 diagonal.
            builder.AddIndex(0);
            builder.AddIndex(1);
            builder.AddIndex(2);

            builder.AddIndex(0);
            builder.AddIndex(2);
            builder.AddIndex(3);

            // V grows downward: the lower corners v0 and v3 get vOffset + vTile and the upper ones
            // get vOffset, so with defaults uv0..uv3 are (0,1), (0,0), (1,0), (1,1).
            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(this.uOffset, this.vOffset + this.vTile);
            uv[1] = new Vector2(this.uOffset, this.vOffset);
            uv[2] = new Vector2(this.uOffset + this.uTile, this.vOffset);
            uv[3] = new Vector2(this.uOffset + this.uTile, this.vOffset + this.vTile);
            Vector2 temp = Vector2.Zero;
            // U mirroring swaps the left and right columns (0↔3, 1↔2), and V mirroring below swaps
            // the bottom and top rows (0↔1, 3↔2). With both flags set they compose into a 180°
            // turn: v0 ends with (1,0), the default upper-right value.
            if (this.uMirror)
            {
                temp = uv[0];
                uv[0] = uv[3];
                uv[3] = temp;

                temp = uv[1];
                uv[1] = uv[2];
                uv[2] = temp;
            }

            if (this.vMirror)
            {
                temp = uv[0];
                uv[0] = uv[1];
                uv[1] = temp;

                temp = uv[3];
                uv[3] = uv[2];
                uv[2] = temp;
            }

            builder.AddVertex(v0, normal, uv[0]);
            builder.AddVertex(v1, normal, uv[1]);
            builder.AddVertex(v2, normal, uv[2]);
            builder.AddVertex(v3, normal, uv[3]);

            // Back face
            if (this.twoSides)
            {
                // The back face reuses the four positions as new vertices 4–7 with the normal
                // negated. Its index order reverses the front winding. Its UVs are assigned in
                // reverse, so v0 takes uv[3]; seen from behind, where v0 is the lower-right
                // corner, the texture reads the same way round instead of mirrored.
                builder.AddIndex(4);
                builder.AddIndex(6);
                builder.AddIndex(5);
                builder.AddIndex(4);
                builder.AddIndex(7);
                builder.AddIndex(6);

                builder.AddVertex(v0, -normal, uv[3]);
                builder.AddVertex(v1, -normal, uv[2]);
                builder.AddVertex(v2, -normal, uv[1]);
                builder.AddVertex(v3, -normal, uv[0]);
            }
        }
    }
}
