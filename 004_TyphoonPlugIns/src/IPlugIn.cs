/*
 * Contract for a plug-in: its menu name, progress status, window drawing, and entity creation.
 */
using Evergine.Framework;

namespace Typhoon.PlugIns
{
    public interface IPlugIn
    {
        string MenuItemName { get; }

        PlugInStatus Status { get; }

        void DrawWindow();

        Entity CreateEntity();
    }
}
