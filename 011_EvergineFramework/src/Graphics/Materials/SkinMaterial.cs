/*
 * Wraps a Material and exposes its parameters as typed properties: colour, PBR, emissive and
 * sub-surface values read and write fixed offsets in constant buffer 2, and textures and samplers
 * map to numbered slots. Feature switches are kept as shader directive names in a private set.
 * Setters that bind a texture, change the alpha cutout or flip a boolean swap a name for its _OFF
 * partner through ModifyDirectives, which copies the set to the material's ActiveDirectivesNames
 * only when it changed. RefreshDirectives rebuilds the whole set from the bound textures, the
 * cutout value and four names already active on the material. It runs at construction and whenever
 * the wrapped material raises MaterialStateChanged.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics.Materials
{
    [MaterialDecorator("940bd66d-a00e-43ef-9321-a637338f3064")]
    public class SkinMaterial : MaterialDecorator
    {

        #region Directives

        /// <summary>
        /// Each feature has a name and an _OFF partner. A setter always removes the partner it is
        /// switching away from, so after a setter runs at most one name of that pair is in the set.
        /// </summary>
        private const string IBL = "IBL";
        private const string IBL_OFF = "IBL_OFF";

        private const string MT_RG_OFF = "MT_RG_OFF";
        private const string MT_RG_TEXTURED = "MT_RG_TEXTURED";

        private const string DIFF = "DIFF";
        private const string DIFF_OFF = "DIFF_OFF";

        private const string EMIS = "EMIS";
        private const string EMIS_OFF = "EMIS_OFF";

        private const string NORMAL = "NORMAL";
        private const string NORMAL_OFF = "NORMAL_OFF";

        private const string ATEST = "ATEST";
        private const string ATEST_OFF = "ATEST_OFF";

        private const string LIT = "LIT";
        private const string LIT_OFF = "LIT_OFF";

        /// <summary>
        /// No property here sets PREV_POS; it enters the set only when RefreshDirectives finds it
        /// already active on the material.
        /// </summary>
        private const string PREV_POS = "PREV_POS";
        private const string PREV_POS_OFF = "PREV_POS_OFF";

        private const string VCOLOR = "VCOLOR";
        private const string VCOLOR_OFF = "VCOLOR_OFF";

        private const string AO = "AO";
        private const string AO_OFF = "AO_OFF";

        private const string SSS_TRANSLUCENCY = "SSS_TRANSLUCENCY";
        private const string SSS_TRANSLUCENCY_OFF = "SSS_TRANSLUCENCY_OFF";

        private const string SSS_SCATTER = "SSS_SCATTER";
        private const string SSS_SCATTER_OFF = "SSS_SCATTER_OFF";

        #endregion

        #region Variables

        /// <summary>
        /// The working copy of the directive names. The boolean getters read it, and it is pushed
        /// to the material as a whole array, never merged with the material's existing list.
        /// </summary>
        private HashSet<string> directives;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinMaterial"/> class.
        /// </summary>
        /// <param name="effect">Effect asset used by the material instance.</param>
        public SkinMaterial(Effect effect)
            : this(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinMaterial"/> class.
        /// </summary>
        /// <param name="material">Material to decorate.</param>
        public SkinMaterial(Material material)
            : base(material)
        {
            // The set must exist before RefreshDirectives runs, because that method clears and
            // fills it.
            this.directives = new HashSet<string>();
            // Derives the starting directives from whatever textures, cutout and directive names
            // the wrapped material already carries.
            this.RefreshDirectives();

            // Subscribing after the initial refresh means later state changes on the wrapped
            // material rebuild the set.
            this.material.MaterialStateChanged += this.MaterialStateChanged;
        }

        private void MaterialStateChanged(object sender, EventArgs e)
        {
            // A rebuild keeps only what the textures, the cutout and the material's own directive
            // list imply; an _OFF name set by a boolean setter does not survive it.
            this.RefreshDirectives();
        }

        /// <summary>
        /// Gets or sets a value indicating whether lighting is enabled.
        /// </summary>
        [RenderProperty(Tooltip = "Enable lighting on this material.", CustomPropertyName = "Lighting enabled")]
        public bool LightingEnabled
        {
            get
            {
                // Returns false both when LIT_OFF is present and when neither name is present, for
                // example after a refresh on a material whose list lacks LIT.
                return this.directives.Contains(LIT);
            }

            set
            {
                if (value)
                {
                    // Example: with the set {DIFF, MT_RG_OFF}, setting true removes nothing, adds
                    // LIT and writes the array back. Setting true again changes nothing, so no
                    // write happens.
                    this.ModifyDirectives(LIT, LIT_OFF);
                }
                else
                {
                    this.ModifyDirectives(LIT_OFF, LIT);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether image-based lighting is enabled.
        /// </summary>
        [RenderProperty(Tooltip = "Enable ImageBasedLighting on this material.", CustomPropertyName = "IBL enabled")]
        public bool IBLEnabled
        {
            get
            {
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
        /// Gets or sets the surface base color.
        /// </summary>
        [RenderProperty(Tooltip = "Base color.", CustomPropertyName = "Base Color")]
        public Color BaseColor
        {
            get
            {
                LinearColor linearColor = new LinearColor
                {
                    A = 1
                };
                // The colour is three floats at offset 0. Alpha is forced to 1 rather than read
                // from the separate Alpha field at offset 12.
                linearColor.AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0);
                return linearColor.ToColor();
            }

            set
            {
                LinearColor linearColor = new LinearColor(ref value);
                // Only the three components of AsVector3 are stored, so the incoming colour's
                // alpha is dropped here. Use the Alpha property for that channel.
                this.material.CBuffers[2].SetBufferData<Vector3>(linearColor.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets the surface base color in linear color space.
        /// </summary>
        [DontRenderProperty]
        public LinearColor BaseColorLinear
        {
            get
            {
                // Returns the stored components with no conversion, unlike BaseColor and
                // BaseColorGamma, which convert on the way out.
                return new LinearColor()
                {
                    A = 1,
                    AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0),
                };
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector3>(value.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets the surface base color in gamma color space.
        /// </summary>
        [DontRenderProperty]
        public GammaColor BaseColorGamma
        {
            get
            {
                LinearColor linearColor = new LinearColor
                {
                    A = 1
                };
                linearColor.AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(0);
                return linearColor.ToGamma();
            }

            set
            {
                LinearColor linearColor = default(LinearColor);
                // ToLinear fills the default-initialised value through the ref parameter before
                // its RGB part is written to the buffer.
                value.ToLinear(ref linearColor);
                this.material.CBuffers[2].SetBufferData<Vector3>(linearColor.AsVector3, 0);
            }
        }

        /// <summary>
        /// Gets or sets the alpha channel value.
        /// </summary>
        [RenderProperty(Tooltip = "Specify alpha channel.")]
        public float Alpha
        {
            get
            {
                // Layout of constant buffer 2, with offsets read as bytes: base colour 0–11, alpha
                // 12, metallic 16, roughness 20, reflectance 24, cutout 28, UV offset 32–39, SSS
                // scatter 40, SSS intensity 44, translucency colour 48–59, SSS bias 60, emissive
                // colour 64–75, emissive compensation 76. Changing one offset requires matching
                // the shader's buffer.
                return this.material.CBuffers[2].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the alpha cutout threshold.
        /// </summary>
        [RenderProperty(Tooltip = "Discard pixels when alpha value is less than the specified value.", CustomPropertyName = "Alpha Cutout")]
        public float AlphaCutout
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(28);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 28);
                // Zero, negative values and anything at or below this tiny threshold count as no
                // cutout. For example, 0 selects ATEST_OFF and 0.5 selects ATEST. The value is
                // stored in the buffer either way.
                if (value > 1.1920929e-07f)
                {
                    this.ModifyDirectives(ATEST, ATEST_OFF);
                }
                else
                {
                    this.ModifyDirectives(ATEST_OFF, ATEST);
                }
            }
        }

        [RenderProperty(Tooltip = "Enable vertex color.", CustomPropertyName = "Vertex Color")]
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

        [RenderProperty(Tooltip = "Base color texture (Albedo).", CustomPropertyName = "Base Color Texture")]
        public Texture BaseColorTexture
        {
            get
            {
                // Texture slots used here: 0 base colour, 1 normal, 2 metallic-roughness, 3
                // occlusion, 4 SSS scatter, 5 emissive, 7 SSS translucency. Sampler slots share
                // the numbers of their textures.
                return this.material.TextureSlots[0].Texture;
            }

            set
            {
                // The texture is bound before the directive changes, so a null value unbinds slot
                // 0 and then swaps DIFF for DIFF_OFF.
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

        [RenderProperty(CustomPropertyName = "UV Offsets 0", Tooltip = "Texture coordinate offsets on UV channel 0.")]
        public Vector2 UVOffset0
        {
            get
            {
                // A Vector2 spans eight bytes from offset 32, ending where SSSScatter begins at
                // 40.
                return this.material.CBuffers[2].GetBufferData<Vector2>(32);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 32);
            }
        }

        [RenderProperty(Tooltip = "Whether a surface appears to be dielectric (0.0) or conductor (1.0). Often used as a binary value (0 or 1)", CustomPropertyName = "Metallic")]
        public float Metallic
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(16);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 16);
            }
        }

        [RenderProperty(Tooltip = "Perceived smoothness (0.0) or roughness (1.0) of a surface. Smooth surfaces exhibit sharp reflections", CustomPropertyName = "Roughness")]
        public float Roughness
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(20);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 20);
            }
        }

        [RenderProperty(Tooltip = "Fresnel reflectance at normal incidence for dielectric surfaces. This directly controls the strength of the reflections", CustomPropertyName = "Reflectance")]
        public float Reflectance
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(24);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 24);
            }
        }

        [RenderProperty(Tooltip = "Indicates in the same texture the Metallic value (blue channel) and Roughness (green channel)", CustomPropertyName = "MetalRoughness Texture")]
        public Texture MetallicRoughnessTexture
        {
            get
            {
                return this.material.TextureSlots[2].Texture;
            }

            set
            {
                this.material.SetTexture(value, 2);
                if (value != null)
                {
                    // This is the only pair whose off name RefreshDirectives also adds, so
                    // MT_RG_OFF stays present after a rebuild on a material without this texture.
                    this.ModifyDirectives(MT_RG_TEXTURED, MT_RG_OFF);
                }
                else
                {
                    this.ModifyDirectives(MT_RG_OFF, MT_RG_TEXTURED);
                }
            }
        }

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

        [RenderProperty(Tooltip = "Texture that specify at pixel level the normal of the surface.", CustomPropertyName = "Normal Texture")]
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

        [RenderProperty(Tooltip = "Defines how much of the ambient light is accessible to a surface point. It is a per-pixel shadowing factor between 0.0 and 1.0.", CustomPropertyName = "Occlusion Texture")]
        public Texture OcclusionTexture
        {
            get
            {
                return this.material.TextureSlots[3].Texture;
            }

            set
            {
                this.material.SetTexture(value, 3);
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

        [RenderProperty(CustomPropertyName = "Occlusion Sampler")]
        public SamplerState OcclusionSampler
        {
            get
            {
                return this.material.SamplerSlots[3].Sampler;
            }

            set
            {
                this.material.SetSampler(value, 3);
            }
        }

        public Color EmissiveColor
        {
            get
            {
                LinearColor linearColor = new LinearColor
                {
                    A = 1
                };
                linearColor.AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(64);
                return linearColor.ToColor();
            }

            set
            {
                LinearColor linearColor = new LinearColor(ref value);
                // Emissive colour uses the same linear RGB packing as the base colour, at offset
                // 64. EmissiveCompensation follows directly at 76.
                this.material.CBuffers[2].SetBufferData<Vector3>(linearColor.AsVector3, 64);
            }
        }

        [RenderProperty(Tooltip = "The exposure compensation value of the emissive property can be used to force the emissive color to be brighter (positive values) or darker (negative values) than the current exposure.", CustomPropertyName = "Emissive Compensation")]
        public float EmissiveCompensation
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(76);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 76);
            }
        }

        [RenderProperty(Tooltip = "The emissive texture can be used to simulate additional light emitted by the surface.", CustomPropertyName = "Emissive Texture")]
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

        [RenderProperty(Tooltip = "The thickness or width of the sub-surface scattering effect, expressed in size units.", CustomPropertyName = "SSS Scatter")]
        public float SSSScatter
        {
            get
            {
                // Scatter and intensity fill the rest of the 16-byte row that starts at 32, after
                // the UV offset.
                return this.material.CBuffers[2].GetBufferData<float>(40);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 40);
            }
        }

        [RenderProperty(Tooltip = "Intensity of the suf-surface scattering effect. Value usally go from 0 to 1.", CustomPropertyName = "SSS Intensity")]
        public float SSSIntensity
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(44);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 44);
            }
        }

        [RenderProperty(Tooltip = "The suf-surface scattering bias used for the transmitance effect, used for avoiding artifacts.", CustomPropertyName = "SSS Bias")]
        public float SSSBias
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(60);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 60);
            }
        }

        [RenderProperty(Tooltip = "The suf-surface translucency color used for transmitance effect.", CustomPropertyName = "SSS Trasnlucency Color")]
        public Color SSSTranslucencyColor
        {
            get
            {
                LinearColor linearColor = new LinearColor
                {
                    A = 1
                };
                linearColor.AsVector3 = this.material.CBuffers[2].GetBufferData<Vector3>(48);
                return linearColor.ToColor();
            }

            set
            {
                LinearColor linearColor = new LinearColor(ref value);
                // Three linear components at 48–59; SSSBias takes the fourth float of that row at
                // 60.
                this.material.CBuffers[2].SetBufferData<Vector3>(linearColor.AsVector3, 48);
            }
        }

        [RenderProperty(Tooltip = "Texture that sets the thickness of the SSS effect around the surface.", CustomPropertyName = "SSS Scatter Texture")]
        public Texture SSSScatterTexture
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
                    this.ModifyDirectives(SSS_SCATTER, SSS_SCATTER_OFF);
                }
                else
                {
                    this.ModifyDirectives(SSS_SCATTER_OFF, SSS_SCATTER);
                }
            }
        }

        public Texture SSSTranslucencyTexture
        {
            get
            {
                return this.material.TextureSlots[7].Texture;
            }

            set
            {
                this.material.SetTexture(value, 7);
                if (value != null)
                {
                    // Slot 7 drives the SSS_TRANSLUCENCY pair independently of the SSS_SCATTER
                    // pair on slot 4, so either effect can be on alone.
                    this.ModifyDirectives(SSS_TRANSLUCENCY, SSS_TRANSLUCENCY_OFF);
                }
                else
                {
                    this.ModifyDirectives(SSS_TRANSLUCENCY_OFF, SSS_TRANSLUCENCY);
                }
            }
        }

        /// <summary>
        /// Rebuilds the directive set from scratch: one positive name per bound texture, ATEST from
        /// the cutout, and VCOLOR, LIT, IBL and PREV_POS copied only if already active on the
        /// material. Then it writes the result back unconditionally.
        /// </summary>
        private void RefreshDirectives()
        {
            this.directives.Clear();
            // Read before the final assignment replaces it; this list is the only source for the
            // four flags that no texture or buffer value implies.
            var renderDirectives = this.material.ActiveDirectivesNames;

            // Each check goes through the property getter and so reads the slot on the wrapped
            // material. An empty slot adds nothing here, not the _OFF name.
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

            if (this.SSSScatterTexture != null)
            {
                this.directives.Add(SSS_SCATTER);
            }

            if (this.SSSTranslucencyTexture != null)
            {
                this.directives.Add(SSS_TRANSLUCENCY);
            }

            if (this.OcclusionTexture != null)
            {
                this.directives.Add(AO);
            }

            if (this.EmissiveTexture != null)
            {
                this.directives.Add(EMIS);
            }

            // Same threshold as the AlphaCutout setter, so the setter path and the refresh path
            // agree on when ATEST is present.
            if (this.AlphaCutout > 1.1920929e-07f)
            {
                this.directives.Add(ATEST);
            }

            // With no active list on the material, the four carried-over flags are simply left
            // out, and their getters return false.
            if (renderDirectives != null)
            {
                if (renderDirectives.Contains(VCOLOR))
                {
                    this.directives.Add(VCOLOR);
                }

                if (renderDirectives.Contains(LIT))
                {
                    this.directives.Add(LIT);
                }

                if (renderDirectives.Contains(IBL))
                {
                    this.directives.Add(IBL);
                }

                if (renderDirectives.Contains(PREV_POS))
                {
                    this.directives.Add(PREV_POS);
                }
            }

            // Replaces the material's list entirely, so any name on the material that is not
            // rebuilt above is dropped.
            this.material.ActiveDirectivesNames = this.directives.ToArray();
        }

        /// <summary>
        /// Removes each listed name, adds the new one, and publishes the set only if something
        /// actually changed. Removing first keeps the pair exclusive even when both were present.
        /// </summary>
        private void ModifyDirectives(string directiveToAdd, params string[] directivesToRemove)
        {
            bool isModified = false;

            // A null array is tolerated: comparing i with a null length is false, so the loop body
            // never runs.
            for (int i = 0; i < directivesToRemove?.Length; i++)
            {
                isModified |= this.directives.Remove(directivesToRemove[i]);
            }

            // HashSet.Add returns false when the name is already present, so a repeated setter
            // call leaves isModified false.
            isModified |= this.directives.Add(directiveToAdd);

            // Skipping the write avoids reassigning ActiveDirectivesNames when a setter re-applies
            // the current state.
            if (isModified)
            {
                this.material.ActiveDirectivesNames = this.directives.ToArray();
            }
        }

        #endregion
    }
}
