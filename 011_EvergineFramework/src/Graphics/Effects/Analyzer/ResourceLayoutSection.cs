/*
 * Holds what is parsed for a resource layout section: directive groups, the graphics resources it
 * declares and struct descriptions, each in a list created empty per instance. DirectiveExists
 * finds the group whose directives include a given string.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class ResourceLayoutSection : Section
    {
        public const string DirectivesKeyword = "Directives";

        public List<DirectivesGroup> DirectivesGroups;
        public List<GraphicsResourceInfo> ResourceLayoutInfo;
        public List<StructInfo> StructsInfo;

        public ResourceLayoutSection()
            : base()
        {
            this.DirectivesGroups = new List<DirectivesGroup>();
            this.ResourceLayoutInfo = new List<GraphicsResourceInfo>();
            this.StructsInfo = new List<StructInfo>();
        }

        public bool DirectiveExists(string directive, out Guid id)
        {
            // Groups are scanned in list order and directives in array order with exact string
            // equality; the first match returns that group's ID.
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

            // Not found, including when DirectivesGroups is empty: id is Guid.Empty and the result
            // is false.
            id = default;
            return false;
        }
    }
}
