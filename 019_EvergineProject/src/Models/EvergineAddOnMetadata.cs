/*
 * Holds an add-on's optional descriptive fields; any of them may be null when the source gives no
 * value.
 */
namespace Evergine.Project.Models
{
    public class EvergineAddOnMetadata
    {
        public string Authors { get; set; }

        public string Owners { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string[] Tags { get; set; }

        public string[] NuGets { get; set; }
    }
}
