/*
 * Holds an animation track's name, duration and framerate, without logic.
 */
namespace Evergine.Framework.Assets.Importers
{
    public class AnimationTrackModel
    {
        public string Name { get; set; }

        public float Duration { get; set; }

        public float Framerate { get; set; }
    }
}
