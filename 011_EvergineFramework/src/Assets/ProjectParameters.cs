namespace Evergine.Framework.Assets
{
    /// <summary>
    /// The project settings handed to the asset importers.
    /// </summary>
    public class ProjectParameters
    {
    }
}
