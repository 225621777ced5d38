/*
 * Tracks the scene's point clouds, IFC models, Gaussian splats and segmentations by entity tag,
 * and saves or loads them as a YAML project. Tag-collection events subscribed on activation keep a
 * count per type and point SelectedEntity at the newest item. Saving stores the camera's world
 * transform and, per item, its world transform, visibility and a path relative to the project
 * folder, while copying or exporting the item's file into a per-type subfolder. Loading clears the
 * scene, restores the camera, opens each item through the IO service, then reapplies transforms
 * and visibility by position within each tag. CurrentProjectPath must be set before saving or
 * loading.
 */
using Typhoon.Features.IO;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Serialization;
using Typhoon.PlugIns;
using System;
using System.Collections.Generic;
using Evergine.Common.Serialization;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.GaussianSplatting;
using Evergine.Mathematics;

namespace Typhoon
{
    /// <summary>
    /// Scene manager whose bound fields are filled by the framework before OnActivated runs, so the
    /// tag collections it subscribes to exist by then.
    /// </summary>
    public class SceneEntitiesManager : SceneManager
    {
        #region Binding

        /// <summary>
        /// Opens item files during load and exports point clouds during save.
        /// </summary>
        [BindService(true)]
        private IOService ioService;

        /// <summary>
        /// Every lookup in this class goes through tag queries on this manager, keyed by the
        /// FileType name.
        /// </summary>
        [BindSceneManager(false, true)]
        private EntityManager entityManager;

        #endregion Binding

        #region Public properties
        /// <summary>
        /// Raised and lowered only by the tag-collection handlers, so it follows entities actually
        /// added to or removed from the scene.
        /// </summary>
        public uint GaussianSplatCount { get; private set; } = 0;
        public uint PointCloudCount { get; private set; } = 0;
        public uint IFCModelCount { get; private set; } = 0;
        public uint SegmentationCount { get; private set; } = 0;
        public bool IsThereAnyPointCloud => this.PointCloudCount != 0;
        public bool IsThereAnyGaussianSplat => this.GaussianSplatCount != 0;
        public bool IsThereAnyIFCModel => this.IFCModelCount != 0;
        public bool IsThereAnySegmentation => this.SegmentationCount != 0;
        public string CurrentProjectPath { get; set; } = null;
        /// <summary>
        /// Set by each Added handler to the entity just added, so after a load it holds the last
        /// item opened; ClearScene resets it.
        /// </summary>
        public Entity SelectedEntity = null;
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// The four getters are virtual queries by tag; DeserializeScene uses them to pair entities
        /// with saved entries, so their order decides which entity gets which transform.
        /// </summary>
        public virtual IEnumerable<Entity> GetGaussianSplatsEntities()
        {
            return this.entityManager.FindAllByTag(FileType.GaussianSplat.ToString());
        }

        public virtual IEnumerable<Entity> GetPointCloudEntities()
        {
            return this.entityManager.FindAllByTag(FileType.PointCloud.ToString());
        }

        public virtual IEnumerable<Entity> GetIFCModelsEntities()
        {
            return this.entityManager.FindAllByTag(FileType.IFCModel.ToString());
        }

        public virtual IEnumerable<Entity> GetSegmentationEntities()
        {
            return this.entityManager.FindAllByTag(FileType.Segmentation.ToString());
        }

        /// <summary>
        /// Expects SelectedEntity to be set. Tries a point cloud drawable, then a Gaussian splat
        /// mesh, then the first mesh in the entity or its children, and returns null when none of
        /// them is found.
        /// </summary>
        public BoundingBox? GetSelectedEntityBBox()
        {
            var boundingBox = this.SelectedEntity.FindComponent<PointCloudDrawable>(true)?.BoundingBox;
            boundingBox ??= this.SelectedEntity.FindComponent<GSplatMesh>(true)?.BoundingBox;
            boundingBox ??= this.SelectedEntity.FindComponentInChildren<MeshComponent>(true, null, true, true)?.BoundingBox;
            return boundingBox;
        }

