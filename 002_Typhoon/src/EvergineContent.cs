/*
 * Defines a fixed catalog of GUID identifiers as public static readonly fields, grouped into
 * nested sealed classes by category (effects, fonts, materials, prefabs, render layers, samplers,
 * scenes, textures, computes, post-processing graphs) and, in several categories, by sub-area. No
 * code here reads or changes the values. Callers reach each one through its full qualified path,
 * such as EvergineContent.Materials.Measures.MeasureFillMaterial. Each value is parsed from its
 * string by the Guid constructor when its own class is initialized, and it cannot be reassigned
 * afterwards. Some fields in different places hold the same GUID string, so those fields compare
 * equal.
 */
using System;
using System.Runtime.InteropServices;

namespace Typhoon;

/// <summary>
/// The outer class has nested classes but no fields of its own. Each nested class has its own
/// static field initializers, which run no later than the first access to one of that class's
/// fields, so reading one category does not depend on the strings of another.
/// </summary>
public sealed class EvergineContent
{
    #region Effects
    /// <summary>
    /// A field's place in this nesting is part of the name every caller spells, for example
    /// Effects.Rendering.Compute.ClearDepth. Moving or renaming a field or class therefore breaks
    /// each reference to it at compile time rather than at run time.
    /// </summary>
    public sealed class Effects
    {
        /// <summary>
        /// The Guid(string) constructor accepts this hyphenated 32-hex-digit form. A malformed
        /// string would throw FormatException while Effects is initialized. That error would
        /// surface as TypeInitializationException on the first access to any Effects field, not
        /// only the one with the bad string.
        /// </summary>
        public static readonly System.Guid GSplatEffect = new System.Guid("600243df-cd10-43ef-aec0-ce3c680821dd");
        public static readonly System.Guid MergeLabelsEffect = new System.Guid("80ae1822-1cea-4361-afac-b21752267433");
        public static readonly System.Guid AtmosphericEffect = new System.Guid("d551eb2b-202d-454d-a059-c3ddce284636");
        public static readonly System.Guid AtmosphericQuadEffect = new System.Guid("d68b16ac-1b98-4b1a-95f6-eb39a41b70ec");
        public static readonly System.Guid BackgroundImageEffect = new System.Guid("5d9b7441-7fcd-4167-9dd4-05e6dce235e7");
        /// <summary>
        /// BillboardEffect, LineBatchEffect, LineEffect and StandardEffect share their last four
        /// groups and differ only in the first group, so they are four distinct values. When
        /// editing one of them, keep that first group different, or two of the identifiers would
        /// compare equal.
        /// </summary>
        public static readonly System.Guid BillboardEffect = new System.Guid("dbb1f60a-82ad-40fc-8fbb-7b85caa6de0a");
        public static readonly System.Guid DistortionEffect = new System.Guid("d672019c-2887-4056-a0e7-2141d2fe5f78");
        public static readonly System.Guid LineBatchEffect = new System.Guid("dcb1f60a-82ad-40fc-8fbb-7b85caa6de0a");
        public static readonly System.Guid LineEffect = new System.Guid("ddb1f60a-82ad-40fc-8fbb-7b85caa6de0a");
        public static readonly System.Guid ParticlesEffect = new System.Guid("5d0ed39b-6526-4c39-8de0-d00d78ba5de0");
        public static readonly System.Guid RenderQuad = new System.Guid("dfb5efbf-33e9-4b56-836d-cb8ca4ca0c80");
        public static readonly System.Guid SDFText = new System.Guid("e6f51776-1e8e-449d-8fc4-c0a3a4e4de5c");
        public static readonly System.Guid SkyboxEffect = new System.Guid("dd86a555-371c-4c72-8cf3-c32d5219af74");
        public static readonly System.Guid SSSEffect = new System.Guid("940bd66d-a00e-43ef-9321-a637338f3064");
        public static readonly System.Guid StandardEffect = new System.Guid("daa1f60a-82ad-40fc-8fbb-7b85caa6de0a");
        /// <summary>
        /// This field holds the same GUID string as GSplatEffect above. Guid is a value type
        /// compared by content, so the two fields are equal under == and Equals and either can be
        /// used in a comparison. Changing only one of them would make them diverge.
        /// </summary>
        public static readonly System.Guid GSplatEffect_1 = new System.Guid("600243df-cd10-43ef-aec0-ce3c680821dd");
        public static readonly System.Guid GSplatPointEffect = new System.Guid("0cd913ab-a39c-400f-81d5-e9f50b763b7f");
        public static readonly System.Guid GSplatViewDataPreprocessor = new System.Guid("0df93f53-5d30-4f21-b9d4-65754cc1a5a4");

