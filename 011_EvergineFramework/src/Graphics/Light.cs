/*
 * Abstract base for every light component. It stores the color in linear space, the intensity and
 * the shadow settings, together with view and projection fields that subclasses fill and expose
 * through read-only properties. Subclasses supply the light type, the cascade count, the bounding
 * box and the culling tests. When attached, the light registers with the render manager and
 * resolves the graphics capabilities once; on detach it unregisters. The shadow, color and
 * intensity setters raise their events only when the value actually changes.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    public abstract class Light : Component
    {
        /// <summary>
        /// Raised by the matching setters after the new value has been stored.
        /// </summary>
        public event EventHandler<float> OnIntensityChanged;

        public event EventHandler<Color> OnColorChanged;

        public event EventHandler<bool> OnShadowEnabledChanged;

        [RenderProperty(Tag = 1, CustomPropertyName = "Shadow enabled")]
        public virtual bool IsShadowEnabled
        {
            get => this.isShadowEnabled;
            set
            {
                if (this.isShadowEnabled != value)
                {
                    this.isShadowEnabled = value;
                    this.FireOnShadowEnabledChanged();
                }
            }
        }

        /// <summary>
        /// These properties expose fields that subclasses write, such as
        /// DirectionalLight.ActiveCascade; the Render variants hold matrices built for the
        /// backend's projection conventions.
        /// </summary>
        [DontRenderProperty]
        public BoundingFrustum BoundingFrustum => this.boundingFrustum;

        [DontRenderProperty]
        public Matrix4x4 Projection => this.projection;

        [DontRenderProperty]
        public Matrix4x4 RenderProjection => this.renderProjection;

        [DontRenderProperty]
        public Matrix4x4 RenderProjectionInverse => this.renderProjectionInverse;

        [DontRenderProperty]
        public Matrix4x4 RenderViewProjectionInverse => this.renderViewProjectionInverse;

        [DontRenderProperty]
        public Matrix4x4 View => this.view;

        [DontRenderProperty]
        public Matrix4x4 ViewProjection => this.viewProjection;

        [DontRenderProperty]
        public Matrix4x4 ViewProjectionInverse => this.viewProjectionInverse;

        [DontRenderProperty]
        public Matrix4x4 RenderViewProjection => this.renderViewProjection;

        [BindComponent(isRequired: true, isExactType: true)]
        public Transform3D Transform;

        /// <summary>
        /// Stored in linear space and internal protected, so PhotometricLightProperties can write
        /// it directly; that write raises no OnColorChanged.
        /// </summary>
        internal protected LinearColor color;

        protected bool ReverseZBuffer = true;
        protected float shadowBias;
        protected float shadowOpacity;
        private bool isShadowEnabled;
        private float intensity;

        protected BoundingFrustum boundingFrustum;
        protected Matrix4x4 view;
        protected Matrix4x4 projection;
        protected Matrix4x4 renderProjection;
        protected Matrix4x4 renderProjectionInverse;
        protected Matrix4x4 viewProjection;
        protected Matrix4x4 viewProjectionInverse;
        protected Matrix4x4 renderViewProjection;
        protected Matrix4x4 renderViewProjectionInverse;
        /// <summary>
        /// Null until the first successful attach; after that it is kept and reused across later
        /// attaches.
        /// </summary>
        protected GraphicsContextCapabilities graphicsContextCapabilities;

        public abstract LightType LightType { get; }

        [RenderProperty(AttachToValue = true, AttachToTag = 1, CustomPropertyName = "Shadow Bias")]
        public virtual float ShadowBias
        {
            get => this.shadowBias;
            set => this.shadowBias = value;
        }

        /// <summary>
        /// The 0 to 1 slider limit applies only in the editor; the setter does not clamp.
        /// </summary>
        [RenderPropertyAsFInput(AsSlider = true, MaxLimit = 1, MinLimit = 0, AttachToValue = true, AttachToTag = 1, CustomPropertyName = "Shadow Opacity")]
        public virtual float ShadowOpacity
        {
            get => this.shadowOpacity;
            set => this.shadowOpacity = value;
        }

        /// <summary>
        /// Color in [0-255] RGB Format
        /// </summary>
        public virtual Color Color
        {
            get => this.color.ToColor();

            set
            {
                // Converts the incoming color to linear space and compares RGB only, so a change
                // to alpha alone is neither stored nor reported.
                LinearColor newColor = new LinearColor(ref value);
                if (newColor.AsVector3 != this.color.AsVector3)
                {
                    this.color = newColor;
                    // The event carries the Color as it was passed in, not the linear value.
                    this.OnColorChanged?.Invoke(this, value);
                }
            }
        }

        public LinearColor LinearColor
        {
            get => this.color;

            set
            {
                if (value.AsVector3 != this.color.AsVector3)
                {
                    this.color = value;
                    // Compares RGB only, like Color, and reports the change converted back to
                    // Color.
                    this.OnColorChanged?.Invoke(this, value.ToColor());
                }
            }
        }

        public virtual float Intensity
        {
            get => this.intensity;
            set
            {
                if (this.intensity != value)
                {
                    this.intensity = value;
                    this.OnIntensityChanged?.Invoke(this, value);
                }
            }
        }

        public LightDrawContext LightDrawContext { get; internal set; }

        public Light()
        {
            // Written to the field, so no event is raised for the default white.
            this.color = new LinearColor(1, 1, 1, 1);
            // Goes through the virtual setter, so a subclass override of Intensity runs here
            // before the subclass constructor body.
            this.Intensity = 1;
            this.shadowBias = 0.004f;
            this.ShadowOpacity = 1;
            // The identity frustum stays in place until a subclass computes real matrices.
            this.boundingFrustum = new BoundingFrustum(Matrix4x4.Identity);
        }

        public abstract int CascadeCount { get; }

        public abstract bool Intersects(ref BoundingFrustum frustum);

        public abstract bool Intersects(ref BoundingBox aabb);

        public abstract void ComputeBoundingBox(out BoundingBox boundingBox);

        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();

            // Registration and capability lookup happen only when the base attach succeeds.
            if (attached)
            {
                this.Managers.RenderManager.AddLight(this);

                if (this.graphicsContextCapabilities == null)
                {
                    this.graphicsContextCapabilities = Application.Current.Container.Resolve<GraphicsContext>().Capabilities;
                }
            }

            return attached;
        }

        protected override void OnDetached()
        {
            // Unregisters from the render manager before the base detach.
            this.Managers.RenderManager.RemoveLight(this);

            base.OnDetached();
        }

        protected void FireOnShadowEnabledChanged()
        {
            this.OnShadowEnabledChanged?.Invoke(this, this.isShadowEnabled);
        }
    }
}
