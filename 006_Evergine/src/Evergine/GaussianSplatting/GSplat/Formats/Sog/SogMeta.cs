/*
 * Holds the top-level fields of a SOG meta.json document for System.Text.Json. Each property is
 * bound to its lower-case JSON key through JsonPropertyName. The attribute sections are nullable
 * reference types, so any section missing from the JSON stays null after deserialization.
 */
using System.Text.Json.Serialization;

namespace Evergine.GaussianSplatting.GSplat.Formats.Sog;

/// <summary>
/// SOG meta.json format (see spec-sog.md).
/// </summary>
public class SogMeta
{
    [JsonPropertyName("version")]
    public int Version
    {
        get;
        set;
    }

    [JsonPropertyName("count")]
    public int Count
    {
        get;
        set;
    }

    [JsonPropertyName("antialias")]
    public bool Antialias
    {
        get;
        set;
    }

    [JsonPropertyName("means")]
    public SogMeans? Means
    {
        get;
        set;
    }

    [JsonPropertyName("scales")]
    public SogScales? Scales
    {
        get;
        set;
    }

    [JsonPropertyName("quats")]
    public SogQuats? Quats
    {
        get;
        set;
    }

    [JsonPropertyName("sh0")]
    public SogSh0? Sh0
    {
        get;
        set;
    }

    [JsonPropertyName("shN")]
    public SogShN? ShN
    {
        get;
        set;
    }
}