        /// <summary>
        /// Removes every entity of the four tagged types; the Removed handlers lower the counts as
        /// each one goes.
        /// </summary>
        public void ClearScene()
        {
            this.SelectedEntity = null;

            foreach (var entity in this.entityManager.FindAllByTag(FileType.PointCloud.ToString()))
            {
                this.entityManager.Remove(entity);
            }

            foreach (var entity in this.entityManager.FindAllByTag("IFCModel"))
            {
                this.entityManager.Remove(entity);
            }

            foreach (var entity in this.entityManager.FindAllByTag(FileType.GaussianSplat.ToString()))
            {
                this.entityManager.Remove(entity);
            }

            foreach (var entity in this.entityManager.FindAllByTag(FileType.Segmentation.ToString()))
            {
                this.entityManager.Remove(entity);
            }
        }

        /// <summary>
        /// Requires an entity named Camera with a Transform3D, and CurrentProjectPath pointing to a
        /// file whose folder receives the item subfolders.
        /// </summary>
        public void SerializeScene(System.IO.Stream stream)
        {
            var scene = new TyphoonScene();

            scene.Camera.Transform = this.entityManager.Find("Camera").FindComponent<Transform3D>(true).WorldTransform;

            // Each helper replaces its list on the scene and may write files beside the project,
            // so the YAML is produced only after all item files are in place.
            AddPointCloudsToScene(ref scene);
            AddIFCModelsToScene(ref scene);
            AddGaussianSplatsToScene(ref scene);
            AddSegmentationsToScene(ref scene);

            var serializer = SerializerYaml.GetSerializer(typeof(TyphoonScene));
            serializer.Serialize(stream, scene);
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first awaited open and the caller
        /// cannot await the whole load.
        /// </summary>
        public async void DeserializeScene(System.IO.Stream stream)
        {
            // The scene is cleared first so the positional matching below sees only entities
            // loaded from this project.
            this.ClearScene();

            var serializer = SerializerYaml.GetSerializer(typeof(TyphoonScene));
            var scene = serializer.Deserialize(stream, typeof(TyphoonScene));

            // The saved camera transform is applied before any item is opened.
            this.entityManager.Find("Camera").FindComponent<Transform3D>(true).WorldTransform = (scene as TyphoonScene).Camera.Transform;

            foreach (var pointCloudData in (scene as TyphoonScene).PointClouds)
            {
                // Paths resolving outside the project folder yield null and the item is skipped.
                string itemPath = this.ResolveProjectItemPath(pointCloudData.Path);
                if (itemPath == null)
                {
                    continue;
                }

                // Items are opened one at a time, awaited in turn, in the order point clouds, IFC
                // models, splats, segmentations.
                await this.ioService.OpenAsync(itemPath);
            }

            foreach (var ifcModelData in (scene as TyphoonScene).IFCModels)
            {
                string itemPath = this.ResolveProjectItemPath(ifcModelData.Path);
                if (itemPath == null)
                {
                    continue;
                }

                await this.ioService.OpenAsync(itemPath);
            }

            foreach (var gaussianSplatData in (scene as TyphoonScene).GaussianSplats)
            {
                string itemPath = this.ResolveProjectItemPath(gaussianSplatData.Path);
                if (itemPath == null)
                {
                    continue;
                }

                await this.ioService.OpenAsync(itemPath);
            }

            foreach (var segmentationData in (scene as TyphoonScene).SegmentationObjects)
            {
                string itemPath = this.ResolveProjectItemPath(segmentationData.Path);
                if (itemPath == null)
                {
                    continue;
                }

                await this.ioService.OpenAsync(itemPath);
            }

            // Entity i in each tag receives saved entry i, so this relies on the tag query
            // returning entities in the order they were opened.
            int i = 0;
            foreach (var gaussianSplatEntity in this.GetGaussianSplatsEntities())
            {
                gaussianSplatEntity.FindComponent<Transform3D>(true).WorldTransform = (scene as TyphoonScene).GaussianSplats[i].Transform;
                gaussianSplatEntity.IsEnabled = (scene as TyphoonScene).GaussianSplats[i].Visible;
                i++;
            }

            i = 0;
            foreach (var pointCloudEntity in this.GetPointCloudEntities())
            {
                pointCloudEntity.FindComponent<Transform3D>(true).WorldTransform = (scene as TyphoonScene).PointClouds[i].Transform;
                pointCloudEntity.IsEnabled = (scene as TyphoonScene).PointClouds[i].Visible;
                i++;
            }

            i = 0;
            foreach (var ifcEntity in this.GetIFCModelsEntities())
            {
                ifcEntity.FindComponent<Transform3D>(true).WorldTransform = (scene as TyphoonScene).IFCModels[i].Transform;
                ifcEntity.IsEnabled = (scene as TyphoonScene).IFCModels[i].Visible;
                i++;
            }

            i = 0;
            foreach (var segmentationEntity in this.GetSegmentationEntities())
            {
                segmentationEntity.FindComponent<Transform3D>(true).WorldTransform = (scene as TyphoonScene).SegmentationObjects[i].Transform;
                segmentationEntity.IsEnabled = (scene as TyphoonScene).SegmentationObjects[i].Visible;
                i++;
            }
        }

        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Resolves a saved relative path against the project folder and returns the absolute path,
        /// or null when it leaves that folder. With project C:\p\scene.yaml, PointClouds\a.pcd
        /// gives C:\p\PointClouds\a.pcd, while ..\a.pcd gives a relative path of ..\a.pcd and is
        /// refused.
        /// </summary>
        private string ResolveProjectItemPath(string itemPath)
        {
            string projectDir = System.IO.Path.GetDirectoryName(this.CurrentProjectPath);
            // With no project folder, GetDirectoryName gives null or empty and the current
            // directory is used as the base.
            string baseDir = System.IO.Path.GetFullPath(string.IsNullOrEmpty(projectDir) ? "." : projectDir);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, itemPath));
            // A target on another drive comes back rooted from GetRelativePath, which the rooted
            // check below refuses.
            string relative = System.IO.Path.GetRelativePath(baseDir, fullPath);
            if (relative == ".." ||
                relative.StartsWith(".." + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
                System.IO.Path.IsPathRooted(relative))
            {
                return null;
            }

            return fullPath;
        }

