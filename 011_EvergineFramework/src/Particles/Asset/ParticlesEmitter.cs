using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Common.IO;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Shape;
using Evergine.Framework.Particles.Spawn;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Particles.Asset
{
    public class ParticlesEmitter : IdentifiableObject
    {
        public ParticleEmitterDescription Description;
        public Texture SizeOverLifeTexture;
        public Texture ColorOverLifeTexture;
        public float[] SizeCurveArray;
        public Vector4[] ColorCurveArray;

        private Texture texture;
        private RenderLayerDescription renderLayer;
        private SamplerState samplerState;
        private BaseSpawn spawn;
        private BaseShapeEmitter shape;

        internal static readonly uint CurveArraySize = 256;

        private GraphicsContext graphicsContext;

        /// <summary>
        /// Gets inverse noise size.
        /// </summary>
        /// <value>
        /// The inverse size of the noise.
        /// </value>
        public float InvNoiseSize { get; private set; }

        /// <summary>
        /// Gets the initialize color lineal.
        /// </summary>
        /// <value>
        /// The initialize color lineal.
        /// </value>
        public LinearColor InitColorLineal { get; private set; }

        /// <summary>
        /// Gets the initialize color lineal 2.
        /// </summary>
        /// <value>
        /// The initialize color lineal 2.
        /// </value>
        public LinearColor InitColorLineal2 { get; private set; }

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event EventHandler<string> PropertyChanged;

        public event EventHandler<string> SizeChanged;

        public event EventHandler<EmitterShapes> ShapeChanged;

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        /// <value>
        /// The texture.
        /// </value>
        public Texture Texture
        {
            get { return this.texture; }
            set
            {
                this.texture = value;
                this.Description.ParticleTexture = this.texture != null ? this.texture.Id : Guid.Empty;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the sampler state.
        /// </summary>
        /// <value>
        /// The sampler state.
        /// </value>
        public SamplerState SamplerState
        {
            get
            {
                return this.samplerState;
            }

            set
            {
                this.samplerState = value;
                this.Description.ParticleSampler = this.samplerState != null ? this.samplerState.Id : Guid.Empty;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the render layer.
        /// </summary>
        /// <value>
        /// The render layer.
        /// </value>
        public RenderLayerDescription RenderLayer
        {
            get
            {
                return this.renderLayer;
            }

            set
            {
                this.renderLayer = value;
                this.Description.RenderLayer = this.renderLayer != null ? this.renderLayer.Id : Guid.Empty;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the spawn.
        /// </summary>
        /// <value>
        /// The spawn.
        /// </value>
        [IgnoreEvergine]
        public BaseSpawn Spawn
        {
            get
            {
                return this.spawn;
            }

            set
            {
                this.spawn = value;
                // A null spawn clears Description.Spawn too, so the description never points at a
                // stale spawn.
                this.Description.Spawn = value != null ? value.BaseDescription : null;
                this.RaiseSizeChanged("Spawn");
            }
        }

        /// <summary>
        /// Gets or sets the shape.
        /// </summary>
        /// <value>
        /// The shape.
        /// </value>
        [IgnoreEvergine]
        public BaseShapeEmitter ShapeEmitter
        {
            get
            {
                return this.shape;
            }

            set
            {
                // The handler is detached from the old shape before replacing it, so an old shape
                // can no longer raise PropertyChanged on this emitter.
                if (this.shape != null)
                {
                    this.shape.PropertyChanged -= this.OnShapePropertyChanged;
                }

                this.shape = value;
                this.Description.Shape = value != null ? value.BaseDescription : null;
                // A shape change is reported as a size change, with the name "ShapeEmitter",
                // rather than as a plain property change.
                this.RaiseSizeChanged("ShapeEmitter");
                this.RaiseShapeChanged();

                if (this.shape != null)
                {
                    this.shape.PropertyChanged += this.OnShapePropertyChanged;
                }
            }
        }

        private void RaiseShapeChanged()
        {
            // With no shape, Sphere is reported as the shape type.
            this.ShapeChanged?.Invoke(this, this.shape != null ? this.shape.BaseDescription.ShapeType : EmitterShapes.Sphere);
        }

        /// <summary>
        /// Property changes inside the shape are forwarded under the shape's own property name.
        /// </summary>
        private void OnShapePropertyChanged(object sender, string e)
        {
            this.RaisePropertyChanged(e);
        }

        /// <summary>
        /// Gets or sets the maximum number of particles.
        /// </summary>
        /// <value>
        /// The maximum number of particles.
        /// </value>
        public uint MaxParticles
        {
            get { return this.Description.MaxParticles; }
            // MaxParticles raises SizeChanged instead of PropertyChanged, like Spawn and
            // ShapeEmitter.
            set { this.Description.MaxParticles = value; this.RaiseSizeChanged(); }
        }

        /// <summary>
        /// Gets or sets the init color mode.
        /// </summary>
        /// <value>
        /// The init color mode.
        /// </value>
        [RenderProperty(Tag = 1, CustomPropertyName = "Init Color mode", Tooltip = "Indicating which strategy will choose to set the initial color of a particle.")]
        public ParameterMode InitColorMode
        {
            get
            {
                return this.Description.InitColorMode;
            }

            set
            {
                this.Description.InitColorMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial color.
        /// </summary>
        /// <value>
        /// The initial color.
        /// </value>
        public Color InitColor
        {
            get
            {
                return this.Description.InitColor;
            }

            set
            {
                this.Description.InitColor = value;
                // The linear copy is recomputed on every set so InitColorLineal always matches
                // InitColor.
                this.InitColorLineal = new LinearColor(ref value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial color 2.
        /// </summary>
        /// <value>
        /// The initial color 2.
        /// </value>
        [RenderProperty(AttachToTag = 1, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public Color InitColor2
        {
            get
            {
                return this.Description.InitColor2;
            }

            set
            {
                this.Description.InitColor2 = value;
                this.InitColorLineal2 = new LinearColor(ref value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [preserve highlights].
        /// </summary>
        /// <value>
        /// <c>true</c> if [preserve highlights]; otherwise, <c>false</c>.
        /// </value>
        public bool PreserveHighlights
        {
            get
            {
                return this.Description.PreserveHighlights;
            }

            set
            {
                this.Description.PreserveHighlights = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the init speed mode.
        /// </summary>
        /// <value>
        /// The init speed mode.
        /// </value>
        [RenderProperty(Tag = 2, CustomPropertyName = "Init Speed mode", Tooltip = "Indicating which strategy will choose to set the initial velocify of a particle.")]
        public ParameterMode InitSpeedMode
        {
            get
            {
                return this.Description.InitSpeedMode;
            }

            set
            {
                this.Description.InitSpeedMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial speed.
        /// </summary>
        /// <value>
        /// The initial speed.
        /// </value>
        public float InitSpeed
        {
            get
            {
                return this.Description.InitSpeed;
            }

            set
            {
                this.Description.InitSpeed = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial speed 2.
        /// </summary>
        /// <value>
        /// The initial speed 2.
        /// </value>
        [RenderProperty(AttachToTag = 2, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public float InitSpeed2
        {
            get
            {
                return this.Description.InitSpeed2;
            }

            set
            {
                this.Description.InitSpeed2 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the init angle mode.
        /// </summary>
        /// <value>
        /// The init angle mode.
        /// </value>
        [RenderProperty(Tag = 3, CustomPropertyName = "Init Angle mode", Tooltip = "Indicating which strategy will choose to set the initial angle of a particle.")]
        public ParameterMode InitAngleMode
        {
            get
            {
                return this.Description.InitAngleMode;
            }

            set
            {
                this.Description.InitAngleMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial angle.
        /// </summary>
        /// <value>
        /// The initial angle.
        /// </value>
        public float InitAngle
        {
            get
            {
                return this.Description.InitAngle;
            }

            set
            {
                this.Description.InitAngle = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial angle 2.
        /// </summary>
        /// <value>
        /// The initial angle 2.
        /// </value>
        [RenderProperty(AttachToTag = 3, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public float InitAngle2
        {
            get
            {
                return this.Description.InitAngle2;
            }

            set
            {
                this.Description.InitAngle2 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the init angular speed mode.
        /// </summary>
        /// <value>
        /// The init angular speed mode.
        /// </value>
        [RenderProperty(Tag = 4, CustomPropertyName = "Init Angular Speed mode", Tooltip = "Indicating which strategy will choose to set the initial angular velocity of a particle.")]
        public ParameterMode InitAngularSpeedMode
        {
            get
            {
                return this.Description.InitAngularSpeedMode;
            }

            set
            {
                this.Description.InitAngularSpeedMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial angular speed.
        /// </summary>
        /// <value>
        /// The initial angular speed.
        /// </value>
        public float InitAngularSpeed
        {
            get
            {
                return this.Description.InitAngularSpeed;
            }

            set
            {
                this.Description.InitAngularSpeed = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial 2 angular speed.
        /// </summary>
        /// <value>
        /// The initial 2 angular speed.
        /// </value>
        [RenderProperty(AttachToTag = 4, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public float InitAngularSpeed2
        {
            get
            {
                return this.Description.InitAngularSpeed2;
            }

            set
            {
                this.Description.InitAngularSpeed2 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the init life mode.
        /// </summary>
        /// <value>
        /// The init life mode.
        /// </value>
        [RenderProperty(Tag = 5, CustomPropertyName = "Init Life mode", Tooltip = "Indicating which strategy will choose to set the initial life of a particle.")]
        public ParameterMode InitLifeMode
        {
            get
            {
                return this.Description.InitLifeMode;
            }

            set
            {
                this.Description.InitLifeMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial life.
        /// </summary>
        /// <value>
        /// The initial life.
        /// </value>
        public float InitLife
        {
            get
            {
                return this.Description.InitLife;
            }

            set
            {
                this.Description.InitLife = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial life 2.
        /// </summary>
        /// <value>
        /// The initial life 2.
        /// </value>
        [RenderProperty(AttachToTag = 5, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public float InitLife2
        {
            get
            {
                return this.Description.InitLife2;
            }

            set
            {
                this.Description.InitLife2 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the init size mode.
        /// </summary>
        /// <value>
        /// The init size mode.
        /// </value>
        [RenderProperty(Tag = 6, CustomPropertyName = "Init Size mode", Tooltip = "Indicating which strategy will choose to set the initial size of a particle.")]
        public ParameterMode InitSizeMode
        {
            get
            {
                return this.Description.InitSizeMode;
            }

            set
            {
                this.Description.InitSizeMode = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial size.
        /// </summary>
        /// <value>
        /// The initial size.
        /// </value>
        public float InitSize
        {
            get
            {
                return this.Description.InitSize;
            }

            set
            {
                this.Description.InitSize = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the initial size 2.
        /// </summary>
        /// <value>
        /// The initial size 2.
        /// </value>
        [RenderProperty(AttachToTag = 6, AttachToValue = ParameterMode.RandomBetweenTwoConstants)]
        public float InitSize2
        {
            get
            {
                return this.Description.InitSize2;
            }

            set
            {
                this.Description.InitSize2 = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [color animated].
        /// </summary>
        /// <value>
        /// <c>true</c> if [color animated]; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tag = 7, CustomPropertyName = "Color Animated", Tooltip = "Indicating if a particle color will be changed during its life.")]
        public bool ColorAnimated
        {
            get
            {
                return this.Description.ColorAnimated;
            }

            set
            {
                this.Description.ColorAnimated = value;
                // The curve arrays and texture are rebuilt on every change to any key color,
                // position or the toggle. Each rebuild is a full 256-sample pass.
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color over life1.
        /// </summary>
        /// <value>
        /// The color over life1.
        /// </value>
        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public Color ColorOverLife1
        {
            get
            {
                return this.Description.ColorOverLife1;
            }

            set
            {
                this.Description.ColorOverLife1 = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color over life2.
        /// </summary>
        /// <value>
        /// The color over life2.
        /// </value>
        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public Color ColorOverLife2
        {
            get
            {
                return this.Description.ColorOverLife2;
            }

            set
            {
                this.Description.ColorOverLife2 = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public Color ColorOverLife3
        {
            get
            {
                return this.Description.ColorOverLife3;
            }

            set
            {
                this.Description.ColorOverLife3 = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the color over life4.
        /// </summary>
        /// <value>
        /// The color over life4.
        /// </value>
        [RenderProperty(AttachToTag = 7, AttachToValue = true)]
        public Color ColorOverLife4
        {
            get
            {
                return this.Description.ColorOverLife4;
            }
            set
            {
                this.Description.ColorOverLife4 = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color over life2 position.
        /// </summary>
        /// <value>
        /// The color over life2 position.
        /// </value>
        [RenderPropertyAsFInput(0f, 1f, AsSlider = true, DesiredChange = 0.05f, DesiredLargeChange = 0.2f, AttachToValue = true, AttachToTag = 7)]
        public float ColorOverLife2Position
        {
            get
            {
                return this.Description.ColorOverLife2Position;
            }

            set
            {
                this.Description.ColorOverLife2Position = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderPropertyAsFInput(0f, 1f, AsSlider = true, DesiredChange = 0.05f, DesiredLargeChange = 0.2f, AttachToValue = true, AttachToTag = 7)]
        public float ColorOverLife3Position
        {
            get
            {
                return this.Description.ColorOverLife3Position;
            }

            set
            {
                this.Description.ColorOverLife3Position = value;
                this.RefreshColorAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [size animated].
        /// </summary>
        /// <value>
        /// <c>true</c> if [size animated]; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tag = 8, CustomPropertyName = "Size Animated", Tooltip = "Indicating if a particle size will be changed during its life.")]
        public bool SizeAnimated
        {
            get
            {
                return this.Description.SizeAnimated;
            }

            set
            {
                this.Description.SizeAnimated = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the size over life1.
        /// </summary>
        /// <value>
        /// The size over life1.
        /// </value>
        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SizeOverLife1
        {
            get
            {
                return this.Description.SizeOverLife1;
            }

            set
            {
                this.Description.SizeOverLife1 = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the size over life2.
        /// </summary>
        /// <value>
        /// The size over life2.
        /// </value>
        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SizeOverLife2
        {
            get
            {
                return this.Description.SizeOverLife2;
            }

            set
            {
                this.Description.SizeOverLife2 = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SizeOverLife3
        {
            get
            {
                return this.Description.SizeOverLife3;
            }

            set
            {
                this.Description.SizeOverLife3 = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderProperty(AttachToTag = 8, AttachToValue = true)]
        public float SizeOverLife4
        {
            get
            {
                return this.Description.SizeOverLife4;
            }

            set
            {
                this.Description.SizeOverLife4 = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderPropertyAsFInput(0f, 1f, AsSlider = true, DesiredChange = 0.05f, DesiredLargeChange = 0.2f, AttachToValue = true, AttachToTag = 8)]
        public float SizeOverLife2Position
        {
            get
            {
                return this.Description.SizeOverLife2Position;
            }

            set
            {
                this.Description.SizeOverLife2Position = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        [RenderPropertyAsFInput(0f, 1f, AsSlider = true, DesiredChange = 0.05f, DesiredLargeChange = 0.2f, AttachToValue = true, AttachToTag = 8)]
        public float SizeOverLife3Position
        {
            get
            {
                return this.Description.SizeOverLife3Position;
            }

            set
            {
                this.Description.SizeOverLife3Position = value;
                this.RefreshSizeAnimation();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        public float Gravity
        {
            get
            {
                return this.Description.Gravity;
            }

            set
            {
                this.Description.Gravity = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the drag.
        /// </summary>
        /// <value>
        /// The drag.
        /// </value>
        public float Drag
        {
            get
            {
                return this.Description.Drag;
            }

            set
            {
                this.Description.Drag = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [noise enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [noise enabled]; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tag = 9, CustomPropertyName = "Noise enabled")]
        public bool NoiseEnabled
        {
            get
            {
                return this.Description.NoiseEnabled;
            }

            set
            {
                this.Description.NoiseEnabled = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the noise strength.
        /// </summary>
        /// <value>
        /// The noise strength.
        /// </value>
        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float NoiseStrength
        {
            get
            {
                return this.Description.NoiseStrength;
            }

            set
            {
                this.Description.NoiseStrength = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the size of the noise.
        /// </summary>
        /// <value>
        /// The size of the noise.
        /// </value>
        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float NoiseSize
        {
            get
            {
                return this.Description.NoiseSize;
            }

            set
            {
                this.Description.NoiseSize = value;
                // The reciprocal is cached here so readers of InvNoiseSize need no division. A
                // value of 0 yields infinity.
                this.InvNoiseSize = 1.0f / value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the noise frequency.
        /// </summary>
        /// <value>
        /// The noise frequency.
        /// </value>
        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public float NoiseFrequency
        {
            get
            {
                return this.Description.NoiseFrequency;
            }

            set
            {
                this.Description.NoiseFrequency = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the noise velocity.
        /// </summary>
        /// <value>
        /// The noise velocity.
        /// </value>
        [RenderProperty(AttachToTag = 9, AttachToValue = true)]
        public Vector3 NoiseVelocity
        {
            get
            {
                return this.Description.NoiseVelocity;
            }

            set
            {
                this.Description.NoiseVelocity = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [forces enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [forces enabled]; otherwise, <c>false</c>.
        /// </value>
        [RenderProperty(Tag = 10, CustomPropertyName = "Forces enabled", Tooltip = "Indicating whether a particle will be affected by external forces.")]
        public bool ForcesEnabled
        {
            get
            {
                return this.Description.ForcesEnabled;
            }

            set
            {
                this.Description.ForcesEnabled = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the forces category.
        /// </summary>
        /// <value>The forces category.</value>
        [RenderProperty(AttachToTag = 10, AttachToValue = true)]
        public CollisionCategory3D ForcesCategory
        {
            get
            {
                return this.Description.ForcesCategory;
            }

            set
            {
                this.Description.ForcesCategory = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the random precission.
        /// </summary>
        /// <value>
        /// The random precission.
        /// </value>
        public RandomPrecissionEnum RandomPrecission
        {
            get { return this.Description.RandomPrecission; }
            set { this.Description.RandomPrecission = value; this.RaisePropertyChanged(); }
        }

        /// <summary>
        /// Gets or sets the simulation space mode.
        /// </summary>
        /// <value>The simulation space mode.</value>
        public SimulationSpaceMode SimulationSpace
        {
            get
            {
                return this.Description.SimulationSpace;
            }
            set
            {
                this.Description.SimulationSpace = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The description is stored and then modified in place by the property setters below, so
        /// asset IDs and nested shape and spawn descriptions stay in sync with the loaded objects.
        /// </summary>
        public ParticlesEmitter(ParticleEmitterDescription description, GraphicsContext graphicsContext, AssetsService assetsService)
        {
            this.graphicsContext = graphicsContext;
            this.Description = description;

            // The setters are used rather than the fields, so the Guid in Description is rewritten
            // from the loaded asset. A null load result stores Guid.Empty.
            this.Texture = assetsService.Load<Texture>(description.ParticleTexture);
            this.SamplerState = assetsService.Load<SamplerState>(description.ParticleSampler);
            this.RenderLayer = assetsService.Load<RenderLayerDescription>(description.RenderLayer);

            // Generate derived info
            this.InitColorLineal = new LinearColor(ref this.Description.InitColor);
            this.InitColorLineal2 = new LinearColor(ref this.Description.InitColor2);
            // A NoiseSize of 0 makes InvNoiseSize infinite under float division rather than
            // throwing. The same holds in the NoiseSize setter.
            this.InvNoiseSize = 1.0f / this.NoiseSize;
            // The shape must be set through the property so this emitter subscribes to its
            // PropertyChanged. The setter also raises SizeChanged and ShapeChanged, which have no
            // subscribers yet during construction.
            this.ShapeEmitter = BaseShapeEmitter.CreateFromDescription(this.Description.Shape);

            this.Spawn = BaseSpawn.CreateFromDescription(this.Description.Spawn);

            // The curves are built last, after Description is assigned, because both refresh
            // methods read their keys from it.
            this.RefreshSizeAnimation();
            this.RefreshColorAnimation();
        }

        private void RefreshSizeAnimation()
        {
            // The array is rebuilt fresh on every call, since RefreshSizeArray is passed null.
            // When animation is off, SizeCurveArray is cleared, but any existing
            // SizeOverLifeTexture is left in place.
            if (this.SizeAnimated)
            {
                float[] sizeArray = null;

                this.RefreshSizeArray(ref sizeArray, ref this.Description);

                this.SizeCurveArray = sizeArray;

                // A GPU texture is built only where compute shaders are supported. Otherwise only
                // SizeCurveArray is available to consumers.
                if (this.graphicsContext.Capabilities.IsComputeShaderSupported)
                {
                    this.RefreshSizeTexture(sizeArray);
                }
            }
            else
            {
                this.SizeCurveArray = null;
            }
        }

        private void RefreshSizeTexture(float[] sizeArray)
        {
            // Free texture
            if (this.SizeOverLifeTexture != null)
            {
                this.SizeOverLifeTexture.Dispose();
                this.SizeOverLifeTexture = null;
            }

            // The array is pinned so its address stays fixed while the texture is created from it.
            // The handle is freed only after CreateTexture returns.
            var arrayHandle = GCHandle.Alloc(sizeArray, GCHandleType.Pinned);
            var arrayPtr = Marshal.UnsafeAddrOfPinnedArrayElement(sizeArray, 0);

            // Row pitch and slice size in bytes: 256 texels × 4 bytes per R32_Float texel = 1024.
            var size = CurveArraySize * 4;
            TextureDescription textureDesc = TextureDescription.CreateTexture1DDescription(CurveArraySize, PixelFormat.R32_Float);
            var dataBoxes = new DataBox[]
            {
                new DataBox(
                    arrayPtr,
                    size,
                    size)
            };

            // Free previous valit texture, if one exists
            this.SizeOverLifeTexture?.Dispose();

            // Create new texture
            this.SizeOverLifeTexture = this.graphicsContext.Factory.CreateTexture(dataBoxes, ref textureDesc);

            arrayHandle.Free();
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (this.PropertyChanged == null)
            {
                return;
            }

            this.PropertyChanged.Invoke(this, propertyName);
        }

        protected virtual void RaiseSizeChanged([CallerMemberName]string propertyName = "")
        {
            if (this.SizeChanged == null)
            {
                return;
            }

            this.SizeChanged.Invoke(this, propertyName);
        }

        private void RefreshColorAnimation()
        {
            // This mirrors RefreshSizeAnimation. Turning animation off clears ColorCurveArray
            // only, and the color texture is kept.
            if (this.ColorAnimated)
            {
                Color[] colorArray = null;
                Vector4[] colorVectorArray = null;

                this.RefreshColorArray(ref colorArray, ref colorVectorArray, ref this.Description);

                this.ColorCurveArray = colorVectorArray;

                if (this.graphicsContext.Capabilities.IsComputeShaderSupported)
                {
                    this.RefreshColorTexture(colorArray, colorVectorArray);
                }
            }
            else
            {
                this.ColorCurveArray = null;
            }
        }

        private void RefreshColorTexture(Color[] colorArray, Vector4[] colorVectorArray)
        {
            // Free texture
            if (this.ColorOverLifeTexture != null)
            {
                this.ColorOverLifeTexture.Dispose();
                this.ColorOverLifeTexture = null;
            }

            // The Color array is pinned because its bytes are uploaded directly. colorVectorArray
            // is not used for the texture.
            var arrayHandle = GCHandle.Alloc(colorArray, GCHandleType.Pinned);
            var arrayPtr = Marshal.UnsafeAddrOfPinnedArrayElement(colorArray, 0);

            // R8G8B8A8_UNorm is 4 bytes per texel as well, so 256 × 4 = 1024 bytes. This assumes
            // Color is laid out as 4 bytes matching that format.
            var size = CurveArraySize * 4;
            TextureDescription textureDesc = TextureDescription.CreateTexture1DDescription(CurveArraySize, PixelFormat.R8G8B8A8_UNorm);
            var dataBoxes = new DataBox[]
            {
                new DataBox(
                    arrayPtr,
                    size,
                    size)
            };
            this.ColorOverLifeTexture = this.graphicsContext.Factory.CreateTexture(dataBoxes, ref textureDesc);

            arrayHandle.Free();
        }

        /// <summary>
        /// Refresh animation properties.
        /// </summary>
        /// <param name="colorArray">The color array.</param>
        /// <param name="colorVectorArray">The color vector array.</param>
        private void RefreshColorArray(ref Color[] colorArray, ref Vector4[] colorVectorArray, ref ParticleEmitterDescription description)
        {
            if (colorArray == null)
            {
                colorArray = new Color[CurveArraySize];
            }

            if (colorVectorArray == null)
            {
                colorVectorArray = new Vector4[CurveArraySize];
            }

            for (int i = 0; i < CurveArraySize; i++)
            {
                Color outColor;
                // t runs from 0 to 255/256 and never reaches 1, so the last sample sits just
                // before the end of life. With 256 entries, index 128 gives t = 0.5.
                var t = i / (float)CurveArraySize;
                // The curve has three segments split at ColorOverLife2Position and
                // ColorOverLife3Position. Each segment is a lerp between two of the four key
                // colors. The positions are expected to satisfy 0 <= Position2 <= Position3 <= 1,
                // or a segment is skipped or runs backwards.
                if (t < description.ColorOverLife2Position)
                {
                    // Position2 of 0 never reaches this branch, because no t is below 0, so this
                    // division cannot be by zero.
                    var lt = t / description.ColorOverLife2Position;
                    outColor = Color.Lerp(ref description.ColorOverLife1, ref description.ColorOverLife2, lt);
                }
                else if (t < description.ColorOverLife3Position)
                {
                    // Example: Position2 = 0.25, Position3 = 0.75 and t = 0.5 give lt = 0.25 / 0.5
                    // = 0.5, halfway from color 2 to color 3. This branch is reached only when
                    // Position3 is above Position2, so the divisor stays positive.
                    var lt = (t - description.ColorOverLife2Position) / (description.ColorOverLife3Position - description.ColorOverLife2Position);
                    outColor = Color.Lerp(ref description.ColorOverLife2, ref description.ColorOverLife3, lt);
                }
                else
                {
                    // If Position3 is 1 the divisor is 0, but no t reaches this branch then,
                    // because t stays below 1. If Position3 is below Position2, this branch covers
                    // everything from Position2 on.
                    var lt = (t - description.ColorOverLife3Position) / (1 - description.ColorOverLife3Position);
                    outColor = Color.Lerp(ref description.ColorOverLife3, ref description.ColorOverLife4, lt);
                }

                // Both arrays are filled together. The byte colors feed the GPU texture, and the
                // vectors are kept in ColorCurveArray for the CPU path.
                colorArray[i] = outColor;
                colorVectorArray[i] = outColor.ToVector4();
            }
        }

        private void RefreshSizeArray(ref float[] sizeArray, ref ParticleEmitterDescription description)
        {
            if (sizeArray == null)
            {
                sizeArray = new float[CurveArraySize];
            }

            for (int i = 0; i < CurveArraySize; i++)
            {
                // This uses the same sampling as the color curve: t = i / 256, so the last sample
                // is at 255/256.
                var t = i / (float)CurveArraySize;
                float outSize;
                // The segments are split at SizeOverLife2Position and SizeOverLife3Position. The
                // zero-width cases behave as they do for color, because t never reaches 1 and is
                // never below 0.
                if (t < description.SizeOverLife2Position)
                {
                    var lt = t / description.SizeOverLife2Position;
                    outSize = MathHelper.Lerp(description.SizeOverLife1, description.SizeOverLife2, lt);
                }
                else if (t < description.SizeOverLife3Position)
                {
                    // Example: Position2 = 0.2, Position3 = 0.6 and t = 0.4 give lt = 0.5, the
                    // midpoint between size 2 and size 3.
                    var lt = (t - description.SizeOverLife2Position) / (description.SizeOverLife3Position - description.SizeOverLife2Position);
                    outSize = MathHelper.Lerp(description.SizeOverLife2, description.SizeOverLife3, lt);
                }
                else
                {
                    var lt = (t - description.SizeOverLife3Position) / (1 - description.SizeOverLife3Position);
                    outSize = MathHelper.Lerp(description.SizeOverLife3, description.SizeOverLife4, lt);
                }

                sizeArray[i] = outSize;
            }
        }

    }
}
