/*
 * Entity component recording a source file path and its content kind; each FilePath assignment
 * raises OnFilePathChanged with the new path, even when the value is unchanged.
 */
using Evergine.Framework;

namespace Typhoon.PlugIns
{
    public class SceneItemFileInfo : Component
    {
        private string filePath;
        public event System.EventHandler<string> OnFilePathChanged;

        public string FilePath
        {
            get => this.filePath;
            set
            {
                this.filePath = value;
                this.OnFilePathChanged?.Invoke(this, this.filePath);
            }
        }

        public FileType FileType { get; set; }
    }
}
