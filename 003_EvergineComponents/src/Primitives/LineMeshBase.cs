using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Base of the line meshes: builds a colored triangle mesh from <see cref="linePoints"/>, one
    /// ribbon (or tube, for <see cref="LineType.Cylinder"/>) per segment, each end as wide as its
    /// point's thickness. Camera-aligned ribbons turn to face the camera position that
    /// <see cref="LineMeshRenderer3D"/> passes in every frame.
    /// </summary>
    public abstract class LineMeshBase : MeshComponent
    {
        private const int TubeSides = 8;

        /// <summary>
        /// The line points.
        /// </summary>
        protected List<LinePointInfo> linePoints;

        /// <summary>
        /// How the points are joined.
        /// </summary>
        protected LineType lineType;

        /// <summary>
        /// Whether the last point joins the first one (strips only).
        /// </summary>
        protected bool isLoop;

        private readonly LoadableDependencyLink<Texture> diffuseTexture;
        private readonly LoadableDependencyLink<SamplerState> diffuseSampler;
        private bool isCameraAligned;
        private bool useWorldSpace;
        private Vector2 texcoordOffset;
        private Vector2 textureTiling;

        private GraphicsContext graphicsContext;
        private Vector3? cameraPosition;
        private Model ownModel;

        protected LineMeshBase()
        {
            this.linePoints = new List<LinePointInfo>();
            this.textureTiling = Vector2.One;
            this.diffuseTexture = LoadableDependenciesManager.RegisterPropertyDependencyLink<Texture>(this, nameof(this.DiffuseTexture));
            this.diffuseSampler = LoadableDependenciesManager.RegisterPropertyDependencyLink<SamplerState>(this, nameof(this.DiffuseSampler));
        }

        /// <summary>
        /// Gets or sets the texture drawn along the line, tinted by the point colors.
        /// </summary>
        public Texture DiffuseTexture
        {
            get => this.diffuseTexture.Value;
            set
            {
                this.diffuseTexture.Value = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the sampler of the texture.
        /// </summary>
        public SamplerState DiffuseSampler
        {
            get => this.diffuseSampler.Value;
            set
            {
                this.diffuseSampler.Value = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ribbons face the camera.
        /// </summary>
        public bool IsCameraAligned
        {
            get => this.isCameraAligned;
            set
            {
                this.isCameraAligned = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the point positions are world positions
        /// (the entity transform is then not applied).
        /// </summary>
        public bool UseWorldSpace
        {
            get => this.useWorldSpace;
            set
            {
                this.useWorldSpace = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the texture coordinate offset.
        /// </summary>
        public Vector2 TexcoordOffset
        {
            get => this.texcoordOffset;
            set
            {
                this.texcoordOffset = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the texture tiling.
        /// </summary>
        public Vector2 TextureTiling
        {
            get => this.textureTiling;
            set
            {
                this.textureTiling = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the mesh from the current points (when attached).
        /// </summary>
        public void Refresh()
        {
            if (this.IsAttached)
            {
                this.RefreshMeshes();
            }
        }

        /// <summary>
        /// Sets the camera position (in the space of the points) that camera-aligned ribbons face,
        /// rebuilding the mesh when it moved.
        /// </summary>
        /// <param name="position">Camera position.</param>
        internal void UpdateCameraPosition(Vector3 position)
        {
            if (this.isCameraAligned && this.lineType != LineType.Cylinder && this.cameraPosition != position)
            {
                this.cameraPosition = position;
                this.RefreshMeshes();
            }
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
            this.RefreshMeshes();
            return true;
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            base.OnDetached();
            this.ReleaseModel();
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.diffuseTexture.Unregister(this);
            this.diffuseSampler.Unregister(this);
        }

        /// <summary>
        /// Builds the mesh from <see cref="linePoints"/> and replaces the model; with fewer than
        /// two points there is no model.
        /// </summary>
        protected virtual void RefreshMeshes()
        {
            var vertices = new List<LineVertex>();
            var indices = new List<uint>();

            var points = this.linePoints;
            int count = points?.Count ?? 0;
            if (this.lineType == LineType.LineList)
            {
                for (int i = 0; i + 1 < count; i += 2)
                {
                    this.AddSegment(points[i], points[i + 1], vertices, indices);
                }
            }
            else
            {
                for (int i = 0; i + 1 < count; i++)
                {
                    this.AddSegment(points[i], points[i + 1], vertices, indices);
                }

                if (this.isLoop && count > 2)
                {
                    this.AddSegment(points[count - 1], points[0], vertices, indices);
                }
            }

            this.ReleaseModel();
            if (vertices.Count > 0 && this.graphicsContext != null)
            {
                this.ownModel = this.CreateModel(vertices.ToArray(), indices.ToArray());
                this.modelLink.Value = this.ownModel;
            }

            this.ThrowRefreshEvent();
        }

        private void AddSegment(LinePointInfo from, LinePointInfo to, List<LineVertex> vertices, List<uint> indices)
        {
            Vector3 direction = to.Position - from.Position;
            if (direction.LengthSquared() < 1e-12f)
            {
                return;
            }

            direction = Vector3.Normalize(direction);
            uint first = (uint)vertices.Count;

            if (this.lineType == LineType.Cylinder)
            {
                Vector3 u = Perpendicular(direction, Vector3.UnitY);
                Vector3 v = Vector3.Cross(direction, u);
                for (int s = 0; s <= TubeSides; s++)
                {
                    float angle = MathHelper.TwoPi * s / TubeSides;
                    Vector3 ring = (u * (float)Math.Cos(angle)) + (v * (float)Math.Sin(angle));
                    float texU = (float)s / TubeSides;
                    vertices.Add(new LineVertex(from.Position + (ring * (from.Thickness * 0.5f)), from.Color, new Vector2(texU, 0)));
                    vertices.Add(new LineVertex(to.Position + (ring * (to.Thickness * 0.5f)), to.Color, new Vector2(texU, 1)));
                }

                for (uint s = 0; s < TubeSides; s++)
                {
                    uint a = first + (s * 2);
                    indices.Add(a);
                    indices.Add(a + 2);
                    indices.Add(a + 1);
                    indices.Add(a + 1);
                    indices.Add(a + 2);
                    indices.Add(a + 3);
                }

                return;
            }

            Vector3 view = this.isCameraAligned && this.cameraPosition.HasValue
                ? this.cameraPosition.Value - ((from.Position + to.Position) * 0.5f)
                : Vector3.UnitZ;
            Vector3 side = Perpendicular(direction, view);

            vertices.Add(new LineVertex(from.Position - (side * (from.Thickness * 0.5f)), from.Color, new Vector2(0, 1)));
            vertices.Add(new LineVertex(from.Position + (side * (from.Thickness * 0.5f)), from.Color, new Vector2(0, 0)));
            vertices.Add(new LineVertex(to.Position - (side * (to.Thickness * 0.5f)), to.Color, new Vector2(1, 1)));
            vertices.Add(new LineVertex(to.Position + (side * (to.Thickness * 0.5f)), to.Color, new Vector2(1, 0)));
            indices.Add(first);
            indices.Add(first + 1);
            indices.Add(first + 2);
            indices.Add(first + 1);
            indices.Add(first + 3);
            indices.Add(first + 2);
        }

        /// <summary>
        /// Unit vector perpendicular to the direction, in the plane it makes with the hint (or any
        /// perpendicular when they are parallel).
        /// </summary>
        private static Vector3 Perpendicular(Vector3 direction, Vector3 hint)
        {
            Vector3 side = Vector3.Cross(direction, hint);
            if (side.LengthSquared() < 1e-12f)
            {
                side = Vector3.Cross(direction, Math.Abs(direction.Y) < 0.99f ? Vector3.UnitY : Vector3.UnitX);
            }

            return Vector3.Normalize(side);
        }

        private Model CreateModel(LineVertex[] vertices, uint[] indices)
        {
            var vertexDescription = new BufferDescription((uint)(Unsafe.SizeOf<LineVertex>() * vertices.Length), BufferFlags.VertexBuffer, ResourceUsage.Default);
            var vertexBuffer = this.graphicsContext.Factory.CreateBuffer(vertices, ref vertexDescription);
            var indexDescription = new BufferDescription((uint)(sizeof(uint) * indices.Length), BufferFlags.IndexBuffer, ResourceUsage.Default);
            var indexBuffer = this.graphicsContext.Factory.CreateBuffer(indices, ref indexDescription);

            Vector3 min = vertices[0].Position;
            Vector3 max = min;
            for (int i = 1; i < vertices.Length; i++)
            {
                min = Vector3.Min(min, vertices[i].Position);
                max = Vector3.Max(max, vertices[i].Position);
            }

            var mesh = new Mesh(
                new[] { new VertexBuffer(vertexBuffer, LineVertex.VertexFormat) },
                new IndexBuffer(indexBuffer, IndexFormat.UInt32),
                PrimitiveTopology.TriangleList)
            {
                BoundingBox = new BoundingBox(min, max),
            };

            return new Model(this.GetType().Name, mesh) { OwnMeshBuffers = true };
        }

        private void ReleaseModel()
        {
            if (this.ownModel != null)
            {
                this.UnloadModel();
                this.ownModel.Dispose();
                this.ownModel = null;
            }
        }

        /// <summary>
        /// Vertex of a line mesh: position, color and texture coordinate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct LineVertex
        {
            public Vector3 Position;
            public Color Color;
            public Vector2 TexCoord;

            public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color, 0))
                .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 0));

            public LineVertex(Vector3 position, Color color, Vector2 texCoord)
            {
                this.Position = position;
                this.Color = color;
                this.TexCoord = texCoord;
            }
        }
    }
}
