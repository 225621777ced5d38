// Working replacement: glTF 2.0 meshes and primitives (members the importer reads).
using System.Collections.Generic;

namespace glTFLoader.Schema
{
    public class Mesh
    {
        public string Name { get; set; }

        public MeshPrimitive[] Primitives { get; set; }

        public float[] Weights { get; set; }
    }

    public class MeshPrimitive
    {
        public enum ModeEnum
        {
            POINTS = 0,
            LINES = 1,
            LINE_LOOP = 2,
            LINE_STRIP = 3,
            TRIANGLES = 4,
            TRIANGLE_STRIP = 5,
            TRIANGLE_FAN = 6,
        }

        /// <summary>
        /// Attribute semantic (POSITION, NORMAL, TEXCOORD_0 ...) to accessor index.
        /// </summary>
        public Dictionary<string, int> Attributes { get; set; }

        public int? Indices { get; set; }

        public int? Material { get; set; }

        public ModeEnum Mode { get; set; } = ModeEnum.TRIANGLES;

        /// <summary>
        /// Morph targets, each an attribute semantic to accessor index map.
        /// </summary>
        public Dictionary<string, int>[] Targets { get; set; }
    }
}
