/*
 * Draws the application's main menu bar every frame with the Dear ImGui bindings and turns menu
 * clicks into calls on bound services and scene components. Update draws the menus first, then the
 * About window, then runs SaveFunctions. SaveFunctions carries out work that the menus only
 * request through boolean flags: save, save as, Gaussian splat export and scene clearing. The New
 * dialog sets some of these flags from a task continuation, so the clear flag is read and written
 * through Volatile. The recent-file list is a queue held by AppDataService, which is resolved on
 * activation. Open appends new paths to it and drops the oldest once it holds more than ten.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Evergine.Bindings.Imgui;
using Evergine.Framework;
using Evergine.Mathematics;
using Evergine.UI;
using OperationResult;
using Typhoon.Features.ClipBoard;
using Typhoon.Features.IO;
using Typhoon.Features.LimitBox;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Updating;
using Typhoon.Features.Versioning;
using Typhoon.PlugIns;

namespace Typhoon.Features.UI
{
    public class MenuBarBehavior : Behavior
    {
        public const float EmpiricHeight = 22;

        /// <summary>
        /// Resolved from the container in the constructor, not bound like the fields below.
        /// </summary>
        private readonly IFileDialogService fileDialogService;
        /// <summary>
        /// Open-dialog filter, built once at construction.
        /// </summary>
        private readonly string fileTypes;
        /// <summary>
        /// Read once at construction and only shown in the About window.
        /// </summary>
        private readonly string version; // Typhoon version
        private readonly string evergineVersion; // Evergine version

        /// <summary>
        /// The scene entity tagged "LimitBox". The View menu takes its label from this component's
        /// state and advances that state.
        /// </summary>
        [BindComponent(source: BindComponentSource.Scene, tag: "LimitBox")]
        private LimitBoxComponent limitBoxComponent = null!;

        [BindComponent(source: BindComponentSource.Owner)]
        private UILogicUnit uiLogic = null!;

        [BindService]
        private IO.IOService ioService = null!;
        
        [BindService]
        private AlertService alertService = null!;
        
        [BindService]
        private ICloseApplicationService closeApplicationService = null!;

        /// <summary>
        /// This field and the next are both bound from the entity tagged "Selector".
        /// BottomBarBehaviour receives delete requests, and SelectionSystem reports whether
        /// anything is selected.
        /// </summary>
        [BindComponent(source: BindComponentSource.Scene, tag: "Selector")]
        private BottomBarBehaviour selectorBehaviour = null!;

        [BindComponent(source: BindComponentSource.Scene, tag: "Selector")]
        private SelectionSystem selectionSystem = null!;

        /// <summary>
        /// Its dialog is opened by setting ShowOpenURL from "Open URL...".
        /// </summary>
        [BindComponent(source: BindComponentSource.Owner)]
        private OpenUrlBehavior downloadFileBehavior = null!;

        /// <summary>
        /// Supplies the project path, the selected entity and the entity counts that enable or
        /// disable menu items, and performs serialization and clearing.
        /// </summary>
        [BindSceneManager(false)]
        private SceneEntitiesManager sceneManager = null!;

        [BindService]
        private Undo.UndoService undoService = null!;
        
        [BindComponent(source: BindComponentSource.Owner)]
        private UpdateBehavior updateBehavior = null!;

        // Recent files 

        private uint maxRecentFiles = 10;
        /// <summary>
        /// Set in OnActivated rather than bound. RecentFiles is a queue with the oldest path at its
        /// head.
        /// </summary>
        private AppDataService appData = null!;

        // About window and save project
        private bool showAbout = false;
        /// <summary>
        /// This flag and saveProjectAs are set by the menu or by the New dialog. SaveFunctions
        /// consumes them and resets them on the next Update.
        /// </summary>
        private bool saveProject = false;
        private bool saveProjectAs = false;

        // Clear scene
        private bool clearScene = false;
                        
        // Export
        private bool exportGaussianSplatPrepared = false;
        /// <summary>
        /// Counts the Update calls that have waited since the Gaussian splat export was set up.
        /// </summary>
        private uint exportGaussianSplatPreparedCount = 0;

        #region Methods

        /// <summary>
        /// Resolves the dialog and versioning services straight away, so the filter and version
        /// strings are ready before the first frame.
        /// </summary>
        public MenuBarBehavior()
        {
            this.fileDialogService = Application.Current.Container.Resolve<IFileDialogService>();
            var versioningService = Application.Current.Container.Resolve<VersioningService>();

            this.fileTypes = FileExtensions.GetOpenFilter();
            this.version = versioningService.GetTyphoonVersion();
            this.evergineVersion = versioningService.GetEvergineVersion();
        }

        /// <summary>
        /// Queues the load, then records the path. Example: with ten entries, adding an eleventh
        /// makes Count 11 &gt; 10, so the oldest entry is dequeued. A path already in the queue is
        /// not added again and keeps its old position.
        /// </summary>
        public void Open(string filePath)
        {
            // The returned task is not awaited, so the path is recorded before the load finishes
            // and whether or not it succeeds.
            this.ioService.OpenAsync(filePath);
            if (!this.appData.RecentFiles.Contains(filePath))
            {
                this.appData.RecentFiles.Enqueue(filePath);
                if (this.appData.RecentFiles.Count > this.maxRecentFiles)
                {
                    this.appData.RecentFiles.Dequeue();
                }
            }            
        }

        /// <summary>
        /// Open and the File menu use appData, so they need this to have run first.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            this.appData = Application.Current.Container.Resolve<AppDataService>();
        }

        /// <summary>
        /// Menu items set their flags while the menus are drawn, so SaveFunctions acts on a click
        /// in the same frame.
        /// </summary>
        protected override void Update(TimeSpan gameTime)
        {
            this.ShowMenuBar();
            this.ShowAbout();

            this.SaveFunctions();
        }

        /// <summary>
        /// At most one of the save, save-as and export branches runs per call. Clearing comes after
        /// it, except on the frames where the export wait returns early.
        /// </summary>
        private void SaveFunctions()
        {
            // If the continuation sets the flag after this read, the clear happens on the next
            // frame instead.
            bool clear = Volatile.Read(ref this.clearScene);
            if (this.saveProject)
            {
                // File.Create overwrites any existing file at the current project path.
                FileStream stream = File.Create(this.sceneManager.CurrentProjectPath);
                this.sceneManager.SerializeScene(stream);
                stream.Close();
                this.saveProject = false;
            }
            else if (this.saveProjectAs)
            {
                OperationResult.Result<string> result = this.fileDialogService.Save("typh");
                if (result.IsSuccess)
                {
                    // Each project is saved inside a folder named after it. Example: choosing
                    // D:/scans/site.typh gives the folder D:/scans/site and the file
                    // D:/scans/site/site.typh, which becomes the current project path.
                    string directory = Path.GetDirectoryName(result.Value);
                    directory = Path.Combine(directory, Path.GetFileNameWithoutExtension(result.Value));
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    this.sceneManager.CurrentProjectPath = Path.Combine(directory, Path.GetFileName(result.Value));
                    FileStream stream = File.Create(this.sceneManager.CurrentProjectPath);
                    this.sceneManager.SerializeScene(stream);
                    stream.Close();
                }

                // Reset whether the dialog succeeded or was cancelled, so the dialog does not
                // reopen every frame.
                this.saveProjectAs = false;
            }
            else if (this.exportGaussianSplatPrepared)
            {
                // The postfix increment lets the counter values 0 and 1 return early. The third
                // call after setup (value 2) opens the export dialog. Those early returns also
                // skip the clear block below.
                if (this.exportGaussianSplatPreparedCount++ < 2)
                {
                    return;
                }

                this.exportGaussianSplatPreparedCount = 0;
                this.ExportGaussianSplat();
            }

            // The path is nulled after clearing, so "Save Project" is disabled and the next save
            // goes through "Save as".
            if (clear)
            {
                this.sceneManager.ClearScene();
                this.sceneManager.CurrentProjectPath = null;
                this.clearScene = false;
            }
            
        }

        private void ShowMenuBar()
        {
            // igEndMainMenuBar is called only when Begin returned true, as ImGui's begin/end
            // pairing requires.
            if (ImguiNative.igBeginMainMenuBar())
            {
                this.FileMenu();
                this.EditMenu();
                this.SelectMenu();
                this.ViewMenu();
                this.HelpMenu();

                ImguiNative.igEndMainMenuBar();
            }
        }

        private void FileMenu()
        {
            if (ImguiNative.igBeginMenu("File", true))
            {
                if (ImguiNative.igMenuItem_Bool("New", null, false, true))
                {
                    // Yes asks for a save first: to the known path when there is one, otherwise
                    // through Save as. No skips saving. Either way the continuation asks for the
                    // scene to be cleared.
                    this.alertService.ShowAcceptCancel("This will create a new project. Do you want to save previous one?", "Yes", "No", "New Project")
                                     .ContinueWith(task =>
                                                       {
                                                           // answer
                                                           if (task.Result)
                                                           {
                                                               if (this.sceneManager.CurrentProjectPath != null)
                                                               {
                                                                   this.saveProject = true;
                                                               }
                                                               else
                                                               {
                                                                   this.saveProjectAs = true;
                                                               }
                                                           }

                                                           // Clearing is requested whatever the answer.
                                                           // SaveFunctions reads it before the save branches and
                                                           // acts on it after them, so a requested save is written
                                                           // before the scene is emptied.
                                                           Volatile.Write(ref this.clearScene, true);
                                                           return;
                                                       });
                }


                if (ImguiNative.igMenuItem_Bool("Open...", null, false, true))
                {
                    OperationResult.Result<string> result = this.fileDialogService.Open(this.fileTypes);
                    if (result.IsSuccess)
                    {
                        this.Open(result.Value);
                    }
                }

                if (ImguiNative.igBeginMenu("Open Recent", true))
                {
                    // Draws a disabled "None" entry; ShowRecentFilesList then draws nothing
                    // because the queue is empty.
                    if (this.appData.RecentFiles.Count <= 0)
                    {
                        ImguiNative.igMenuItem_Bool("None", null, false, false);
                    }

                    this.ShowRecentFilesList();

                    ImguiNative.igEndMenu();
                }

                if (ImguiNative.igMenuItem_Bool("Open URL...", null, false, true))
                {
                    this.downloadFileBehavior.ShowOpenURL = true;
                }

                ImguiNative.igSeparator();

                // The |= keeps a flag already set earlier in the frame, for example by the New
                // dialog, from being overwritten by an unclicked item. Save Project is enabled
                // only when the project has a path.
                this.saveProject |= ImguiNative.igMenuItem_Bool("Save Project", null, false, this.sceneManager.CurrentProjectPath != null);
                this.saveProjectAs |= ImguiNative.igMenuItem_Bool("Save Project as...", null, false, true);

                ImguiNative.igSeparator();

                // Export is enabled when the selected entity's tag matches a FileType name. With
                // no selection, both comparisons are false.
                var dataBasedTagSelected = this.sceneManager.SelectedEntity?.Tag == FileType.PointCloud.ToString();
                var gaussianSelected = this.sceneManager.SelectedEntity?.Tag == FileType.GaussianSplat.ToString();

                if (ImguiNative.igMenuItem_Bool("Export", null, false, dataBasedTagSelected || gaussianSelected))
                {
                    // Gaussian export is deferred through a flag, while point cloud export opens
                    // its dialog immediately.
                    if (gaussianSelected)
                    {
                        this.SetupGaussianSplatExport();
                    }
                    else if (dataBasedTagSelected)
                    {
                        this.ExportPointCloud();
                    }
                }

                ImguiNative.igSeparator();

                if (ImguiNative.igMenuItem_Bool("Exit", null, false, true))
                {
                    this.closeApplicationService.Close();
                }

                ImguiNative.igEndMenu();
            }
        }

        private void ShowRecentFilesList()
        {
            // Reverse lists the newest path first. It copies the entries before yielding them, so
            // the loop walks a snapshot even if an entry is removed inside it.
            foreach (string file in this.appData.RecentFiles.Reverse())
            {
                if (ImguiNative.igMenuItem_Bool(file, null, false, true))
                {
                    // A missing file is dropped from the list and reported instead of being
                    // opened.
                    if (File.Exists(file))
                    {
                        this.Open(file);
                    }
                    else
                    {
                        this.appData.RemoveFromRecentFiles(file);
                        this.alertService.Show($"File '{file}' does not exist");
                    }
                }
            }
        }

        /// <summary>
        /// The chosen extension, lowercased and without its period, picks the format: "scan.PCD"
        /// becomes "pcd" and is exported as PCD. Any extension other than e57 or pcd throws
        /// InvalidOperationException.
        /// </summary>
        private void ExportPointCloud()
        {
            string typesOfFiles = FileExtensions.GetSavePointCloudFilter();
            OperationResult.Result<string> result = this.fileDialogService.SaveWith(typesOfFiles);
            if (result.IsSuccess)
            {
                switch (FileExtensions.GetExtensionWithoutPeriodToLower(result.Value))
                {
                    case "e57":
                        this.ioService.ExportSelectedPointCloud(result.Value, PointCloudExportFileType.E57);
                        break;
                    case "pcd":
                        this.ioService.ExportSelectedPointCloud(result.Value, PointCloudExportFileType.PCD);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Only prepares the export. The save dialog opens from SaveFunctions two Update calls
        /// later.
        /// </summary>
        private void SetupGaussianSplatExport()
        {
            this.ioService.SetupGaussianSplatExport();
            this.exportGaussianSplatPrepared = true;
        }

        /// <summary>
        /// Calls the setup again right before the dialog. Only splat and ply extensions are
        /// accepted; any other extension throws.
        /// </summary>
        private void ExportGaussianSplat()
        {
            this.ioService.SetupGaussianSplatExport();
            
            string typesOfFiles = FileExtensions.GetSaveGaussianSplatFilter();
            OperationResult.Result<string> result = this.fileDialogService.SaveWith(typesOfFiles);
            if (result.IsSuccess)
            {
                switch (FileExtensions.GetExtensionWithoutPeriodToLower(result.Value))
                {
                    case "splat":
                        this.ioService.ExportSelectedGaussianSplatAsSplat(result.Value);
                        break;
                    case "ply":
                        this.ioService.ExportSelectedGaussianSplatAsCompressedPLY(result.Value);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }

            // Cleared whatever the dialog result, which ends the deferred export.
            this.exportGaussianSplatPrepared = false;
        }

        private void EditMenu()
        {
            if (ImguiNative.igBeginMenu("Edit", true))
            {
                // The shortcut strings are display text only; ImGui menu items do not bind keys.
                if (ImguiNative.igMenuItem_Bool("Undo", "Ctrl+Z", false, this.undoService.CanUndo))
                {
                    this.undoService.Undo();
                }

                if (ImguiNative.igMenuItem_Bool("Redo", "Ctrl+Y", false, this.undoService.CanRedo))
                {
                    this.undoService.Redo();
                }
                
                ImguiNative.igEndMenu();
            }
        }

        private void SelectMenu()
        {
            if (ImguiNative.igBeginMenu("Select", true))
            {
                // All, None and Invert are enabled only while the scene holds at least one point
                // cloud or Gaussian splat.
                bool thereArePointClouds = this.sceneManager.PointCloudCount != 0;
                bool thereAreGaussians = this.sceneManager.GaussianSplatCount != 0;
                
                if (ImguiNative.igMenuItem_Bool("All", "Ctrl+A", false, thereArePointClouds || thereAreGaussians))
                {
                    this.uiLogic.PerformSelection(Mode.Select);
                }

                ImguiNative.igSeparator();
                if (ImguiNative.igMenuItem_Bool("None", "Shift+A", false, thereArePointClouds || thereAreGaussians))
                {
                    this.uiLogic.PerformSelection(Mode.Unselect);
                }

                ImguiNative.igSeparator();
                if (ImguiNative.igMenuItem_Bool("Invert", "Ctrl+I", false, thereArePointClouds || thereAreGaussians))
                {
                    this.uiLogic.PerformSelection(Mode.Invert);
                }

                ImguiNative.igSeparator();
                // Delete only sets a request flag, which the selector's BottomBarBehaviour
                // handles. It also needs that behavior to be enabled and a selection to exist.
                bool shouldBeEnabled = this.selectorBehaviour.IsEnabled && (thereArePointClouds || thereAreGaussians) && this.selectionSystem.IsThereAnySelection;
                if (ImguiNative.igMenuItem_Bool("Delete", "Del", false, shouldBeEnabled))
                {
                    this.selectorBehaviour.IsDeleteRequested = true;
                }

                // AllowWhenDisabled is required because the tooltip is shown only while the Delete
                // item is disabled.
                if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled | ImGuiHoveredFlags.ForTooltip | ImGuiHoveredFlags.DelayNormal) && !shouldBeEnabled)
                {
                    ImguiNative.igSetTooltip("Select some points or gaussian splats before");
                }

                ImguiNative.igEndMenu();
            }
        }

        private void ViewMenu()
        {
            if (ImguiNative.igBeginMenu("View", true))
            {
                // The label names the projection the click switches to, not the current one.
                string describeOptionToActivateProjection = this.uiLogic.CameraBehavior.OrthoEnable ? "Perspective" : "Orthographic";
                if (ImguiNative.igMenuItem_Bool(describeOptionToActivateProjection, "V", false, true))
                {
                    this.uiLogic.SwitchViewMode();
                }

                bool anyEntitySelected = this.sceneManager.SelectedEntity != null;

                // This local is reused for the grid state further down.
                bool shouldBeEnabled = this.uiLogic.BBoxDrawable.IsEnabled;
                string describeOptionToActivateBBox = shouldBeEnabled ? "Disable bounding-box" : "Enable bounding-box";
                if (ImguiNative.igMenuItem_Bool(describeOptionToActivateBBox, "B", false, anyEntitySelected))
                {
                    this.uiLogic.SwitchBoundingBoxVisibility();
                }

                if (ImguiNative.igMenuItem_Bool("Center camera at selected entity", "C", false, anyEntitySelected))
                {
                    this.uiLogic.CenterOnSelectedEntity();
                }
                
                // Each label names the action the next state will perform. A state outside the
                // three known ones throws.
                string describeOptionToActivateLimitBox = this.limitBoxComponent.CurrentState switch
                {
                    LimitBoxState.None => "Enable",
                    LimitBoxState.LimitBoxWithHandlers => "Hide",
                    LimitBoxState.LimitBoxWithoutHandlers => "Disable",
                    _ => throw new InvalidOperationException()
                };

                // The limit box can be cycled only while the scene holds point clouds.
                if (ImguiNative.igMenuItem_Bool($"{describeOptionToActivateLimitBox} limit-box", "L", false, this.sceneManager.PointCloudCount != 0))
                {
                    this.limitBoxComponent.NextState();
                }

                shouldBeEnabled = this.uiLogic.Grid.IsEnabled;
                string describeOption = shouldBeEnabled ? "Disable grid" : "Enable grid";
                if (ImguiNative.igMenuItem_Bool($"{describeOption}", "G", false, true))
                {
                    this.uiLogic.SwitchGridVisibility();
                }

                ImguiNative.igEndMenu();
            }
        }

        private void HelpMenu()
        {
            if (ImguiNative.igBeginMenu("Help", true))
            {
                if (ImguiNative.igMenuItem_Bool("Manual", null, false, true))
                {
                    // UseShellExecute lets the operating system open the address in the default
                    // browser.
                    Process.Start(new ProcessStartInfo { FileName = "https://typhoon.ralribex.com/wiki/en/index.html", UseShellExecute = true });
                }

                ImguiNative.igSeparator();
                if (ImguiNative.igMenuItem_Bool("Check for Updates", null, false, true))
                {
                    this.updateBehavior.CheckUpdate(true);
                }

                ImguiNative.igSeparator();
                if (ImguiNative.igMenuItem_Bool("About", null, false, true))
                {
                    this.showAbout = true;
                }

                ImguiNative.igEndMenu();
            }
        }

        /// <summary>
        /// Runs every frame but returns at once unless About was chosen. The window stays up until
        /// its close button clears showAbout.
        /// </summary>
        private unsafe void ShowAbout()
        {
            if (!this.showAbout)
            {
                return;
            }

            var windowPos = ImguiNative.igGetMainViewport()->GetCenter();
            // The pivot (0.5, 0.5) centres the window on the viewport when it appears, and NoMove
            // keeps it there.
            ImguiNative.igSetNextWindowPos(windowPos, ImGuiCond.Appearing, Vector2.One / 2);
            
            var open = true;
            // ImGui writes false into open when the window's close button is pressed.
            if (ImguiNative.igBegin("About", ImGUIHelpers.Pointer(ref open),
                ImGuiWindowFlags.AlwaysAutoResize |
                ImGuiWindowFlags.NoMove))
            {
                ImguiNative.igText($"Typhoon v{this.version}");
                ImguiNative.igText($"Evergine v{this.evergineVersion}");
                ImguiNative.igText("Created by RalriBex S.L.U.");
                ImguiNative.igSeparator();
                ImguiNative.igText("Uicons by https://www.flaticon.com/uicons");
                ImguiNative.igSeparator();

                ImguiNative.igText("UserId:");
                ImguiNative.igSameLine(0, 10);

                if (ImguiNative.igButton("Copy to Clipboard", new Vector2(100, 0)))
                {
                    var clipService = Application.Current.Container.Resolve<IClipBoardService>();
                    // Copies the machine hash, the value shown under the "UserId:" label.
                    clipService.CopyTextToClipBoard(MyApplication.GetMachineHash());
                }
            }

            if (open == false)
            {
                this.showAbout = false;
            }

            // igEnd is called whatever igBegin returned, as ImGui requires for windows.
            ImguiNative.igEnd();
        }

        #endregion
    }
}
