using System;
using System.IO;

using Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;
using Evergine.GaussianSplatting.GSplat.Formats.KSplat;
using Evergine.GaussianSplatting.GSplat.Formats.Lcc;
using Evergine.GaussianSplatting.GSplat.Formats.Lcc2;
using Evergine.GaussianSplatting.GSplat.Formats.PLY;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.GaussianSplatting.GSplat.Formats.Sog;
using Evergine.GaussianSplatting.GSplat.Formats.Spz;
using System.Linq;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Gaussian splat scene loading methods.
    /// </summary>
    public static class GSplatRuntime
    {
        /// <summary>
        /// Read a scene from a stream
        /// </summary>
        /// <param name="stream">Readable stream with the scene data.</param>
        /// <param name="selectionTexture">Load the scene with support for a selection texture.</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <returns>The loaded scene, or null if the format is not recognized.</returns>
        public static GSplatScene? Read(Stream stream, bool selectionTexture = false)
        {
            GSplatScene? scene = null;

            // Every format probe needs to read, so a stream that cannot be read is rejected before
            // any check.
            if (stream == null || !stream.CanRead)
            {
                throw new ArgumentException("Invalid parameter. Stream must be readable", nameof(stream));
            }

            // The compressed PLY check comes before the plain PLY check; the order of these probes
            // decides which format a stream that matches both is read as.
            if (CompressedPLYScene.IsPLYCompressedFile(stream))
            {
                // Check first COMPRESSED PLY
                scene = new CompressedPLYScene();
            }
            else if (PLYScene.IsPLYFile(stream))
            {
                // Second: PLY FORMAT
                scene = new PLYScene();
            }
            else if (SpzScene.IsSpzFile(stream))
            {
                // Third: SPZ FORMAT
                scene = new SpzScene();
            }
            else if (KSplatScene.IsKSplatFile(stream))
            {
                // Fourth: KSPLAT FORMAT
                scene = new KSplatScene();
            }
            else if (SplatScene.IsSplatFile(stream))
            {
                // Fifth: SPLAT FORMAT
                scene = new SplatScene();
            }
            else if (SogScene.IsSogFile(stream))
            {
                // Finally: SOG FORMAT
                scene = new SogScene();
            }

            // An unrecognised format returns null. If LoadData fails, the scene object is still
            // returned, but with no resources created.
            if (scene != null && scene.LoadData(stream))
            {
                // GPU resources are created only after the data has loaded successfully.
                scene.CreateResources(selectionTexture);
            }

            return scene;
        }

        /// <summary>
        /// Read from a path
        /// </summary>
        /// <param name="path">File or directory path of the scene.</param>
        /// <param name="lodLevel">LOD level to load, Depth of the octree. The higher the lodLevel, the more detail is loaded and the more memory is used. If not set or negative, only the root chunk will be loaded.</param>
        /// <param name="selectionTexture">Load the scene with support for a selection texture.</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <returns>The loaded scene, or null if it could not be loaded.</returns>
        public static GSplatScene? ReadFromPath(string path, int lodLevel = -1, bool selectionTexture = false)
        {
            GSplatScene? scene = null;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path must not be null or empty", nameof(path));
            }

            // A directory is treated as an Lcc scan folder; the file format probes apply only to
            // single files.
            if (Directory.Exists(path))
            {
                // Lcc2 is checked first, so a folder that matches both layouts loads as Lcc2.
                if (Lcc2Scene.IsLcc2Directory(path))
                {
                    var lccScene = new Lcc2Scene();
                    if (lccScene.LoadFromDirectory(path, lodLevel))
                    {
                        scene = lccScene;
                    }
                    else
                    {
                        // A failed load disposes the partly built scene here, because the caller
                        // only sees null.
                        lccScene.Dispose();
                    }
                }
                else if (LccScene.IsLccDirectory(path))
                {
                    var lccScene = new LccScene();
                    if (lccScene.LoadFromDirectory(path, lodLevel))
                    {
                        scene = lccScene;
                    }
                    else
                    {
                        lccScene.Dispose();
                    }
                }

                // A directory that matches neither layout leaves scene null and nothing is
                // created.
                if (scene != null)
                {
                    scene.CreateResources(selectionTexture);
                }
            }
            else if (File.Exists(path))
            {
                // The stream is disposed when the method returns, so Read must finish all stream
                // access before returning.
                using var stream = File.OpenRead(path);
                scene = Read(stream, selectionTexture);
            }

            // A path that is neither a file nor a directory returns null instead of throwing.
            return scene;
        }
    }
}