        /// <summary>
        /// Inside Libraries below, a field is also named Common. By simple-name lookup that field
        /// hides this class, so code placed inside Libraries must write Effects.Common to reach
        /// Structs.
        /// </summary>
        public sealed class Common
        {
            public static readonly System.Guid Structs = new System.Guid("c5f7a05e-a5d6-4d77-9701-7c4d05582121");
        }

        /// <summary>
        /// Two entries here repeat values from the enclosing Effects class. AtmosphericEffect and
        /// LineBatchEffect hold the same GUID strings as Effects.AtmosphericEffect and
        /// Effects.LineBatchEffect, so either qualified path gives an equal value.
        /// </summary>
        public sealed class Rendering
        {
            public static readonly System.Guid AtmosphericEffect = new System.Guid("d551eb2b-202d-454d-a059-c3ddce284636");
            public static readonly System.Guid Distribute = new System.Guid("438c1757-ee8f-498a-a7af-298fea2d65b2");
            public static readonly System.Guid LineBatchEffect = new System.Guid("dcb1f60a-82ad-40fc-8fbb-7b85caa6de0a");

            /// <summary>
            /// These fields are initialized separately from Rendering's own fields. A caller
            /// reading only Rendering.Distribute does not cause these strings to be parsed.
            /// </summary>
            public sealed class Compute
            {
                public static readonly System.Guid ClearDepth = new System.Guid("1fa8122f-aba4-44fe-acaa-8b6079951ecd");
                public static readonly System.Guid ComputeDepth = new System.Guid("fbab81d6-fe03-4987-964d-da4222cacc08");
                public static readonly System.Guid CopyToTexture = new System.Guid("16ee30b8-d6c3-447f-990a-380f7d05d310");
                public static readonly System.Guid ReprojectDepth = new System.Guid("0495298c-d333-4010-9b57-54007121b614");
                public static readonly System.Guid Utils = new System.Guid("af550a0e-8959-4cf2-b416-76461f3f5cc9");
            }
        }

        /// <summary>
        /// The nested class below scopes its names separately. For example,
        /// GaussianSplatting.Select and SelectPoints here are different values, and a field with a
        /// repeated name in the nested class would not clash with this one.
        /// </summary>
        public sealed class Selection
        {
            public static readonly System.Guid ClearSelection = new System.Guid("d72f4c2f-3eb2-4d8a-96f6-5a0a69d64fb6");
            public static readonly System.Guid LabelSelection = new System.Guid("3b1686aa-0e27-422d-8157-f11ba939007d");
            public static readonly System.Guid MouseOnPointCloud = new System.Guid("e49bd2a5-70b6-4856-96ff-64121f919443");
            public static readonly System.Guid OperationInPoints = new System.Guid("a13988dc-c10f-406e-bf3d-e668d85730f5");
            public static readonly System.Guid SelectPoints = new System.Guid("85ca602a-fea8-4af0-918a-71d18894dfde");

