/*
 * Holds one ordered set of directives; a default instance leaves the Combination array null.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct DirectivesCombination
    {
        public Directive[] Combination;

        public DirectivesCombination(params Directive[] combination)
        {
            this.Combination = combination;
        }
    }
}
