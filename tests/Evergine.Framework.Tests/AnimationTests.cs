/*
 * Tests animation curves and samples without a scene. It evaluates Vector3 and quaternion curves
 * at times between and beyond their keys and cuts a curve into a sub-channel. It also writes a
 * channel's value into Transform3D.LocalPosition, blends the root motion of two samples and checks
 * clip events crossed when a loop wraps.
 */
using Evergine.Framework.Animation;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System.Linq;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Animation: curves evaluated by time and written to components through their channel.
    /// </summary>
    public class AnimationTests
    {
        /// <summary>
        /// Keys at times 1, 2 and 3; the first segment moves along x, the second along y.
        /// </summary>
        private static AnimationCurveVector3 CreateCurve()
        {
            var curve = new AnimationCurveVector3 { KeyCount = 3, StartTime = 1, EndTime = 3 };
            curve.Keyframes = new AnimationKeyframe<Vector3>[3];
            curve.Keyframes[0] = new AnimationKeyframe<Vector3> { Time = 1, Value = new Vector3(0, 0, 0) };
            curve.Keyframes[1] = new AnimationKeyframe<Vector3> { Time = 2, Value = new Vector3(4, 0, 0) };
            curve.Keyframes[2] = new AnimationKeyframe<Vector3> { Time = 3, Value = new Vector3(4, 8, 0) };
            return curve;
        }

        [Fact]
        public void ChannelCurveDrivesTransformPosition()
        {
            var channel = new AnimationChannel
            {
                ComponentType = typeof(Transform3D),
                PropertyName = nameof(Transform3D.LocalPosition),
                Curve = CreateCurve(),
            };
            channel.Initialize();
            var transform = new Transform3D();

            object value = null;
            channel.Curve.GetValue(2.5f, ref value);
            // The channel's updater writes the boxed value to the LocalPosition of the given
            // transform.
            channel.PropertyUpdater.SetValue(transform, value);

            // Time 2.5 lies halfway between the keys at 2 and 3, so (4, 0, 0) and (4, 8, 0) give
            // (4, 4, 0).
            Assert.Equal(new Vector3(4, 4, 0), transform.LocalPosition);
        }

        [Fact]
        public void CurveClampsOutsideKeysAndSubChannelStartsAtZero()
        {
            var curve = CreateCurve();
            var before = Vector3.One;
            curve.GetValue(0, ref before);
            var after = Vector3.One;
            curve.GetValue(10, ref after);
            // Time 0 comes before StartTime 1 and returns the first key; time 10 is past EndTime 3
            // and returns the last.
            Assert.Equal(Vector3.Zero, before);
            Assert.Equal(new Vector3(4, 8, 0), after);

            // The range 1.5 to 2.5 is rebased to start at 0, so keys fall at 0, at 0.5 (the old
            // key at 2) and at 1.
            var sub = (AnimationCurve<Vector3>)curve.SubChannel(1.5f, 2.5f);
            Assert.Equal(1, sub.Duration);
            Assert.Equal(new[] { 0f, 0.5f, 1f }, System.Array.ConvertAll(sub.Keyframes, k => k.Time));
            // At 1.5 the value is halfway between (0, 0, 0) and (4, 0, 0); at 2.5 it is the (4, 4,
            // 0) traced above.
            Assert.Equal(new Vector3(2, 0, 0), sub.Keyframes[0].Value);
            Assert.Equal(new Vector3(4, 4, 0), sub.Keyframes[2].Value);
        }

        [Fact]
        public void QuaternionCurveRotatesAlongShortestArc()
        {
            var curve = new AnimationCurveQuaternion { KeyCount = 2 };
            curve.Keyframes = new[]
            {
                new AnimationKeyframe<Quaternion> { Time = 0, Value = Quaternion.Identity },
                new AnimationKeyframe<Quaternion> { Time = 1, Value = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2) },
            };

            var rotation = Quaternion.Identity;
            curve.GetValue(0.5f, ref rotation);
            // Halfway from identity to 90 degrees about Y is 45 degrees. Only Y and W are
            // compared, since X and Z are zero for rotations about Y.
            var expected = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2 / 2);
            Assert.Equal(expected.Y, rotation.Y, 4);
            Assert.Equal(expected.W, rotation.W, 4);
        }

        [Fact]
        public void BlendedRootMotionLiesBetweenTheTwoSamples()
        {
            var turn = Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            var a = new AnimationSample { Poses = new AnimationSample.AnimationChannelPose[0], PositionOffset = new Vector3(2, 0, 0), RotationOffset = turn };
            var b = new AnimationSample { Poses = new AnimationSample.AnimationChannelPose[0], PositionOffset = new Vector3(4, 0, 0), RotationOffset = turn };

            var blend = new BinaryAnimationSample();
            // At 0.5, the positions 2 and 4 blend to 3; both rotations are the same turn, so the
            // blend keeps it.
            blend.Lerp(a, b, 0.5f);

            Assert.Equal(new Vector3(3, 0, 0), blend.PositionOffset);
            Assert.Equal(turn.Y, blend.RotationOffset.Y, 4);
            Assert.Equal(turn.W, blend.RotationOffset.W, 4);
        }

        private class TestApplication : Application
        {
        }

        [Fact]
        public void ClipEventsFireOnceWhenALoopWrapsAndNotWhileTimeStands()
        {
            _ = new TestApplication();
            // Events at 0.05, 0.5 and 0.95 in a one-second clip.
            var clip = new AnimationClip { Duration = 1 };
            foreach (var time in new[] { 0.05f, 0.5f, 0.95f })
            {
                clip.Events.Add(time, new AnimationKeyframeEvent { Time = time });
            }

            var context = new AnimationTrackContext();
            var sample = new AnimationSample();
            // The first sample at 0.9 sets the starting time in the context; its events are not
            // checked.
            clip.GetSample(0.9f, sample, context);

            // Moving from 0.9 to 0.1 across one wrap crosses 0.95 before the end and 0.05 after
            // the start, in that order; 0.5 is never crossed.
            clip.GetSample(0.1f, sample, context, loopCount: 1);
            Assert.Equal(new[] { 0.95f, 0.05f }, sample.Events.Select(e => e.Time));

            // Sampling the same time again crosses no event, so none fire.
            clip.GetSample(0.1f, sample, context, loopCount: 1);
            Assert.Empty(sample.Events);
        }
    }
}
