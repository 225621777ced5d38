// Working replacement: the glTF 2.0 root object and its scene, node, buffer and accessor parts (members the importer reads).
namespace glTFLoader.Schema
{
    /// <summary>
    /// The root of a glTF document. Arrays absent from the file stay null.
    /// </summary>
    public class Gltf
    {
        public Accessor[] Accessors { get; set; }

        public Animation[] Animations { get; set; }

        public Buffer[] Buffers { get; set; }

        public BufferView[] BufferViews { get; set; }

        public Image[] Images { get; set; }

        public Material[] Materials { get; set; }

        public Mesh[] Meshes { get; set; }

        public Node[] Nodes { get; set; }

        public Sampler[] Samplers { get; set; }

        /// <summary>
        /// Index of the scene to show, when given.
        /// </summary>
        public int? Scene { get; set; }

        public Scene[] Scenes { get; set; }

        public Skin[] Skins { get; set; }

        public Texture[] Textures { get; set; }
    }

    public class Scene
    {
        /// <summary>
        /// Indices of the root nodes.
        /// </summary>
        public int[] Nodes { get; set; }
    }

    /// <summary>
    /// A node: its transform is <see cref="Matrix"/> (column-major) or translation, rotation
    /// (quaternion x, y, z, w) and scale; absent values keep the glTF defaults.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }

        public int[] Children { get; set; }

        public float[] Matrix { get; set; } = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public float[] Translation { get; set; } = new float[] { 0, 0, 0 };

        public float[] Rotation { get; set; } = new float[] { 0, 0, 0, 1 };

        public float[] Scale { get; set; } = new float[] { 1, 1, 1 };

        public int? Mesh { get; set; }

        public int? Skin { get; set; }

        public float[] Weights { get; set; }
    }

    /// <summary>
    /// Binary data: <see cref="Uri"/> is a data URI, a path relative to the .gltf file, or null
    /// for the BIN chunk of a .glb file.
    /// </summary>
    public class Buffer
    {
        public string Uri { get; set; }

        public int ByteLength { get; set; }
    }

    public class BufferView
    {
        public int Buffer { get; set; }

        public int ByteOffset { get; set; }

        public int ByteLength { get; set; }

        public int? ByteStride { get; set; }
    }

    public class Accessor
    {
        public enum ComponentTypeEnum
        {
            BYTE = 5120,
            UNSIGNED_BYTE = 5121,
            SHORT = 5122,
            UNSIGNED_SHORT = 5123,
            UNSIGNED_INT = 5125,
            FLOAT = 5126,
        }

        public enum TypeEnum
        {
            SCALAR,
            VEC2,
            VEC3,
            VEC4,
            MAT2,
            MAT3,
            MAT4,
        }

        public string Name { get; set; }

        public int? BufferView { get; set; }

        public int ByteOffset { get; set; }

        public ComponentTypeEnum ComponentType { get; set; }

        public bool Normalized { get; set; }

        public int Count { get; set; }

        public TypeEnum Type { get; set; }

        public float[] Max { get; set; }

        public float[] Min { get; set; }
    }
}