            /// <summary>
            /// Reached as Effects.Selection.GaussianSplatting.&lt;Name&gt;. Its two values are
            /// distinct from every Selection entry above.
            /// </summary>
            public sealed class GaussianSplatting
            {
                public static readonly System.Guid OperationInSplats = new System.Guid("e38e3aa1-aa7a-4859-a452-15330b32acbb");
                public static readonly System.Guid Select = new System.Guid("f2feef12-30a2-4bd7-8822-ae02b9a020ac");
            }
        }

        public sealed class Libraries
        {
            /// <summary>
            /// Within this class, the simple name Common means this field, not the Effects.Common
            /// class declared earlier.
            /// </summary>
            public static readonly System.Guid Common = new System.Guid("7efb1394-cf61-4617-8dad-8dc5c7d46164");
            public static readonly System.Guid Lighting = new System.Guid("7e946d98-37d0-489f-9a50-c2f58f53b51e");
            public static readonly System.Guid LightingModels = new System.Guid("910dd05a-3f80-4650-ad5c-22f688c3a66f");
            public static readonly System.Guid Material = new System.Guid("acfbdffa-97a3-42f3-b1dd-7be49272ad60");
            public static readonly System.Guid Shadow = new System.Guid("d6294fcb-c64d-413e-8270-ff771b955b06");
            public static readonly System.Guid SSS = new System.Guid("db56f9d3-b4b9-46b5-a378-c237203c0734");
            public static readonly System.Guid SSSMaterial = new System.Guid("a7407d37-6b12-4279-a9da-1e0fcfda4ee2");
            public static readonly System.Guid Structures = new System.Guid("a3517b1a-80f5-4c3b-856f-9f8770a5b2d5");
            public static readonly System.Guid GSplatCommon = new System.Guid("8fd0ef71-bbd6-4c3d-abba-809f8353aa79");
        }
    }
    #endregion

    #region Fonts
    /// <summary>
    /// Like every catalog here, this class holds only values. It offers no reverse lookup from a
    /// Guid to its field name, so any such mapping has to be built by the caller, for instance by
    /// reflection over these public static fields.
    /// </summary>
    public sealed class Fonts
    {
        public static readonly System.Guid Roboto_Medium_ttf = new System.Guid("21b245b4-58b1-4067-8012-a36930882002");
        public static readonly System.Guid Arial_ttf = new System.Guid("d1322288-d9e9-4b1e-b2fe-ca281f0388a2");
    }
    #endregion

    #region Materials
    /// <summary>
    /// The Measures and Segmentation classes nested here are separate from the same-named classes
    /// under Prefabs and Textures, and Segmentation is also separate from the one under
    /// RenderLayers. Only the full path, such as Materials.Segmentation, chooses among them.
    /// </summary>
    public sealed class Materials
    {
        public static readonly System.Guid GridMaterial = new System.Guid("e78a760d-ecde-41b5-982c-18d8fa8048ad");
        public static readonly System.Guid DefaultMaterial = new System.Guid("02181b63-5a0e-46d1-9208-d92376ae33fb");
        public static readonly System.Guid DistortionMat = new System.Guid("5f795365-07f5-4b56-83df-043eb40a7457");

        /// <summary>
        /// Five material identifiers. Each is a separate value from the Measures prefab and the
        /// Measurement layer identifiers, even where the names match in part.
        /// </summary>
        public sealed class Measures
        {
            public static readonly System.Guid MeasureBackMaterial = new System.Guid("a52e665f-4043-4aa9-83d9-80467b5f29e4");
            public static readonly System.Guid MeasureFillMaterial = new System.Guid("4ef55d73-bc23-47ee-8f10-94e7c9a01cb4");
            public static readonly System.Guid MeasureFrontMaterial = new System.Guid("1136361f-ce72-4772-ade0-dc832959c713");
            public static readonly System.Guid MeasureHoverMaterial = new System.Guid("67618e51-33af-4be8-86b9-c4320f0f7130");
            public static readonly System.Guid MeasureTextBackgroundMaterial = new System.Guid("9df23d3f-4550-4b46-b177-0b7ff2079397");
        }