        /// <summary>
        /// Runs on activation; without these subscriptions the counts and SelectedEntity would
        /// never change.
        /// </summary>
        protected override void OnActivated()
        {
            // Get the Entity Tag collections
            var gaussianEntities = this.entityManager.GetEntityTagCollection(FileType.GaussianSplat.ToString());
            // Subscribe to the entity collection events
            gaussianEntities.OnEntityAdded += this.OnGaussianAdded;
            gaussianEntities.OnEntityRemoved += this.OnGaussianRemoved;

            // Get the Entity Tag collections
            var pclEntities = this.entityManager.GetEntityTagCollection(FileType.PointCloud.ToString());
            // Subscribe to the entity collection events
            pclEntities.OnEntityAdded += this.OnPointCloudAdded;
            pclEntities.OnEntityRemoved += this.OnPointCloudRemoved;

            // Get the Entity Tag collections
            var ifcEntities = this.entityManager.GetEntityTagCollection(FileType.IFCModel.ToString());
            // Subscribe to the entity collection events
            ifcEntities.OnEntityAdded += this.OnIFCModelAdded;
            ifcEntities.OnEntityRemoved += this.OnIFCModelRemoved;

            // Get the Entity Tag collections
            var segmentationEntities = this.entityManager.GetEntityTagCollection(FileType.Segmentation.ToString());
            // Subscribe to the entity collection events
            segmentationEntities.OnEntityAdded += this.OnSegmentationAdded;
            segmentationEntities.OnEntityRemoved += this.OnSegmentationRemoved;
        }

        /// <summary>
        /// The eight handlers pair up per type: Added raises the count and selects the entity,
        /// Removed only lowers the count.
        /// </summary>
        private void OnGaussianAdded(object sender, Entity e)
        {
            this.GaussianSplatCount++;
            this.SelectedEntity = e;
        }

        private void OnGaussianRemoved(object sender, Entity e)
        {
            this.GaussianSplatCount--;
        }

        private void OnPointCloudAdded(object sender, Entity e)
        {
            this.PointCloudCount++;
            this.SelectedEntity = e;
        }

