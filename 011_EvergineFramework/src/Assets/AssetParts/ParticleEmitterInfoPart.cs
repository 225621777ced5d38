/*
 * Turns a particle emitter description into a flat binary record and back. Read and Write walk the
 * same fields in the same order, so each field's byte position depends on every field before it.
 * The record starts with the part id, then a spawn block and a shape block. Each of those blocks
 * is an int type tag followed by fields that depend on the tag. Next come three asset guids and
 * the scalar emitter settings. The colour-over-life, size-over-life and noise groups are each
 * preceded by a boolean and are only present when it is true. Any layout change must be made in
 * both directions at once.
 */
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Framework.Particles;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Shape;
using Evergine.Framework.Particles.Spawn;
using Evergine.Framework.Physics3D;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts;

public class ParticleEmitterInfoPart : AssetPart
{
    /// <summary>
    /// Settings carried by this part: Read fills a newly created instance, and Write reads from it.
    /// Write dereferences this field and its Spawn and Shape members, so all three must be set
    /// before Write is called.
    /// </summary>
    public ParticleEmitterDescription Description;

    /// <summary>
    /// The reader must be positioned at the first byte of the part. The fields are consumed in
    /// exactly the order Write emits them, with no length prefix or version marker, so a single
    /// misplaced read shifts every later value.
    /// </summary>
    public static ParticleEmitterInfoPart Read(BinaryReader reader)
    {
        var part = new ParticleEmitterInfoPart
        {
            Id = new Guid(reader.ReadBytes(16)),
        };

        var description = new ParticleEmitterDescription();

        // Spawn is read before Shape because Write emits the spawn block first; swapping these two
        // calls would misread both tags.
        description.Spawn = ReadSpawn(reader);
        description.Shape = ReadShape(reader);
        // Three consecutive 16-byte guids: texture, then sampler, then render layer.
        description.ParticleTexture = new Guid(reader.ReadBytes(16));
        description.ParticleSampler = new Guid(reader.ReadBytes(16));
        description.RenderLayer = new Guid(reader.ReadBytes(16));
        description.MaxParticles = reader.ReadUInt32();
        // Each initial parameter is stored as an int mode followed by two values; for the colour
        // pair the values are packed 32-bit colours. The mode is cast from the raw int with no
        // range check, so an unknown number becomes an undefined enum value rather than an error.
        description.InitColorMode = (ParameterMode)reader.ReadInt32();
        // Write stores colours with ToInt() as a 4-byte int, and the bit pattern is read back here
        // as a uint, so the same 32 bits feed the Color constructor.
        description.InitColor = new Color(reader.ReadUInt32());
        description.InitColor2 = new Color(reader.ReadUInt32());
        description.PreserveHighlights = reader.ReadBoolean();
        description.InitSpeedMode = (ParameterMode)reader.ReadInt32();
        description.InitSpeed = reader.ReadSingle();
        description.InitSpeed2 = reader.ReadSingle();
        description.InitAngleMode = (ParameterMode)reader.ReadInt32();
        description.InitAngle = reader.ReadSingle();
        description.InitAngle2 = reader.ReadSingle();
        description.InitAngularSpeedMode = (ParameterMode)reader.ReadInt32();
        description.InitAngularSpeed = reader.ReadSingle();
        description.InitAngularSpeed2 = reader.ReadSingle();
        description.InitLifeMode = (ParameterMode)reader.ReadInt32();
        description.InitLife = reader.ReadSingle();
        description.InitLife2 = reader.ReadSingle();
        description.InitSizeMode = (ParameterMode)reader.ReadInt32();
        description.InitSize = reader.ReadSingle();
        description.InitSize2 = reader.ReadSingle();
        description.ColorAnimated = reader.ReadBoolean();
        // With the flag false, none of the four colours or two positions are on disk, and those
        // fields keep whatever the new description set them to. The flag alone decides whether 24
        // more bytes (four uints and two floats) are read.
        if (description.ColorAnimated)
        {
            description.ColorOverLife1 = new Color(reader.ReadUInt32());
            description.ColorOverLife2 = new Color(reader.ReadUInt32());
            description.ColorOverLife3 = new Color(reader.ReadUInt32());
            description.ColorOverLife4 = new Color(reader.ReadUInt32());
            description.ColorOverLife2Position = reader.ReadSingle();
            description.ColorOverLife3Position = reader.ReadSingle();
        }

        description.SizeAnimated = reader.ReadBoolean();
        // Same guarded layout as the colour group: four sizes and two positions, 24 bytes in all,
        // present only when the flag is true.
        if (description.SizeAnimated)
        {
            description.SizeOverLife1 = reader.ReadSingle();
            description.SizeOverLife2 = reader.ReadSingle();
            description.SizeOverLife3 = reader.ReadSingle();
            description.SizeOverLife4 = reader.ReadSingle();
            description.SizeOverLife2Position = reader.ReadSingle();
            description.SizeOverLife3Position = reader.ReadSingle();
        }

        description.Gravity = reader.ReadSingle();
        description.Drag = reader.ReadSingle();
        description.NoiseEnabled = reader.ReadBoolean();
        // Present only when noise is enabled: three floats and a Vector3 velocity.
        if (description.NoiseEnabled)
        {
            description.NoiseStrength = reader.ReadSingle();
            description.NoiseSize = reader.ReadSingle();
            description.NoiseFrequency = reader.ReadSingle();
            description.NoiseVelocity = reader.ReadVector3();
        }

        // The forces category is stored even when forces are disabled, because the category is
        // written unconditionally after the flag.
        description.ForcesEnabled = reader.ReadBoolean();
        description.ForcesCategory = (CollisionCategory3D)reader.ReadInt32();
        description.RandomPrecission = (RandomPrecissionEnum)reader.ReadInt32();
        description.SimulationSpace = (SimulationSpaceMode)reader.ReadInt32();

        part.Description = description;

        return part;
    }

