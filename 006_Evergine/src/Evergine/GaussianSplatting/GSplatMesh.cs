using System;
using System.Diagnostics;
using System.IO;
using Evergine.Common.Attributes;
using Evergine.Common.IO;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Mesh component that loads a Gaussian Splatting scene from <see cref="SplatPath"/>.
    /// </summary>
    public class GSplatMesh : MeshComponent
    {
        // GSplat variables.
        private GSplatScene gSplatScene;

        // Backing field for modifying properties.
        protected string splatPath;
        /// <summary>
        /// Cached values are kept even when no scene is loaded and are pushed to each new scene
        /// after it loads.
        /// </summary>
        private float minContribution = 0f;
        private float sortIntervalMs = 0f;
        private uint shBands = 3;

        /// <summary>
        /// Resolves the assets directory used as the last fallback in LoadSplatScene for relative
        /// paths.
        /// </summary>
        [BindService(true)]
        protected AssetsDirectory assetsDirectory = null;

        /// <summary>
        /// Gets the <see cref="GSplatScene" /> instance created during <see cref="Start" /> after loading the
        /// <see cref="SplatPath" />. The instance is <c>null</c> before <see cref="Start" />.
        /// </summary>
        public GSplatScene GSplatScene => this.gSplatScene;

        /// <summary>
        /// Indicates if the <see cref="GSplatScene"/> has been loaded and is valid to be rendered.
        /// </summary>
        public bool IsGSplatSceneLoaded => this.gSplatScene?.NumSplats > 0;

        /// <summary>
        /// Gets or sets a value indicating whether it uses Selection Texture in <see cref="GSplatScene"/> or not.
        /// </summary>
        /// <remarks>This variable must be set as <c>true</c> before <see cref="Start" />.</remarks>
        public bool UseSelectionTexture { get; set; }

        /// <summary>
        /// Raised when the <see cref="SplatPath"/> is being loaded.
        /// </summary>
        public event EventHandler OnSplatSceneLoading;

        /// <summary>
        /// Raised when the <see cref="SplatPath"/> has been loaded.
        /// </summary>
        public event EventHandler<GSplatScene> OnSplatSceneLoaded;

        /// <summary>
        /// Gets or sets the minimum screen contribution, in alpha-pixels, below which a splat is not drawn.
        /// </summary>
        /// <value>
        /// The minimum contribution. Default is <c>0</c>, which draws every splat.
        /// </value>
        [RenderPropertyAsInput(Tooltip = "Minimum screen contribution, in alpha-pixels, for a splat to be drawn")]
        public float MinContribution
        {
            get => this.minContribution;

            set
            {
                // Clamped to [0, 1], so for example 5 is stored as 1 and -2 as 0.
                value = Math.Clamp(value, 0, 1);

                if (value != this.minContribution)
                {
                    this.minContribution = value;

                    if (this.gSplatScene != null)
                    {
                        this.gSplatScene.MinContribution = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum interval, in milliseconds, between two splat re-sorts. <c>0</c> re-sorts every frame.
        /// </summary>
        /// <value>
        /// The sort interval, in milliseconds. Default is <c>0</c>.
        /// </value>
        [RenderPropertyAsInput(Tooltip = "Minimum milliseconds between splat re-sorts; 0 re-sorts every frame")]
        public float SortIntervalMs
        {
            get => this.sortIntervalMs;

            set
            {
                // Negative values become 0, which means the splats are sorted again every frame.
                value = Math.Max(0f, value);

                if (value != this.sortIntervalMs)
                {
                    this.sortIntervalMs = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the amount of Spherical Harmonic bands [0-3] to be used.
        /// </summary>
        /// <value>
        /// The number of Spherical Harmonic bands. Default is <c>3</c>.
        /// </value>
        [RenderPropertyAsInput(MinLimit = 0, MaxLimit = 3, AsSlider = true, Tooltip = "Spherical Harmonics bands to render the Gaussian Splat scene")]
        public uint SHBands
        {
            get => this.shBands;

            set
            {
                // Values above 3 are stored as 3, for example 7 becomes 3.
                value = Math.Min(3, value); // [0-3]

                if (value != this.shBands)
                {
                    this.shBands = value;

                    if (this.gSplatScene != null)
                    {
                        this.gSplatScene.SHBands = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the path for the user splats points. File mode is detected from extension/header/signature; the
        /// default (PLY) format is also accepted through a folder.
        /// </summary>
        /// <value>
        /// The supported Gaussian Splatting file path.
        /// </value>
        public string SplatPath
        {
            get => this.splatPath;

            set
            {
                if (this.splatPath != value)
                {
                    this.splatPath = value;

                    // Reload a new splat scene model when changes in SplatPath property is modified.
                    if (this.IsStarted)
                    {
                        // A new path is loaded right away only after Start; before that, Start
                        // itself loads it.
                        this.LoadSplatScene();
                    }
                }
            }
        }

        /// <inheritdoc/>
        public override BoundingBox? BoundingBox
        {
            get
            {
                BoundingBox? boundingBox = base.BoundingBox;

                if (boundingBox != null)
                {
                    var bb = boundingBox.Value;
                    // The base box is in mesh space, and the same FixTransform that both renderers
                    // put in front of the world transform is applied here, so the box matches what
                    // is drawn.
                    bb.Transform(GSplatHelpers.FixTransform);
                    return bb;
                }

                return null;
            }
        }

        /// <inheritdoc/>
        /// <remarks>It can be defined in the <see cref="GSplatScene"/> format file.</remarks>
        [DontRenderProperty]
        [IgnoreEvergineAttribute]
        public override Model Model
        {
            get => base.Model;
            set => base.Model = value;
        }

        /// <inheritdoc/>
        /// <remarks>It can be defined in the <see cref="GSplatScene"/> format file.</remarks>
        [DontRenderProperty]
        [IgnoreEvergineAttribute]
        public override string ModelMeshName
        {
            get => base.ModelMeshName;
            set => base.ModelMeshName = value;
        }

        private void LoadSplatScene()
        {
            // Raised before the old scene is released, so the renderers can drop render objects
            // that still point at it.
            this.OnSplatSceneLoading?.Invoke(this, EventArgs.Empty);
            bool loadedSceneSource = false;

            // The previous scene is released even when the new path is empty, so an empty path
            // unloads the model.
            this.ReleaseCurrentSplatScene();

            if (!string.IsNullOrEmpty(this.SplatPath))
            {
                try
                {
                    string sourcePath = this.SplatPath;
                    string sourceName = Path.GetFileName(sourcePath);
                    if (string.Equals(sourceName, "meta.lcc", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(sourceName, "meta.lcc2", StringComparison.OrdinalIgnoreCase))
                    {
                        // For meta.lcc or meta.lcc2 the containing folder is loaded, because that
                        // format is read as a folder.
                        sourcePath = Path.GetDirectoryName(sourcePath);
                    }

                    if (Directory.Exists(sourcePath))
                    {
                        loadedSceneSource = true;
                        this.gSplatScene = GSplatRuntime.ReadFromPath(sourcePath, selectionTexture: this.UseSelectionTexture);
                    }
                    else if (File.Exists(this.SplatPath))
                    {
                        loadedSceneSource = true;
                        using var fileStream = File.OpenRead(this.SplatPath);
                        this.gSplatScene = GSplatRuntime.Read(fileStream, selectionTexture: this.UseSelectionTexture);
                    }
                    else if (!Path.IsPathRooted(this.SplatPath) && this.assetsDirectory.Exists(this.SplatPath))
                    {
                        loadedSceneSource = true;
                        using var assetStream = this.assetsDirectory.Open(this.SplatPath);
                        this.gSplatScene = GSplatRuntime.Read(assetStream, selectionTexture: this.UseSelectionTexture);
                    }
                    else
                    {
                        throw new FileNotFoundException("The model file or folder was not found.", this.SplatPath);
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"Error loading GSplat file with path: {this.SplatPath}");
                    Trace.TraceError(@$"{ex}");

                    // Clearing splatPath means that setting the same path again is seen as a
                    // change and starts a new load.
                    this.ResetFailedSplatScene();
                    // The error is traced and then rethrown, so the SplatPath setter or Start that
                    // called this also throws.
                    throw;
                }
            }

            // With an empty path neither branch runs, which leaves the component unloaded without
            // an error.
            if (this.gSplatScene?.IsValid == true)
            {
                // Stored property values are applied before OnSplatSceneLoaded, so subscribers see
                // the scene fully configured.
                this.gSplatScene.SHBands = this.shBands;
                this.gSplatScene.MinContribution = this.minContribution;
                this.Model = this.gSplatScene.Model; // Get generated model.
                this.OnSplatSceneLoaded?.Invoke(this, this.gSplatScene);
            }
            else if (loadedSceneSource)
            {
                this.ResetFailedSplatScene();

                throw new InvalidDataException("Loaded GSplat scene is invalid.");
            }
        }

        private void ResetFailedSplatScene()
        {
            this.ReleaseCurrentSplatScene();
            this.splatPath = null;
        }

        private void ReleaseCurrentSplatScene()
        {
            if (this.gSplatScene == null)
            {
                return;
            }

            // The Model is cleared before Dispose so that the component never holds a model from a
            // disposed scene.
            this.Model = null;
            this.gSplatScene.Dispose();
            this.gSplatScene = null;

            if (OperatingSystem.IsBrowser())
            {
                GC.Collect(); // This avoids memory leaks under WASM
            }
        }

        /// <inheritdoc/>
        protected override void Start()
        {
            base.Start();

            if (!string.IsNullOrEmpty(this.SplatPath))
            {
                this.LoadSplatScene();
            }
        }
    }
}
