/*
 * Holds a prefab's root entity model and a guid-to-count reference table. Both are saved as a YAML
 * PrefabModel written straight to the underlying stream of the binary writer, and loaded from the
 * reader's stream. Root can instead be produced on demand by RootGenerator when no root is stored.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Serialization;
using Evergine.Framework.Assets.AssetSources.Entities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts;

public class PrefabDataPart : AssetPart
{
    private EntityItemModel root;

    [IgnoreEvergine]
    public Func<Dictionary<Guid, int>, EntityItemModel> RootGenerator;

    [IgnoreEvergine]
    public EntityItemModel Root
    {
        get
        {
            if (this.root == null && this.RootGenerator != null)
            {
                return this.RootGenerator(new Dictionary<Guid, int>());
            }

            return this.root;
        }

        set { this.root = value; }
    }

    /// <summary>
    /// Get-only, so Read has to fill it entry by entry instead of replacing it.
    /// </summary>
    public Dictionary<Guid, int> ReferenceCounter { get; }

    public PrefabDataPart()
    {
        this.ReferenceCounter = new Dictionary<Guid, int>();
    }

    public static PrefabDataPart Read(BinaryReader reader)
    {
        var serializer = SerializerYaml.GetSerializer<PrefabModel>();
        // Deserializes from reader.BaseStream rather than through the reader itself.
        var model = serializer.Deserialize(reader.BaseStream) as PrefabModel;

        var part = new PrefabDataPart
        {
            Root = model.Root,
        };

        foreach (var reference in model.ReferenceCounter)
        {
            // Add throws if a key is already present; a new part starts empty, so this only
            // happens if the model repeats a key.
            part.ReferenceCounter.Add(reference.Key, reference.Value);
        }

        return part;
    }

    public override void Write(BinaryWriter writer)
    {
        var serializer = SerializerYaml.GetSerializer<PrefabModel>();
        var model = new PrefabModel(this);
        // Serializes through writer.BaseStream, bypassing the BinaryWriter's own write methods.
        serializer.Serialize(writer.BaseStream, model);
    }
}
