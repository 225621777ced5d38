using System;
using System.IO;
using System.Text;
using Evergine.Common;
using Evergine.Mathematics;

namespace Evergine.AssetSources.Nodes
{
    /// <summary>
    /// Represents a single node in gltf file.
    /// </summary>
    public class NodeInfo
    {
        /// <summary>
        /// Name of the node.
        /// </summary>
        public string Name;

        /// <summary>
        /// Lazily filled by NodePath on first read and never cleared afterwards.
        /// </summary>
        private string nodePath;

        /// <summary>
        /// Array of indices of children for this node.
        /// </summary>
        public int[] ChildIndices;

        /// <summary>
        /// Reference to Parent node.
        /// </summary>
        public NodeInfo Parent;

        /// <summary>
        /// Gets the local 3d translation for the node.
        /// </summary>
        public Vector3 Translation;

        /// <summary>
        /// Gets the local 3d rotation for the node.
        /// </summary>
        public Quaternion Orientation;

        /// <summary>
        /// Gets the local 3d scale for the node.
        /// </summary>
        public Vector3 Scale;

        /// <summary>
        /// Gets or sets mesh index or -1 if this node doesn't have a mesh.
        /// </summary>
        public int Mesh;

        /// <summary>
        /// Gets or sets the morph target weights of this node.
        /// </summary>
        public float[] MorphTargetWeights { get; set; }

        /// <summary>
        /// Gets or sets skin index or -1 if this node doesn't have a skin.
        /// </summary>
        public int Skin;

        /// <summary>
        /// Gets path of this node.
        /// </summary>
        public string NodePath
        {
            get
            {
                // The cache is not refreshed when Name or Parent change later, so set them before
                // the first read. An empty result, such as a root with an empty name, is rebuilt
                // on every read.
                if (string.IsNullOrEmpty(this.nodePath))
                {
                    this.nodePath = this.GetNodePath();
                }

                return this.nodePath;
            }
        }

        /// <summary>
        /// Gets the local transform calculated from the T, R, S values of this node.
        /// </summary>
        public Matrix4x4 Transform => Matrix4x4.CreateFromTRS(this.Translation, this.Orientation, this.Scale);

        /// <summary>
        /// Recomputed through every ancestor on each read, with no caching, so the cost grows with
        /// depth. The parent's absolute matrix is the right operand; swapping the operands changes
        /// the result when the transforms do not commute.
        /// </summary>
        public Matrix4x4 AbsoluteTransform
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Transform * this.Parent.AbsoluteTransform;
                }

                return this.Transform;
            }
        }

        /// <summary>
        /// Identity orientation and unit scale with zero translation give an identity Transform.
        /// Mesh and Skin at -1 mean none.
        /// </summary>
        public NodeInfo()
        {
            this.Name = string.Empty;
            this.Orientation = Quaternion.Identity;
            this.Scale = Vector3.One;
            this.Skin = -1;
            this.Mesh = -1;
            this.ChildIndices = null;
            this.Parent = null;
        }

        public override string ToString()
        {
            return this.GetType().Name + ": " + this.Name;
        }

        /// <summary>
        /// Field order and the count-before-items layout must match Read exactly, or every later
        /// field is misread.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Name);
            writer.Write(this.Translation);
            writer.Write(this.Orientation);
            writer.Write(this.Scale);
            writer.Write(this.Mesh);
            writer.Write(this.Skin);

            if (this.MorphTargetWeights != null)
            {
                writer.Write(this.MorphTargetWeights.Length);
                for (int i = 0; i < this.MorphTargetWeights.Length; i++)
                {
                    writer.Write(this.MorphTargetWeights[i]);
                }
            }
            else
            {
                // Null weights are written as count 0, and Read turns 0 back into null, so a null
                // array and an empty array both round-trip to null.
                writer.Write(0);
            }

            // Null children are written as count 0, but Read always returns an array, empty in
            // that case.
            int childIndexCount = this.ChildIndices != null ? this.ChildIndices.Length : 0;
            writer.Write(childIndexCount);
            for (int i = 0; i < childIndexCount; i++)
            {
                writer.Write(this.ChildIndices[i]);
            }
        }

        /// <summary>
        /// Parent is not stored. After reading, it stays null until the caller relinks nodes
        /// through ChildIndices.
        /// </summary>
        public static NodeInfo Read(BinaryReader reader)
        {
            NodeInfo nodeInfo = new NodeInfo
            {
                Name = reader.ReadString(),
                Translation = reader.ReadVector3(),
                Orientation = reader.ReadQuaternion(),
                Scale = reader.ReadVector3(),
                Mesh = reader.ReadInt32(),
                Skin = reader.ReadInt32()
            };

            int morphTargetWeightsCount = reader.ReadInt32();
            // A zero or negative count leaves MorphTargetWeights null and reads no floats.
            if (morphTargetWeightsCount > 0)
            {
                nodeInfo.MorphTargetWeights = new float[morphTargetWeightsCount];
                for (int i = 0; i < morphTargetWeightsCount; i++)
                {
                    nodeInfo.MorphTargetWeights[i] = reader.ReadSingle();
                }
            }

            int childIndexCount = reader.ReadInt32();
            // A negative child count makes this allocation throw.
            nodeInfo.ChildIndices = new int[childIndexCount];
            for (int i = 0; i < childIndexCount; i++)
            {
                nodeInfo.ChildIndices[i] = reader.ReadInt32();
            }

            return nodeInfo;
        }

        private string GetNodePath()
        {
            var sb = new StringBuilder();
            this.GetNodePath(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Names are joined from the root down with '.', so root "Scene", child "Arm" and
        /// grandchild "Hand" give "Scene.Arm.Hand".
        /// </summary>
        private void GetNodePath(StringBuilder sb)
        {
            if (this.Parent != null)
            {
                this.Parent.GetNodePath(sb);
                sb.Append('.');
            }

            sb.Append(this.Name);
        }
    }
}