        public sealed class Segmentation
        {
            public static readonly System.Guid SegmentationBBMaterial = new System.Guid("06c0c75d-fef7-4c27-abaa-47fb972f3525");
        }
    }
    #endregion

    #region Prefabs
    /// <summary>
    /// GaussianSplatPrefab_weprefab and GSplatPrefab_weprefab have similar names but hold different
    /// GUID strings, so they never compare equal.
    /// </summary>
    public sealed class Prefabs
    {
        public static readonly System.Guid GaussianSplatPrefab_weprefab = new System.Guid("0f585592-f182-4b80-b94b-005dbcec13f8");
        public static readonly System.Guid PointCloudEntity_weprefab = new System.Guid("21a4cd4f-199c-4c24-92f3-e56e25f1f398");
        public static readonly System.Guid GSplatPrefab_weprefab = new System.Guid("5e62a532-6b6a-4c75-8069-588bf980627d");

        /// <summary>
        /// Reached as Prefabs.Measures.&lt;Name&gt;. It shares only its class name with
        /// Materials.Measures and Textures.Measures.
        /// </summary>
        public sealed class Measures
        {
            public static readonly System.Guid MeasureLine_weprefab = new System.Guid("03de6bb3-07f1-4055-8d94-a856eb9e3e8d");
            public static readonly System.Guid MeasurePoint_weprefab = new System.Guid("1c3eed3b-9e5b-4ec1-85d7-3ba13e9eea6c");
            public static readonly System.Guid MeasureText_weprefab = new System.Guid("1466dc87-fe22-45d0-a87b-db1350384c14");
        }

        public sealed class Segmentation
        {
            public static readonly System.Guid SegmentationBB_weprefab = new System.Guid("4db522ff-8694-4eec-8868-bb36983a172b");
        }
    }
    #endregion

    #region RenderLayers
    /// <summary>
    /// Besides the top-level layers, this class nests Grid, Measurement and Segmentation, each with
    /// its own initialization. GSPointLayer is a separate value from both GSplat layer fields.
    /// </summary>
    public sealed class RenderLayers
    {
        public static readonly System.Guid GSplatLayer = new System.Guid("214c7a82-ad0d-45d4-91c7-8af6a206724b");
        public static readonly System.Guid Opaque = new System.Guid("0db59561-b3f5-444f-b5de-e62e3a5b42bf");
        public static readonly System.Guid Additive = new System.Guid("8e7317aa-3a55-45c6-82a5-47d333abe272");
        public static readonly System.Guid Alpha = new System.Guid("e35c59a9-26ab-4b4c-8210-4b1f21c31530");
        public static readonly System.Guid AlphaDoubleSided = new System.Guid("d8cafa87-2b42-4176-9126-caac53f1257a");
        /// <summary>
        /// Holds the same GUID string as Opaque above, so the two fields compare equal. Editing
        /// only one would split them into different values.
        /// </summary>
        public static readonly System.Guid Opaque_1 = new System.Guid("0db59561-b3f5-444f-b5de-e62e3a5b42bf");
        public static readonly System.Guid Skybox = new System.Guid("da9e0221-f777-4e5a-96c2-df012f2d7bf2");
        /// <summary>
        /// Holds the same GUID string as GSplatLayer above, so both names give an equal value.
        /// </summary>
        public static readonly System.Guid GSplatLayer_1 = new System.Guid("214c7a82-ad0d-45d4-91c7-8af6a206724b");
        public static readonly System.Guid GSPointLayer = new System.Guid("eed8b37c-e336-427d-b53b-4306ad1796f7");

        /// <summary>
        /// Reached as RenderLayers.Grid.GridLayer. It is unrelated to the Textures.Grid_ktx field
        /// despite the shared word.
        /// </summary>
        public sealed class Grid
        {
            public static readonly System.Guid GridLayer = new System.Guid("f1bde371-e324-41f4-8a7c-349aa06629a2");
        }

