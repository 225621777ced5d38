/*
 * Runtime shape emitters that decide where each particle is born and which way it first heads,
 * either on the CPU or by configuring a GPU compute pass. BaseShapeEmitter<T> wraps a
 * ShapeDescription; its property setters write straight into that description and raise
 * PropertyChanged with the property name. For the compute path, BindShape copies the description
 * into compute parameters and shader directives, and UnbindShape resets them to point defaults.
 * For the CPU path, BaseEmitCPU calls the subclass's EmitParticleCPU and then blends the direction
 * toward a random one when randomisation is partial. The randomise mode is cached, and it is
 * recomputed only at construction or when RandomizeDirection is set through the emitter.
 */
using System;

using System.Runtime.CompilerServices;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Extensions;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Helpers;
using Evergine.Mathematics;

namespace Evergine.Framework.Particles.Shape
{
    /// <summary>
    /// Non-generic face of every shape emitter, for callers that do not know the description type.
    /// </summary>
    public abstract class BaseShapeEmitter
    {
        /// <summary>
        /// Gets the shape emitter type
        /// </summary>
        public abstract EmitterShapes ShapeType { get; }

        /// <summary>
        /// Exposes the wrapped description without its concrete type.
        /// </summary>
        internal abstract ShapeDescription BaseDescription { get; }

        /// <summary>
        /// Vector added to the initial emitted velocity
        /// </summary>
        public abstract Vector3 VelocityOffset { get; set; }

        /// <summary>
        /// Writes the spawn point into position and the start direction into initDirection. The
        /// entity shape passes seed on to its mesh sampler.
        /// </summary>
        internal abstract void BaseEmitCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection);

        /// <summary>
        /// Only the entity shape overrides this to return true.
        /// </summary>
        public virtual bool NeedsEntitySource
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// These defaults do nothing. BaseShapeEmitter&lt;T&gt; overrides bind and unbind to push
        /// or clear the description's compute state.
        /// </summary>
        public virtual void BindShape(ComputeEmitterSimulator computeEmitter)
        {
        }
        public virtual void UnbindShape(ComputeEmitterSimulator computeEmitter)
        {
        }

        /// <summary>
        /// Empty by default. Only the entity shape does real work here; the generic override just
        /// calls this base.
        /// </summary>
        public virtual void RefreshShapeParameters(CommandBuffer commandBuffer, EmitterSimulator emitter)
        {
        }

        /// <summary>
        /// Picks the emitter by the description's ShapeType and casts with as, so the description's
        /// concrete class must match its ShapeType. Example: a ShapeBoxDescription reports Box and
        /// becomes a BoxShapeEmitter wrapping that same instance, so later edits made through the
        /// emitter change that description.
        /// </summary>
        public static BaseShapeEmitter CreateFromDescription(ShapeDescription description)
        {
            switch (description.ShapeType)
            {
                case EmitterShapes.Point: return new PointShapeEmitter(description as ShapePointDescription);
                case EmitterShapes.Sphere: return new SphereShapeEmitter(description as ShapeSphereDescription);
                case EmitterShapes.Box: return new BoxShapeEmitter(description as ShapeBoxDescription);
                case EmitterShapes.Circle: return new CircleShapeEmitter(description as ShapeCircleDescription);
                case EmitterShapes.Entity: return new EntityShapeEmitter(description as ShapeEntityDescription);
                case EmitterShapes.Edge: return new EdgeShapeEmitter(description as ShapeEdgeDescription);
                default: return new PointShapeEmitter(description as ShapePointDescription);
            }
        }