    private static ShapeDescription ReadShape(BinaryReader reader)
    {
        // The tag selects which fields follow. Sphere and Circle read a float radius and two
        // bools, Box reads a Vector3 size and a bool, Entity reads an int source, and Edge reads a
        // float length and a bool. These must match WriteShape field for field.
        var shapeType = (EmitterShapes)reader.ReadInt32();
        ShapeDescription shape;
        switch (shapeType)
        {
            case EmitterShapes.Sphere:
                shape = new ShapeSphereDescription
                {
                    Radius = reader.ReadSingle(),
                    FromCenter = reader.ReadBoolean(),
                    FromSurface = reader.ReadBoolean(),
                };
                break;
            case EmitterShapes.Box:
                shape = new ShapeBoxDescription
                {
                    Size = reader.ReadVector3(),
                    FromCenter = reader.ReadBoolean(),
                };
                break;
            case EmitterShapes.Circle:
                shape = new ShapeCircleDescription
                {
                    Radius = reader.ReadSingle(),
                    FromCenter = reader.ReadBoolean(),
                    FromSurface = reader.ReadBoolean(),
                };
                break;
            case EmitterShapes.Entity:
                shape = new ShapeEntityDescription
                {
                    EmissionSource = (EntityEmitterType)reader.ReadInt32(),
                };
                break;
            case EmitterShapes.Edge:
                shape = new ShapeEdgeDescription
                {
                    Length = reader.ReadSingle(),
                    FromCenter = reader.ReadBoolean(),
                };
                break;
            // Point, and any tag not listed above, produces a point shape with no type-specific
            // fields read; WriteShape likewise writes nothing extra for Point.
            default:
                shape = new ShapePointDescription();
                break;
        }

        // Every shape type, point included, ends with a velocity offset and a randomize-direction
        // float. The next field is therefore only found correctly if the type-specific part above
        // consumed exactly the right bytes.
        shape.VelocityOffset = reader.ReadVector3();
        shape.RandomizeDirection = reader.ReadSingle();

        return shape;
    }

    private static SpawnDescription ReadSpawn(BinaryReader reader)
    {
        // Spawn tag. The field order differs per type: Rate stores duration then rate, while
        // Distance stores distance rate then duration.
        var spawnType = (EmitterSpawn)reader.ReadInt32();
        SpawnDescription spawn;
        switch (spawnType)
        {
            // An unrecognised tag is treated as Rate and reads two floats, mirroring WriteSpawn's
            // default branch.
            case EmitterSpawn.Rate:
            default:
                spawn = new SpawnRateDescription
                {
                    Duration = reader.ReadSingle(),
                    Rate = reader.ReadSingle(),
                };
                break;
            case EmitterSpawn.Burst:
                // Burst carries no fields on disk, so nothing beyond the tag is read.
                spawn = new SpawnBurstDescription();
                break;
            case EmitterSpawn.Distance:
                spawn = new SpawnDistanceDescription
                {
                    DistanceRate = reader.ReadSingle(),
                    Duration = reader.ReadSingle(),
                };
                break;
        }

        return spawn;
    }

    /// <summary>
    /// Emits the ShapeType tag, then casts to the concrete class for that tag. ShapeType must agree
    /// with the object's actual class, since the as cast yields null otherwise and the property
    /// reads that follow would throw.
    /// </summary>
    private void WriteShape(ShapeDescription shape, BinaryWriter writer)
    {
        writer.Write((int)shape.ShapeType);
        switch (shape.ShapeType)
        {
            case EmitterShapes.Point:
                break;
            case EmitterShapes.Sphere:
                var sphere = shape as ShapeSphereDescription;
                writer.Write(sphere.Radius);
                writer.Write(sphere.FromCenter);
                writer.Write(sphere.FromSurface);
                break;
            case EmitterShapes.Box:
                var box = shape as ShapeBoxDescription;
                writer.Write(box.Size);
                writer.Write(box.FromCenter);
                break;
            case EmitterShapes.Circle:
                var circle = shape as ShapeCircleDescription;
                writer.Write(circle.Radius);
                writer.Write(circle.FromCenter);
                writer.Write(circle.FromSurface);
                break;
            case EmitterShapes.Entity:
                var entity = shape as ShapeEntityDescription;
                writer.Write((int)entity.EmissionSource);
                break;
            case EmitterShapes.Edge:
                var edge = shape as ShapeEdgeDescription;
                writer.Write(edge.Length);
                writer.Write(edge.FromCenter);
                break;
            default:
                break;
        }

        // Trailing fields shared by every shape, read back by ReadShape after its switch.
        writer.Write(shape.VelocityOffset);
        writer.Write(shape.RandomizeDirection);
    }

