/*
 * Holds an emitter's settings as public fields with defaults, so a new instance spawns by rate
 * from a point, caps at 100 particles, and starts white with speed 1, life 1 and size 0.1. Spawn
 * and Shape hold base-class descriptions that default to the rate and point variants. Each initial
 * value is a mode plus two values, and color and size over life each use four stops with movable
 * inner positions.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Shape;
using Evergine.Framework.Particles.Spawn;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Particles
{
    /// <summary>
    /// The settings of a particle emitter, as stored in its asset. The emitter and its simulators
    /// read and write these fields in place; assets are referenced by id.
    /// </summary>
    public class ParticleEmitterDescription
    {
        public SpawnDescription Spawn = new SpawnRateDescription();

        public ShapeDescription Shape = new ShapePointDescription();

        public Guid ParticleTexture;

        public Guid ParticleSampler;

        public Guid RenderLayer;

        public uint MaxParticles = 100;

        public ParameterMode InitColorMode;

        public Color InitColor = Color.White;

        public Color InitColor2 = Color.White;

        public bool PreserveHighlights;

        public ParameterMode InitSpeedMode;

        /// <summary>
        /// The two speed values start equal, so the pair spans no range by default.
        /// </summary>
        public float InitSpeed = 1;

        public float InitSpeed2 = 1;

        public ParameterMode InitAngleMode;

        public float InitAngle;

        public float InitAngle2;

        public ParameterMode InitAngularSpeedMode;

        public float InitAngularSpeed;

        public float InitAngularSpeed2;

        public ParameterMode InitLifeMode;

        public float InitLife = 1;

        public float InitLife2 = 1;

        public ParameterMode InitSizeMode;

        public float InitSize = 0.1f;

        public float InitSize2 = 0.1f;

        public bool ColorAnimated;

        public Color ColorOverLife1 = Color.White;

        public Color ColorOverLife2 = Color.White;

        public Color ColorOverLife3 = Color.White;

        public Color ColorOverLife4 = Color.White;

        /// <summary>
        /// Only the inner stops have positions; the defaults 0.33 and 0.66 place them near the
        /// thirds of life.
        /// </summary>
        public float ColorOverLife2Position = 0.33f;

        public float ColorOverLife3Position = 0.66f;

        public bool SizeAnimated;

        /// <summary>
        /// All four size stops default to 1, so the curve stays flat until edited.
        /// </summary>
        public float SizeOverLife1 = 1;

        public float SizeOverLife2 = 1;

        public float SizeOverLife3 = 1;

        public float SizeOverLife4 = 1;

        public float SizeOverLife2Position = 0.33f;

        public float SizeOverLife3Position = 0.66f;

        public float Gravity;

        public float Drag;

        public bool NoiseEnabled;

        public float NoiseStrength = 1;

        public float NoiseSize = 1;

        public float NoiseFrequency = 1;

        public Vector3 NoiseVelocity;

        public bool ForcesEnabled = true;

        public CollisionCategory3D ForcesCategory = CollisionCategory3D.All;

        /// <summary>
        /// LightRandom.CreateRandom maps Medium to 16 random bits per float.
        /// </summary>
        public RandomPrecissionEnum RandomPrecission = RandomPrecissionEnum.Medium;

        public SimulationSpaceMode SimulationSpace = SimulationSpaceMode.World;
    }
}