        /// <summary>
        /// This class is spelled Measurement, unlike the Measures classes in the other catalogs, so
        /// callers must use RenderLayers.Measurement.&lt;Name&gt;.
        /// </summary>
        public sealed class Measurement
        {
            public static readonly System.Guid MeasureBackLayer = new System.Guid("9e80fb12-e39c-4462-8cda-3b36bcab3814");
            public static readonly System.Guid MeasureFillLayer = new System.Guid("0c13f35a-857a-4d3d-8e4c-3e66655afd5e");
            public static readonly System.Guid MeasureFrontLayer = new System.Guid("ef8821b5-e7f2-46c2-ac11-0b113cbefd83");
            public static readonly System.Guid MeasureLineLayer = new System.Guid("47fa456a-86b7-4134-93e9-5918253e6aa9");
            public static readonly System.Guid MeasureTextBackgroundLayer = new System.Guid("db29d808-5e27-432a-8b3c-06056bc73d28");
            public static readonly System.Guid MeasureTextLayer = new System.Guid("b6064460-28c4-4c89-853d-883a254f8c6a");
        }

        public sealed class Segmentation
        {
            public static readonly System.Guid SegmentationBBLayer = new System.Guid("05f3813d-3969-4091-95d3-98ec3ebfdad5");
        }
    }
    #endregion

    #region Samplers
    /// <summary>
    /// Guid is a struct, and C# cannot declare a struct as const. That is why these entries, like
    /// every entry in this catalog, are static readonly fields. Once Samplers is initialized, the
    /// values still cannot be reassigned by ordinary code.
    /// </summary>
    public sealed class Samplers
    {
        public static readonly System.Guid AnisotropicSampler = new System.Guid("d0eaee22-aa5f-464a-bfb8-25a674f491b4");
        public static readonly System.Guid LinearClampSampler = new System.Guid("7d1e2792-2031-42bb-a67c-0dbd282be12a");
        public static readonly System.Guid LinearWrapSampler = new System.Guid("9018edf8-ea96-4721-bf83-5561942432e0");
    }
    #endregion

    #region Scenes
    public sealed class Scenes
    {
        /// <summary>
        /// Reading this single field triggers parsing of only this one string, because Scenes has
        /// no other static state.
        /// </summary>
        public static readonly System.Guid MyScene_wescene = new System.Guid("d9b7de4a-30d1-4f16-8ba1-c4caba4ba85b");
    }
    #endregion

