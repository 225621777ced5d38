using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Helpers;

namespace Evergine.Framework.Extensions;

/// <summary>
/// Helpers class with extensions methods of particles.
/// </summary>
public static class ParticleExtensions
{
    /// <summary>
    /// Directives to compile the shaders based on parameter mode.
    /// </summary>
    /// <param name="parameterMode"> Palameter mode.</param>
    /// <param name="label">Parameter label.</param>
    /// <returns> The enable orr disable directive parameter.</returns>
    public static string ToDirective(this ParameterMode parameterMode, string label)
    {
        // Any ParameterMode other than RandomBetweenTwoConstants gives the same "_OFF" directive
        // as Constant.
        return parameterMode switch
        {
            ParameterMode.Constant => $"RANDOM_{label}_OFF",
            ParameterMode.RandomBetweenTwoConstants => $"RANDOM_{label}",
            _ => $"RANDOM_{label}_OFF",
        };
    }

    /// <summary>
    /// Directives to compile the shaders based on simulation space mode.
    /// </summary>
    /// <param name="simulationSpace"> Simulation space mode. </param>
    /// <returns> The local simulation space directive parameter.</returns>
    public static string ToDirective(this SimulationSpaceMode simulationSpace)
    {
        // Only World turns local simulation off; all other values, including unknown ones, map to
        // LOCAL.
        return simulationSpace switch
        {
            SimulationSpaceMode.World => "LOCAL_OFF",
            _ => "LOCAL",
        };
    }

    /// <summary>
    /// Directives to compile the shaders based on caster mode.
    /// </summary>
    /// <param name="sourceEmission"> Source type mode. </param>
    /// <returns> The Source emission directive parameter.</returns>
    public static string ToDirective(this EntityEmitterType sourceEmission)
    {
        return sourceEmission switch
        {
            EntityEmitterType.Vertex => "FROM_VERTEX",
            EntityEmitterType.Triangle => "FROM_TRIANGLE",
            _ => "FROM_VERTEX",
        };
    }

    /// <summary>
    /// Directives to compile the shaders based on mesh mode.
    /// </summary>
    /// <param name="meshData">The mesh data.</param>
    /// <returns>The mesh type directive parameter.</returns>
    public static string ToMeshTypeDirective(this EntityMeshData meshData)
    {
        // Skinned plus static vertices gives the combined directive; skinned only gives ENTITY_SK;
        // no skinned vertices gives ENTITY_STATIC regardless of NumVertices.
        if (meshData.NumSkinnedVertices > 0)
        {
            if (meshData.NumVertices > 0)
            {
                return "ENTITY_STATIC_SK";
            }

            return "ENTITY_SK";
        }

        return "ENTITY_STATIC";
    }

    /// <summary>
    /// Directives to compile the shaders based on random mode.
    /// </summary>
    /// <param name="sourceRandom"> Random mode. </param>
    /// <returns> The Random mode directive parameter.</returns>
    public static string ToDirective(this RandomPrecissionEnum sourceRandom)
    {
        // Unknown precision values fall back to medium, the same as RandomPrecissionEnum.Medium.
        return sourceRandom switch
        {
            RandomPrecissionEnum.Low => "RANDOM_LOW",
            RandomPrecissionEnum.Medium => "RANDOM_MEDIUM",
            RandomPrecissionEnum.High => "RANDOM_HIGH",
            _ => "RANDOM_MEDIUM",
        };
    }

    /// <summary>
    ///Directives to compile the shaders based on random position and velocity.
    /// </summary>
    /// <param name="emitRandomized"> Random emitter. </param>
    /// <returns> The Random emitter directive parameter.</returns>
    public static string ToDirective(this EmitRandomized emitRandomized)
    {
        return emitRandomized switch
        {
            EmitRandomized.EmitRandomizedOff => "EMIT_RANDOMIZED_OFF",
            EmitRandomized.EmitRandomized => "EMIT_RANDOMIZED",
            EmitRandomized.EmitFullRandomized => "EMIT_FULL_RANDOMIZED",
            _ => "EMIT_RANDOMIZED",
        };
    }
}
