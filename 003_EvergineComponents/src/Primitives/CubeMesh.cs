/*
 * Generates an axis-aligned cube centered at the origin with edge length Size. It is built as six
 * independent faces of four vertices, so every face keeps its own normal, tangent and UVs. The UV
 * rectangle comes from UOffset, VOffset, UTile and VTile, and UMirror and VMirror swap its ends.
 * Every setter calls NotifyPropertyChange, only Size is range-checked, and GetPrimitiveHashCode
 * folds all seven fields together.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Components.Graphics3D;
using Evergine.Mathematics;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Create predefined cube shaped mesh.
    /// </summary>
    public class CubeMesh : PrimitiveBaseMesh
    {
        private float size;
        private bool uMirror;
        private bool vMirror;
        private float uOffset;
        private float vOffset;
        private float uTile;
        private float vTile;

        /// <summary>
        /// Initializes a new instance of the <see cref="CubeMesh"/> class.
        /// </summary>
        public CubeMesh()
        {
            // Offsets stay 0 and mirroring stays off by default, so with tiles of 1 the UVs span 0
            // to 1.
            this.size = 1.0f;

            this.uTile = 1.0f;
            this.vTile = 1.0f;
        }

        /// <summary>
        /// Gets or sets the size of the cube edge.
        /// </summary>
        [RenderPropertyAsFInput(1.1920929E-07f, 3.40282347E+38f)]
        public float Size
        {
            get
            {
                return this.size;
            }

            set
            {
                if (value <= 0.0f)
                {
                    throw new ArgumentOutOfRangeException("Size");
                }

                this.size = value;
                this.NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the X coordinate of UVs must be mirrored.
        /// </summary>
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

        /// <summary>
        /// Gets or sets a value indicating whether the Y coordinate of UVs must be mirrored.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the offset of X coordinate of UVs.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the offset of Y coordinate of UVs.
        /// </summary>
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
        /// Gets or sets the tile of X coordinate of UVs.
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

        /// <summary>
        /// Gets or sets the tile of Y coordinate of UVs.
        /// </summary>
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

        /// <inheritdoc />
        protected override int GetPrimitiveHashCode()
        {
            // Folds all seven fields onto a fixed seed in unchecked arithmetic, so overflow wraps
            // and every field, including the UV settings, contributes.
            return unchecked((((((((((((((-875230626 * -1521134295) + this.size.GetHashCode()) * -1521134295) + this.uMirror.GetHashCode()) * -1521134295) + this.vMirror.GetHashCode()) * -1521134295) + this.uOffset.GetHashCode()) * -1521134295) + this.vOffset.GetHashCode()) * -1521134295) + this.uTile.GetHashCode()) * -1521134295) + this.vTile.GetHashCode());
        }

        /// <inheritdoc />
        protected override void Build(PrimitiveModelBuilder builder)
        {
            // Mirroring swaps which end of the range is the min and which is the max. With UOffset
            // 0.25 and UTile 2 the u range runs from 0.25 to 2.25, or from 2.25 to 0.25 when
            // UMirror is set.
            float textureMinX = this.UMirror ? this.uOffset + this.uTile : this.uOffset;
            float textureMinY = this.VMirror ? this.vOffset + this.vTile : this.vOffset;

            float textureMaxX = this.UMirror ? this.uOffset : this.uOffset + this.uTile;
            float textureMaxY = this.VMirror ? this.vOffset : this.vOffset + this.vTile;

            // Face normals are in the order +Z, -Z, +X, -X, +Y, -Y; the tangents and UV groups
            // below use the same order.
            var directions = new[]
            {
                new Vector3(0, 0, 1),
                new Vector3(0, 0, -1),
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0)
            };

            // Four entries per face, 24 in all. They are read in face order through uvIndex and
            // matched to the four corners added in the loop.
            var textureCoordinates = new[]
            {
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMinX, textureMinY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMinX, textureMinY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMinX, textureMinY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMinX, textureMinY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMinX, textureMinY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMaxX, textureMinY),
                new Vector2(textureMaxX, textureMaxY),
                new Vector2(textureMinX, textureMaxY),
                new Vector2(textureMinX, textureMinY)
            };

            // One tangent per face, indexed like directions.
            var tangents = new[]
            {
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 0, -1),
                new Vector3(0, 0, 1),
                new Vector3(1, 0, 0),
                new Vector3(1, 0, 0)
            };

            // Reserves 36 and 24 entries: six indices and four vertices for each of the six faces.
            builder.SetCapacity(directions.Length * 6, directions.Length * 4);

            int uvIndex = 0;

            for (int i = 0; i < directions.Length; i++)
            {
                var normal = directions[i];
                var tangent = tangents[i];
                // Rotating the normal's components gives an axis perpendicular to it, and the
                // cross product gives the third axis. For normal (0, 0, 1), side is (0, 1, 0) and
                // binormal is (-1, 0, 0), so the corners normal ± side ± binormal, scaled by half,
                // lie on the z = +Size / 2 face.
                var side = new Vector3(normal.Y, normal.Z, normal.X);
                var binormal = Vector3.Cross(normal, side);

                // Add indices
                builder.AddIndex(builder.VerticesCount + 0);
                // Indices are added before this face's vertices and use VerticesCount as the face
                // base (0, 4, 8, ...). They form triangles 0-1-3 and 1-2-3 over the corners added
                // next.
                builder.AddIndex(builder.VerticesCount + 1);
                builder.AddIndex(builder.VerticesCount + 3);
                builder.AddIndex(builder.VerticesCount + 1);
                builder.AddIndex(builder.VerticesCount + 2);
                builder.AddIndex(builder.VerticesCount + 3);

                // Add vertices
                float half = this.size * 0.5f;
                // Corner order runs -side-binormal, -side+binormal, +side+binormal,
                // +side-binormal, matching the index pattern above.
                builder.AddVertex((normal - side - binormal) * half, normal, tangent, textureCoordinates[uvIndex + 0]);
                builder.AddVertex((normal - side + binormal) * half, normal, tangent, textureCoordinates[uvIndex + 1]);
                builder.AddVertex((normal + side + binormal) * half, normal, tangent, textureCoordinates[uvIndex + 2]);
                builder.AddVertex((normal + side - binormal) * half, normal, tangent, textureCoordinates[uvIndex + 3]);

                // Moves on to the next face's four UVs.
                uvIndex += 4;
            }
        }
    }
}
