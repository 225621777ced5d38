/*
 * Profile for file assets, adding nothing to AssetProfile.
 */
namespace Evergine.Assets.Exporters
{
    public class FileProfile : AssetProfile
    {
    }
}
