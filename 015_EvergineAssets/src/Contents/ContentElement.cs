/*
 * Abstract base for files and directories that stores a name, an optional parent directory and a
 * slash-separated relative path cached until marked dirty. SetName, UpdateName, Refresh and Move
 * all set DirtyPath, and the next read of RelativePath rebuilds it from the parent's RelativePath.
 * An element with no parent is a root whose relative path is empty, so its direct children get
 * just their name. Subclasses supply FullPath, LastModified and Delete, and extend the rename and
 * move methods to act on disk.
 */
using System;

namespace Evergine.Assets.Contents
{
    public abstract class ContentElement
    {
        private string? name;
        private string? path;
        private ContentDirectory? directory;

        public abstract DateTime LastModified { get; }

        public abstract string FullPath { get; }

        public abstract void Delete();

        public virtual bool DirtyPath { get; set; }

        public virtual string Name => this.name!;

        public string RelativePath
        {
            get
            {
                if (this.DirtyPath)
                {
                    if (this.directory != null)
                    {
                        // Reading the parent's RelativePath rebuilds it first if it is dirty, so
                        // the chain is resolved up to the root; for example, root, then
                        // "Textures", then "a.png" gives "Textures/a.png".
                        var parentPath = this.directory.RelativePath;
                        if (string.IsNullOrEmpty(parentPath))
                        {
                            this.path = this.name;
                        }
                        else
                        {
                            this.path = parentPath + "/" + this.name;
                        }
                    }
                    else
                    {
                        this.path = string.Empty;
                    }

                    // Clearing the flag lets later reads return the cached path until a rename,
                    // move or Refresh marks it dirty again.
                    this.DirtyPath = false;
                }

                return this.path!;
            }
        }

        /// <summary>
        /// Returns null for a root despite the non-nullable type, which is why the Refresh
        /// overrides check for null.
        /// </summary>
        public virtual ContentDirectory ParentDirectory => this.directory!;

        /// <summary>
        /// Here SetName and UpdateName do the same thing; the subclass overrides differ, with
        /// SetName renaming on disk and UpdateName changing only the in-memory name.
        /// </summary>
        public virtual bool SetName(string newName)
        {
            this.name = newName;
            this.Refresh();
            return true;
        }

        public virtual bool UpdateName(string newName)
        {
            this.name = newName;
            this.Refresh();
            return true;
        }

        public virtual void Refresh()
        {
            this.DirtyPath = true;
        }

        /// <summary>
        /// Only relinks the parent and marks the path dirty; disk moves and updates to the parent's
        /// dictionaries are done by the subclass overrides.
        /// </summary>
        public virtual bool Move(ContentDirectory newParentDirectory)
        {
            this.directory = newParentDirectory;
            this.DirtyPath = true;
            return true;
        }
    }
}
