// Working replacement: glTF 2.0 animations and skins (members the importer reads).
namespace glTFLoader.Schema
{
    public class Animation
    {
        public string Name { get; set; }

        public AnimationChannel[] Channels { get; set; }

        public AnimationSampler[] Samplers { get; set; }
    }

    /// <summary>
    /// Keyframe times (<see cref="Input"/> accessor) and values (<see cref="Output"/> accessor).
    /// </summary>
    public class AnimationSampler
    {
        public enum InterpolationEnum
        {
            LINEAR = 0,
            STEP = 1,
            CUBICSPLINE = 3,
        }

        public int Input { get; set; }

        public int Output { get; set; }

        public InterpolationEnum Interpolation { get; set; } = InterpolationEnum.LINEAR;
    }

    public class AnimationChannel
    {
        /// <summary>
        /// Index of the sampler in the animation.
        /// </summary>
        public int Sampler { get; set; }

        public AnimationChannelTarget Target { get; set; }
    }

    public class AnimationChannelTarget
    {
        public enum PathEnum
        {
            translation,
            rotation,
            scale,
            weights,
        }

        public int? Node { get; set; }

        public PathEnum Path { get; set; }
    }

    public class Skin
    {
        public string Name { get; set; }

        public int? InverseBindMatrices { get; set; }

        public int? Skeleton { get; set; }

        public int[] Joints { get; set; }
    }
}
