/*
 * One extra condition of a code block, holding its expression, lines and nested child blocks.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct AdditionalCondition
    {
        public string Expression;

        public LineInfo[] Lines;

        public List<CodeBlock> ChildBlocks;
    }
}
