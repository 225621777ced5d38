using System.Collections.Generic;
using System.Reflection;

namespace Evergine.Framework.Helpers.BoolEvaluation
{
    internal class ParserSettings
    {
        private readonly Dictionary<string, Identifier> identifiers;
        private readonly HashSet<MethodInfo> extensionMethods;

        public ParserSettings(bool caseInsensitive)
        {
            // Keys compare with invariant culture, ignoring case when caseInsensitive is set, so "TRUE" and "True" both find
            // the "true" literal.
            this.KeyComparer = caseInsensitive ? System.StringComparer.InvariantCultureIgnoreCase : System.StringComparer.InvariantCulture;
            this.identifiers = new Dictionary<string, Identifier>(this.KeyComparer);
            this.extensionMethods = new HashSet<MethodInfo>();
        }

        public IDictionary<string, Identifier> Identifiers
        {
            get
            {
                return this.identifiers;
            }
        }

        public IEqualityComparer<string> KeyComparer { get; private set; }
    }
}
