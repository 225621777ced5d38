/*
 * Serialized shape of Evergine.config: source names mapped to source URIs.
 */
using System.Collections.Generic;

namespace Evergine.Project.Configuration
{
    public class EvergineConfiguration
    {
        public Dictionary<string, string> Sources { get; set; } = new Dictionary<string, string>();
    }
}
