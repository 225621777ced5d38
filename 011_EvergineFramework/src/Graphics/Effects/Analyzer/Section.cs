/*
 * Base for the parsed sections, keeping raw lines in a list created empty per instance.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class Section
    {
        public List<LineInfo> RawLines;

        public Section()
        {
            this.RawLines = new List<LineInfo>();
        }
    }
}