    /// <summary>
    /// Rate and unknown spawn types both take the Rate branch and cast to SpawnRateDescription,
    /// matching ReadSpawn, which builds a rate description for unknown tags.
    /// </summary>
    private void WriteSpawn(SpawnDescription spawn, BinaryWriter writer)
    {
        writer.Write((int)spawn.SpawnType);
        switch (spawn.SpawnType)
        {
            case EmitterSpawn.Rate:
            default:
                var rate = spawn as SpawnRateDescription;
                writer.Write(rate.Duration);
                writer.Write(rate.Rate);
                break;
            case EmitterSpawn.Burst:
                break;
            case EmitterSpawn.Distance:
                var distance = spawn as SpawnDistanceDescription;
                writer.Write(distance.DistanceRate);
                writer.Write(distance.Duration);
                break;
        }
    }

    /// <summary>
    /// Produces the layout Read expects: part id, spawn block, shape block, three guids, then the
    /// scalar fields. Bools are one byte each, and ints, floats and packed colours are four bytes
    /// each.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write(this.Id.ToByteArray());
        this.WriteSpawn(this.Description.Spawn, writer);
        this.WriteShape(this.Description.Shape, writer);
        writer.Write(this.Description.ParticleTexture.ToByteArray());
        writer.Write(this.Description.ParticleSampler.ToByteArray());
        writer.Write(this.Description.RenderLayer.ToByteArray());
        writer.Write(this.Description.MaxParticles);
        writer.Write((int)this.Description.InitColorMode);
        writer.Write(this.Description.InitColor.ToInt());
        writer.Write(this.Description.InitColor2.ToInt());
        writer.Write(this.Description.PreserveHighlights);
        writer.Write((int)this.Description.InitSpeedMode);
        writer.Write(this.Description.InitSpeed);
        writer.Write(this.Description.InitSpeed2);
        writer.Write((int)this.Description.InitAngleMode);
        writer.Write(this.Description.InitAngle);
        writer.Write(this.Description.InitAngle2);
        writer.Write((int)this.Description.InitAngularSpeedMode);
        writer.Write(this.Description.InitAngularSpeed);
        writer.Write(this.Description.InitAngularSpeed2);
        writer.Write((int)this.Description.InitLifeMode);
        writer.Write(this.Description.InitLife);
        writer.Write(this.Description.InitLife2);
        writer.Write((int)this.Description.InitSizeMode);
        writer.Write(this.Description.InitSize);
        writer.Write(this.Description.InitSize2);
        writer.Write(this.Description.ColorAnimated);
        // Each optional group is guarded by the same flag that was just written, which keeps the
        // stream in step with Read's own checks.
        if (this.Description.ColorAnimated)
        {
            writer.Write(this.Description.ColorOverLife1.ToInt());
            writer.Write(this.Description.ColorOverLife2.ToInt());
            writer.Write(this.Description.ColorOverLife3.ToInt());
            writer.Write(this.Description.ColorOverLife4.ToInt());
            writer.Write(this.Description.ColorOverLife2Position);
            writer.Write(this.Description.ColorOverLife3Position);
        }

        writer.Write(this.Description.SizeAnimated);
        if (this.Description.SizeAnimated)
        {
            writer.Write(this.Description.SizeOverLife1);
            writer.Write(this.Description.SizeOverLife2);
            writer.Write(this.Description.SizeOverLife3);
            writer.Write(this.Description.SizeOverLife4);
            writer.Write(this.Description.SizeOverLife2Position);
            writer.Write(this.Description.SizeOverLife3Position);
        }

        writer.Write(this.Description.Gravity);
        writer.Write(this.Description.Drag);
        writer.Write(this.Description.NoiseEnabled);
        if (this.Description.NoiseEnabled)
        {
            writer.Write(this.Description.NoiseStrength);
            writer.Write(this.Description.NoiseSize);
            writer.Write(this.Description.NoiseFrequency);
            writer.Write(this.Description.NoiseVelocity);
        }

        writer.Write(this.Description.ForcesEnabled);
        writer.Write((int)this.Description.ForcesCategory);
        writer.Write((int)this.Description.RandomPrecission);
        writer.Write((int)this.Description.SimulationSpace);
    }
}
