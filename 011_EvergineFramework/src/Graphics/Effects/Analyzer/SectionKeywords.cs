/*
 * Pairs the begin and end keywords that delimit a section with the kind of section they open.
 */
namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class SectionKeywords
    {
        public string BeginKeyword;
        public string EndKeyword;
        public SectionTypes Type;

        public SectionKeywords(string beginKeyword, string endKeyword, SectionTypes type)
        {
            this.BeginKeyword = beginKeyword;
            this.EndKeyword = endKeyword;
            this.Type = type;
        }

        /// <summary>
        /// Three section kinds, numbered 0 to 2 in declaration order since no values are given.
        /// </summary>
        public enum SectionTypes
        {
            ResourceLayout,
            Pass,
            Library,
        }
    }
}
