/*
 * Holds an animation's channels, kept both as a list and as a map by ChannelKey, together with its
 * keyframe events and optional root-motion channels, and samples them at a given time into an
 * AnimationSample. ComputeRootMotion is called with the root node's world transform. It splits
 * that node's position and orientation curves into a cloned channel that carries the horizontal
 * travel and a remainder left in the original channel. GetSample then reads the clones to produce
 * per-frame position and rotation deltas. Between calls, state lives in an AnimationTrackContext:
 * the last time, the loop count, the last root offsets, and a ChannelsContext array that runs
 * parallel to Channels. The shared Clock's update count tells GetSample whether two samples come
 * from consecutive frames.
 */
using Evergine.Common.Attributes;
using Evergine.Exporter.Assets.Model.Animations;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Animation clip
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// The clock service
        /// </summary>
        private static Clock clockService = Application.Current.Container.Resolve<Clock>();

        /// <summary>
        /// Channels
        /// </summary>
        public List<AnimationChannel> Channels = new List<AnimationChannel>();

        /// <summary>
        /// Channels By key
        /// </summary>
        public Dictionary<string, AnimationChannel> ChannelsByKey = new Dictionary<string, AnimationChannel>();

        /// <summary>
        /// Clip events
        /// </summary>
        public SortedList<float, AnimationKeyframeEvent> Events = new SortedList<float, AnimationKeyframeEvent>();

        /// <summary>
        /// The name
        /// </summary>
        public string Name;

        /// <summary>
        /// Root motion position channel
        /// </summary>
        public AnimationChannel RootMotionPositionChannel;

        /// <summary>
        /// Root motion rotation channel
        /// </summary>
        public AnimationChannel RootMotionRotationChannel;

        /// <summary>
        /// The duration
        /// </summary>
        public float Duration;

        /// <summary>
        /// The framerate (in Frames Per Second)
        /// </summary>
        public float Framerate;

        /// <summary>
        /// Root motion node index
        /// </summary>
        public int RootMotionNodeIndex;

        /// <summary>
        /// In paln mode
        /// </summary>
        public AnimationInPlaceMode InPlaceMode;

        /// <summary>
        /// The animation type
        /// </summary>
        public AnimationClipType Type;

        /// <summary>
        /// Set by ComputeRootMotion to the root-motion travel and turn over one full pass of the
        /// clip; GetSample adds them once for each loop wrapped since the previous sample.
        /// </summary>
        private Vector3 positionLoopOffset;
        private Quaternion rotationLoopOffset;

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Runs only once: IsInitialized is set after every channel, including the root-motion
        /// clones, has been initialized, so later calls return at once.
        /// </summary>
        public void Initialize()
        {
            if (this.IsInitialized)
            {
                return;
            }

            foreach (AnimationChannel channel in this.Channels)
            {
                channel.Initialize();
            }

            this.RootMotionPositionChannel?.Initialize();
            this.RootMotionRotationChannel?.Initialize();

            this.IsInitialized = true;
        }

        /// <summary>
        /// Adds the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void AddChannel(AnimationChannel channel)
        {
            // Track is assigned before the duplicate check, so a channel rejected for an existing
            // key still points at this clip.
            channel.Track = this;
            string key = channel.ChannelKey;
            // The first channel with a given key is kept; later ones are dropped silently, so
            // Channels and ChannelsByKey stay the same size.
            if (ChannelsByKey.ContainsKey(key))
            {
                return;
            }

            this.Channels.Add(channel);
            this.ChannelsByKey[key] = channel;
        }

        /// <summary>
        /// Removes the channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public bool RemoveChannel(AnimationChannel channel)
        {
            // Removal goes by key; the list is touched only when the key was present.
            bool removed = this.ChannelsByKey.Remove(channel.ChannelKey);
            if (removed)
            {
                this.Channels.Remove(channel);
            }

            return removed;
        }

        /// <summary>
        /// Computes root motion using a temporal node.
        /// On this new hierachy for extract rootmotion with root node is not convinient.
        /// So, we must compute the rootmotion with a isolated node to keep curves in local space and then we can calculate deltas to apply in root node
        /// if inplace is apply to any channel root motion is created.
        /// </summary>
        /// <param name="rootMotionNodeWorldTransform">World Transform</param>
        public void ComputeRootMotion(Matrix4x4 rootMotionNodeWorldTransform)
        {
            Matrix4x4 invTransformOriginal = Matrix4x4.Invert(rootMotionNodeWorldTransform);

            // With no in-place flags the curves are left as they are and no root-motion channel is
            // created.
            if (this.InPlaceMode == AnimationInPlaceMode.None)
            {
                return;
            }

            AnimationChannel positionChannel = null;
            // Only the root node's Transform3D LocalPosition channel qualifies; FirstOrDefault
            // takes the first match in list order, or null.
            if (this.InPlaceMode.HasFlag(AnimationInPlaceMode.CenterOnlyPosition))
            {
                positionChannel = this.Channels
                    .Where(c => c.NodeIndex == this.RootMotionNodeIndex && c.PropertyName == "LocalPosition" && c.ComponentType == typeof(Transform3D))
                    .FirstOrDefault();
            }

            AnimationChannel rotationChannel = null;
            if (this.InPlaceMode.HasFlag(AnimationInPlaceMode.CenterOnlyRotation))
            {
                rotationChannel = this.Channels
                    .Where(c => c.NodeIndex == this.RootMotionNodeIndex && c.PropertyName == "LocalOrientation" && c.ComponentType == typeof(Transform3D))
                    .FirstOrDefault();
            }

            // If neither channel is found, any root-motion channels set earlier are left
            // unchanged.
            if (positionChannel == null && rotationChannel == null)
            {
                return;
            }

            if (positionChannel != null)
            {
                // The clone will hold the horizontal travel, and positionChannel keeps only the
                // vertical part.
                this.RootMotionPositionChannel = positionChannel.Clone();

                // axis keeps X and Z, and axis2, (0,1,0), keeps Y.
                var axis = new Vector3(1, 0, 1);
                var axis2 = Vector3.One - axis;

                var positionCurve = this.RootMotionPositionChannel.Curve as AnimationCurve<Vector3>;
                var motionCurve = positionChannel.Curve as AnimationCurve<Vector3>;

                var firstWorldPosition = Vector3.Transform(positionCurve.Keyframes[0].Value, rootMotionNodeWorldTransform); // transform first pos to world
                // Negating the first key's world X and Z shifts the clone's track so it starts at
                // the horizontal origin.
                var offset = -(firstWorldPosition * axis); // only horizontal movement

                // Example: with first world position (2,1,3), offset is (-2,0,-3). A key at world
                // (5,1.2,7) becomes (3,0,4) in the clone, and the source key becomes (0,1.2,0)
                // mapped back to local space. The count comes from positionCurve and is used for
                // both curves, so they need equal key counts.
                for (int i = 0; i < positionCurve.KeyCount; i++)
                {
                    var tpos = Vector3.Transform(positionCurve.Keyframes[i].Value, rootMotionNodeWorldTransform); // transform world
                    positionCurve.Keyframes[i].Value = (tpos + offset) * axis; // rootmotion local
                    motionCurve.Keyframes[i].Value = Vector3.Transform(tpos * axis2, invTransformOriginal); // local original
                }

                // After the loop the clone's first key is zero on all axes, so this sum equals its
                // last key: the horizontal distance covered in one pass.
                this.positionLoopOffset = positionCurve.Keyframes[positionCurve.KeyCount - 1].Value + positionCurve.Keyframes[0].Value;
            }

            if (rotationChannel != null)
            {
                this.RootMotionRotationChannel = rotationChannel.Clone();

                var axis = new Vector3(1, 0, 1);
                var axis2 = Vector3.One - axis;

                var rotationCurve = this.RootMotionRotationChannel.Curve as AnimationCurve<Quaternion>;
                var motionCurve = rotationChannel.Curve as AnimationCurve<Quaternion>;

                Quaternion originalValue = rotationCurve.Keyframes[0].Value;
                // Each rotation key is measured relative to the first key.
                Quaternion invOriginalValue = Quaternion.Inverse(originalValue);

                // Each source key is read before it is overwritten. Its X and Z Euler parts,
                // re-applied on top of the first key, go back to the source channel. Its Y Euler
                // part alone goes to the clone.
                for (int i = 0; i < motionCurve.KeyCount; i++)
                {
                    Quaternion value = motionCurve.Keyframes[i].Value * invOriginalValue;
                    Vector3 euler = Vector3.Zero;
                    Quaternion.ToEuler(ref value, out euler);
                    motionCurve.Keyframes[i].Value = Quaternion.CreateFromEuler(euler * axis) * originalValue;
                    rotationCurve.Keyframes[i].Value = Quaternion.CreateFromEuler(euler * axis2);
                }

                // The turn from the clone's first key to its last key, i.e. the rotation made over
                // one pass.
                this.rotationLoopOffset = rotationCurve.Keyframes[rotationCurve.KeyCount - 1].Value * Quaternion.Inverse(rotationCurve.Keyframes[0].Value);
            }
        }

        /// <summary>
        /// Gets the sub animation.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        public AnimationClip GetSubAnimation(string name, float startTime, float endTime)
        {
            // Clamps the window into [0, Duration] with end no earlier than start. With Duration
            // 2, (-1, 5) becomes (0, 2), and (1.5, 1) becomes (1.5, 1.5), a zero-length clip.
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

            // Only Duration, Name and Framerate are set; events, root-motion channels, InPlaceMode
            // and Type keep their defaults.
            var newTrack = new AnimationClip()
            {
                Duration = endTime - startTime,
                Name = name,
                Framerate = this.Framerate,
            };

            for (int i = 0; i < this.Channels.Count; i++)
            {
                // Each channel is cut to the window; AddChannel drops any result whose key
                // repeats.
                newTrack.AddChannel(this.Channels[i].SubChannel(startTime, endTime));
            }

            return newTrack;
        }

        /// <summary>
        /// Gets the sample at the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        public void GetSample(float time, AnimationSample sample, float playbackRate = 1, int loopCount = 0)
        {
            // With no context, events and root motion are skipped and no pose is written, because
            // per-channel contexts come from the context; only SampleCreateInFrame changes.
            this.GetSample(time, sample, null, playbackRate, loopCount);
        }

        /// <summary>
        /// Gets the sample at the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="sample">Sample to save the result</param>
        public void GetSample(float time, AnimationSample sample, AnimationTrackContext context, float playbackRate = 1, int loopCount = 0)
        {
            // The frame number is 0 when no Clock was resolved; it is compared with the previous
            // sample's frame below.
            long currentFrame = clockService?.UpdateCount ?? 0;

            // Fix the time
            time = Math.Max(0, Math.Min(time, this.Duration));

            if (context != null)
            {
                // Check the event
                if (context.ListenKeyframeEvents && this.Events.Count > 0)
                {
                    float startTime = 0;
                    float endTime = 0;
                    // Negative playback swaps the ends so the window always runs from the smaller
                    // time to the larger, half-open as [start, end). A null previous time counts
                    // as 0.
                    if (playbackRate >= 0)
                    {
                        startTime = context.Time ?? 0;
                        endTime = time;
                    }
                    else
                    {
                        startTime = time;
                        endTime = context.Time ?? 0;
                    }

                    // Events are cleared only in this branch, so when events are not listened to,
                    // the sample keeps its earlier list.
                    sample.Events.Clear();

                    if (startTime < endTime)
                    {
                        // Example of the wrap case: previous time 0.9, new time 0.1, Duration 1
                        // and events at 0.05, 0.5 and 0.95 yield 0.95 and then 0.05.
                        sample.Events.AddRange(this.Events.Values
                            .SkipWhile(dt => dt.Time < startTime)
                            .TakeWhile(dt => dt.Time < endTime));
                    }
                    else if (startTime > endTime)
                    {
                        // The time wrapped around, so the window covers the tail from startTime to
                        // Duration and then the head from 0 to endTime. Equal times take no events.
                        sample.Events.AddRange(this.Events.Values
                            .SkipWhile(dt => dt.Time < startTime)
                            .TakeWhile(dt => dt.Time < this.Duration));

                        sample.Events.AddRange(this.Events.Values
                            .TakeWhile(dt => dt.Time < endTime));
                    }
                }

                // Update the track context
                context.Time = time;
            }

            // Channels, context.ChannelsContext and sample.Poses share index i, so the three
            // arrays must be parallel; channels with a negative NodeIndex are skipped.
            for (int i = 0; i < this.Channels.Count; i++)
            {
                AnimationChannel channel = this.Channels[i];
                if (channel.NodeIndex >= 0)
                {
                    AnimationChannelContext channelContext = context?.ChannelsContext[i];
                    if (channelContext != null)
                    {
                        channel.UpdateChannel(time, channelContext);
                        sample.Poses[i].Value = channelContext.Value;
                    }
                }
            }

            if (context != null && (this.RootMotionPositionChannel != null || this.RootMotionRotationChannel != null))
            {
                // The number of loop wraps since the last sample; for example, a loopCount of 3
                // against a stored 2 gives 1.
                int offsetLoop = loopCount - context.LoopCount;
                if (this.RootMotionPositionChannel != null)
                {
                    // Created on first use; this method does not read it.
                    context.RootChannelPositionContext = context.RootChannelPositionContext ?? new AnimationChannelContext();
                    var rootPositionCurve = this.RootMotionPositionChannel.Curve as AnimationCurve<Vector3>;

                    Vector3 offset = new Vector3();
                    rootPositionCurve.GetValue(time, ref offset);
                    // A delta is produced only if this sample was written on the previous update.
                    // On a first sample or after a skipped frame the delta is zero, so the root
                    // does not jump.
                    if (sample.SampleCreateInFrame == currentFrame - 1)
                    {
                        sample.PositionOffset = offset - context.PositionOffset;
                        if (offsetLoop != 0)
                        {
                            // Example: loop offset (3,0,4), previous (2.8,0,3.7), new (0.1,0,0.2)
                            // after one wrap gives (-2.7,0,-3.5) + (3,0,4) = (0.3,0,0.5).
                            sample.PositionOffset += offsetLoop * this.positionLoopOffset;
                        }
                    }
                    else
                    {
                        sample.PositionOffset = Vector3.Zero;
                    }

                    // Stored so the next frame's delta is measured from here.
                    context.PositionOffset = offset;
                }

                if (this.RootMotionRotationChannel != null)
                {
                    var rootRotationCurve = this.RootMotionRotationChannel.Curve as AnimationCurve<Quaternion>;
                    Quaternion rotation = new Quaternion();
                    rootRotationCurve.GetValue(time, ref rotation);
                    if (sample.SampleCreateInFrame == currentFrame - 1)
                    {
                        // The rotation since the last sample, with the per-pass turn applied once
                        // for each wrap.
                        sample.RotationOffset = rotation * Quaternion.Inverse(context.RotationOffset);
                        if (offsetLoop != 0)
                        {
                            for (int i = 0; i < offsetLoop; i++)
                            {
                                sample.RotationOffset *= this.rotationLoopOffset;
                            }
                        }
                    }
                    else
                    {
                        sample.RotationOffset = Quaternion.Identity;
                    }

                    context.RotationOffset = rotation;
                }

                if (context != null)
                {
                    // LoopCount is stored only here, when the clip has root motion.
                    context.LoopCount = loopCount;
                }
            }

            // Stamps the frame so the next call can tell whether the two samples are adjacent.
            sample.SampleCreateInFrame = currentFrame;
        }

        /// <summary>
        /// Substract the value from the sample
        /// </summary>
        /// <param name="referenceSample">Sample to substract</param>
        public void SubstractSample(AnimationSample referenceSample)
        {
            // A null reference sample leaves every channel unchanged.
            if (referenceSample == null)
            {
                return;
            }

            for (int i = 0; i < this.Channels.Count; i++)
            {
                var pose = default(AnimationSample.AnimationChannelPose);
                AnimationChannel channel = this.Channels[i];
                // The curve's default value is used when the reference sample has no pose for this
                // channel.
                object value = channel.Curve.DefaultValue;

                // A linear search by ChannelKey where the first match wins; every reference pose
                // needs a non-null Channel.
                for (int j = 0; j < referenceSample.Poses.Length; j++)
                {
                    pose = referenceSample.Poses[j];
                    if (pose.Channel.ChannelKey == channel.ChannelKey)
                    {
                        value = pose.Value;
                        break;
                    }
                }

                // Called once per channel, with either the matched value or the default.
                channel.SubstractValue(ref value);
            }
        }
    }
}