        private void OnPointCloudRemoved(object sender, Entity e)
        {
            this.PointCloudCount--;
        }

        private void OnIFCModelAdded(object sender, Entity e)
        {
            this.IFCModelCount++;
            this.SelectedEntity = e;
        }

        private void OnIFCModelRemoved(object sender, Entity e)
        {
            this.IFCModelCount--;
        }

        private void OnSegmentationAdded(object sender, Entity e)
        {
            this.SegmentationCount++;
            this.SelectedEntity = e;
        }

        private void OnSegmentationRemoved(object sender, Entity e)
        {
            this.SegmentationCount--;
        }

        /// <summary>
        /// Only loaded clouds are written. Each one is exported as binary PCD under PointClouds,
        /// named after its source file with the extension changed, and numbered when an earlier
        /// cloud took that name. It is exported again when the cloud was modified or the target
        /// file is missing.
        /// </summary>
        private void AddPointCloudsToScene(ref TyphoonScene scene)
        {
            // Get the pointcloud entities
            IEnumerable<Entity> pointCloudEntities = this.entityManager.FindAllByTag(FileType.PointCloud.ToString());

            // The list is rebuilt on every save, so numbered names depend only on clouds already
            // handled in this pass.
            scene.PointClouds = [];

            // Process each pointcloud entity
            foreach (var entity in pointCloudEntities)
            {
                Transform3D transform3D = entity.FindComponent<Transform3D>(true);
                PointCloudDrawable pointCloudDrawable = entity.FindComponent<PointCloudDrawable>(true);

                // A cloud still loading has nothing to export, so it is left out of the project.
                if (!pointCloudDrawable.IsPointCloudLoaded)
                {
                    continue;
                }

                // Clouds from different folders can share a base name: a later one takes a numbered
                // name, so each cloud is exported to and reopened from its own file.
                string name = System.IO.Path.GetFileNameWithoutExtension(pointCloudDrawable.PointCloudFileInfo.FileName);
                string relativePath = System.IO.Path.Combine("PointClouds", name + ".pcd");
                // Names are compared ignoring case. For three clouds all named scan, the first
                // takes scan.pcd, the second finds scan.pcd taken and moves to scan_1.pcd, and the
                // third moves past both to scan_2.pcd.
                for (int n = 1; scene.PointClouds.Exists(p => string.Equals(p.Path, relativePath, StringComparison.OrdinalIgnoreCase)); n++)
                {
                    relativePath = System.IO.Path.Combine("PointClouds", $"{name}_{n}.pcd");
                }

                scene.PointClouds.Add(new BaseData
                {
                    Transform = transform3D.WorldTransform,
                    Path = relativePath,
                    Visible = entity.IsEnabled
                });

                // The folder is created on first use, so saving with no point clouds creates no
                // PointClouds folder.
                string dirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.CurrentProjectPath), "PointClouds");
                if (!System.IO.Directory.Exists(dirPath))
                {
                    _ = System.IO.Directory.CreateDirectory(dirPath);
                }

