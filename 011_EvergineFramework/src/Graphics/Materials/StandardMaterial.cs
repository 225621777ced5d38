using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Graphics.Materials
{
    /// <summary>
    /// Material deccorator for predefined Standard material
    /// </summary>
    [MaterialDecorator("daa1f60a-82ad-40fc-8fbb-7b85caa6de0a")]
    public class StandardMaterial : MaterialDecorator
    {
        /// <summary>
        /// Directive names are the constant's own identifier via nameof, so each string must match
        /// the shader's directive name exactly; renaming a constant changes the directive it sends.
        /// </summary>
        private const string IBL = nameof(IBL);
        private const string IBL_OFF = nameof(IBL_OFF);
		private const string MT_RG_OFF = nameof(MT_RG_OFF);
		private const string MT_RG_TEXTURED = nameof(MT_RG_TEXTURED);
		private const string DIFF = nameof(DIFF);
		private const string DIFF_OFF = nameof(DIFF_OFF);
		private const string EMIS = nameof(EMIS);
		private const string EMIS_OFF = nameof(EMIS_OFF);
		private const string NORMAL = nameof(NORMAL);
		private const string NORMAL_OFF = nameof(NORMAL_OFF);
		private const string ATEST = nameof(ATEST);
		private const string ATEST_OFF = nameof(ATEST_OFF);
		private const string LIT = nameof(LIT);
		private const string LIT_OFF = nameof(LIT_OFF);
		private const string PREV_POS = nameof(PREV_POS);
		private const string PREV_POS_OFF = nameof(PREV_POS_OFF);
		private const string CLEAR_OFF = nameof(CLEAR_OFF);
		private const string CLEAR = nameof(CLEAR);
		private const string CLEAR_NORMAL = nameof(CLEAR_NORMAL);
		private const string VCOLOR = nameof(VCOLOR);
		private const string VCOLOR_OFF = nameof(VCOLOR_OFF);
		private const string AO = nameof(AO);
		private const string AO_OFF = nameof(AO_OFF);
		private const string TILING = nameof(TILING);
        private const string TILING_OFF = nameof(TILING_OFF);
        private const string TEXTURE_ROTATION = nameof(TEXTURE_ROTATION);
        private const string TEXTURE_ROTATION_OFF = nameof(TEXTURE_ROTATION_OFF);

        /// <summary>
        /// Working set of directives this decorator owns. It is pushed whole to
        /// material.ActiveDirectivesNames, so anything not in here is dropped from the material on
        /// the next push.
        /// </summary>
        private HashSet<string> directives;

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardMaterial"/> class.
        /// </summary>
        /// <param name="effect">The effect that contains the standard material.</param>
        public StandardMaterial(Effect effect)
            : this(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardMaterial"/> class.
        /// </summary>
        /// <param name="material">Original material.</param>
        public StandardMaterial(Material material)
            : base(material)
        {
            // The set must exist before RefreshDirectives runs, because that method clears and
            // fills it.
            this.directives = new HashSet<string>();
            // Rebuilds directives from the material's current textures and buffer values, so a
            // material loaded with textures already bound starts with matching shader options.
            this.RefreshDirectives();
            // Keeps the set in step when the material changes outside this decorator; otherwise a
            // later ModifyDirectives would push back a stale set.
            this.material.MaterialStateChanged += this.MaterialStateChanged;
        }

        /// <summary>
        /// Any material state change fully rebuilds the set rather than patching it.
        /// </summary>
        private void MaterialStateChanged(object sender, EventArgs e)
        {
            this.RefreshDirectives();
        }

        /// <summary>
        /// Gets or sets a value indicating whether lights will illuminate this material.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Lighting enabled", Tooltip = "Enable lighting on this material.")]
        public bool LightingEnabled
        {
            get
            {
                // Only the on-directive counts; a set holding neither LIT nor LIT_OFF reads as
                // false.
                return this.directives.Contains(LIT);
            }
            set
            {
                if (value)
                {
                    // Adding one directive of a pair always removes its opposite, so LIT and
                    // LIT_OFF never coexist in the set.
                    this.ModifyDirectives(LIT, LIT_OFF);
                }
                else
                {
                    this.ModifyDirectives(LIT_OFF, LIT);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Image Based Lighting is active.
        /// </summary>
        [RenderProperty(CustomPropertyName = "IBL enabled", Tooltip = "Enable ImageBasedLighting on this material.")]
        public bool IBLEnabled
        {
            get
            {
                // Reads false when neither IBL nor IBL_OFF is present, as after a refresh on an
                // effect without IBL active.
                return this.directives.Contains(IBL);
            }

            set
            {
                if (value)
                {
                    this.ModifyDirectives(IBL, IBL_OFF);
                }
                else
                {
                    this.ModifyDirectives(IBL_OFF, IBL);
                }
            }
        }

        /// <summary>
        /// Gets or sets RGB base color.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Base Color", Tooltip = "Base color.")]
        public Color BaseColor
        {
            get
            {
                // Base colour is stored linear as three floats at offset 0; alpha is not stored
                // here and is forced to 1, so it never round-trips through this property.
                var color = new LinearColor() { A = 1f, AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0) };
                return color.ToColor();
            }

            set
            {
                // Colour is converted to linear before storing, so reading BaseColor back gives
                // the converted value, not the exact bytes that were set.
                LinearColor linear = new LinearColor(ref value);
                this.material.CBuffers[2].SetBufferData<Vector3>(linear.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets the RGB base color in the linear color-space.
        /// </summary>
        [DontRenderProperty]
        public LinearColor BaseColorLinear
        {
            get
            {
                // Same field as BaseColor, with no conversion; setting either property overwrites
                // the other.
                return new LinearColor() { A = 1f, AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0) };
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector3>(value.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets the RGB base color in the gamme color-space.
        /// </summary>
        [DontRenderProperty]
        public GammaColor BaseColorGamma
        {
            get
            {
                var linear = new LinearColor() { A = 1f, AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0) };
                return linear.ToGamma();
            }

            set
            {
                // Gamma input is converted into a zeroed struct; only its RGB part is written to
                // the buffer.
                LinearColor linear = default(LinearColor);
                value.ToLinear(ref linear);
                this.material.CBuffers[2].SetBufferData<Vector3>(linear.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets alpha channel.
        /// </summary>
        [RenderProperty(Tooltip = "Specify alpha channel.")]
        public float Alpha
        {
            get
            {
                // Alpha lives at offset 12, directly after the 12-byte base colour, so it fills
                // the fourth float of the first 16-byte row.
                return this.material.CBuffers[2].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating wheter vertex color is enabled.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Vertex Color", Tooltip = "Enable vertex color.")]
        public bool VertexColorEnabled
        {
            get
            {
                return this.directives.Contains(VCOLOR);
            }
            set
            {
                if (value)
                {
                    this.ModifyDirectives(VCOLOR, VCOLOR_OFF);
                }
                else
                {
                    this.ModifyDirectives(VCOLOR_OFF, VCOLOR);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Base Color (Albedo) texture map.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Base Color Texture", Tooltip = "Base color texture (Albedo).")]
        public Texture BaseColorTexture
        {
            get
            {
                return this.material.TextureSlots[0].Texture;
            }
            set
            {
                // The texture is bound first, then the directive is flipped; a null texture
                // switches the shader to DIFF_OFF so it never samples an empty slot.
                this.material.SetTexture(value, 0);
                if (value != null)
                {
                    this.ModifyDirectives(DIFF, DIFF_OFF);
                }
                else
                {
                    this.ModifyDirectives(DIFF_OFF, DIFF);
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for Base color texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Base Color Sampler")]
        public SamplerState BaseColorSampler
        {
            get
            {
                return this.material.SamplerSlots[0].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the texture coordinate offset for UV 0.
        /// </summary>
        [RenderProperty(CustomPropertyName = "UV Offsets 0", Tooltip = "Texture coordinate offsets on UV channel 0.")]
        public Vector2 UVOffset0
        {
            get
            {
                // Two floats at offsets 40 and 44; a UV offset alone does not change any
                // directive.
                return this.material.CBuffers[2].GetBufferData<Vector2>(40);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector2>(value, 40);
            }
        }

        /// <summary>
        /// Gets or sets the texture tiling scale for UV coordinates.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Texture Tiling", Tooltip = "Texture tiling scale for UV coordinates.")]
        public Vector2 TextureTiling
        {
            // Tiling occupies offsets 56 and 60.
            get => this.material.CBuffers[2].GetBufferData<Vector2>(56);
            set
            {
                this.material.CBuffers[2].SetBufferData<Vector2>(value, 56);
                // Exact float comparison: only (1, 1) counts as no tiling. For example, (1,
                // 1.0001) still enables TILING.
                if (value.X != 1.0f || value.Y != 1.0f)
                {
                    this.ModifyDirectives(TILING, TILING_OFF);
                }
                else
                {
                    this.ModifyDirectives(TILING_OFF, TILING);
                }
            }
        }

        /// <summary>
        /// Gets or sets the texture rotation.
        /// </summary>
        [RenderProperty(typeof(Evergine.Common.Attributes.Converters.FloatRadianToDegreeConverter), CustomPropertyName = "Texture Rotation", Tooltip = "Texture rotation.")]
        public float TextureRotation
        {
            // Rotation is stored in radians; the editor converter shows it in degrees.
            get => this.material.CBuffers[2].GetBufferData<float>(80);
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 80);
                // Any non-zero rotation turns on TEXTURE_ROTATION; the absolute value makes
                // negative angles count too.
                if (Math.Abs(value) > float.Epsilon)
                {
                    this.ModifyDirectives(TEXTURE_ROTATION, TEXTURE_ROTATION_OFF);
                }
                else
                {
                    this.ModifyDirectives(TEXTURE_ROTATION_OFF, TEXTURE_ROTATION);
                }
            }
        }

        /// <summary>
        /// Gets or sets metallic.
        /// Whether a surface appears to be dielectric (0.0) or conductor (1.0). Often used as a binary value (0 or 1).
        /// </summary>
        [RenderProperty(CustomPropertyName = "Metallic", Tooltip = "Whether a surface appears to be dielectric (0.0) or conductor (1.0). Often used as a binary value (0 or 1)")]
        public float Metallic
        {
            get
            {
                // Offsets 16 to 36 hold one float each in this order: metallic, roughness,
                // reflectance, alpha threshold, clear coat, clear coat roughness.
                return this.material.CBuffers[2].GetBufferData<float>(16);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets the roughness.
        /// Perceived smoothness (0.0) or roughness (1.0) of a surface.
        /// Smooth surfaces exhibit sharp reflections.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Roughness", Tooltip = "Perceived smoothness (0.0) or roughness (1.0) of a surface. Smooth surfaces exhibit sharp reflections")]
        public float Roughness
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(20);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 20);
            }
        }

        /// <summary>
        /// Gets or sets the reflectance.
        /// Fresnel reflectance at normal incidence for dielectric surfaces.
        /// This directly controls the strength of the reflections.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Reflectance", Tooltip = "Fresnel reflectance at normal incidence for dielectric surfaces. This directly controls the strength of the reflections")]
        public float Reflectance
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(24);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 24);
            }
        }

        /// <summary>
        /// Gets or sets the reference alpha.
        /// Reference Alpha is a threshold alpha value.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Reference Alpha", Tooltip = "Reference Alpha is a threshold alpha value.")]
        public float ReferenceAlpha 
        {
            get 
            {
                // Same offset 28 as AlphaCutout, so both properties read and write one field.
                // Setting this one does not touch the ATEST directive.
                return this.material.CBuffers[2].GetBufferData<float>(28);
            }
            set 
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 28);
            }
        }

        /// <summary>
        /// Gets or sets the same-texture" Metallic (blue channel) and Roughness (green channel) texture map.
        /// </summary>
        [RenderProperty(CustomPropertyName = "MetalRoughness Texture", Tooltip = "Indicates in the same texture the Metallic value (blue channel) and Roughness (green channel)")]
        public Texture MetallicRoughnessTexture
        {
            get
            {
                // Slot order is base colour 0, normal 1, metallic-roughness 2, occlusion 4,
                // emissive 5, clear coat normal 6. Each texture shares its index with its sampler
                // slot.
                return this.material.TextureSlots[2].Texture;
            }
            set
            {
                this.material.SetTexture(value, 2);
                if (value != null)
                {
                    // Unlike the other maps, this pair is always present in one state;
                    // RefreshDirectives adds MT_RG_OFF whenever no texture is bound.
                    this.ModifyDirectives(MT_RG_TEXTURED, MT_RG_OFF);
                }
                else
                {
                    this.ModifyDirectives(MT_RG_OFF, MT_RG_TEXTURED);
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for "Same-texture" Metallic/Roughness texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "MetalRoughness Sampler")]
        public SamplerState MetallicRoughnessSampler
        {
            get
            {
                return this.material.SamplerSlots[2].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets the tangent space normal map.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Normal Texture", Tooltip = "Texture that specify at pixel level the normal of the surface.")]
        public Texture NormalTexture
        {
            get
            {
                return this.material.TextureSlots[1].Texture;
            }
            set
            {
                this.material.SetTexture(value, 1);
                if (value != null)
                {
                    this.ModifyDirectives(NORMAL, NORMAL_OFF);
                }
                else
                {
                    this.ModifyDirectives(NORMAL_OFF, NORMAL);
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for Normal texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Normal Sampler")]
        public SamplerState NormalSampler
        {
            get
            {
                return this.material.SamplerSlots[1].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets occlusion texture.
        /// Defines how much of the ambient light is accessible to a surface point. 
        /// It is a per-pixel shadowing factor between 0.0 and 1.0.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Occlusion Texture", Tooltip = "Defines how much of the ambient light is accessible to a surface point. It is a per-pixel shadowing factor between 0.0 and 1.0.")]
        public Texture OcclusionTexture
        {
            get
            {
                return this.material.TextureSlots[4].Texture;
            }
            set
            {
                this.material.SetTexture(value, 4);
                if (value != null)
                {
                    this.ModifyDirectives(AO, AO_OFF);
                }
                else
                {
                    this.ModifyDirectives(AO_OFF, AO);
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for Occlusion texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Occlusion Sampler")]
        public SamplerState OcclusionSampler
        {
            get
            {
                return this.material.SamplerSlots[4].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets RGB emissive color.
        /// </summary>
        public Color EmissiveColor
        {
            get
            {
                // Emissive colour is three linear floats at offset 64, with compensation following
                // at offset 76.
                var color = new LinearColor() { A = 1f, AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(64) };
                return color.ToColor();
            }

            set
            {
                LinearColor linear = new LinearColor(ref value);
                this.material.CBuffers[2].SetBufferData<Vector3>(linear.AsVector3, 64);
            }
        }

        /// <summary>
        /// Gets or sets the emissive exposure compensation value. This property can be used to control EV100 compensation on this material.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Emissive Compensation", Tooltip = "The exposure compensation value of the emissive property can be used to force the emissive color to be brighter (positive values) or darker (negative values) than the current exposure.")]
        public float EmissiveCompensation
        {
            get
            {
                // An exposure compensation value, not a colour, so it is stored as given with no
                // colour-space conversion.
                return this.material.CBuffers[2].GetBufferData<float>(76);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 76);
            }
        }

        /// <summary>
        /// Gets or sets the emissive texture.
        /// The emissive texture can be used to simulate additional light emitted by the surface.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Emissive Texture", Tooltip = "The emissive texture can be used to simulate additional light emitted by the surface.")]
        public Texture EmissiveTexture
        {
            get
            {
                return this.material.TextureSlots[5].Texture;
            }
            set
            {
                this.material.SetTexture(value, 5);
                if (value != null)
                {
                    this.ModifyDirectives(EMIS, EMIS_OFF);
                }
                else
                {
                    this.ModifyDirectives(EMIS_OFF, EMIS);
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for Emissive texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Emissive Sampler")]
        public SamplerState EmissiveSampler
        {
            get
            {
                return this.material.SamplerSlots[5].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 5);
            }
        }

        /// <summary>
        /// Gets or sets the strength of the clear coat layer.
        /// </summary>
        [RenderProperty(CustomPropertyName = "ClearCoat", Tooltip = "Strength of the clear coat layer.")]
        public float ClearCoat
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(32);
            }
            set
            {
                // The value is written before refreshing, because RefreshClearCoatDirectives reads
                // ClearCoat back from the buffer.
                this.material.CBuffers[2].SetBufferData<float>(value, 32);
                this.RefreshClearCoatDirectives();
            }
        }

        /// <summary>
        /// Gets or sets the perceived smoothness or roughness of the clear coat layer.
        /// </summary>
        [RenderProperty(CustomPropertyName = "ClearCoat Roughness", Tooltip = "Perceived smoothness or roughness of the clear coat layer.")]
        public float ClearCoatRoughness
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(36);
            }
            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 36);
            }
        }

        /// <summary>
        /// Gets or sets the normal map texture that affects to the clear coat layer.
        /// </summary>
        [RenderProperty(CustomPropertyName = "ClearCoat Normal Texture", Tooltip = "Normal map texture that affects to the clear coat layer.")]
        public Texture ClearCoatNormalTexture
        {
            get
            {
                return this.material.TextureSlots[6].Texture;
            }
            set
            {
                this.material.SetTexture(value, 6);
                // Binding a normal map matters only while clear coat is on; the refresh picks
                // CLEAR_NORMAL or CLEAR from both values.
                this.RefreshClearCoatDirectives();
            }
        }

        /// <summary>
        /// Gets or sets <see cref="SamplerState"/> for clear coat normal texture sampling.
        /// </summary>
        [RenderProperty(CustomPropertyName = "ClearCoat Normal Sampler")]
        public SamplerState ClearCoatNormalSampler
        {
            get
            {
                return this.material.SamplerSlots[6].Sampler;
            }
            set
            {
                this.material.SetSampler(value, 6);
            }
        }

        /// <summary>
        /// Gets or sets alpha cutout.
        /// Discard pixels when alpha value is less than the specified value.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Alpha Cutout", Tooltip = "Discard pixels when alpha value is less than the specified value.")]
        public float AlphaCutout
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(28);
            }
            set
            {
                // Shares offset 28 with ReferenceAlpha. Only values above float.Epsilon enable
                // ATEST, so zero or negative values turn alpha testing off.
                this.material.CBuffers[2].SetBufferData<float>(value, 28);
                if (value > float.Epsilon)
                {
                    this.ModifyDirectives(ATEST, ATEST_OFF);
                }
                else
                {
                    this.ModifyDirectives(ATEST_OFF, ATEST);
                }
            }
        }

        /// <summary>
        /// Full rebuild: texture and value-driven directives are derived from state, while
        /// effect-level toggles (VCOLOR, LIT, IBL, PREV_POS) are kept only if already active.
        /// </summary>
        private void RefreshDirectives()
        {
            this.directives.Clear();
            // Captured before the set is cleared, because the property getters used below read the
            // buffers and textures, not this list.
            var activeDirectives = this.material.ActiveDirectivesNames;

            // Set direcives consumed by the material
            if (this.BaseColorTexture != null)
            {
                this.directives.Add(DIFF);
            }

            if (this.NormalTexture != null)
            {
                this.directives.Add(NORMAL);
            }

            if (this.MetallicRoughnessTexture != null)
            {
                this.directives.Add(MT_RG_TEXTURED);
            }
            else
            {
                this.directives.Add(MT_RG_OFF);
            }

            if (this.OcclusionTexture != null)
            {
                this.directives.Add(AO);
            }

            if (this.EmissiveTexture != null)
            {
                this.directives.Add(EMIS);
            }

            if (this.AlphaCutout > float.Epsilon)
            {
                this.directives.Add(ATEST);
            }

            // With clear coat off, nothing is added for it; with it on, exactly one of
            // CLEAR_NORMAL or CLEAR is added.
            if (this.ClearCoat > float.Epsilon)
            {
                if (this.ClearCoatNormalTexture != null)
                {
                    this.directives.Add(CLEAR_NORMAL);
                }
                else
                {
                    this.directives.Add(CLEAR);
                }
            }

            if (Math.Abs(this.TextureRotation) > float.Epsilon)
            {
                this.directives.Add(TEXTURE_ROTATION);
            }

            if (this.TextureTiling.X != 1.0f || this.TextureTiling.Y != 1.0f)
            {
                this.directives.Add(TILING);
            }

            // Add the directives consumed by the active effect
            if (activeDirectives != null)
            {
                if (activeDirectives.Contains(VCOLOR))
                {
                    this.directives.Add(VCOLOR);
                }

                if (activeDirectives.Contains(LIT))
                {
                    this.directives.Add(LIT);
                }

                if (activeDirectives.Contains(IBL))
                {
                    this.directives.Add(IBL);
                }

                if (activeDirectives.Contains(PREV_POS))
                {
                    this.directives.Add(PREV_POS);
                }
            }

            // The push assigns a fresh array each time, so the material never shares storage with
            // this set.
            this.material.ActiveDirectivesNames = this.directives.ToArray();
        }

        /// <summary>
        /// Removes the opposite directives, then adds the requested one, and pushes only when the
        /// set actually changed. This avoids raising state changes, and the rebuild they trigger,
        /// for no-op sets.
        /// </summary>
        private void ModifyDirectives(string directiveToAdd, params string[] directivesToRemove)
        {
            bool changed = false;
            // The null-conditional comparison is false when the array is null, so a null removal
            // list simply skips the loop.
            for (int i = 0; i < directivesToRemove?.Length; i++)
            {
                changed |= this.directives.Remove(directivesToRemove[i]);
            }

            // HashSet.Add returns false for a directive already present, so re-setting the same
            // value causes no push.
            changed |= this.directives.Add(directiveToAdd);

            if (changed)
            {
                this.material.ActiveDirectivesNames = this.directives.ToArray();
            }
        }

        private void RefreshClearCoatDirectives()
        {
            // Any value above zero counts here.
            if (this.ClearCoat > 0)
            {
                if (this.ClearCoatNormalTexture != null)
                {
                    // The removal list holds both other states, so exactly one of CLEAR_NORMAL,
                    // CLEAR or CLEAR_OFF remains.
                    this.ModifyDirectives(CLEAR_NORMAL, CLEAR, CLEAR_OFF);
                }
                else
                {
                    this.ModifyDirectives(CLEAR, CLEAR_NORMAL, CLEAR_OFF);
                }
            }
            else
            {
                this.ModifyDirectives(CLEAR_OFF, CLEAR_NORMAL, CLEAR);
            }
        }
    }
}
