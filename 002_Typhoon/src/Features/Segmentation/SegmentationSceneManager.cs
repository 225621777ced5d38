using System.IO;
using System.Linq;
using System.Text.Json;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Services;
using Evergine.Framework.Threading;
using Evergine.Mathematics;
using Typhoon.PlugIns;

namespace Typhoon.Features.Segmentation;

/// <summary>
/// Imports segmentations: a JSON array of objects, each with an integer "label", a "center"
/// [x, y, z] and a "size" [x, y, z]. One entity per file (tagged Segmentation) holds a labelled
/// box per object.
/// </summary>
public class SegmentationSceneManager : SceneManager
{
    [BindService]
    private AssetsService assetsService = null!;

    public void Import(string filePath)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(filePath));
        var prefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Segmentation.SegmentationBB_weprefab);

        var root = new Entity(Path.GetFileNameWithoutExtension(filePath).Replace('.', '_'))
        {
            Tag = FileType.Segmentation.ToString(),
        }
            .AddComponent(new Transform3D())
            .AddComponent(new SceneItemFileInfo { FilePath = filePath, FileType = FileType.Segmentation });

        int index = 0;
        foreach (var item in document.RootElement.EnumerateArray())
        {
            var box = prefab.Instantiate();
            int label = item.GetProperty("label").GetInt32();
            box.Name = $"{index++}_{label}";

            var transform = box.FindComponent<Transform3D>();
            transform.LocalPosition = ReadVector(item.GetProperty("center"));
            transform.LocalScale = ReadVector(item.GetProperty("size"));
            box.FindComponent<SegmentationBBDrawable>().Label = label;

            root.AddChild(box);
        }

        // Import runs on the load's own thread: the add waits for the frame thread.
        EvergineForegroundTask.Run(() => this.Managers.EntityManager.Add(root)).Wait();
    }

    private static Vector3 ReadVector(JsonElement element)
    {
        var values = element.EnumerateArray().Select(v => v.GetSingle()).ToArray();
        return new Vector3(values[0], values[1], values[2]);
    }
}
