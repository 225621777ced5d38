/*
 * Describes one animation channel: the node it drives, its duration, the targeted property and a
 * sampler index. It reads and writes these as four binary values.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.GltfModel;
using System.IO;

namespace Evergine.Framework.Assets.Importers.GltfModel
{
    public class AnimationChannelModel
    {
        /// <summary>
        /// Stored as an int, so reordering these members changes the meaning of existing data.
        /// </summary>
        public enum AnimationChannelTargets
        {
            Translation,
            Rotation,
            Scale,
            Weights,
        }

        public float Duration;
        public int NodeIndex;
        public AnimationChannelTargets Target;
        public int Sampler;

        /// <summary>
        /// The stream order is NodeIndex, Duration, Target, Sampler, which differs from the order
        /// the fields are declared in; Write must keep the same order.
        /// </summary>
        public static AnimationChannelModel Read(BinaryReader reader)
        {
            return new AnimationChannelModel
            {
                NodeIndex = reader.ReadInt32(),
                Duration = reader.ReadSingle(),
                Target = (AnimationChannelTargets)reader.ReadInt32(),
                Sampler = reader.ReadInt32(),
            };
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.NodeIndex);
            writer.Write(this.Duration);
            writer.Write((int)this.Target);
            writer.Write(this.Sampler);
        }

        public AnimationChannelModel SubChannel(float startTime, float endTime)
        {
            return null;
        }
    }
}
