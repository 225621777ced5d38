/*
 * Section subtype holding code blocks, in a list created empty, plus a directive array that stays
 * null until assigned.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class GlobalSection : Section
    {
        public List<CodeBlock> Blocks;
        public string[] UsedDirectives;

        public GlobalSection()
            : base()
        {
            this.Blocks = new List<CodeBlock>();
        }
    }
}
