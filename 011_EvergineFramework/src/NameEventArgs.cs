using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Arguments of a name change.
    /// </summary>
    public class NameEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameEventArgs"/> class.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        public NameEventArgs(string oldName, string newName)
        {
            this.OldName = oldName;
            this.NewName = newName;
        }

        /// <summary>
        /// Gets the old name.
        /// </summary>
        public string OldName { get; }

        /// <summary>
        /// Gets the new name.
        /// </summary>
        public string NewName { get; }
    }

    /// <summary>
    /// Arguments of a name check: a handler may refuse the name.
    /// </summary>
    public class ValidNameEventArgs : NameEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidNameEventArgs"/> class.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        public ValidNameEventArgs(string oldName, string newName)
            : base(oldName, newName)
        {
            this.IsValid = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the name is valid.
        /// </summary>
        public bool IsValid { get; set; }
    }
}
