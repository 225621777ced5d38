using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evergine.Assets.Contents
{
    /// <summary>
    /// In-memory mirror of a folder on disk. Building one scans the disk and builds the whole
    /// subtree, so every constructor, rename and move throws if the folder is missing.
    /// </summary>
    public class ContentDirectory : ContentElement
    {
        public override bool DirtyPath
        {
            get => base.DirtyPath;
            // Setting the flag to true also refreshes every direct child. Each child's Refresh
            // sets its own flag, so the whole subtree recomputes RelativePath on its next read.
            set
            {
                base.DirtyPath = value;

                if (value)
                {
                    // Directories
                    if (this.SubDirectories != null)
                    {
                        foreach (var subDirectory in this.SubDirectories)
                        {
                            subDirectory.Value.Refresh();
                        }
                    }

                    // Files
                    if (this.Files != null)
                    {
                        foreach (var file in this.Files)
                        {
                            file.Value.Refresh();
                        }
                    }
                }
            }
        }

        public DirectoryInfo DirectoryInfo { get; private set; }

        /// <summary>
        /// Uses '/' on every OS, so FullPath strings stay comparable across platforms.
        /// </summary>
        public override string FullPath => this.DirectoryInfo.FullName.Replace(System.IO.Path.DirectorySeparatorChar, '/');

        public override DateTime LastModified => this.DirectoryInfo.LastWriteTimeUtc;

        /// <summary>
        /// Creates a sub directory.
        /// </summary>
        /// <param name="name">Name of directory to create.</param>
        /// <returns>The new ContentDirectory.</returns>
        public ContentDirectory CreateSubDirectory(string name)
        {
            // A name such as "a/b" or "a\b" is split up and built one level at a time. The
            // returned directory is the deepest level.
            string[] subDirectories = name.Split(new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
            if (subDirectories.Length > 1)
            {
                // create complete structure
                ContentDirectory parentDir = this;
                for (int i = 0; i < subDirectories.Length; i++)
                {
                    string directory = subDirectories[i];
                    parentDir = parentDir.CreateSubDirectory(directory);
                }

                return parentDir;
            }

            // CreateDirectory does not fail if the folder already exists. The new element is
            // stored in SubDirectories, replacing any entry with the same name; an empty name
            // stands for this folder itself and is not stored.
            _ = Directory.CreateDirectory(System.IO.Path.Combine(this.FullPath, name));
            var newDirectory = new ContentDirectory(name, this);
            if (name.Length > 0)
            {
                this.SubDirectories[newDirectory.Name] = newDirectory;
            }

            return newDirectory;
        }

        /// <summary>
        /// Creates a new content file, inside of ContentDirectory, and ContentFile will be automatically created.
        /// </summary>
        /// <param name="fileName">The file name with extension.</param>
        /// <param name="file">When the method returns, contains the ContentFile that was created.</param>
        /// <returns>FileStream of created file, inside of ContentDirectory.</returns>
        public FileStream CreateContentFile(string fileName, out ContentFile? file)
        {
            var path = System.IO.Path.Combine(this.FullPath, fileName);
            // An existing file is refused instead of overwritten, because File.Create would
            // truncate it.
            if (File.Exists(path))
            {
                throw new ArgumentException($"File '{path}' already exists");
            }

            // The stream is open before the element is built, because the ContentFile constructor
            // needs the file to exist on disk. The caller owns the stream and must dispose it.
            FileStream fileStream = File.Create(path);
            file = new ContentFile(fileName, this);
            if (!this.Files.TryAdd(file.Name, file))
            {
                throw new Exception($"File {file.Name} was not added");
            }

            return fileStream;
        }

        public ConcurrentDictionary<string, ContentDirectory> SubDirectories { get; private set; }

        public ConcurrentDictionary<string, ContentFile> Files { get; private set; }

        public ContentDirectory(string directoryName, ContentDirectory parentDirectory)
        {
            if (parentDirectory == null)
            {
                // The parent must be given. The element's path and RelativePath are both derived
                // from it.
                throw new ArgumentNullException("parent");
            }

            var fullDirPath = System.IO.Path.Combine(parentDirectory.FullPath, directoryName);
            this.InitValues(fullDirPath);
            // Only the base Move is called, to set the parent link. The override would try to move
            // the folder on disk.
            _ = base.Move(parentDirectory);

            // Rebuilds the subtree from disk, so a deep folder costs a full recursive scan.
            this.CreateSubElements();
        }

        public ContentDirectory(string rootDirectory)
        {
            if (string.IsNullOrEmpty(rootDirectory))
            {
                throw new ArgumentNullException("parent");
            }

            this.InitValues(rootDirectory);

            this.CreateSubElements();
        }

        public override bool SetName(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException(nameof(newName));
            }

            // Renaming to the current name does nothing and returns true. Renaming onto an
            // existing folder returns false and leaves the disk unchanged.
            if (this.DirectoryInfo.Name != newName)
            {
                string newPath = System.IO.Path.Combine(this.ParentDirectory.FullPath, newName);
                if (Directory.Exists(newPath))
                {
                    return false;
                }

                this.DirectoryInfo.MoveTo(newPath);
                _ = this.ParentDirectory.SubDirectories.TryRemove(this.Name, out _);
                _ = base.SetName(newName);

                // InitValues replaces both child maps with empty ones, so CreateSubElements must
                // run next to fill them again. Child objects held by other code are no longer in
                // the tree.
                this.InitValues(newPath);

                this.CreateSubElements();

                _ = this.ParentDirectory.SubDirectories.TryAdd(this.Name, this);
            }

            return true;
        }

        public override bool UpdateName(string newName)
        {
            if (base.UpdateName(newName))
            {
                this.Refresh();
                return true;
            }

            return false;
        }

        public override void Refresh()
        {
            if (this.ParentDirectory != null)
            {
                // Rebuilds the DirectoryInfo from the parent path and the current name, so it
                // follows a rename or a move of any ancestor.
                var dir = System.IO.Path.Combine(this.ParentDirectory.FullPath, this.Name);
                this.DirectoryInfo = new DirectoryInfo(dir);
            }

            base.Refresh();
        }

        public override bool Move(ContentDirectory newParentDirectory)
        {
            if (newParentDirectory == null)
            {
                throw new ArgumentNullException(nameof(newParentDirectory));
            }

            // Moving into the current parent does nothing and returns true.
            if (this.ParentDirectory != newParentDirectory)
            {
                var newPath = System.IO.Path.Combine(newParentDirectory.FullPath, this.Name);

                if (Directory.Exists(newPath))
                {
                    return false;
                }

                // The disk move comes first. If the parent map update then throws, the folder has
                // already moved on disk.
                this.DirectoryInfo.MoveTo(newPath);

                // The name is removed from the old parent's map before the base Move changes
                // ParentDirectory. After that call, ParentDirectory points at the new parent.
                if (this.ParentDirectory?.SubDirectories.TryRemove(this.Name, out _) == false)
                {
                    throw new Exception($"The directory {this.Name} can not be removed");
                }

                _ = base.Move(newParentDirectory);

                if (this.ParentDirectory?.SubDirectories.TryAdd(this.Name, this) == false)
                {
                    throw new Exception($"The directory {this.Name} can not be added");
                }

                this.InitValues(newPath);

                this.CreateSubElements();
            }

            return true;
        }

        private void InitValues(string dirPath)
        {
            var directoryInfo = new DirectoryInfo(dirPath);

            if (!directoryInfo.Exists)
            {
                throw new ArgumentException("The directory info must identify an existing directory");
            }

            // directoryInfo is never null at this point. The null check only matters if the code
            // above changes.
            _ = this.DirectoryInfo = directoryInfo ?? throw new ArgumentNullException("directory");

            this.SubDirectories = new ConcurrentDictionary<string, ContentDirectory>();
            this.Files = new ConcurrentDictionary<string, ContentFile>();

            // The name comes from the DirectoryInfo, so any trailing separator in the path does
            // not end up in Name.
            _ = base.SetName(this.DirectoryInfo.Name);
        }

        public override void Delete()
        {
            // Refresh first, so a folder already deleted outside this code is skipped instead of
            // throwing.
            this.DirectoryInfo.Refresh();
            if (this.DirectoryInfo.Exists)
            {
                // Deletes recursively, including every file and subfolder.
                this.DirectoryInfo.Delete(true);
            }

            if (this.ParentDirectory?.SubDirectories.TryRemove(this.Name, out _) == false)
            {
                throw new Exception($"The directory {this.Name} can not be removed");
            }
        }

        /// <summary>
        /// Adds the current disk contents to the maps. Each subdirectory builds its own children in
        /// its constructor, so the recursion goes through the whole tree.
        /// </summary>
        private void CreateSubElements()
        {
            var fileInfos = this.DirectoryInfo.GetFiles();
            if (fileInfos.Length > 0)
            {
                foreach (var fileInfo in fileInfos)
                {
                    var file = new ContentFile(fileInfo.Name, this);

                    // Disk names are unique within a folder, but the maps compare keys
                    // case-sensitively.
                    if (!this.Files.TryAdd(file.Name, file))
                    {
                        throw new Exception($"File {file.Name} was not added");
                    }
                }
            }

            var directoriesInfo = this.DirectoryInfo.GetDirectories();
            if (directoriesInfo.Length > 0)
            {
                foreach (var directoryInfo in directoriesInfo)
                {
                    var subDir = new ContentDirectory(directoryInfo.Name, this);

                    if (!this.SubDirectories.TryAdd(subDir.Name, subDir))
                    {
                        throw new Exception($"The directory {subDir.Name} can not be added");
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the directory contains a file or directory with the specified name.
        /// </summary>
        public bool ContainsElement(string name) => this.ContainsFile(name) || this.ContainsDirectory(name);

        /// <summary>
        /// Returns whether the directory contains a file with the specified name.
        /// </summary>
        public bool ContainsFile(string name) => this.Files.ContainsKey(name);

        /// <summary>
        /// Returns whether the directory contains a directory with the specified name.
        /// </summary>
        public bool ContainsDirectory(string name) => this.SubDirectories.ContainsKey(name);

        /// <summary>
        /// Returns the first found file in the ContentDirectory by name match.
        /// Only the immediate content of the ContentDirectory is explored.
        /// </summary>
        /// <param name="name">The name of the file to find.</param>
        /// <returns>ContentFile if found or null otherwise.</returns>
        public ContentFile? FindFileByName(string name)
        {
            _ = this.Files.TryGetValue(name, out var file);
            return file;
        }

        /// <summary>
        /// Returns the first found content directory in the ContentDirectory by name match.
        /// Only the immediate content of the ContentDirectory is explored.
        /// </summary>
        /// <param name="name">The name of the ContentDirectory to find.</param>
        public ContentDirectory? FindDirectoryByName(string name)
        {
            _ = this.SubDirectories.TryGetValue(name, out var directory);
            return directory;
        }

        /// <summary>
        /// Find all files with the specified extension.
        /// Only the immediate content of the ContentDirectory is explored.
        /// </summary>
        /// <param name="extension">Extension of the file, including dot.</param>
        public List<ContentFile> FindFilesByExtension(string extension)
        {
            // Extension comparison is exact and case-sensitive. ".PNG" does not match ".png".
            return this.Files.Values.ToList().Where(f => f.Extension == extension).ToList();
        }

        /// <summary>
        /// Takes a snapshot of the values first, so the filter does not run over a map that other
        /// threads may be changing.
        /// </summary>
        public List<ContentFile> FindFilesByExtension(IEnumerable<string> extensions)
        {
            return this.Files.Values.ToList().Where(f => extensions.Contains(f.Extension)).ToList();
        }

        public override string ToString()
        {
            return $"ContentDirectory [{this.FullPath}]";
        }
    }
}
