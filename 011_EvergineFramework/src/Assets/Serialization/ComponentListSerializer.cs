/*
 * Reads lists of components from YAML one item at a time and replaces any item that fails with an
 * ErrorComponent, so one bad component does not stop the rest of the list. The ErrorComponent
 * holds the exception and data taken from the reader. Exceptions whose message contains "Unable to
 * deserialize" are rethrown instead. The parser event at the last failure is kept in currentEvent;
 * a second failure at that same event means the reader did not advance, and a "Loop detected"
 * exception ends the list rather than producing error components forever.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Serialization.YAML;
using SharpYaml;
using SharpYaml.Events;
using SharpYaml.Serialization;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for lists of components.
    /// In case of any error during the deserialization, it creates an ErrorComponent.
    /// </summary>
    public class ComponentListSerializer : CustomYamlCollectionSerializer
    {
        private ParsingEvent currentEvent;

        /// <inheritdoc />
        public override Type Type => typeof(List<Component>);

        /// <inheritdoc />
        public override bool IsFactory => true;

        /// <inheritdoc />
        protected override object ReadCollectionItem(ref ObjectContext objectContext, object value, Type itemType, int index)
        {
            try
            {
                var component = base.ReadCollectionItem(ref objectContext, value, itemType, index);
                // Clearing the marker after a success keeps a later failure at a new position from
                // being mistaken for a loop.
                this.currentEvent = null;
                return component;
            }
            catch(YamlException yamlException)
            {
                if (yamlException.Message.Contains("Unable to deserialize"))
                {
                    throw;
                }

                if (this.currentEvent == objectContext.Reader.Parser.Current)
                {
                    this.currentEvent = null;
                    throw new YamlException("Loop detected");
                }

                this.currentEvent = objectContext.Reader.Parser.Current;

                var errorComponent = new ErrorComponent
                {
                    SerializerException = yamlException,
                };

                // When the exception has an inner exception, the reader is skipped ahead to the
                // next mapping end; otherwise FillData consumes the item from the reader.
                if (this.ErrorDueToInternalException(yamlException))
                {
                    errorComponent.ContinueDeserializingUntilNextMappingEnd(objectContext.Reader);
                }
                else
                {
                    errorComponent.FillData(objectContext.Reader);
                }

                // When reading did not record a type name, the exception message is used so
                // OldType is never left blank.
                if (string.IsNullOrWhiteSpace(errorComponent.OldType))
                {
                    errorComponent.OldType = yamlException.Message;
                }

                return errorComponent;
            }
        }

        private bool ErrorDueToInternalException(Exception ex)
        {
            return ex.InnerException != null;
        }
    }
}
