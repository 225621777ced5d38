/*
 * Builds one fixed scene entirely in code and hands it to the asset system as a scene source.
 * Create calls CreateScene, which builds nine top-level entities and six scene managers with
 * hard-coded settings and fixed identifiers. It then copies the entities, the managers and the
 * collected asset references into a new SceneSource. Every builder that needs a stored asset goes
 * through TryLoadAsset with the scene as reference container, so each load both fetches the asset
 * and records its id on the scene. Two entity builders call further builders to attach child
 * entities, so the result is a shallow tree rather than a flat list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Attributes;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.Camera3d;
using Typhoon.Features.LimitBox;
using Typhoon.Features.Manipulation;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Segmentation;
using Typhoon.Features.Measurement;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI;

namespace Typhoon
{
    /// <summary>
    /// Asset source factory for a single scene whose identity and content are fixed in code. Each
    /// call to Create builds a complete new set of entity, component and manager objects, so two
    /// sources obtained from the same factory share no scene objects, only the assets the
    /// AssetsService returns.
    /// </summary>
    public class CompiledMyScene : IAssetSourceFactory
    {
        /// <summary>
        /// The only asset loader used here. TryLoadAsset calls it for every non-empty asset id; it
        /// is supplied once through the constructor and never replaced.
        /// </summary>
        private readonly AssetsService assetsService;

        /// <summary>
        /// Takes the loader and sets the identity this factory reports. AssetPath is the same GUID
        /// text as AssetId with ".wepsc" appended, so both name the same asset; change them
        /// together or the id and the path will disagree.
        /// </summary>
        public CompiledMyScene(AssetsService assetsService)
        {
            this.assetsService = assetsService;
            this.AssetId = new Guid("d9b7de4a-30d1-4f16-8ba1-c4caba4ba85b");
            this.AssetPath = "d9b7de4a-30d1-4f16-8ba1-c4caba4ba85b.wepsc";
        }

        /// <summary>
        /// Settable, so a caller may replace the id assigned by the constructor; nothing in this
        /// class reads it back, and the scene content does not depend on it.
        /// </summary>
        public Guid? AssetId { get; set; }
        /// <summary>
        /// Settable like AssetId; only the constructor assigns it here, and no member of this class
        /// reads it.
        /// </summary>
        public string AssetPath { get; set; }

        /// <summary>
        /// Produces the asset source by building the scene model and copying its parts into a fresh
        /// SceneDataPart. The references must be copied after CreateScene returns, because they
        /// exist only once every builder has made its TryLoadAsset calls.
        /// </summary>
        public AssetSource Create()
        {
            // Builds the whole scene first; the reference counter read next is filled as a side
            // effect of the asset loads inside this call.
            SceneModel scene = this.CreateScene();
            var source = new SceneSource();
            source.SceneData = new SceneDataPart();
            // Copies each recorded asset reference pair by pair into the new data part, keeping
            // the key and its value as the scene model recorded them.
            foreach (var pair in scene.ReferenceCounter)
            {
                source.SceneData.ReferenceCounter.Add(pair.Key, pair.Value);
            }

            // CreateScene always assigns non-null Items and Managers lists, so with the scene
            // built above both copies run. The checks only matter for a SceneModel whose lists
            // were left null.
            if (scene?.Items != null)
            {
                // AddRange keeps list order, so the source lists the entities in the order
                // CreateScene added them.
                source.SceneData.Items.AddRange(scene.Items);
            }

            if (scene?.Managers != null)
            {
                source.SceneData.Managers.AddRange(scene.Managers);
            }

            return source;
        }

        /// <summary>
        /// Turns an asset id into a loaded asset and records the id on the given model. The
        /// Guid.Empty case is an explicit "no asset" marker: it returns false, loads nothing and
        /// records nothing. Callers then leave the matching property unset, as the camera frame
        /// buffer and the line meshes' Model do. The method is protected virtual, so a subclass can
        /// change how ids become assets without touching the builders.
        /// </summary>
        protected virtual bool TryLoadAsset<TAsset>(ReferenceContainerModel model, Guid id, out TAsset asset)
            where TAsset : Evergine.Common.ILoadable
        {
            // An empty id is the only case that skips loading; any other id goes to the loader,
            // whether or not such an asset exists.
            if (id != Guid.Empty)
            {
                // The result is cast through object so the code compiles for any TAsset. If the
                // loader returns an asset of another type, this line throws InvalidCastException
                // before the reference is recorded.
                asset = (TAsset)(object)assetsService.Load(id, null, false);
                // The reference is added only after the load has returned. A load that throws
                // therefore leaves no entry behind, and a successful one adds an entry on every
                // call, even for an id that is already recorded.
                model.AddReference(id);
                return true;
            }
            else
            {
                // On the empty-id path the out value is default, which is null for the reference
                // types passed here. Callers test the return value, never the asset.
                asset = default(TAsset);
                return false;
            }
        }        

        /// <summary>
        /// Builds the scene model: entities first, then managers. The same scene object is passed
        /// to every builder as its ReferenceContainerModel, so all asset references collect in one
        /// place.
        /// </summary>
        public SceneModel CreateScene()
        {
            var scene = new SceneModel();
            // A fresh SceneModel may or may not come with a list, so one is created only when
            // missing; the same guard appears for Managers and for every entity's Components and
            // Children.
            if (scene.Items == null)
            {
                scene.Items = new System.Collections.Generic.List<SceneItemModel>();
            }

            // Top-level entities are added in a fixed order: sun light, sky, camera, manipulator,
            // bounding-box drawable, limit box, selector, grid, measures. Their order in Items
            // follows these calls.
            var ins1 = this.Create_ins1(scene);
            scene.Items.Add(ins1);

            var ins5 = this.Create_ins5(scene);
            scene.Items.Add(ins5);
            

            var ins12 = this.Create_ins12(scene);
            scene.Items.Add(ins12);
            

            var ins18 = this.Create_ins18(scene);
            scene.Items.Add(ins18);
            

            var ins21 = this.Create_ins21(scene);
            scene.Items.Add(ins21);

            var ins24 = this.Create_ins24(scene);
            scene.Items.Add(ins24);
            

            var ins29 = this.Create_ins29(scene);
            scene.Items.Add(ins29);

            var ins63 = this.Create_ins63(scene);
            scene.Items.Add(ins63);
            

            var ins69 = this.Create_ins69(scene);
            scene.Items.Add(ins69);
            
            // Managers are added after all entities. Their list order is environment, shadow map,
            // entity, scene entities, point data and segmentation.
            if (scene.Managers == null)
            {
                scene.Managers = new System.Collections.Generic.List<Evergine.Framework.Managers.SceneManager>();
            }

            // The environment manager takes its image-based lighting from a reflection probe
            // loaded by id. A successful load also records that id on the scene, like every other
            // asset load here.
            var sceneManager0 = new Evergine.Framework.Managers.EnvironmentManager();
			((Evergine.Common.IdentifiableObject)sceneManager0).Id = new System.Guid(new byte[] { 130, 185, 242, 42, 94, 55, 30, 78, 129, 196, 166, 42, 25, 116, 241, 8 });
			Evergine.Framework.Graphics.ReflectionProbe r1;
			// If the probe cannot be resolved because the id is empty, IBLReflectionProbe keeps
			// its default and the manager is still added.
			if(TryLoadAsset<Evergine.Framework.Graphics.ReflectionProbe>(scene, new System.Guid(new byte[] { 56, 151, 76, 203, 160, 3, 79, 73, 168, 57, 32, 162, 37, 129, 251, 89 }), out r1))
			{
				sceneManager0.IBLReflectionProbe = r1;
			}
			// A multiplier of 1 leaves the environment intensity at its unscaled value.
			sceneManager0.IntensityMultiplier = 1f;
			((Evergine.Framework.AttachableObject)sceneManager0).IsEnabled = true;
			// Strategy is stored as a raw enum value cast from an integer, so its meaning comes
			// from the enum member with that value.
			sceneManager0.Strategy = (Evergine.Framework.Managers.EnvironmentManager.StrategyTypes)1;
            scene.Managers.Add(sceneManager0);

// The shadow map manager is added but starts disabled. The only light in this scene also has
// IsShadowEnabled false, so no shadows are asked for at start-up.
var sceneManager1 = new Evergine.Framework.Graphics.ShadowMapManager();
			((Evergine.Common.IdentifiableObject)sceneManager1).Id = new System.Guid(new byte[] { 193, 167, 112, 70, 4, 114, 53, 74, 153, 249, 64, 127, 41, 82, 102, 165 });
			sceneManager1.AutoDepthBounds = false;
			// Resolutions are stored as enum values cast from plain sizes: 1024 for directional
			// lights and 512 for spot and punctual lights.
			sceneManager1.DirectionalResolution = (Evergine.Framework.Graphics.ShadowMapProvider.ShadowMapSize)1024;
			((Evergine.Framework.AttachableObject)sceneManager1).IsEnabled = false;
			sceneManager1.PunctualResolution = (Evergine.Framework.Graphics.ShadowMapProvider.ShadowMapSize)512;
			// ShadowFilter, like Strategy above, is an enum value cast from an integer.
			sceneManager1.ShadowFilter = (Evergine.Framework.Graphics.ShadowMapProvider.Filter)1;
			sceneManager1.SpotResolution = (Evergine.Framework.Graphics.ShadowMapProvider.ShadowMapSize)512;
            scene.Managers.Add(sceneManager1);

// The entity manager carries only an id and an enabled flag; it has no other settings here.
var sceneManager2 = new Evergine.Framework.Managers.EntityManager();
			((Evergine.Common.IdentifiableObject)sceneManager2).Id = new System.Guid(new byte[] { 191, 68, 115, 45, 113, 168, 152, 78, 186, 67, 214, 218, 21, 223, 17, 137 });
			((Evergine.Framework.AttachableObject)sceneManager2).IsEnabled = true;
            scene.Managers.Add(sceneManager2);
// Application manager for scene entities. It starts with no project path and no selected entity,
// so code that reads either must cope with null until something sets them.
var sceneManager3 = new Typhoon.SceneEntitiesManager();
			((Evergine.Common.IdentifiableObject)sceneManager3).Id = new System.Guid(new byte[] { 249, 44, 52, 1, 227, 246, 103, 70, 153, 248, 174, 170, 117, 106, 136, 82 });
			// Null here means no project is associated with the scene when it is created.
			sceneManager3.CurrentProjectPath = null;
			((Evergine.Framework.AttachableObject)sceneManager3).IsEnabled = true;
			// Nothing is selected when the scene is built.
			sceneManager3.SelectedEntity = null;
            scene.Managers.Add(sceneManager3);

// Point data manager with its start-up values. The per-frame point limit is 10,000,000, the point
// size is 1, and selected points are not shown separately.
var sceneManager4 = new Typhoon.Features.ProgressiveRendering.PointDataManager();
			((Evergine.Common.IdentifiableObject)sceneManager4).Id = new System.Guid(new byte[] { 166, 58, 70, 150, 183, 37, 27, 79, 133, 173, 155, 219, 138, 20, 83, 114 });
			((Evergine.Framework.AttachableObject)sceneManager4).IsEnabled = true;
			// The cap is stored as an int; 10,000,000 is far below int.MaxValue, so raising it
			// tenfold still fits.
			sceneManager4.MaxPointsPerFrame = 10000000;
			sceneManager4.PointSize = 1;
			// Selected-point viewing starts off and must be turned on at run time.
			sceneManager4.ViewSelectedPoints = false;
            scene.Managers.Add(sceneManager4);

// The segmentation manager carries only an id and an enabled flag here.
var sceneManager5 = new Typhoon.Features.Segmentation.SegmentationSceneManager();
			((Evergine.Common.IdentifiableObject)sceneManager5).Id = new System.Guid(new byte[] { 143, 156, 13, 38, 216, 13, 14, 69, 177, 247, 97, 90, 126, 130, 88, 119 });
			((Evergine.Framework.AttachableObject)sceneManager5).IsEnabled = true;
            scene.Managers.Add(sceneManager5);
            // Returns the populated scene. Its reference counter now holds every asset id loaded
            // by the builders, and Create copies those ids.
            return scene;
        }
        
        /// <summary>
        /// Builds the "SunLight" entity: a transform, a photometric directional light and a sun
        /// component. No asset is loaded here, so nothing is added to the reference container.
        /// </summary>
        private EntityItemModel Create_ins1(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "SunLight";
            entity.Tag = null;
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

// The transform places the light at (4, 4, 4) with unit scale; the orientation below decides where
// the light points.
var ent1cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent1cmp0).Id = new System.Guid(new byte[] { 109, 151, 58, 215, 171, 178, 114, 69, 158, 201, 53, 29, 237, 95, 111, 211 });
			((Evergine.Framework.AttachableObject)ent1cmp0).IsEnabled = true;
			// The four components square-sum to about 1 (0.0738 + 0.4820 + 0.1048 + 0.3394 ≈ 1.0),
			// so this is a unit rotation quaternion. Replace it with another unit quaternion when
			// editing.
			ent1cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(-0.2716543f, 0.6942719f, 0.32374376f, 0.5825635f);
			ent1cmp0.LocalPosition = new Evergine.Mathematics.Vector3(4f, 4f, 4f);
			ent1cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent1cmp0);

// The light sets both the Color/LinearColor pair and a temperature with ColorByTemperature
// enabled, and its shadow parameters are stored with shadows switched off.
var ent1cmp1 = new Evergine.Framework.Graphics.PhotometricDirectionalLight();
			((Evergine.Common.IdentifiableObject)ent1cmp1).Id = new System.Guid(new byte[] { 202, 104, 103, 95, 230, 167, 183, 74, 130, 178, 217, 179, 196, 45, 17, 31 });
			((Evergine.Framework.Graphics.Light)ent1cmp1).Color = new Evergine.Common.Graphics.Color(249, 240, 228, 0);
			// Temperature-based colouring is switched on here, and Temperature is set to 6500
			// further down.
			ent1cmp1.ColorByTemperature = true;
			((Evergine.Framework.Graphics.DirectionalLight)ent1cmp1).DebugMode = false;
			((Evergine.Framework.Graphics.DirectionalLight)ent1cmp1).GammaDistribution = 0.8f;
			// Illuminance and the base Intensity are both set to 3.
			ent1cmp1.Illuminance = 3f;
			((Evergine.Framework.Graphics.Light)ent1cmp1).Intensity = 3f;
			((Evergine.Framework.AttachableObject)ent1cmp1).IsEnabled = true;
			((Evergine.Framework.Graphics.Light)ent1cmp1).IsShadowEnabled = false;
			((Evergine.Framework.Graphics.Light)ent1cmp1).LinearColor = new Evergine.Common.Graphics.LinearColor(0.9453125f, 0.87479264f, 0.7790895f, 0f);
			((Evergine.Framework.Graphics.Light)ent1cmp1).ShadowBias = 0.005f;
			((Evergine.Framework.Graphics.DirectionalLight)ent1cmp1).ShadowDistance = 80f;
			((Evergine.Framework.Graphics.Light)ent1cmp1).ShadowOpacity = 1f;
			// This value sits alongside the explicit Color above; both are stored on the
			// component.
			ent1cmp1.Temperature = 6500f;
            entity.Components.Add(ent1cmp1);

// The sun component is added after the directional light on the same entity, with no settings
// beyond its id and enabled flag.
var ent1cmp2 = new Evergine.Framework.Graphics.SunComponent();
			((Evergine.Common.IdentifiableObject)ent1cmp2).Id = new System.Guid(new byte[] { 243, 112, 43, 111, 5, 165, 166, 73, 148, 84, 19, 11, 4, 212, 140, 211 });
			((Evergine.Framework.AttachableObject)ent1cmp2).IsEnabled = true;
            entity.Components.Add(ent1cmp2);

            // Every entity gets a children list, even when it is left empty, as here.
            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            // The entity id is assigned last, after its components and children; like all ids in
            // this file it is a fixed byte array, so every build produces the same id.
            entity.Id = new System.Guid(new byte[] { 62, 243, 125, 63, 185, 225, 30, 65, 150, 1, 54, 41, 117, 176, 200, 113 });
            return entity;
        }        
        /// <summary>
        /// Builds the "SkyAtmosphere" entity, tagged "Skybox". It has a unit sphere mesh, a
        /// material loaded from an asset, a renderer and an atmosphere controller. The material
        /// load records its id on the container passed in.
        /// </summary>
        private EntityItemModel Create_ins5(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "SkyAtmosphere";
            entity.Tag = "Skybox";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent2cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent2cmp0).Id = new System.Guid(new byte[] { 3, 25, 254, 52, 157, 3, 68, 73, 188, 50, 210, 34, 106, 215, 98, 103 });
			((Evergine.Framework.AttachableObject)ent2cmp0).IsEnabled = true;
			ent2cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent2cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent2cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent2cmp0);

// The material is attached to the mesh slot named "Default". If the id were empty, Material would
// stay unset and the sphere would render with whatever default the component uses.
var ent2cmp1 = new Evergine.Components.Graphics3D.MaterialComponent();
			((Evergine.Common.IdentifiableObject)ent2cmp1).Id = new System.Guid(new byte[] { 98, 205, 68, 187, 146, 77, 138, 65, 138, 66, 187, 194, 237, 43, 111, 7 });
			ent2cmp1.AsignedTo = "Default";
			((Evergine.Framework.AttachableObject)ent2cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Material r1;
			// The container passed in is the scene, so this material's id lands in the scene's
			// reference counter.
			if(TryLoadAsset<Evergine.Framework.Graphics.Material>(ins0, new System.Guid(new byte[] { 199, 192, 237, 129, 37, 16, 65, 66, 131, 218, 172, 237, 167, 73, 53, 215 }), out r1))
			{
				ent2cmp1.Material = r1;
			}
			// UseCopy false means the component is set to use the loaded material as is rather
			// than a copy.
			ent2cmp1.UseCopy = false;
            entity.Components.Add(ent2cmp1);

// A sphere of diameter 1, so radius 0.5, with tessellation 32 and no texture mirroring on either
// axis.
var ent2cmp2 = new Evergine.Components.Graphics3D.SphereMesh();
			((Evergine.Common.IdentifiableObject)ent2cmp2).Id = new System.Guid(new byte[] { 133, 114, 243, 62, 22, 240, 115, 65, 187, 240, 39, 142, 193, 98, 66, 36 });
			ent2cmp2.Diameter = 1f;
			((Evergine.Framework.AttachableObject)ent2cmp2).IsEnabled = true;
			ent2cmp2.Tessellation = 32;
			ent2cmp2.UMirror = false;
			ent2cmp2.VMirror = false;
            entity.Components.Add(ent2cmp2);

// Unlike the grid's renderer, this renderer has IsCullingEnabled false, so frustum culling is not
// applied to the sky sphere. RenderFlags is an enum value cast from 1.
var ent2cmp3 = new Evergine.Components.Graphics3D.MeshRenderer();
			((Evergine.Common.IdentifiableObject)ent2cmp3).Id = new System.Guid(new byte[] { 43, 116, 101, 22, 79, 69, 218, 76, 155, 155, 223, 102, 152, 52, 46, 93 });
			((Evergine.Framework.Graphics.Drawable)ent2cmp3).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent2cmp3).IsCullingEnabled = false;
			((Evergine.Framework.AttachableObject)ent2cmp3).IsEnabled = true;
			((Evergine.Framework.Graphics.Drawable)ent2cmp3).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent2cmp3).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)1;
            entity.Components.Add(ent2cmp3);

// Atmosphere parameters. The atmosphere radius of 6471 km and planet radius of 6371 km leave a 100
// km thick shell (6471 − 6371). ModifySunColor is on, and the update order is 0.5.
var ent2cmp4 = new Evergine.Components.Environment.AtmosphereController();
			((Evergine.Common.IdentifiableObject)ent2cmp4).Id = new System.Guid(new byte[] { 114, 125, 97, 24, 31, 8, 182, 79, 187, 172, 179, 223, 191, 23, 121, 36 });
			// If you change either radius, keep AtmosphereRadiusInKm above PlanetRadiusInKm, or
			// the shell thickness becomes zero or negative.
			ent2cmp4.AtmosphereRadiusInKm = 6471f;
			((Evergine.Framework.AttachableObject)ent2cmp4).IsEnabled = true;
			// Mie parameters: preferred scattering direction 0.758, scale height 1200 and
			// scattering coefficient 21.
			ent2cmp4.MiePreferredScatteringDirection = 0.758f;
			ent2cmp4.MieScaleHeight = 1200f;
			ent2cmp4.MieScatteringCoefficient = 21f;
			ent2cmp4.ModifySunColor = true;
			ent2cmp4.PlanetRadiusInKm = 6371f;
			// Rayleigh parameters: scale height 8000 and a per-channel scattering coefficient
			// whose three components grow from 5.5 through 13 to 22.4.
			ent2cmp4.RayleighScaleHeight = 8000f;
			ent2cmp4.RayleighScatteringCoefficient = new Evergine.Mathematics.Vector3(5.5f, 13f, 22.4f);
			// The sun disk is drawn with size 0.02 and a sun intensity of 22.
			ent2cmp4.SunDiskEnabled = true;
			ent2cmp4.SunDiskSize = 0.02f;
			ent2cmp4.SunIntensity = 22f;
			((Evergine.Framework.Behavior)ent2cmp4).UpdateOrder = 0.5f;
            entity.Components.Add(ent2cmp4);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 234, 79, 9, 106, 77, 232, 188, 76, 187, 110, 96, 204, 198, 11, 86, 147 });
            return entity;
        }        
        /// <summary>
        /// Builds the "Camera" entity, tagged "MainCamera". It has a transform, a Camera3D, a
        /// Camera3DBehavior and a disabled AdaptiveFarPlane behaviour. The frame buffer slot uses
        /// an empty id, so nothing is loaded or recorded for it.
        /// </summary>
        private EntityItemModel Create_ins12(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "Camera";
            entity.Tag = "MainCamera";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent3cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent3cmp0).Id = new System.Guid(new byte[] { 72, 161, 94, 201, 109, 179, 161, 75, 166, 50, 53, 69, 204, 238, 189, 120 });
			((Evergine.Framework.AttachableObject)ent3cmp0).IsEnabled = true;
			// The quaternion has x = −0.38268346 = −sin 22.5° and w = 0.9238795 = cos 22.5°, so it
			// is a −45° rotation about X. The y and z parts near 1e-9 are float residue and can be
			// read as zero.
			ent3cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(-0.38268346f, 4.8169924E-10f, 1.1629248E-09f, 0.9238795f);
			// The position is about (0, 10, 10), roughly 14.14 units from the origin (√200).
			// Together with the −45° pitch, this tilts the view down toward the origin.
			ent3cmp0.LocalPosition = new Evergine.Mathematics.Vector3(1.1106637E-05f, 10f, 10.000027f);
			ent3cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent3cmp0);

// Camera settings. FieldOfView 0.7853982 is π/4 radians, 45°. The near and far planes are 0.1 and
// 1000, a far-to-near ratio of 10,000. HDR and frustum culling are on, the clear flags are a raw
// value of 7 and the background is a near-black linear colour. Aperture, shutter speed, sensor
// size 36×24 and focal length 50 are stored with UsePhysicalParameters false.
var ent3cmp1 = new Evergine.Framework.Graphics.Camera3D();
			((Evergine.Common.IdentifiableObject)ent3cmp1).Id = new System.Guid(new byte[] { 192, 21, 106, 217, 10, 182, 232, 67, 182, 95, 149, 74, 233, 119, 167, 151 });
			((Evergine.Framework.Graphics.Camera)ent3cmp1).Aperture = 1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).AutoDepthBounds = false;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).AutoExposureEnabled = false;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).CameraOrder = 0f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).ClearDepth = 1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).ClearFlags = (Evergine.Common.Graphics.ClearFlags)7;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).ClearStencil = 0;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).Compensation = 0f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).DisplayTag = null;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).Exposure = 1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FarPlane = 1000f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FieldOfView = 0.7853982f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FieldOfViewAxis = (Evergine.Framework.Graphics.FieldOfViewAxis)0;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FocalDistance = 1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FocalLength = 50f;
			// The frame buffer id is Guid.Empty, so TryLoadAsset returns false and FrameBuffer is
			// never assigned. No reference is recorded on the scene.
			Evergine.Common.Graphics.FrameBuffer r1;
			if(TryLoadAsset<Evergine.Common.Graphics.FrameBuffer>(ins0, System.Guid.Empty, out r1))
			{
				((Evergine.Framework.Graphics.Camera)ent3cmp1).FrameBuffer = r1;
			}
			((Evergine.Framework.Graphics.Camera)ent3cmp1).FrustumCullingEnabled = true;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).HDREnabled = true;
			((Evergine.Framework.AttachableObject)ent3cmp1).IsEnabled = true;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).LayerMaskDefaultValue = true;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).LinearBackgroundColor = new Evergine.Common.Graphics.LinearColor(0.0019634159f, 0.0029323183f, 0.004559755f, 1f);
			((Evergine.Framework.Graphics.Camera)ent3cmp1).LogLuminanceRange = 12f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).MinLogLuminance = -10f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).NearPlane = 0.1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).OrthographicSize = 5f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).ProjectionType = (Evergine.Framework.Graphics.CameraProjectionType)0;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).Sensitivity = 100f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).SensorSize = new Evergine.Mathematics.Vector2(36f, 24f);
			((Evergine.Framework.Graphics.Camera)ent3cmp1).ShutterSpeed = 1.2f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).TAU = 1.1f;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).TagFilter = null;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).UseCustomClearDepth = false;
			((Evergine.Framework.Graphics.Camera)ent3cmp1).UsePhysicalParameters = false;
            entity.Components.Add(ent3cmp1);

// Navigation behaviour attached to the camera entity, with update order 1 where the other
// behaviours in this scene use 0.5.
var ent3cmp2 = new Typhoon.Features.Camera3d.Camera3DBehavior();
			((Evergine.Common.IdentifiableObject)ent3cmp2).Id = new System.Guid(new byte[] { 240, 248, 129, 171, 140, 232, 230, 67, 130, 60, 242, 191, 200, 98, 114, 250 });
			// Centering values: a margin of 0.3 and a time of 0.1.
			ent3cmp2.CenteringMargin = 0.3f;
			ent3cmp2.CenteringTime = 0.1f;
			// Zoom is allowed, since DisableZoom is false.
			ent3cmp2.DisableZoom = false;
			((Evergine.Framework.AttachableObject)ent3cmp2).IsEnabled = true;
			// 1.4922565 radians is about 85.5°.
			ent3cmp2.MaxPitch = 1.4922565f;
			// The speed multiplier is bounded between 0.1 and 20, a range of 200 to 1. Keep the
			// minimum below the maximum when editing.
			ent3cmp2.MaxSpeedMultiplier = 20f;
			ent3cmp2.MinSpeedMultiplier = 0.1f;
			ent3cmp2.RotationSpeed = 0.15f;
			// Speed 4, speed acceleration 0.5 and rotation speed 0.15 are the behaviour's base
			// motion values.
			ent3cmp2.Speed = 4f;
			ent3cmp2.SpeedAcceleration = 0.5f;
			// The ratio between move and orientation for touch input is 0.5.
			ent3cmp2.TouchMoveAndOrientationRatio = 0.5f;
			((Evergine.Framework.Behavior)ent3cmp2).UpdateOrder = 1f;
            entity.Components.Add(ent3cmp2);

// AdaptiveFarPlane is attached but disabled, so the fixed far plane of 1000 set above is what the
// camera starts with.
var ent3cmp3 = new Typhoon.Features.Camera3d.AdaptiveFarPlane();
			((Evergine.Common.IdentifiableObject)ent3cmp3).Id = new System.Guid(new byte[] { 165, 17, 179, 215, 240, 87, 167, 76, 172, 161, 92, 173, 130, 126, 140, 94 });
			((Evergine.Framework.AttachableObject)ent3cmp3).IsEnabled = false;
			((Evergine.Framework.Behavior)ent3cmp3).UpdateOrder = 0.5f;
            entity.Components.Add(ent3cmp3);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 242, 215, 241, 249, 156, 134, 197, 64, 178, 1, 242, 107, 124, 108, 233, 235 });
            return entity;
        }        
        /// <summary>
        /// Builds the "Manipulator" entity: an identity transform plus a GenericManipulator
        /// behaviour with update order 0.5. It loads no assets and has no children.
        /// </summary>
        private EntityItemModel Create_ins18(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "Manipulator";
            entity.Tag = "Manipulator";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent4cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent4cmp0).Id = new System.Guid(new byte[] { 86, 218, 48, 126, 105, 121, 121, 68, 169, 235, 16, 71, 157, 173, 117, 83 });
			((Evergine.Framework.AttachableObject)ent4cmp0).IsEnabled = true;
			ent4cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent4cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent4cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent4cmp0);

// The manipulator has no settings here beyond its id, enabled flag and update order.
var ent4cmp1 = new Typhoon.Features.Manipulation.GenericManipulator();
			((Evergine.Common.IdentifiableObject)ent4cmp1).Id = new System.Guid(new byte[] { 40, 175, 131, 18, 205, 137, 216, 67, 175, 81, 64, 21, 240, 110, 185, 201 });
			((Evergine.Framework.AttachableObject)ent4cmp1).IsEnabled = true;
			((Evergine.Framework.Behavior)ent4cmp1).UpdateOrder = 0.5f;
            entity.Components.Add(ent4cmp1);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 9, 74, 86, 128, 131, 140, 126, 70, 177, 223, 52, 253, 85, 187, 166, 150 });
            return entity;
        }        
        /// <summary>
        /// Builds the "BBoxDrawable" entity. The entity is enabled, but its single
        /// GenericBBoxDrawable starts disabled, so the drawable must be enabled before it renders.
        /// </summary>
        private EntityItemModel Create_ins21(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "BBoxDrawable";
            entity.Tag = "BBoxDrawable";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent6cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent6cmp0).Id = new System.Guid(new byte[] { 217, 49, 103, 188, 137, 203, 238, 66, 160, 123, 94, 203, 134, 25, 96, 99 });
			((Evergine.Framework.AttachableObject)ent6cmp0).IsEnabled = true;
			ent6cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent6cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent6cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent6cmp0);

// The component-level IsEnabled false is what keeps this drawable off at start, while the entity
// itself stays enabled.
var ent6cmp1 = new Typhoon.Features.Manipulation.GenericBBoxDrawable();
			((Evergine.Common.IdentifiableObject)ent6cmp1).Id = new System.Guid(new byte[] { 27, 127, 236, 246, 218, 185, 134, 74, 189, 115, 160, 41, 42, 199, 41, 99 });
			((Evergine.Framework.Graphics.Drawable)ent6cmp1).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent6cmp1).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent6cmp1).IsEnabled = false;
			((Evergine.Framework.Graphics.Drawable)ent6cmp1).OrderBias = 0;
			// RenderFlags is set through the derived type and cast from 1, the same raw value the
			// sky sphere's renderer uses.
			ent6cmp1.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)1;
            entity.Components.Add(ent6cmp1);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 182, 49, 61, 181, 90, 178, 146, 70, 171, 161, 26, 141, 120, 146, 216, 185 });
            return entity;
        }        
        /// <summary>
        /// Builds the "LimitBox" entity. The entity starts disabled even though its transform,
        /// gizmo behaviour, drawable and limit box component are all marked enabled.
        /// </summary>
        private EntityItemModel Create_ins24(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "LimitBox";
            entity.Tag = "LimitBox";
            entity.IsEnabled = false;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent7cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent7cmp0).Id = new System.Guid(new byte[] { 243, 140, 126, 250, 215, 172, 226, 74, 171, 53, 244, 160, 23, 143, 136, 139 });
			((Evergine.Framework.AttachableObject)ent7cmp0).IsEnabled = true;
			ent7cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent7cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent7cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent7cmp0);

// Gizmo behaviour with update order 0.5, matching the manipulator and the atmosphere controller.
var ent7cmp1 = new Typhoon.Features.LimitBox.GizmoBehavior();
			((Evergine.Common.IdentifiableObject)ent7cmp1).Id = new System.Guid(new byte[] { 205, 183, 58, 30, 232, 215, 23, 76, 137, 106, 79, 165, 170, 41, 143, 116 });
			((Evergine.Framework.AttachableObject)ent7cmp1).IsEnabled = true;
			((Evergine.Framework.Behavior)ent7cmp1).UpdateOrder = 0.5f;
            entity.Components.Add(ent7cmp1);

// The limit box drawable has culling on and RenderFlags cast from 1.
var ent7cmp2 = new Typhoon.Features.LimitBox.LimitBoxDrawable();
			((Evergine.Common.IdentifiableObject)ent7cmp2).Id = new System.Guid(new byte[] { 123, 8, 107, 117, 60, 160, 14, 66, 158, 142, 109, 91, 91, 133, 145, 42 });
			((Evergine.Framework.Graphics.Drawable)ent7cmp2).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent7cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent7cmp2).IsEnabled = true;
			((Evergine.Framework.Graphics.Drawable)ent7cmp2).OrderBias = 0;
			ent7cmp2.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)1;
            entity.Components.Add(ent7cmp2);

var ent7cmp3 = new Typhoon.Features.LimitBox.LimitBoxComponent();
			((Evergine.Common.IdentifiableObject)ent7cmp3).Id = new System.Guid(new byte[] { 162, 67, 58, 84, 207, 118, 153, 69, 155, 126, 135, 53, 3, 26, 185, 40 });
			((Evergine.Framework.AttachableObject)ent7cmp3).IsEnabled = true;
			// No target entity is assigned at creation; the limit box component starts unbound.
			ent7cmp3.TargetEntity = null;
            entity.Components.Add(ent7cmp3);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 136, 217, 199, 207, 1, 158, 206, 78, 163, 120, 236, 136, 213, 178, 229, 28 });
            return entity;
        }        
        /// <summary>
        /// Builds one "arc3d" child: a camera-aligned LineArcMesh drawn by a LineMeshRenderer3D on
        /// a loaded render layer. This builder and the next two are called only from the
        /// SphereLineMesh builder, and they differ in their ids, transform rotation and a tiny
        /// thickness difference.
        /// </summary>
        private EntityItemModel Create_ins39(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "arc3d";
            entity.Tag = null;
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

// The identity rotation here is the reference orientation; its two sibling arcs are this same ring
// turned 90° about X and about Y.
var ent14cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent14cmp0).Id = new System.Guid(new byte[] { 165, 165, 167, 220, 184, 54, 174, 67, 185, 65, 125, 88, 123, 20, 229, 208 });
			((Evergine.Framework.AttachableObject)ent14cmp0).IsEnabled = true;
			ent14cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent14cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent14cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent14cmp0);

// The line arc uses the colour (47, 54, 136, 200), radius (1, 1), tessellation 50 and thickness
// about 0.05. No diffuse texture or sampler is set.
var ent14cmp1 = new Evergine.Components.Primitives.LineArcMesh();
			((Evergine.Common.IdentifiableObject)ent14cmp1).Id = new System.Guid(new byte[] { 124, 254, 128, 133, 145, 209, 53, 76, 145, 75, 188, 31, 221, 60, 59, 132 });
			// 6.2831855 is 2π in single precision, so the arc spans a full turn and forms a closed
			// ring, split into 50 segments.
			ent14cmp1.Angle = 6.2831855f;
			((Evergine.Components.Primitives.LineArcMeshBase)ent14cmp1).Color = new Evergine.Common.Graphics.Color(47, 54, 136, 200);
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).DiffuseSampler = null;
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).DiffuseTexture = null;
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).IsCameraAligned = true;
			((Evergine.Framework.AttachableObject)ent14cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Model r1;
			// The mesh Model slot uses an empty id, so nothing is loaded or recorded for it.
			if(TryLoadAsset<Evergine.Framework.Graphics.Model>(ins0, System.Guid.Empty, out r1))
			{
				((Evergine.Components.Graphics3D.MeshComponent)ent14cmp1).Model = r1;
			}
			((Evergine.Components.Primitives.LineArcMeshBase)ent14cmp1).Radius = new Evergine.Mathematics.Vector2(1f, 1f);
			ent14cmp1.Tessellation = 50;
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).TexcoordOffset = new Evergine.Mathematics.Vector2(0f, 0f);
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).TextureTiling = new Evergine.Mathematics.Vector2(1f, 1f);
			((Evergine.Components.Primitives.LineArcMeshBase)ent14cmp1).Thickness = 0.050000805f;
			((Evergine.Components.Primitives.LineMeshBase)ent14cmp1).UseWorldSpace = false;
            entity.Components.Add(ent14cmp1);

// The renderer uses RenderFlags 0, where the CubeLineMesh renderer uses 1.
var ent14cmp2 = new Evergine.Components.Graphics3D.LineMeshRenderer3D();
			((Evergine.Common.IdentifiableObject)ent14cmp2).Id = new System.Guid(new byte[] { 201, 255, 194, 118, 14, 21, 191, 79, 162, 194, 241, 241, 176, 127, 102, 188 });
			((Evergine.Framework.Graphics.Drawable)ent14cmp2).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent14cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent14cmp2).IsEnabled = true;
			Evergine.Common.Graphics.RenderLayerDescription r2;
			// All four line renderers in this file (three arcs and the cube) load a render layer
			// through identical byte arrays. Each call records that same id on the container once
			// more.
			if(TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 97, 149, 181, 13, 245, 179, 79, 68, 181, 222, 230, 46, 58, 91, 66, 191 }), out r2))
			{
				ent14cmp2.Layer = r2;
			}
			((Evergine.Framework.Graphics.Drawable)ent14cmp2).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent14cmp2).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent14cmp2);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 24, 57, 125, 78, 26, 235, 128, 66, 154, 94, 241, 14, 147, 161, 22, 156 });
            return entity;
        }        
        /// <summary>
        /// Second "arc3d" ring. It is the same as the first except for its ids, a thickness of
        /// 0.049999986 instead of 0.050000805, and its rotation.
        /// </summary>
        private EntityItemModel Create_ins45(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "arc3d";
            entity.Tag = null;
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent15cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent15cmp0).Id = new System.Guid(new byte[] { 32, 47, 139, 132, 205, 217, 231, 69, 155, 96, 84, 147, 198, 56, 86, 184 });
			((Evergine.Framework.AttachableObject)ent15cmp0).IsEnabled = true;
			// 0.70710677 is sin 45° and cos 45°, so this quaternion is a 90° rotation about X.
			ent15cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0.70710677f, 0f, 0f, 0.70710677f);
			ent15cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent15cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent15cmp0);

var ent15cmp1 = new Evergine.Components.Primitives.LineArcMesh();
			((Evergine.Common.IdentifiableObject)ent15cmp1).Id = new System.Guid(new byte[] { 74, 67, 167, 97, 150, 198, 138, 73, 168, 235, 83, 2, 161, 128, 119, 173 });
			// A full-turn angle again (2π), so this ring is also closed.
			ent15cmp1.Angle = 6.2831855f;
			((Evergine.Components.Primitives.LineArcMeshBase)ent15cmp1).Color = new Evergine.Common.Graphics.Color(47, 54, 136, 200);
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).DiffuseSampler = null;
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).DiffuseTexture = null;
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).IsCameraAligned = true;
			((Evergine.Framework.AttachableObject)ent15cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Model r1;
			// The Model id is empty again, so no model is loaded and no reference is added.
			if(TryLoadAsset<Evergine.Framework.Graphics.Model>(ins0, System.Guid.Empty, out r1))
			{
				((Evergine.Components.Graphics3D.MeshComponent)ent15cmp1).Model = r1;
			}
			((Evergine.Components.Primitives.LineArcMeshBase)ent15cmp1).Radius = new Evergine.Mathematics.Vector2(1f, 1f);
			ent15cmp1.Tessellation = 50;
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).TexcoordOffset = new Evergine.Mathematics.Vector2(0f, 0f);
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).TextureTiling = new Evergine.Mathematics.Vector2(1f, 1f);
			((Evergine.Components.Primitives.LineArcMeshBase)ent15cmp1).Thickness = 0.049999986f;
			((Evergine.Components.Primitives.LineMeshBase)ent15cmp1).UseWorldSpace = false;
            entity.Components.Add(ent15cmp1);

var ent15cmp2 = new Evergine.Components.Graphics3D.LineMeshRenderer3D();
			((Evergine.Common.IdentifiableObject)ent15cmp2).Id = new System.Guid(new byte[] { 150, 42, 147, 65, 10, 219, 158, 64, 175, 34, 219, 198, 229, 111, 98, 73 });
			((Evergine.Framework.Graphics.Drawable)ent15cmp2).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent15cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent15cmp2).IsEnabled = true;
			Evergine.Common.Graphics.RenderLayerDescription r2;
			// Same render layer id as the first arc; a second reference entry is recorded for it.
			if(TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 97, 149, 181, 13, 245, 179, 79, 68, 181, 222, 230, 46, 58, 91, 66, 191 }), out r2))
			{
				ent15cmp2.Layer = r2;
			}
			((Evergine.Framework.Graphics.Drawable)ent15cmp2).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent15cmp2).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent15cmp2);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 18, 221, 249, 207, 51, 107, 30, 71, 132, 238, 229, 238, 202, 108, 220, 51 });
            return entity;
        }        
        /// <summary>
        /// Third "arc3d" ring, matching the second except for its ids and its rotation about Y.
        /// </summary>
        private EntityItemModel Create_ins51(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "arc3d";
            entity.Tag = null;
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent16cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent16cmp0).Id = new System.Guid(new byte[] { 243, 233, 190, 251, 121, 128, 171, 69, 178, 255, 56, 197, 33, 45, 136, 247 });
			((Evergine.Framework.AttachableObject)ent16cmp0).IsEnabled = true;
			// y = 0.70710677 and w = 0.70710677 give a 90° rotation about Y. The −1.5e-10 x and z
			// parts are float residue.
			ent16cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(-1.5434638E-10f, 0.70710677f, -1.5434638E-10f, 0.70710677f);
			ent16cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent16cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent16cmp0);

var ent16cmp1 = new Evergine.Components.Primitives.LineArcMesh();
			((Evergine.Common.IdentifiableObject)ent16cmp1).Id = new System.Guid(new byte[] { 161, 255, 127, 49, 9, 91, 65, 64, 147, 90, 35, 130, 46, 89, 71, 241 });
			// A full-turn angle as in the other two rings.
			ent16cmp1.Angle = 6.2831855f;
			((Evergine.Components.Primitives.LineArcMeshBase)ent16cmp1).Color = new Evergine.Common.Graphics.Color(47, 54, 136, 200);
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).DiffuseSampler = null;
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).DiffuseTexture = null;
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).IsCameraAligned = true;
			((Evergine.Framework.AttachableObject)ent16cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Model r1;
			// The empty Model id means TryLoadAsset returns false, and the Model property is never
			// set.
			if(TryLoadAsset<Evergine.Framework.Graphics.Model>(ins0, System.Guid.Empty, out r1))
			{
				((Evergine.Components.Graphics3D.MeshComponent)ent16cmp1).Model = r1;
			}
			((Evergine.Components.Primitives.LineArcMeshBase)ent16cmp1).Radius = new Evergine.Mathematics.Vector2(1f, 1f);
			ent16cmp1.Tessellation = 50;
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).TexcoordOffset = new Evergine.Mathematics.Vector2(0f, 0f);
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).TextureTiling = new Evergine.Mathematics.Vector2(1f, 1f);
			((Evergine.Components.Primitives.LineArcMeshBase)ent16cmp1).Thickness = 0.049999986f;
			((Evergine.Components.Primitives.LineMeshBase)ent16cmp1).UseWorldSpace = false;
            entity.Components.Add(ent16cmp1);

var ent16cmp2 = new Evergine.Components.Graphics3D.LineMeshRenderer3D();
			((Evergine.Common.IdentifiableObject)ent16cmp2).Id = new System.Guid(new byte[] { 133, 32, 7, 117, 241, 28, 132, 68, 139, 209, 89, 23, 33, 23, 191, 131 });
			((Evergine.Framework.Graphics.Drawable)ent16cmp2).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent16cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent16cmp2).IsEnabled = true;
			Evergine.Common.Graphics.RenderLayerDescription r2;
			// Third load of the shared render layer id for the sphere's arcs.
			if(TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 97, 149, 181, 13, 245, 179, 79, 68, 181, 222, 230, 46, 58, 91, 66, 191 }), out r2))
			{
				ent16cmp2.Layer = r2;
			}
			((Evergine.Framework.Graphics.Drawable)ent16cmp2).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent16cmp2).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent16cmp2);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 76, 102, 200, 193, 220, 52, 5, 70, 133, 64, 145, 96, 252, 129, 167, 156 });
            return entity;
        }        
        /// <summary>
        /// Builds the "SphereLineMesh" entity, which starts disabled. It has only a transform and
        /// groups the three arc rings as children, each with a different orientation: identity, 90°
        /// about X and 90° about Y.
        /// </summary>
        private EntityItemModel Create_ins37(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "SphereLineMesh";
            entity.Tag = "SphereLineMesh";
            entity.IsEnabled = false;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent13cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent13cmp0).Id = new System.Guid(new byte[] { 69, 221, 104, 33, 246, 22, 3, 64, 166, 143, 141, 142, 31, 8, 15, 241 });
			((Evergine.Framework.AttachableObject)ent13cmp0).IsEnabled = true;
			ent13cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent13cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent13cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent13cmp0);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }
            // Children are built and added in a fixed order. They receive the same reference
            // container, so their render layer loads are recorded on the scene too.
            var ins39 = this.Create_ins39(ins0);
            entity.Children.Add(ins39);
            var ins45 = this.Create_ins45(ins0);
            entity.Children.Add(ins45);
            var ins51 = this.Create_ins51(ins0);
            entity.Children.Add(ins51);

            entity.Id = new System.Guid(new byte[] { 173, 236, 74, 81, 234, 13, 71, 70, 153, 67, 197, 95, 80, 6, 153, 105 });
            return entity;
        }        
        /// <summary>
        /// Builds the "CubeLineMesh" entity, which starts disabled. It has a camera-aligned
        /// LineCubeMesh of size 1 in the same colour and about the same thickness as the sphere
        /// rings, drawn on the same render layer.
        /// </summary>
        private EntityItemModel Create_ins57(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "CubeLineMesh";
            entity.Tag = "CubeLineMesh";
            entity.IsEnabled = false;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent17cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent17cmp0).Id = new System.Guid(new byte[] { 203, 76, 1, 109, 53, 210, 202, 67, 140, 4, 18, 204, 241, 93, 8, 78 });
			((Evergine.Framework.AttachableObject)ent17cmp0).IsEnabled = true;
			ent17cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent17cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent17cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent17cmp0);

// The cube's Color and Thickness are set directly on the LineCubeMesh type, not through
// LineArcMeshBase as on the arcs.
var ent17cmp1 = new Evergine.Components.Primitives.LineCubeMesh();
			((Evergine.Common.IdentifiableObject)ent17cmp1).Id = new System.Guid(new byte[] { 164, 29, 221, 162, 83, 180, 57, 66, 162, 120, 87, 162, 168, 158, 77, 205 });
			ent17cmp1.Color = new Evergine.Common.Graphics.Color(47, 54, 136, 200);
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).DiffuseSampler = null;
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).DiffuseTexture = null;
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).IsCameraAligned = true;
			((Evergine.Framework.AttachableObject)ent17cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Model r1;
			// The Model id is empty, so the cube's mesh model is left unset and no reference is
			// added.
			if(TryLoadAsset<Evergine.Framework.Graphics.Model>(ins0, System.Guid.Empty, out r1))
			{
				((Evergine.Components.Graphics3D.MeshComponent)ent17cmp1).Model = r1;
			}
			// The origin (0.5, 0.5, 0.5) is half of the size (1, 1, 1) on every axis. If you
			// change Size, scale Origin with it to keep the same relative pivot.
			ent17cmp1.Origin = new Evergine.Mathematics.Vector3(0.5f, 0.5f, 0.5f);
			ent17cmp1.Size = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).TexcoordOffset = new Evergine.Mathematics.Vector2(0f, 0f);
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).TextureTiling = new Evergine.Mathematics.Vector2(1f, 1f);
			ent17cmp1.Thickness = 0.049999986f;
			((Evergine.Components.Primitives.LineMeshBase)ent17cmp1).UseWorldSpace = false;
            entity.Components.Add(ent17cmp1);

var ent17cmp2 = new Evergine.Components.Graphics3D.LineMeshRenderer3D();
			((Evergine.Common.IdentifiableObject)ent17cmp2).Id = new System.Guid(new byte[] { 174, 66, 221, 12, 147, 183, 77, 73, 180, 137, 221, 22, 86, 225, 175, 156 });
			((Evergine.Framework.Graphics.Drawable)ent17cmp2).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent17cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent17cmp2).IsEnabled = true;
			Evergine.Common.Graphics.RenderLayerDescription r2;
			// Fourth load of the shared render layer id, the same one the three arcs use.
			if(TryLoadAsset<Evergine.Common.Graphics.RenderLayerDescription>(ins0, new System.Guid(new byte[] { 97, 149, 181, 13, 245, 179, 79, 68, 181, 222, 230, 46, 58, 91, 66, 191 }), out r2))
			{
				ent17cmp2.Layer = r2;
			}
			((Evergine.Framework.Graphics.Drawable)ent17cmp2).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent17cmp2).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)1;
            entity.Components.Add(ent17cmp2);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 12, 84, 228, 155, 46, 68, 72, 77, 177, 68, 94, 184, 101, 192, 220, 98 });
            return entity;
        }        
        /// <summary>
        /// Builds the "Selector" entity. It carries a disabled raycast solver, the selection
        /// system, linear, area and volume measurement drawables with measuring off, and a bottom
        /// bar behaviour. The disabled sphere and cube line meshes hang under it as children.
        /// Nothing here loads an asset directly; the children's render layers are loaded through
        /// the same container.
        /// </summary>
        private EntityItemModel Create_ins29(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "Selector";
            entity.Tag = "Selector";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent8cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent8cmp0).Id = new System.Guid(new byte[] { 29, 128, 88, 60, 14, 94, 129, 75, 186, 112, 247, 213, 76, 196, 111, 75 });
			((Evergine.Framework.AttachableObject)ent8cmp0).IsEnabled = true;
			ent8cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent8cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent8cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent8cmp0);

// The raycast solver is attached with its component disabled, although RaycastOnMousePosition is
// already set to true.
var ent8cmp1 = new Typhoon.Features.PointSelection.RaycastSolver();
			((Evergine.Common.IdentifiableObject)ent8cmp1).Id = new System.Guid(new byte[] { 219, 154, 109, 35, 234, 241, 179, 72, 188, 72, 84, 20, 235, 151, 80, 72 });
			((Evergine.Framework.Graphics.Drawable)ent8cmp1).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent8cmp1).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent8cmp1).IsEnabled = false;
			((Evergine.Framework.Graphics.Drawable)ent8cmp1).OrderBias = 0;
			ent8cmp1.RaycastOnMousePosition = true;
			ent8cmp1.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent8cmp1);

// The selection system starts with both cursor pixels at (0, 0), no deleted points and a radius of
// 1.
var ent8cmp2 = new Typhoon.Features.PointSelection.SelectionSystem();
			((Evergine.Common.IdentifiableObject)ent8cmp2).Id = new System.Guid(new byte[] { 232, 197, 177, 211, 70, 239, 161, 78, 142, 58, 31, 191, 245, 177, 63, 64 });
			ent8cmp2.CurrentCursorPixel = new Evergine.Mathematics.Point(0, 0);
			((Evergine.Framework.Graphics.Drawable)ent8cmp2).DebugBoundingbox = true;
			ent8cmp2.InitialCursorPixel = new Evergine.Mathematics.Point(0, 0);
			((Evergine.Framework.Graphics.Drawable)ent8cmp2).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent8cmp2).IsEnabled = true;
			// The deleted-point count starts at zero for every newly built scene.
			ent8cmp2.NumDeletedPoints = 0;
			((Evergine.Framework.Graphics.Drawable)ent8cmp2).OrderBias = 0;
			ent8cmp2.Radius = 1f;
			ent8cmp2.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent8cmp2);

// Each of the three measurement drawables is enabled as a component but has IsMeasuringEnabled
// false, so measuring must be switched on before it is used.
var ent8cmp3 = new Typhoon.Features.Measurement.LinearMeasureDrawable();
			((Evergine.Common.IdentifiableObject)ent8cmp3).Id = new System.Guid(new byte[] { 148, 5, 95, 142, 194, 143, 111, 73, 161, 234, 155, 21, 62, 135, 34, 0 });
			((Evergine.Framework.Graphics.Drawable)ent8cmp3).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent8cmp3).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent8cmp3).IsEnabled = true;
			ent8cmp3.IsMeasuringEnabled = false;
			((Evergine.Framework.Graphics.Drawable)ent8cmp3).OrderBias = 0;
			ent8cmp3.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent8cmp3);

// Bottom bar behaviour with no delete request pending and update order 0.5.
var ent8cmp4 = new Typhoon.Features.UI.BottomBarBehaviour();
			((Evergine.Common.IdentifiableObject)ent8cmp4).Id = new System.Guid(new byte[] { 208, 76, 40, 39, 215, 173, 27, 75, 187, 181, 64, 50, 186, 136, 35, 156 });
			ent8cmp4.IsDeleteRequested = false;
			((Evergine.Framework.AttachableObject)ent8cmp4).IsEnabled = true;
			((Evergine.Framework.Behavior)ent8cmp4).UpdateOrder = 0.5f;
            entity.Components.Add(ent8cmp4);

// Area measurement starts with measuring off, like the linear one.
var ent8cmp5 = new Typhoon.Features.Measurement.AreaMeasurementDrawable();
			((Evergine.Common.IdentifiableObject)ent8cmp5).Id = new System.Guid(new byte[] { 117, 5, 255, 147, 73, 71, 248, 74, 169, 90, 195, 138, 0, 164, 68, 81 });
			((Evergine.Framework.Graphics.Drawable)ent8cmp5).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent8cmp5).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent8cmp5).IsEnabled = true;
			ent8cmp5.IsMeasuringEnabled = false;
			((Evergine.Framework.Graphics.Drawable)ent8cmp5).OrderBias = 0;
			ent8cmp5.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent8cmp5);

// Volume measurement also starts with measuring off.
var ent8cmp6 = new Typhoon.Features.Measurement.VolumeMeasurementDrawable();
			((Evergine.Common.IdentifiableObject)ent8cmp6).Id = new System.Guid(new byte[] { 36, 196, 13, 128, 180, 166, 244, 77, 128, 111, 42, 81, 232, 214, 14, 6 });
			((Evergine.Framework.Graphics.Drawable)ent8cmp6).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent8cmp6).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent8cmp6).IsEnabled = true;
			ent8cmp6.IsMeasuringEnabled = false;
			((Evergine.Framework.Graphics.Drawable)ent8cmp6).OrderBias = 0;
			ent8cmp6.RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent8cmp6);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }
            // The sphere line mesh is added before the cube line mesh; each builds its own subtree
            // with the same container.
            var ins37 = this.Create_ins37(ins0);
            entity.Children.Add(ins37);
            var ins57 = this.Create_ins57(ins0);
            entity.Children.Add(ins57);

            entity.Id = new System.Guid(new byte[] { 131, 37, 61, 138, 121, 76, 38, 79, 143, 232, 71, 179, 70, 173, 28, 3 });
            return entity;
        }        
        /// <summary>
        /// Builds the "Grid" entity: a large plane mesh with a loaded material and a culled mesh
        /// renderer.
        /// </summary>
        private EntityItemModel Create_ins63(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "Grid";
            entity.Tag = "Grid";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent10cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent10cmp0).Id = new System.Guid(new byte[] { 139, 10, 168, 255, 241, 188, 17, 70, 170, 231, 233, 196, 128, 1, 187, 244 });
			((Evergine.Framework.AttachableObject)ent10cmp0).IsEnabled = true;
			ent10cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent10cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent10cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent10cmp0);

// The material is attached to the "Default" slot like the sky's material, but with a different
// asset id, so it adds its own reference on the scene.
var ent10cmp1 = new Evergine.Components.Graphics3D.MaterialComponent();
			((Evergine.Common.IdentifiableObject)ent10cmp1).Id = new System.Guid(new byte[] { 139, 122, 123, 149, 113, 19, 25, 68, 128, 168, 254, 31, 166, 88, 54, 84 });
			ent10cmp1.AsignedTo = "Default";
			((Evergine.Framework.AttachableObject)ent10cmp1).IsEnabled = true;
			Evergine.Framework.Graphics.Material r1;
			if(TryLoadAsset<Evergine.Framework.Graphics.Material>(ins0, new System.Guid(new byte[] { 13, 118, 138, 231, 222, 236, 181, 65, 152, 44, 24, 216, 250, 128, 72, 173 }), out r1))
			{
				ent10cmp1.Material = r1;
			}
			ent10cmp1.UseCopy = false;
            entity.Components.Add(ent10cmp1);

// The plane is 2000 by 2000 units with the texture tiled 400 times on each axis, so one tile
// covers 5 units (2000 / 400). Change Width or Height together with UTile or VTile to keep that
// tile size.
var ent10cmp2 = new Evergine.Components.Graphics3D.PlaneMesh();
			((Evergine.Common.IdentifiableObject)ent10cmp2).Id = new System.Guid(new byte[] { 189, 155, 50, 68, 251, 34, 14, 75, 175, 11, 22, 186, 252, 40, 36, 196 });
			ent10cmp2.Height = 2000f;
			((Evergine.Framework.AttachableObject)ent10cmp2).IsEnabled = true;
			// Origin (0.5, 0.5) sets the plane's pivot at the middle of its 2000-unit extent on
			// both axes.
			ent10cmp2.Origin = new Evergine.Mathematics.Vector2(0.5f, 0.5f);
			// PlaneNormal is an enum value cast from 1, and TwoSides false means a single side is
			// generated.
			ent10cmp2.PlaneNormal = (Evergine.Components.Graphics3D.PlaneMesh.NormalAxis)1;
			ent10cmp2.TwoSides = false;
			ent10cmp2.UMirror = false;
			ent10cmp2.UOffset = 0f;
			ent10cmp2.UTile = 400f;
			ent10cmp2.VMirror = false;
			ent10cmp2.VOffset = 0f;
			ent10cmp2.VTile = 400f;
			ent10cmp2.Width = 2000f;
            entity.Components.Add(ent10cmp2);

// This renderer keeps culling on and uses RenderFlags 0, unlike the sky sphere's renderer.
var ent10cmp3 = new Evergine.Components.Graphics3D.MeshRenderer();
			((Evergine.Common.IdentifiableObject)ent10cmp3).Id = new System.Guid(new byte[] { 253, 114, 111, 123, 66, 243, 239, 76, 176, 182, 119, 36, 82, 214, 196, 248 });
			((Evergine.Framework.Graphics.Drawable)ent10cmp3).DebugBoundingbox = true;
			((Evergine.Framework.Graphics.Drawable)ent10cmp3).IsCullingEnabled = true;
			((Evergine.Framework.AttachableObject)ent10cmp3).IsEnabled = true;
			((Evergine.Framework.Graphics.Drawable)ent10cmp3).OrderBias = 0;
			((Evergine.Framework.Graphics.Drawable3D)ent10cmp3).RenderFlags = (Evergine.Framework.Graphics.RenderFlags)0;
            entity.Components.Add(ent10cmp3);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            entity.Id = new System.Guid(new byte[] { 253, 44, 91, 122, 22, 132, 190, 71, 131, 152, 220, 141, 46, 133, 238, 184 });
            return entity;
        }        
        /// <summary>
        /// Builds the "Measures" entity: an identity transform and an empty child list, with no
        /// other components and no asset loads.
        /// </summary>
        private EntityItemModel Create_ins69(ReferenceContainerModel ins0)
        {
            var entity = new EntityItemModel();
            entity.Name = "Measures";
            entity.Tag = "Measures";
            entity.IsEnabled = true;
            entity.IsStatic = false;
            
            if (entity.Components == null)
            {
                entity.Components = new System.Collections.Generic.List<Evergine.Framework.Component>();
            }

var ent20cmp0 = new Evergine.Framework.Graphics.Transform3D();
			((Evergine.Common.IdentifiableObject)ent20cmp0).Id = new System.Guid(new byte[] { 30, 175, 67, 253, 182, 78, 241, 76, 145, 162, 172, 216, 150, 104, 100, 200 });
			((Evergine.Framework.AttachableObject)ent20cmp0).IsEnabled = true;
			ent20cmp0.LocalOrientation = new Evergine.Mathematics.Quaternion(0f, 0f, 0f, 1f);
			ent20cmp0.LocalPosition = new Evergine.Mathematics.Vector3(0f, 0f, 0f);
			ent20cmp0.LocalScale = new Evergine.Mathematics.Vector3(1f, 1f, 1f);
            entity.Components.Add(ent20cmp0);

            if (entity.Children == null)
            {
                entity.Children = new System.Collections.Generic.List<SceneItemModel>();
            }

            // The fixed id is set last, following the same pattern as every other entity builder.
            entity.Id = new System.Guid(new byte[] { 6, 239, 180, 178, 240, 99, 86, 74, 180, 188, 127, 114, 1, 33, 235, 26 });
            return entity;
        }        
    }
}
