/*
 * Exposes the loaded scene entities, a settable selected entity, asynchronous file opening, and
 * export of the selected point cloud to a chosen format.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework;

namespace Typhoon.PlugIns
{
    public interface IIOService
    {
        Entity Selected { get; set; }

        List<Entity> GetLoadedItems();

        Task OpenAsync(string filePath);

        void ExportSelectedPointCloud(string filePath, PointCloudExportFileType fileType);
    }
}
