using System;
using System.Collections.Generic;
using SharpYaml;
using SharpYaml.Events;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Stands in a component list for a component that could not be deserialized: it keeps the
    /// type tag and the raw properties of the entry so that they can be restored later.
    /// </summary>
    public class ErrorComponent : Component
    {
        /// <summary>
        /// The type tag of the entry that failed.
        /// </summary>
        public string OldType;

        /// <summary>
        /// The entry's properties: scalars as strings, mappings as dictionaries, sequences as
        /// lists.
        /// </summary>
        public Dictionary<string, object> Properties = new Dictionary<string, object>();

        /// <summary>
        /// The exception raised while deserializing the entry.
        /// </summary>
        public Exception SerializerException;

        /// <summary>
        /// Reads the entry the reader stands on: its type tag and its properties.
        /// </summary>
        /// <param name="reader">The YAML reader.</param>
        public void FillData(EventReader reader)
        {
            var start = reader.Allow<MappingStart>();
            if (start == null)
            {
                reader.Skip();
                return;
            }

            this.OldType = start.Tag;
            this.ReadMapping(reader, this.Properties);
        }

        /// <summary>
        /// Skips the rest of the mapping the reader is inside of, its end included.
        /// </summary>
        /// <param name="reader">The YAML reader.</param>
        public void ContinueDeserializingUntilNextMappingEnd(EventReader reader)
        {
            while (!reader.Accept<MappingEnd>())
            {
                reader.Skip();
            }

            reader.Expect<MappingEnd>();
        }

        private void ReadMapping(EventReader reader, Dictionary<string, object> values)
        {
            while (reader.Allow<MappingEnd>() == null)
            {
                var key = reader.Expect<Scalar>().Value;
                values[key] = this.ReadValue(reader);
            }
        }

        private object ReadValue(EventReader reader)
        {
            if (reader.Accept<Scalar>())
            {
                return reader.Expect<Scalar>().Value;
            }

            if (reader.Allow<MappingStart>() != null)
            {
                var mapping = new Dictionary<string, object>();
                this.ReadMapping(reader, mapping);
                return mapping;
            }

            if (reader.Allow<SequenceStart>() != null)
            {
                var sequence = new List<object>();
                while (reader.Allow<SequenceEnd>() == null)
                {
                    sequence.Add(this.ReadValue(reader));
                }

                return sequence;
            }

            reader.Skip();
            return null;
        }
    }
}