    #region Textures
    public sealed class Textures
    {
        public static readonly System.Guid fi_rr_arrows_h_png = new System.Guid("159e9a1b-3f02-4fc4-b2e1-771facb40f14");
        public static readonly System.Guid fi_rr_arrows_png = new System.Guid("e123fb8d-beb7-469a-b42e-79f630ae2be7");
        public static readonly System.Guid fi_rr_cube_png = new System.Guid("140d0a73-cb52-44a8-85fb-8e846dfbd6f9");
        public static readonly System.Guid fi_rr_cursor_png = new System.Guid("4cf53c25-d069-42b1-a4f8-49196f3ff968");
        public static readonly System.Guid fi_rr_eye_crossed_png = new System.Guid("6075709b-35b3-4481-bee1-96d22714d29d");
        public static readonly System.Guid fi_rr_eye_png = new System.Guid("3ab2fd3b-395f-46a8-ba56-6f830410ce53");
        public static readonly System.Guid fi_rr_grid_alt_png = new System.Guid("9035af30-f388-4f46-b322-bdaf42c34acc");
        public static readonly System.Guid fi_rr_measuring_tape_png = new System.Guid("885c7510-cad6-4a2d-b813-ca83d1dc8af1");
        public static readonly System.Guid fi_rr_minus_png = new System.Guid("ed620a1d-0197-48b5-9030-6865aae2a449");
        public static readonly System.Guid fi_rr_model_cube_arrows_png = new System.Guid("bf7348cc-20e9-4ac0-b57b-0532afc7d49e");
        public static readonly System.Guid fi_rr_model_cube_rule_png = new System.Guid("aa6fa940-a30e-48c0-a294-4834040af0df");
        public static readonly System.Guid fi_rr_model_cube_space_png = new System.Guid("e3d6b32d-ffcf-4357-8e44-9cf8be8b6208");
        public static readonly System.Guid fi_rr_model_cube_png = new System.Guid("8f7665cc-fba8-4253-b4ea-d2fae809acaf");
        public static readonly System.Guid fi_rr_paint_brush_png = new System.Guid("644868b7-f3ad-4615-865b-d8cb43462a34");
        public static readonly System.Guid fi_rr_plus_png = new System.Guid("41dcf006-ef13-4d92-809a-7f38b7a72a1a");
        public static readonly System.Guid fi_rr_rotate_left_png = new System.Guid("e6ebdbec-b90e-446c-97b8-0b0d2573f81f");
        public static readonly System.Guid fi_rr_rotate_reverse_png = new System.Guid("b1391878-bf0b-427c-8166-bdf8f3e06e8d");
        public static readonly System.Guid fi_rr_ruler_combined_png = new System.Guid("2fb18ae3-aea3-4737-b563-1c118285d1e4");
        public static readonly System.Guid fi_rr_ruler_horizontal_png = new System.Guid("eba17739-92b7-4593-903a-e38d09b5f16c");
        public static readonly System.Guid fi_rr_sphere_png = new System.Guid("bb6f4daf-5c77-4712-b04a-0375ce5f059f");
        public static readonly System.Guid fi_rr_square_dashed_png = new System.Guid("608fe327-e5cd-4817-8058-aab9c43bc08c");
        public static readonly System.Guid fi_rr_target_png = new System.Guid("4fcf3920-cfbc-4037-8b24-7746fce7ca25");
        public static readonly System.Guid fi_rr_thumbtack_png = new System.Guid("9a3cc920-6c58-4946-8f81-4292a841fa7d");
        public static readonly System.Guid fi_rr_trash_png = new System.Guid("83a71b1e-8a30-49ae-bb66-8ee1d04474ee");
        public static readonly System.Guid Grid_ktx = new System.Guid("88a698af-f5f7-480b-a18b-a1d97e3ae44b");
        /// <summary>
        /// Checker_png and dfgLut_png share their last four groups and differ only at the start of
        /// the first group. They are distinct values that equality checks keep apart.
        /// </summary>
        public static readonly System.Guid Checker_png = new System.Guid("8b1d459c-c433-4ee3-bfe5-b45fbce12736");
        public static readonly System.Guid dfgLut_png = new System.Guid("d81d459c-c433-4ee3-bfe5-b45fbce12736");
        public static readonly System.Guid particle_png = new System.Guid("01221b69-9685-4f0d-9862-6be704bd3cd2");
        public static readonly System.Guid translucency_png = new System.Guid("5e2bd4a7-4c3f-4bf4-b487-f17e1a11f872");

        public sealed class Measures
        {
            public static readonly System.Guid circle_png = new System.Guid("0be5c4b9-9c9c-4c18-a1a8-df66e44ad33d");
        }

        /// <summary>
        /// Separate from Materials.Segmentation, Prefabs.Segmentation and
        /// RenderLayers.Segmentation. Only the Textures prefix selects this gradient entry.
        /// </summary>
        public sealed class Segmentation
        {
            public static readonly System.Guid gradient_png = new System.Guid("0b2f9445-40d9-4ce2-9f5e-643c3d329eea");
        }