        /// <summary>
        /// The event argument is only the name of the changed property.
        /// </summary>
        public event EventHandler<string> PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName when it is omitted; the setters here pass nameof
        /// explicitly.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, propertyName);
        }
    }

    /// <summary>
    /// Binds an emitter to one description of type T. Apart from the cached randomise mode, all
    /// shape data lives in that description.
    /// </summary>
    public abstract class BaseShapeEmitter<T> :
        BaseShapeEmitter
        where T : ShapeDescription
    {
        /// <summary>
        /// The shape description
        /// </summary>
        public T Description { get; }

        internal override ShapeDescription BaseDescription => this.Description;

        public override EmitterShapes ShapeType => this.Description.ShapeType;

        /// <summary>
        /// Derived from RandomizeDirection by UpdateRandomizeMode. BaseEmitCPU and every
        /// EmitParticleCPU read it.
        /// </summary>
        protected EmitRandomized randomizeDirectionMode = EmitRandomized.EmitRandomizedOff;

        [RenderPropertyAsFInput(0, 1, CustomPropertyName = "Randomized Direction", Tooltip = "Modifies the initial particle direction with a random direction.")]
        public float RandomizeDirection
        {
            get => this.Description.RandomizeDirection;
            // Setting the value here keeps the cached mode in step. Writing the description field
            // directly leaves the mode stale until this setter runs.
            set
            {
                this.Description.RandomizeDirection = value;
                this.UpdateRandomizeMode();

                this.RaisePropertyChanged(nameof(this.RandomizeDirection));
            }
        }

        [RenderProperty(CustomPropertyName = "Velocity Offset", Tooltip = "Vector added to the initial velocity.")]
        public override Vector3 VelocityOffset
        {
            get
            {
                return this.Description.VelocityOffset;
            }
            set
            {
                this.Description.VelocityOffset = value;

                this.RaisePropertyChanged(nameof(this.VelocityOffset));
            }
        }

        /// <summary>
        /// Computes the mode from what the description already holds, so a description built with a
        /// randomness value emits with it straight away.
        /// </summary>
        public BaseShapeEmitter(T description)
        {
            this.Description = description;
            this.UpdateRandomizeMode();
        }

        /// <summary>
        /// Sorts the value into three bands: 0 or below is off, above 0 and below 1 blends, and 1
        /// or above is fully random. Example: 0.3 gives EmitRandomized, 1.5 gives
        /// EmitFullRandomized, and -0.2 gives EmitRandomizedOff.
        /// </summary>
        private void UpdateRandomizeMode()
        {
            if (this.RandomizeDirection > 0)
            {
                if (this.RandomizeDirection >= 1)
                {
                    this.randomizeDirectionMode = EmitRandomized.EmitFullRandomized;
                }
                else
                {
                    this.randomizeDirectionMode = EmitRandomized.EmitRandomized;
                }
            }
            else
            {
                this.randomizeDirectionMode = EmitRandomized.EmitRandomizedOff;
            }
        }

        /// <summary>
        /// Copies the description into compute parameters and sets the directives that select the
        /// shape and its flags. The shape directive is the enum name upper-cased, so Box becomes
        /// BOX.
        /// </summary>
        public override void BindShape(ComputeEmitterSimulator computeEmitter)
        {
            var compute = computeEmitter.ParticleCompute;

            compute.ParticleSystemInfo_EmitSize = this.Description.Size;
            compute.ParticleSystemInfo_EmitFromSurface = this.Description.FromSurface;
            compute.ParticleSystemInfo_EmitFromNormal = this.Description.FromNormal;

            compute.ParticleSystemInfo_EmitRandomize = this.RandomizeDirection;
            compute.ParticleSystemInfo_EmitVelocityOffset = this.VelocityOffset;
            compute.ParticleSystemInfo_EmitRandomize = this.RandomizeDirection;

            computeEmitter.ModifyComputeDirective("EmitShape", this.Description.ShapeType.ToString().ToUpper());
            computeEmitter.ModifyComputeDirective("EmitSurface", this.Description.FromSurface ? "FROM_SURFACE" : "FROM_SURFACE_OFF");
            computeEmitter.ModifyComputeDirective("EmitNormal", this.Description.FromNormal ? "FROM_NORMAL" : "FROM_NORMAL_OFF");
            computeEmitter.ModifyComputeDirective("EmitRandomized", this.randomizeDirectionMode.ToDirective());
        }

        /// <summary>
        /// Puts the compute pass back to a point shape, whatever shape was bound: zero size, both
        /// flags off, no randomisation and no velocity offset.
        /// </summary>
        public override void UnbindShape(ComputeEmitterSimulator computeEmitter)
        {
            var compute = computeEmitter.ParticleCompute;

            compute.ParticleSystemInfo_EmitSize = Vector3.Zero;
            compute.ParticleSystemInfo_EmitFromSurface = false;
            compute.ParticleSystemInfo_EmitFromNormal = false;

            compute.ParticleSystemInfo_EmitRandomize = 0;
            compute.ParticleSystemInfo_EmitVelocityOffset = Vector3.Zero;

            computeEmitter.ModifyComputeDirective("EmitShape", EmitterShapes.Point.ToString().ToUpper());
            computeEmitter.ModifyComputeDirective("EmitSurface", "FROM_SURFACE_OFF");
            computeEmitter.ModifyComputeDirective("EmitNormal", "FROM_NORMAL_OFF");
            computeEmitter.ModifyComputeDirective("EmitRandomized", "EMIT_RANDOMIZED_OFF");
        }

        /// <summary>
        /// Runs the shape's own emission. In the partial mode it then lerps the direction toward a
        /// fresh random unit vector by RandomizeDirection; for example, 0.25 moves it a quarter of
        /// the way. Full mode needs no step here because each shape already picks OnUnitSphere for
        /// it.
        /// </summary>
        internal override void BaseEmitCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            this.EmitParticleCPU(cpuEmitter, ref seed, ref position, out initDirection);

            if (this.randomizeDirectionMode == EmitRandomized.EmitRandomized)
            {
                Vector3 randomDirection = cpuEmitter.Random.OnUnitSphere();
                Vector3.Lerp(ref initDirection, ref randomDirection, this.RandomizeDirection, out initDirection);
            }
        }

        /// <summary>
        /// Adds nothing beyond the empty base; the entity shape overrides this to push its own
        /// data.
        /// </summary>
        public override void RefreshShapeParameters(CommandBuffer commandBuffer, EmitterSimulator emitter)
        {
            base.RefreshShapeParameters(commandBuffer, emitter);
        }

        /// <summary>
        /// Must assign initDirection and normally overwrites position for one particle. It is
        /// reached only through BaseEmitCPU, which applies partial randomisation afterwards.
        /// </summary>
        protected abstract void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection);
    }

    /// <summary>
    /// Fills a box centred on the emitter.
    /// </summary>
    public class BoxShapeEmitter :
        BaseShapeEmitter<ShapeBoxDescription>
    {
        public BoxShapeEmitter(ShapeBoxDescription description)
            : base(description)
        {
        }

        /// <summary>
        /// Sets the whole three-axis extent. Each axis is a full width, not a half-size.
        /// </summary>
        public Vector3 Size
        {
            get => this.Description.Size;
            set
            {
                this.Description.Size = value;

                this.RaisePropertyChanged(nameof(this.Size));
            }
        }

        [RenderProperty(CustomPropertyName = "From Center", Tooltip = "The particle direction will be the opposite vector to the center. Otherwise they will have the Y vector velocity.")]
        public bool FromCenter
        {
            get => this.Description.FromCenter;
            set
            {
                this.Description.FromCenter = value;

                this.RaisePropertyChanged(nameof(this.FromCenter));
            }
        }

        /// <summary>
        /// Each axis draw is shifted by 0.5 and scaled by that axis's size, which centres the box
        /// on the origin. Example: Size.X 4 and a draw of 0.75 give X = (0.75 - 0.5) * 4 = 1.
        /// </summary>
        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            var random = cpuEmitter.Random;

            position.X = (random.NextFloat() - 0.5f) * this.Size.X;
            position.Y = (random.NextFloat() - 0.5f) * this.Size.Y;
            position.Z = (random.NextFloat() - 0.5f) * this.Size.Z;

            if (this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized)
            {
                initDirection = random.OnUnitSphere();
            }
            else
            {
                // With FromCenter on, the particle points away from the box centre; otherwise it
                // heads up the Y axis.
                if (this.FromCenter)
                {
                    initDirection = position;
                    initDirection.Normalize();
                }
                else
                {
                    initDirection = Vector3.UnitY;
                }
            }
        }
    }

    /// <summary>
    /// Disc or rim emitter whose extent is the radius, read from Size.X.
    /// </summary>
    public class CircleShapeEmitter :
        BaseShapeEmitter<ShapeCircleDescription>
    {
        public float Radius
        {
            get
            {
                return this.Description.Size.X;
            }
            set
            {
                // Writes Y as 0. CPU emission reads only Size.X, while BindShape sends the whole
                // vector to the compute pass.
                this.Description.Size = new Vector3(value, 0, value);

                this.RaisePropertyChanged(nameof(this.Radius));
            }
        }

        [RenderProperty(CustomPropertyName = "From Circumference", Tooltip = "All the particles are emitted in the circumference.")]
        public bool FromCircumference
        {
            // Inverts the description's FromSurface flag: FromCircumference true stores
            // FromSurface false, which means rim-only emission.
            get => !this.Description.FromSurface;
            set
            {
                this.Description.FromSurface = !value;

                this.RaisePropertyChanged(nameof(this.FromCircumference));
            }
        }

        [RenderProperty(CustomPropertyName = "From Center", Tooltip = "The particle direction will be the opposite vector to the center. Otherwise they will have the Y vector velocity.")]
        public bool FromCenter
        {
            get => this.Description.FromCenter;
            set
            {
                this.Description.FromCenter = value;

                this.RaisePropertyChanged(nameof(this.FromCenter));
            }
        }

        public CircleShapeEmitter(ShapeCircleDescription description)
            : base(description)
        {
        }

        /// <summary>
        /// Builds a unit-circle point first, derives the direction from it, and only then scales by
        /// the radius, so the direction stays unit length.
        /// </summary>
        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            var random = cpuEmitter.Random;

            // Points on the rim come from OnUnitCircle, reached when FromCircumference is true.
            if (this.FromCircumference)
            {
                position = random.OnUnitCircle();
            }
            else
            {
                position = random.InUnitCircle();
            }

            if (this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized)
            {
                initDirection = random.OnUnitSphere();
            }
            else if (this.FromCenter)
            {
                initDirection = position;

                // Rim points are already unit length, so only interior points need normalising.
                if (!this.FromCircumference)
                {
                    initDirection.Normalize();
                }
            }
            else
            {
                initDirection = Vector3.UnitY;
            }

            // Example: a radius of 3 turns a unit-length rim point into one 3 units from the
            // centre.
            position = position * this.Description.Size.X;
        }
    }

    /// <summary>
    /// Line emitter along the local X axis, centred on the emitter.
    /// </summary>
    public class EdgeShapeEmitter :
        BaseShapeEmitter<ShapeEdgeDescription>
    {
        public float Length
        {
            get => this.Description.Size.X;
            set
            {
                // Writes only Size.X and leaves Y and Z as they were.
                this.Description.Size.X = value;

                this.RaisePropertyChanged(nameof(this.Length));
            }
        }

        [RenderProperty(CustomPropertyName = "From Center",
                        Tooltip = "The particle direction will be the opposite vector to the edge center. Otherwise they will have the Y vector velocity.")]
        public bool FromCenter { get => this.Description.FromCenter; set { this.Description.FromCenter = value; this.RaisePropertyChanged(nameof(this.FromCenter)); } }

        public EdgeShapeEmitter(ShapeEdgeDescription description)
            : base(description)
        {
        }

        /// <summary>
        /// Example: Length 2 and a draw of 0.25 put the particle at X = (0.25 - 0.5) * 2 = -0.5.
        /// </summary>
        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            var random = cpuEmitter.Random;

            position.X = (random.NextFloat() - 0.5f) * this.Description.Size.X;
            position.Y = 0;
            position.Z = 0;

            // InitDirection
            if (this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized)
            {
                initDirection = random.OnUnitSphere();
            }
            else
            {
                if (this.FromCenter)
                {
                    // Picks a random angle around the X axis, which gives a unit direction
                    // perpendicular to the edge. An angle of 0 gives +Y.
                    float r = random.NextFloat() * MathHelper.TwoPi;

                    initDirection.X = 0;
                    initDirection.Y = (float)Math.Cos(r);
                    initDirection.Z = (float)Math.Sin(r);
                }
                else
                {
                    initDirection = Vector3.UnitY;
                }
            }
        }
    }

    /// <summary>
    /// Emits from another entity's mesh data, on the GPU or from CPU mesh data, and reports that
    /// it needs an entity source.
    /// </summary>
    public class EntityShapeEmitter :
        BaseShapeEmitter<ShapeEntityDescription>
    {
        /// <summary>
        /// This shape always reports that it needs a source entity.
        /// </summary>
        public override bool NeedsEntitySource => true;

        public EntityShapeEmitter(ShapeEntityDescription description)
            : base(description)
        {
        }

        [RenderProperty(CustomPropertyName = "Emission Source", Tooltip = "What part of the entity are considered for emission (vertex, triangles...)")]
        public EntityEmitterType EmissionSource
        {
            get => this.Description.EmissionSource;
            set
            {
                this.Description.EmissionSource = value;
                this.RaisePropertyChanged(nameof(this.EmissionSource));
            }
        }

        /// <summary>
        /// Acts only when the component's mesh data is the compute kind. It refreshes that data on
        /// the command buffer, hands its buffers, counts and root joint to the compute pass, and
        /// sets the emission-source and mesh-type directives. Any other kind of mesh data leaves
        /// the compute state untouched.
        /// </summary>
        public override void RefreshShapeParameters(CommandBuffer commandBuffer, EmitterSimulator emitter)
        {
            if (emitter.Component.EntityMeshData is EntityMeshComputeData entityMeshData)
            {
                entityMeshData.RefreshComputeParameters(commandBuffer);

                ComputeEmitterSimulator computeEmitter = emitter as ComputeEmitterSimulator;

                var compute = computeEmitter.ParticleCompute;
                compute.Base_SKRootJoint = entityMeshData.RootJointTransform;

                // A null buffer keeps whatever the compute pass held before.
                if (entityMeshData.IndicesBuffer != null)
                {
                    compute.EntityIndices = entityMeshData.IndicesBuffer;
                }

                if (entityMeshData.VertexBuffer != null)
                {
                    compute.EntityVertices = entityMeshData.VertexBuffer;
                }

                if (entityMeshData.TransformBuffer != null)
                {
                    compute.EntityTransforms = entityMeshData.TransformBuffer;
                }

                compute.ParticleSystemInfo_NumIndices = entityMeshData.NumIndices;
                compute.ParticleSystemInfo_NumVertices = entityMeshData.NumVertices;

                compute.ParticleSystemInfo_NumSKPositions = entityMeshData.NumSkinnedVertices;
                // Skinned normals are bound together with the skinned positions, only when the
                // position buffer exists.
                if (entityMeshData.SKPositionBuffer != null)
                {
                    compute.EntitySKPositions = entityMeshData.SKPositionBuffer;
                    compute.EntitySKNormals = entityMeshData.SKNormalBuffer;
                }

                compute.Base_SKRootJoint = entityMeshData.RootJointTransform;

                computeEmitter.ModifyComputeDirective("EntityEmitterType", this.EmissionSource.ToDirective());
                computeEmitter.ModifyComputeDirective("EmitMeshSK", entityMeshData.ToMeshTypeDirective());
            }
        }

        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            // The mesh point is in world space and is taken into the emitter's local space, like
            // the other shapes' positions.
            if (cpuEmitter.Component.EntityMeshData is EntityMeshCPUData entityMeshData)
            {
                // The sampler starts from the incoming position. When the mesh data is not the CPU
                // kind, the caller's position passes through unchanged.
                var worldPosition = position;
                entityMeshData.GetPosition(cpuEmitter.Random, ref seed, ref worldPosition);
                position = Vector3.Transform(worldPosition, cpuEmitter.Component.Transform.WorldInverseTransform);
            }

            // The direction does not depend on the mesh: it points up the Y axis unless the mode
            // is fully random. BaseEmitCPU adds any partial randomness afterwards.
            initDirection = this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized ? cpuEmitter.Random.OnUnitSphere() : Vector3.UnitY;
        }
    }

    /// <summary>
    /// Emits every particle at the emitter origin.
    /// </summary>
    public class PointShapeEmitter :
        BaseShapeEmitter<ShapePointDescription>
    {
        public PointShapeEmitter(ShapePointDescription description)
            : base(description)
        {
        }

        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            position = Vector3.Zero;

            if (this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized)
            {
                initDirection = cpuEmitter.Random.OnUnitSphere();
            }
            else
            {
                initDirection = Vector3.UnitY;
            }
        }
    }

    public class SphereShapeEmitter :
        BaseShapeEmitter<ShapeSphereDescription>
    {
        /// <summary>
        /// Writes the radius to all three axes, though only Size.X scales CPU positions.
        /// </summary>
        public float Radius
        {
            get
            {
                return this.Description.Size.X;
            }
            set
            {
                this.Description.Size = Vector3.One * value;

                this.RaisePropertyChanged(nameof(this.Radius));
            }
        }

        [RenderProperty(CustomPropertyName = "From Surface", Tooltip = "The particle will be spawn on the sphere surface or inside it.")]
        public bool FromSurface
        {
            get => this.Description.FromSurface;
            set
            {
                this.Description.FromSurface = value;

                this.RaisePropertyChanged(nameof(this.FromSurface));
            }
        }

        [RenderProperty(CustomPropertyName = "From Center", Tooltip = "The particle direction will be the opposite vector to the center. Otherwise they will have the Y vector velocity.")]
        public bool FromCenter
        {
            get => this.Description.FromCenter;
            set
            {
                this.Description.FromCenter = value;

                this.RaisePropertyChanged(nameof(this.FromCenter));
            }
        }

        public SphereShapeEmitter(ShapeSphereDescription description)
            : base(description)
        {
        }

        /// <summary>
        /// Works in the same order as the circle: unit-sphere point, direction taken from it, then
        /// scaling by Size.X. Example: radius 2 and an interior point (0,0.5,0) give direction
        /// (0,1,0) and position (0,1,0).
        /// </summary>
        protected override void EmitParticleCPU(CPUEmitterSimulator cpuEmitter, ref uint seed, ref Vector3 position, out Vector3 initDirection)
        {
            var random = cpuEmitter.Random;

            if (this.FromSurface)
            {
                position = random.OnUnitSphere();
            }
            else
            {
                position = random.InUnitSphere();
            }

            if (this.randomizeDirectionMode == EmitRandomized.EmitFullRandomized)
            {
                initDirection = random.OnUnitSphere();
            }
            else
            {
                if (this.FromCenter)
                {
                    initDirection = position;

                    // Surface points are already unit length, so only interior points need
                    // normalising.
                    if (!this.FromSurface)
                    {
                        initDirection.Normalize();
                    }
                }
                else
                {
                    initDirection = Vector3.UnitY;
                }
            }

            position = position * this.Description.Size.X;
        }
    }
}
