/*
 * Pairs a directive name with the ID of the group it belongs to.
 */
using System;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct Directive
    {
        public Guid GroupID;
        public string Name;

        public Directive(Guid groupID, string directiveName)
        {
            this.GroupID = groupID;
            this.Name = directiveName;
        }
    }
}
