/*
 * Serializes an animation clip's name, duration, samplers, channels and keyframe events to a
 * binary stream, reads it back, and cuts a time range out of it as a new clip. Write and Read must
 * agree field by field: name, duration, then the sampler count and samplers, then the channel
 * count and channels, then the event count and each event's tag, time and value. GetSubAnimation
 * clamps the requested range and asks each channel for its own sub-channel.
 */
namespace Evergine.Framework.Assets.AssetParts
{
    using System;
    using System.IO;
    using Evergine.Exporter.Assets.Model;
    using Evergine.Exporter.Assets.Model.Animations;
    using Evergine.Framework.Animation;
    using Evergine.Framework.Assets.GltfModel;
    using Evergine.Framework.Assets.Importers.GltfModel;

    /// <summary>
    /// Model for <see cref="Animation3D"/> assets.
    /// </summary>
    public class AnimationInfoPart : AssetPart
    {
        /// <summary>
        /// The name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The duration.
        /// </summary>
        public float Duration;

        /// <summary>
        /// The channels.
        /// </summary>
        public AnimationChannelModel[] Channels;

        /// <summary>
        /// The samplers.
        /// </summary>
        public AnimationSamplerModel[] Samplers;

        /// <summary>
        /// The events.
        /// </summary>
        public AnimationKeyframeEvent[] Events;

        /// <summary>
        /// Animation type. Additive or normal.
        /// </summary>
        public AnimationClipType Type;

        /// <summary>
        /// Animations in-place mode.
        /// </summary>
        public AnimationInPlaceMode InPlaceMode;

        /// <inheritdoc/>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Name);
            writer.Write(this.Duration);
            // Each array is written after its length, so Read can allocate the array before
            // reading its elements; samplers must come before channels, as Read expects.
            writer.Write(this.Samplers.Length);
            foreach (var sampler in this.Samplers)
            {
                sampler.Write(writer);
            }

            writer.Write(this.Channels.Length);
            foreach (var channel in this.Channels)
            {
                channel.Write(writer);
            }

            // A null Events array is written as a count of zero, so it reads back as an empty
            // array rather than null.
            if (this.Events != null)
            {
                writer.Write(this.Events.Length);

                int eventNumber = 0;
                foreach (var channel in this.Events)
                {
                    // An empty or null tag is replaced by the event's position in the array, so an
                    // untagged third event is written as Event2; the counter also advances past
                    // tagged events.
                    writer.Write(string.IsNullOrEmpty(channel.Tag) ? $"Event{eventNumber}" : channel.Tag);
                    writer.Write(channel.Time);
                    // A null value is written as an empty string, because BinaryWriter throws on a
                    // null string.
                    writer.Write(channel.Value ?? string.Empty);
                    eventNumber++;
                }
            }
            else
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// Reads the part info from a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The read part.</returns>
        public static AnimationInfoPart Read(BinaryReader reader)
        {
            // Name and duration are read first, mirroring the first two writes in Write.
            var animationInfo = new AnimationInfoPart()
            {
                Name = reader.ReadString(),
                Duration = reader.ReadSingle(),
            };

            int numberOfSamplers = reader.ReadInt32();
            animationInfo.Samplers = new AnimationSamplerModel[numberOfSamplers];
            for (int i = 0; i < numberOfSamplers; i++)
            {
                var sampler = AnimationSamplerModel.Read(reader);
                animationInfo.Samplers[i] = sampler;
            }

            int channelCount = reader.ReadInt32();
            animationInfo.Channels = new AnimationChannelModel[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                AnimationChannelModel channel = AnimationChannelModel.Read(reader);
                animationInfo.Channels[i] = channel;
            }

            int eventsCount = reader.ReadInt32();
            // The events array is always allocated, even when the count is zero.
            animationInfo.Events = new AnimationKeyframeEvent[eventsCount];
            for (int i = 0; i < eventsCount; i++)
            {
                var customEvent = new AnimationKeyframeEvent()
                {
                    Tag = reader.ReadString(),
                    Time = reader.ReadSingle(),
                    Value = reader.ReadString(),
                };

                animationInfo.Events[i] = customEvent;
            }

            return animationInfo;
        }

        /// <summary>
        /// Get a sub-animation.
        /// </summary>
        /// <param name="name">The animation name.</param>
        /// <param name="startTime">The starting time.</param>
        /// <param name="endTime">The ending time.</param>
        /// <returns>New animation.</returns>
        public AnimationInfoPart GetSubAnimation(string name, float startTime, float endTime)
        {
            // The range is clamped to [0, Duration] and the end is never left before the start.
            // With Duration 2, start -1 and end 5 become 0 and 2, giving a duration of 2. Start 3
            // and end 1 leave the end at 1, which is then raised to 3, giving a duration of 0.
            if (startTime < 0)
            {
                startTime = 0;
            }

            if (endTime > this.Duration)
            {
                endTime = this.Duration;
            }

            if (endTime < startTime)
            {
                endTime = startTime;
            }

            // The new clip gets only a name, the range length and the channels; Samplers, Events,
            // Type and InPlaceMode keep their default values.
            var subAnimation = new AnimationInfoPart()
            {
                Duration = endTime - startTime,
                Name = name,
                Channels = new AnimationChannelModel[this.Channels.Length],
            };

            for (int i = 0; i < this.Channels.Length; i++)
            {
                // Each channel is cut using the absolute start and end times, while the clip's
                // Duration stores only their difference.
                subAnimation.Channels[i] = this.Channels[i].SubChannel(startTime, endTime);
            }

            return subAnimation;
        }
    }
}
