/*
 * Pairs an interpolation mode and count with an input and an output accessor, and serializes them
 * as two int32s followed by each accessor's own layout. Read calls AccessorModel.Read, so either
 * accessor comes back null when its stored index is negative.
 */
using System.IO;

namespace Evergine.Framework.Assets.GltfModel
{
    public class AnimationSamplerModel
    {
        /// <summary>
        /// These integer values are stored in the stream as int32, so renumbering them changes how
        /// existing data is read.
        /// </summary>
        public enum InterpolationTypes
        {
            Linear = 0,
            Step = 1,
            CatmullRomSpline = 2,
            CubicSpline = 3,
        }

        public InterpolationTypes Interpolation;
        public int Count;
        public AccessorModel Input;
        public AccessorModel Output;

        public static AnimationSamplerModel Read(BinaryReader reader)
        {
            return new AnimationSamplerModel()
            {
                Interpolation = (InterpolationTypes)reader.ReadInt32(),
                Count = reader.ReadInt32(),
                Input = AccessorModel.Read(reader),
                Output = AccessorModel.Read(reader)
            };
        }

        /// <summary>
        /// Writes in the same order that Read consumes: interpolation, count, input, then output.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write((int)this.Interpolation);
            writer.Write(this.Count);
            this.Input.Write(writer);
            this.Output.Write(writer);
        }
    }
}