        /// <summary>
        /// This class is distinct from Computes.PostProcessing further down. Both exist under
        /// different outer classes, so their fields never collide by name.
        /// </summary>
        public sealed class PostProcessing
        {
            public static readonly System.Guid BlueNoise_png = new System.Guid("85459c5f-78da-4ed0-9038-26d2dd27280d");
            public static readonly System.Guid DistortionTexture_png = new System.Guid("34b16253-37ce-457a-bd5b-3ed27bb51738");
            public static readonly System.Guid FlareGradient_png = new System.Guid("1104127f-8a0e-4a1c-9b8c-b8832362a809");
            public static readonly System.Guid FlareStarburst_png = new System.Guid("385d88a2-9a0c-4275-ac7d-499207f1bae0");
            public static readonly System.Guid LensDirt00_png = new System.Guid("75a8073c-1878-4160-a92d-da0d7530cbb6");
        }
    }
    #endregion

    #region Computes
    /// <summary>
    /// Computes declares no direct fields. Every compute identifier is reached through a sub-area
    /// such as Computes.Environment or Computes.PostProcessing.
    /// </summary>
    public sealed class Computes
    {
        /// <summary>
        /// Three independent values. Nothing here orders them or links them to one another, so
        /// callers must refer to each one by name.
        /// </summary>
        public sealed class Environment
        {
            public static readonly System.Guid AtmosphereCompute = new System.Guid("df2ab68e-2005-4a33-af58-1f9bcf68fe27");
            public static readonly System.Guid IrradianceCompute = new System.Guid("0a86c4bc-1891-4776-8971-04f894169bc1");
            public static readonly System.Guid RadianceCompute = new System.Guid("d0cd29fb-701e-4e2e-b6af-d9d138675e06");
        }

        public sealed class Morphing
        {
            public static readonly System.Guid MorphingCompute = new System.Guid("d70ae5dc-18df-465b-bab4-809db43cdd3b");
        }

        public sealed class Particles
        {
            public static readonly System.Guid DragCompute = new System.Guid("459b0457-9b93-497a-80f4-db97623a0c2b");
            public static readonly System.Guid ParticleCompute = new System.Guid("eaab0be8-80fc-47c8-8fc1-06bf5920ac7a");
            public static readonly System.Guid PointAttractorCompute = new System.Guid("f79873b0-80c4-49ef-b7ae-2044b59c5324");
            public static readonly System.Guid WindCompute = new System.Guid("978f10dc-0465-4f34-b55d-cb66e833e400");
        }

