namespace Evergine.Project.Models
{
    /// <summary>
    /// Add-on specification, as read from the add-on's "&lt;Name&gt;.wespec" YAML file.
    /// </summary>
    public class AddOnSpecificationModel
    {
        public string Id { get; set; }

        public string Authors { get; set; }

        public string Owners { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string[] Tags { get; set; }

        /// <summary>
        /// NuGet packages the add-on needs, each "Name" or "Name Version".
        /// </summary>
        public string[] Nugets { get; set; }

        public static EvergineAddOnMetadata ConvertTo(AddOnSpecificationModel model)
        {
            return new EvergineAddOnMetadata
            {
                Authors = model.Authors,
                Owners = model.Owners,
                Description = model.Description,
                Icon = model.Icon,
                Tags = model.Tags,
                NuGets = model.Nugets,
            };
        }
    }
}
