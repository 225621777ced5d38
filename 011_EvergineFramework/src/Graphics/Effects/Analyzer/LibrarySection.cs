/*
 * Holds what is parsed for a library section: directive groups, compiler parameters, code blocks,
 * used directives and struct descriptions. The lists and the compiler parameters are created per
 * instance, while UsedDirectives stays null until assigned. DirectiveExists reports which group
 * declares a given directive.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class LibrarySection : Section
    {
        public const string DirectivesKeyword = "Directives";
        public const string CompilationProfileKeyword = "Profile";

        public List<DirectivesGroup> DirectivesGroups;
        public CompilerParameters CompilerParameters = new CompilerParameters();
        public List<CodeBlock> Blocks;
        public string[] UsedDirectives;
        public List<StructInfo> StructsInfo;

        public LibrarySection()
            : base()
        {
            this.DirectivesGroups = new List<DirectivesGroup>();
            this.Blocks = new List<CodeBlock>();
            this.StructsInfo = new List<StructInfo>();
        }

        public bool DirectiveExists(string directive, out Guid id)
        {
            // Scans groups in list order and each group's directives in array order with exact
            // string equality; the first match wins, so a directive listed in both group 0 and
            // group 2 yields group 0's ID.
            for (int i = 0; i < this.DirectivesGroups.Count; i++)
            {
                var d = this.DirectivesGroups[i];
                for (int j = 0; j < d.Directives.Length; j++)
                {
                    if (d.Directives[j] == directive)
                    {
                        id = d.ID;
                        return true;
                    }
                }
            }

            // No group holds the directive, including when the list is empty: id becomes
            // Guid.Empty and false is returned.
            id = default;
            return false;
        }
    }
}