                // Builds the absolute path from the entry just added, so the export goes to the
                // same name the YAML records.
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.CurrentProjectPath), scene.PointClouds[scene.PointClouds.Count - 1].Path);
                // An unchanged cloud whose file is already present is not written again, which
                // keeps repeated saves cheap.
                if (!System.IO.File.Exists(path) || pointCloudDrawable.ModifiedCloud)
                {
                    this.ioService.ExportPointCloud(pointCloudDrawable, path, PointCloudExportFileType.PCD);
                }
            }
        }

        /// <summary>
        /// Only models with a source path are saved; each is stored as IFCModels plus the source
        /// file name.
        /// </summary>
        private void AddIFCModelsToScene(ref TyphoonScene scene)
        {
            // Get the IFCModel entities
            IEnumerable<Entity> ifcModelsEntities = this.entityManager.FindAllByTag(FileType.IFCModel.ToString());

            scene.IFCModels = [];

            // Process each IFC entity
            foreach (var entity in ifcModelsEntities)
            {
                Transform3D transform3D = entity.FindComponent<Transform3D>(true);
                SceneItemFileInfo ifcFileInfo = entity.FindComponent<SceneItemFileInfo>(true);

                if (ifcFileInfo.FilePath != null)
                {
                    scene.IFCModels.Add(new BaseData
                    {
                        Transform = transform3D.WorldTransform,
                        Path = System.IO.Path.Combine("IFCModels", System.IO.Path.GetFileName(ifcFileInfo.FilePath)),
                        Visible = entity.IsEnabled
                    });

                    string dirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.CurrentProjectPath), "IFCModels");
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        _ = System.IO.Directory.CreateDirectory(dirPath);
                    }

                    string targetPath = System.IO.Path.Combine(dirPath, System.IO.Path.GetFileName(ifcFileInfo.FilePath));
                    // The copy happens only when no file of that name exists yet, so an existing
                    // file in IFCModels is left as it is.
                    if (!System.IO.File.Exists(targetPath))
                    {
                        System.IO.File.Copy(ifcFileInfo.FilePath, targetPath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Every splat entity is saved, stored as GaussianSplats plus its source file name, with no
        /// check on a missing path.
        /// </summary>
        private void AddGaussianSplatsToScene(ref TyphoonScene scene)
        {
            // Get the GaussianSplat entities
            IEnumerable<Entity> gaussianSplatEntities = this.entityManager.FindAllByTag(FileType.GaussianSplat.ToString());

            scene.GaussianSplats = [];

            // Process each gaussian splat entity
            foreach (var entity in gaussianSplatEntities)
            {
                Transform3D transform3D = entity.FindComponent<Transform3D>(true);
                SceneItemFileInfo gaussianSplatFileInfo = entity.FindComponent<SceneItemFileInfo>(true);

                scene.GaussianSplats.Add(new BaseData
                {
                    Transform = transform3D.WorldTransform,
                    Path = System.IO.Path.Combine("GaussianSplats", System.IO.Path.GetFileName(gaussianSplatFileInfo.FilePath)),
                    Visible = entity.IsEnabled
                });

                string dirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.CurrentProjectPath), "GaussianSplats");
                if (!System.IO.Directory.Exists(dirPath))
                {
                    _ = System.IO.Directory.CreateDirectory(dirPath);
                }

                string targetPath = System.IO.Path.Combine(dirPath, System.IO.Path.GetFileName(gaussianSplatFileInfo.FilePath));
                // As with IFC models, the source is copied only when the target file does not
                // exist yet.
                if (!System.IO.File.Exists(targetPath))
                {
                    System.IO.File.Copy(gaussianSplatFileInfo.FilePath, targetPath, true);
                }
            }
        }

        /// <summary>
        /// Every segmentation entity is saved under SegmentationObjects plus its source file name,
        /// in the order the tag query returns them.
        /// </summary>
        private void AddSegmentationsToScene(ref TyphoonScene scene)
        {
            // Get the Segmentation entities
            IEnumerable<Entity> segmentationEntities = this.entityManager.FindAllByTag(FileType.Segmentation.ToString());

            scene.SegmentationObjects = [];

            // Process each segmentation entity
            foreach (var entity in segmentationEntities)
            {
                Transform3D transform3D = entity.FindComponent<Transform3D>(true);
                SceneItemFileInfo segmentationFileInfo = entity.FindComponent<SceneItemFileInfo>(true);

                scene.SegmentationObjects.Add(new BaseData
                {
                    Transform = transform3D.WorldTransform,
                    Path = System.IO.Path.Combine("SegmentationObjects", System.IO.Path.GetFileName(segmentationFileInfo.FilePath)),
                    Visible = entity.IsEnabled
                });

                string dirPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.CurrentProjectPath), "SegmentationObjects");
                if (!System.IO.Directory.Exists(dirPath))
                {
                    _ = System.IO.Directory.CreateDirectory(dirPath);
                }

                string targetPath = System.IO.Path.Combine(dirPath, System.IO.Path.GetFileName(segmentationFileInfo.FilePath));
                // The file is copied only when absent, so a project reused across saves keeps its
                // first copy.
                if (!System.IO.File.Exists(targetPath))
                {
                    System.IO.File.Copy(segmentationFileInfo.FilePath, targetPath, true);
                }
            }
        }
        #endregion Private methods
    }
}
