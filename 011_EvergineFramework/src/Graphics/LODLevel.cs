namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// All LODEntry components sharing one LOD index, toggled together.
    /// </summary>
    public class LODLevel
    {
        /// <summary>
        /// Gets or sets the LOD level.
        /// </summary>
        public int LOD { get; set; }

        /// <summary>
        /// Gets or sets the LOD entries.
        /// </summary>
        public LODEntry[] Entries { get; set; }

        public void EnableLOD()
        {
            this.RefreshLOD(true);
        }

        public void DisableLOD()
        {
            this.RefreshLOD(false);
        }

        public void RefreshLOD(bool isEnabled)
        {
            for (int i = 0; i < this.Entries.Length; i++)
            {
                this.Entries[i].RefreshLOD(isEnabled);
            }
        }
    }
}
