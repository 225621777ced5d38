/*
 * Holds a parsed PLY header: format, version, comments, and an ordered list of elements with their
 * named, typed properties. Each name lookup returns the first match, or null when none exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;

public class PLYHeader
{
    public string Format { get; set; }
    public string Version { get; set; }
    public List<string> Comments { get; set; } = [];
    public List<Element> Elements { get; set; } = [];

    public bool IsCompressed => this.Elements.Any(e => e.Name == "chunk");

    public Element GetElement(string name) => this.Elements.Where(e => e.Name == name).FirstOrDefault();

    public class Element
    {
        public string Name { get; set; }
        public int Count { get; set; }
        public List<Property> Properties { get; set; } = [];

        /// <summary>
        /// Assumes 4 bytes per property, so 12 properties give 48 bytes; SH rows are instead read
        /// as one byte per property.
        /// </summary>
        public int Stride => this.Properties.Count * 4;
        public int NumProperties => this.Properties.Count;

        public bool GetProperty(string name, out Property property)
        {
            property = this.Properties.Where(p => p.Name == name).FirstOrDefault();
            return property is not null;
        }
    }

    public class Property
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }
}
