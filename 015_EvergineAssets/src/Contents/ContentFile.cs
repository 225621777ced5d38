/*
 * Wraps a FileInfo for a file that must already exist inside a ContentDirectory, and keeps the
 * parent's Files dictionary, keyed by Name, matched to what is on disk. Renames and moves check
 * that the target path is free, move the file on disk, then remove the entry under the old key,
 * update the base state and add the entry again under the new key. Refresh rebuilds FileInfo from
 * the parent's FullPath and the current Name, and the base class recomputes the relative path
 * lazily. Copying and full reads run asynchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evergine.Assets.Contents
{
    public class ContentFile : ContentElement
    {
        public FileInfo FileInfo { get; private set; }

        /// <summary>
        /// Keeps the current name, so a file with that name in the target is overwritten.
        /// </summary>
        public async Task<ContentFile> CopyTo(ContentDirectory targetDirectory)
        {
            return await this.CopyTo(targetDirectory, this.Name!);
        }

        public async Task<ContentFile> CopyTo(ContentDirectory destinationDirectory, string newName)
        {
            ContentFile? contentFile = null;
            // The copy call itself is synchronous, so it is run on the thread pool.
            await Task.Run(() =>
            {
                var path = System.IO.Path.Combine(destinationDirectory.DirectoryInfo.FullName, newName);
                FileInfo confileInfo = this.FileInfo.CopyTo(path, true);
                // The copy gets destinationDirectory as its parent, but nothing here enters it in
                // that directory's Files map.
                contentFile = new ContentFile(confileInfo.Name, destinationDirectory);
            });

            // The lambda has assigned contentFile by the time the awaited task completes without
            // throwing.
            return contentFile;
        }

        /// <summary>
        /// For example, "model.glb" gives "model".
        /// </summary>
        public string NameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(this.Name);

        public override DateTime LastModified => this.FileInfo.LastWriteTimeUtc;

        /// <summary>
        /// Includes the leading dot, such as ".glb", which is the form FindFilesByExtension
        /// compares against.
        /// </summary>
        public string Extension => this.FileInfo.Extension;

        /// <summary>
        /// On Windows, backslashes become forward slashes, so paths look the same on every
        /// platform.
        /// </summary>
        public override string FullPath => this.FileInfo.FullName.Replace(System.IO.Path.DirectorySeparatorChar, '/');

        public async Task<byte[]> GetDataAsync()
        {
            byte[] data;

            using (FileStream fs = this.FileInfo.OpenRead())
            {
                // The buffer is sized from the stream length taken at open time.
                data = new byte[fs.Length];
                _ = await fs.ReadAsync(data, 0, (int)fs.Length);
            }

            return data;
        }

        /// <summary>
        /// Does not add itself to parent.Files; CreateSubElements and CreateContentFile do that.
        /// base.SetName runs the overridden Refresh while the parent is still unset, so the
        /// FileInfo built here is kept, and base.Move then only links the parent.
        /// </summary>
        public ContentFile(string fileName, ContentDirectory parentDirectory)
        {
            if (parentDirectory == null)
            {
                throw new ArgumentNullException("parent");
            }

            var fileInfo = new FileInfo(System.IO.Path.Combine(parentDirectory.FullPath, fileName));

            if (!fileInfo.Exists)
            {
                throw new ArgumentException("The file info must identify an existing file");
            }

            _ = this.FileInfo = fileInfo ?? throw new ArgumentNullException(nameof(fileInfo));

            _ = base.SetName(this.FileInfo.Name);

            _ = base.Move(parentDirectory);
        }

        public FileStream? OpenReader()
        {
            return this.FileInfo?.OpenRead();
        }

        /// <summary>
        /// FileMode.Truncate drops the current contents and throws if the file no longer exists;
        /// the caller owns and must dispose the stream.
        /// </summary>
        public FileStream? OpenWrite()
        {
            return this.FileInfo?.Open(FileMode.Truncate, FileAccess.Write);
        }

        public override bool Move(ContentDirectory newParentDirectory)
        {
            if (newParentDirectory == null)
            {
                throw new ArgumentNullException(nameof(newParentDirectory));
            }

            // Moving into the current parent changes nothing and still returns true.
            if (this.ParentDirectory != newParentDirectory)
            {
                var newPath = System.IO.Path.Combine(newParentDirectory.FullPath, this.Name);

                // A name clash in the target returns false before anything on disk or in memory
                // changes.
                if (File.Exists(newPath))
                {
                    return false;
                }

                // The disk move comes first, so if it throws, both parents' maps stay as they
                // were.
                this.FileInfo.MoveTo(newPath);
                this.FileInfo.Refresh();

                // The entry is removed under the unchanged Name from the old parent; a missing key
                // throws.
                if (this.ParentDirectory?.Files.TryRemove(this.Name, out _) == false)
                {
                    throw new Exception($"The file {this.Name} can not be removed");
                }

                // This switches ParentDirectory to the new parent, so the TryAdd below targets the
                // new map.
                _ = base.Move(newParentDirectory);

                if (this.ParentDirectory?.Files.TryAdd(this.Name, this) == false)
                {
                    throw new Exception($"The file {this.Name} can not be added");
                }
            }

            return true;
        }

        public override bool SetName(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException(nameof(newName));
            }

            // Renaming to the current name is a no-op that returns true; an existing file at the
            // target returns false.
            if (this.FileInfo.Name != newName)
            {
                string newPath = System.IO.Path.Combine(this.ParentDirectory.FullPath, newName);
                if (File.Exists(newPath))
                {
                    return false;
                }

                this.FileInfo.MoveTo(newPath);
                this.FileInfo.Refresh();

                // The parent's Files map is rekeyed to the new name after this rename.
                _ = this.ParentDirectory?.Files.TryRemove(this.Name, out _);
                // This must sit between the remove and the add: it changes Name, and its Refresh
                // call rebuilds FileInfo from the parent path and the new name.
                _ = base.SetName(newName);
                _ = this.ParentDirectory?.Files.TryAdd(this.Name, this);
            }

            return true;
        }

        /// <summary>
        /// Changes only the in-memory name, with no disk rename and no rekeying of the parent's
        /// Files map; FileInfo then points at the parent path plus the new name whether or not such
        /// a file exists.
        /// </summary>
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
            // A file with no parent keeps its current FileInfo.
            if (this.ParentDirectory != null)
            {
                var filePath = System.IO.Path.Combine(this.ParentDirectory.FullPath, this.Name);
                this.FileInfo = new FileInfo(filePath);
            }

            base.Refresh();
        }

        /// <summary>
        /// For example, on "a.png", a newName of "b" calls SetName("b.png").
        /// </summary>
        public bool SetNameWithoutExtension(string newName)
        {
            return this.SetName(newName + this.Extension);
        }

        public override void Delete()
        {
            // Refreshing first makes Exists reflect the disk now, not the cached state; a file
            // already gone is still removed from the parent's map.
            this.FileInfo.Refresh();
            if (this.FileInfo.Exists)
            {
                this.FileInfo.Delete();
                this.FileInfo.Refresh();
            }

            if (this.ParentDirectory?.Files.TryRemove(this.Name, out _) == false)
            {
                throw new Exception($"The file {this.Name} can not be removed");
            }
        }

        public override string ToString()
        {
            return $"ContentFile [{this.FullPath}]";
        }
    }
}
