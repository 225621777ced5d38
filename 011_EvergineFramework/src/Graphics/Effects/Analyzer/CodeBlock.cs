/*
 * Recursive tree node for analyzed code: a text block, or a condition block with its expression,
 * additional conditions and child blocks.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct CodeBlock
    {
        public enum Type
        {
            Text,
            Condition,
        }

        public Type BlockType;

        public string ConditionExpression;

        public LineInfo[] Lines;

        public AdditionalCondition[] AdditionalConditions;

        public List<CodeBlock> ChildBlocks;
    }
}
