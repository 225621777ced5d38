/*
 * Pairs a pass name with a directives combination under a new GUID, with Success starting as
 * false. It renders the combination's directive names either as an array or as one space-separated
 * string.
 */
using System;
using System.Text;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct PassCombination
    {
        public Guid ID;
        public string PassName;
        public DirectivesCombination Directives;
        public bool Success;

        /// <summary>
        /// Passes a default combination, whose array is null, so both string methods return empty
        /// results.
        /// </summary>
        public PassCombination(string pass)
            : this(pass, default(DirectivesCombination))
        {
        }

        public PassCombination(string pass, DirectivesCombination directives)
        {
            this.ID = Guid.NewGuid();
            this.PassName = pass;
            this.Directives = directives;
            this.Success = false;
        }

        public string[] DirectivesStringArray()
        {
            if (this.Directives.Combination == null)
            {
                return new string[0];
            }

            var directives = this.Directives.Combination;
            var directiveString = new string[directives.Length];
            for (int i = 0; i < directives.Length; i++)
            {
                directiveString[i] = directives[i].Name;
            }

            return directiveString;
        }

        public string DirectivesAsString()
        {
            var directives = this.Directives.Combination;
            var builder = new StringBuilder();
            if (directives != null)
            {
                for (int i = 0; i < directives.Length; i++)
                {
                    // A space goes only between names, so names A and B give "A B" with no leading
                    // or trailing space.
                    if (i > 0)
                    {
                        builder.Append(' ');
                    }

                    builder.Append(directives[i].Name);
                }
            }

            return builder.ToString();
        }
    }
}
