/*
 * Holds one node of a model hierarchy: its local translation, orientation and scale, a parent
 * link, children both as objects and as indices, and an optional mesh, skin and morph weights.
 * World transforms and the dotted node path are derived by walking Parent links up to the root,
 * and the path is cached after its first non-empty result.
 */
using Evergine.Mathematics;
using System.Text;

namespace Evergine.Framework.Graphics
{
    public class NodeContent
    {
        public string Name;
        private string nodePath;
        public NodeContent Parent;
        public NodeContent[] Children;
        public int[] ChildIndices;
        public Vector3 Translation;
        public Quaternion Orientation;
        public Vector3 Scale;
        public MeshContainer Mesh;
        public float[] MorphTargetWeights { get; set; }
        public SkinContent Skin;

        /// <summary>
        /// Path to this node. That is, sequence of parent nodes structure.
        /// </summary>
        public string NodePath
        {
            get
            {
                // Computed on first read and cached. An empty result is recomputed on each read,
                // and a later change to Name or Parent does not update the cached path.
                if (string.IsNullOrEmpty(this.nodePath))
                {
                    this.nodePath = this.GetNodePath();
                }

                return this.nodePath;
            }
        }

        public Matrix4x4 Transform
        {
            get
            {
                return Matrix4x4.CreateFromTRS(this.Translation, this.Orientation, this.Scale);
            }
        }

        public Matrix4x4 AbsoluteTransform
        {
            get
            {
                if (this.Parent != null)
                {
                    // Combines this node's Transform with the parent's absolute transform,
                    // recursing until a node with no parent.
                    return this.Transform * this.Parent.AbsoluteTransform;
                }

                return this.Transform;
            }
        }

        /// <summary>
        /// Same chain as AbsoluteTransform, but the topmost node contributes identity instead of
        /// its own transform. The result is relative to the root's frame, which
        /// Model.RefreshBoundingBox uses when there is a single root.
        /// </summary>
        public Matrix4x4 BBoxAbsoluteTransform
        {
            get
            {
                if (this.Parent != null)
                {
                    return this.Transform * this.Parent.BBoxAbsoluteTransform;
                }
                else
                {
                    return Matrix4x4.Identity;
                }
            }
        }

        public NodeContent()
        {
            this.Name = string.Empty;
            this.Orientation = Quaternion.Identity;
            this.Scale = Vector3.One;
            this.Mesh = null;
            this.Skin = null;
            this.Children = null;
            this.Parent = null;
        }

        public override string ToString()
        {
            return this.GetType().Name + ": " + this.Name;
        }

        /// <summary>
        /// Gets the node path to this node. That is, sequence of parent nodes structure.
        /// </summary>
        private string GetNodePath()
        {
            var sb = new StringBuilder();
            this.GetNodePath(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Recursive backwards search for names of parents.
        /// </summary>
        private void GetNodePath(StringBuilder sb)
        {
            // The parent's path is appended before this name, giving root-first names joined by
            // '.', such as "Root.Arm.Hand".
            if (this.Parent != null)
            {
                this.Parent.GetNodePath(sb);
                sb.Append('.');
            }

            sb.Append(this.Name);
        }
    }
}
