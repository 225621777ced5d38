// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is real: opens an Ifc (STEP) file and maps the entity kinds the callers query, the rest stay untyped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc.Entities;

namespace Xbim.Ifc
{
    public class IfcStore : IDisposable
    {
        private readonly Dictionary<int, IPersistEntity> entities = new Dictionary<int, IPersistEntity>();

        private IfcStore()
        {
            this.Instances = new EntityCollection(this);
        }

        public IEntityCollection Instances { get; }

        public string FileName { get; private set; }

        /// <summary>
        /// Only Ifc STEP text is read into an in-memory dictionary, and any other content throws
        /// FormatException, whereas xBIM's IfcStore.Open also opens ifcXML, zipped Ifc and xbim
        /// database files.
        /// </summary>
        public static IfcStore Open(string path, ReportProgressDelegate progDelegate = null)
        {
            var store = new IfcStore { FileName = path };
            var text = File.ReadAllText(path);
            if (!text.TrimStart().StartsWith("ISO-10303-21;", StringComparison.Ordinal))
            {
                throw new FormatException($"{path} is not a STEP file: it lacks the ISO-10303-21 header");
            }

            var records = StepReader.Read(text, p => progDelegate?.Invoke(p, null));
            var types = records.ToDictionary(r => r.Label, r => r.Type);
            foreach (var record in records)
            {
                store.entities[record.Label] = EntityFactory.Create(record, store, types);
            }

            progDelegate?.Invoke(100, null);
            return store;
        }

        internal object Resolve(object value)
        {
            if (value is StepRef r)
            {
                return this.entities.TryGetValue(r.Label, out var entity) ? entity : null;
            }

            return value is StepTyped typed ? typed.Value : value;
        }

        public void Dispose()
        {
            this.entities.Clear();
        }

        private sealed class EntityCollection : IEntityCollection
        {
            private readonly IfcStore store;

            public EntityCollection(IfcStore store)
            {
                this.store = store;
            }

            public IPersistEntity this[int label] => this.store.entities.TryGetValue(label, out var entity) ? entity : null;

            public long Count => this.store.entities.Count;

            public IEnumerable<T> OfType<T>() => this.store.entities.Values.OfType<T>();

            public IEnumerator<IPersistEntity> GetEnumerator() => this.store.entities.Values.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
    }
}
