/*
 * Describes one animation clip taken from a source track: its name, start and end times, additive
 * reference settings, root-motion options, in-place mode, clip type and keyframe events.
 */
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Framework.Animation;

namespace Evergine.Exporter.Assets.Model.Animations
{
    public class AnimationClipModel
    {
        [EvergineMember]
        public string SourceTrack { get; set; }

        public string Name { get; set; }

        [DontRenderProperty]
        public float StartTime { get; set; }

        [DontRenderProperty]
        public float EndTime { get; set; }

        [RenderProperty(AttachToTag = 1, AttachToValue = true)]
        public int AdditiveReferenceFrame { get; set; }

        public string AdditiveReferenceSourceTrack { get; set; }

        [RenderProperty(Tag = 2)]
        public bool RootMotion { get; set; }

        public string RootMotionNode { get; set; }

        public AnimationInPlaceMode InPlaceMode { get; set; }

        public AnimationClipType Type { get; set; }

        public List<AnimationKeyframeEvent> Events { get; set; }

        public AnimationClipModel()
        {
            // Events starts as an empty list, so callers can add to it without a null check.
            this.Events = new List<AnimationKeyframeEvent>();
        }
    }
}
