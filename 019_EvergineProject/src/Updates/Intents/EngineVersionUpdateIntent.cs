/*
 * Update request that carries the engine version string to move to; the string is set at
 * construction and cannot change afterwards.
 */
namespace Evergine.Project.Updates.Intents
{
    public class EngineVersionUpdateIntent : UpdateIntent
    {
        public EngineVersionUpdateIntent(string newVersion)
        {
            this.NewVersion = newVersion;
        }

        public string NewVersion { get; }
    }
}
