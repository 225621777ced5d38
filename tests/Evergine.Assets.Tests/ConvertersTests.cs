/*
 * Checks that the engine's JSON converters, once added to serializer options that use a camel-case
 * naming policy, write vectors, quaternions, matrices, bounding boxes, splines and colors and read
 * them back unchanged.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using Evergine.Serialization.Converters;
using Xunit;

namespace Evergine.Assets.Tests
{
    public class ConvertersTests
    {
        public class Sample
        {
            public Vector3 Position { get; set; }

            public Quaternion Orientation { get; set; }

            public Matrix4x4 World { get; set; }

            public BoundingBox Bounds { get; set; }

            public Spline Path { get; set; }

            public Color Tint { get; set; }
        }

        [Fact]
        public void RegisteredConvertersRoundTripEngineTypesUnderANamingPolicy()
        {
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            options.Converters.AddEvergineConverters();

            // The quaternion (0, 0.5, 0, 0.75) is not unit length, so a round trip that normalized
            // it would fail the comparison further down.
            var sample = new Sample
            {
                Position = new Vector3(1, 2, 3),
                Orientation = new Quaternion(0, 0.5f, 0, 0.75f),
                World = Matrix4x4.CreateTranslation(new Vector3(4, 5, 6)),
                Bounds = new BoundingBox(new Vector3(-1, -2, -3), new Vector3(1, 2, 3)),
                Path = new Spline(Vector3.Zero, new Vector3(1, 0, 0), new Vector3(2, 1, 0), new Vector3(3, 1, 1)),
                Tint = new Color(10, 20, 30, 255),
            };

            var json = JsonSerializer.Serialize(sample, options);
            var back = JsonSerializer.Deserialize<Sample>(json, options);

            // The exact text requires lowercase x, y and z keys under the camel-case policy. It
            // also requires whole-valued floats to be written without a decimal point, as 1 rather
            // than 1.0.
            Assert.Contains("\"position\":{\"x\":1,\"y\":2,\"z\":3}", json);
            Assert.Equal(sample.Position, back.Position);
            Assert.Equal(sample.Orientation, back.Orientation);
            Assert.Equal(sample.World, back.World);
            Assert.Equal(sample.Bounds, back.Bounds);
            // The spline is compared only through its D member, so its other members are not
            // asserted by this test.
            Assert.Equal(sample.Path.D, back.Path.D);
            Assert.Equal(sample.Tint, back.Tint);
        }
    }
}