        /// <summary>
        /// The largest group. Its entries have no ordering or index, so adding one means adding a
        /// field with a new GUID string. An existing string should be reused only where the two
        /// fields are meant to compare equal.
        /// </summary>
        public sealed class PostProcessing
        {
            public static readonly System.Guid AMDSharpen = new System.Guid("d63a912d-a948-4396-b8f8-6e668c2d4cfe");
            public static readonly System.Guid AMDSuperResolution = new System.Guid("5541769a-3957-452d-856e-c33ba640c047");
            public static readonly System.Guid AutoDepthBounds = new System.Guid("d9736e8c-45e9-4cb4-97ab-a671b03b59b1");
            public static readonly System.Guid BilateralBlur = new System.Guid("7af338ce-d619-4ea9-90d3-a37638c00f77");
            public static readonly System.Guid Blend = new System.Guid("eaa0fbbb-3923-4a8d-9a4b-c5ac569a30c1");
            public static readonly System.Guid Bloom = new System.Guid("f2bd0fb3-fe4a-4589-88a2-c6f985fa434f");
            public static readonly System.Guid BloomThreshold = new System.Guid("5c805d88-78de-4f25-b2b8-40c45a54a344");
            public static readonly System.Guid BokehBlur = new System.Guid("0aea5c88-be16-4260-99c3-f92746d9ca72");
            public static readonly System.Guid BokehCoCDownscale = new System.Guid("4e1cc8ff-0b41-4964-a558-efcf4200f143");
            public static readonly System.Guid BokehCombine = new System.Guid("6990cd81-4fde-40c8-a4bf-4ef8871dac2f");
            public static readonly System.Guid BokehExtractFields = new System.Guid("d745fa1a-13d0-4547-8e68-ac04f491581e");
            public static readonly System.Guid BokehNearBorder = new System.Guid("9c96630f-c22f-44dc-b347-ad11aaea95ef");
            public static readonly System.Guid BokehNearHalo = new System.Guid("7ab68877-e067-4eda-8293-8179d020102d");
            public static readonly System.Guid CameraMotionBlur = new System.Guid("f5e59513-0d6f-4051-9331-586ccd951ef3");
            public static readonly System.Guid DownSample = new System.Guid("8681008a-73c9-4337-96da-e081b4dff24d");
            public static readonly System.Guid Enabled = new System.Guid("3fc3ec67-408d-4795-a1b5-5e198fbc24af");
            public static readonly System.Guid Fog = new System.Guid("37886c87-58a8-408e-a53c-d851fde2f383");
            public static readonly System.Guid FXAA = new System.Guid("d5577c1c-52e0-4071-a1bd-928339880bc3");
            public static readonly System.Guid Gaussian = new System.Guid("b1053619-59d0-4ea4-ba62-b7c85716c117");
            public static readonly System.Guid Histogram = new System.Guid("d743adde-eb54-4f0b-8bc3-e431a34f762d");
            public static readonly System.Guid IsolatingSky = new System.Guid("83489f84-2293-4dd6-bce0-5a479f533fc9");
            public static readonly System.Guid LensFlare = new System.Guid("120f7347-14bc-423c-8d37-65ee4e32e0dd");
            public static readonly System.Guid LightShaft = new System.Guid("347a536f-f394-4ea7-b32c-0ff81598eedd");
            public static readonly System.Guid LuminanceAvg = new System.Guid("d7cba48c-3058-4386-9a0a-27bf8925bfaf");
            public static readonly System.Guid Mediam = new System.Guid("fc650ac8-a6df-4f36-b9fc-55759cd5d811");
            public static readonly System.Guid ReconstructFromDepth = new System.Guid("ed92c3b2-44a0-4592-8d8e-e48ca4de92e4");
            public static readonly System.Guid Sharpen = new System.Guid("5df13f05-a063-420e-a506-59ed04203d70");
            public static readonly System.Guid SSAO = new System.Guid("5c884db4-9e59-4a00-8e17-62487eef9937");
            public static readonly System.Guid SSR = new System.Guid("e6a559e1-c8f7-4729-b36d-85a2ecb63ad5");
            public static readonly System.Guid SSRResolve = new System.Guid("71506dd4-43b7-4e35-8d0c-a16cc7237083");
            public static readonly System.Guid SSSBlur = new System.Guid("19b913ab-1db3-46f4-99c7-7b77afd1a3b4");
            public static readonly System.Guid TAA = new System.Guid("b4fdb094-d620-4252-b523-aa5182745b32");
            public static readonly System.Guid ToneMapping = new System.Guid("c0529ee7-8b51-45f2-aa39-8167614dc8af");
        }

        /// <summary>
        /// Reached as Computes.Skinning.SkinningCompute. It is initialized independently of the
        /// other Computes sub-areas.
        /// </summary>
        public sealed class Skinning
        {
            public static readonly System.Guid SkinningCompute = new System.Guid("c5af55c9-063d-49c7-bb65-aa31062251a2");
        }
    }
    #endregion

    #region PostProcessingGraphs
    /// <summary>
    /// Holds one identifier. Like the other catalogs, its value is fixed once this class has been
    /// initialized.
    /// </summary>
    public sealed class PostProcessingGraphs
    {
        public static readonly System.Guid DefaultPostProcessingGraph = new System.Guid("dd593717-0922-4f58-9c85-c309658eff03");
    }
    #endregion
}
