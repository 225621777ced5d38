using System;
using System.Diagnostics.CodeAnalysis;
using Evergine.Common;

namespace Evergine.Framework.Exceptions;

/// <summary>
/// Component exception.
/// </summary>
public class ComponentException : EvergineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ComponentException" /> class.
    /// </summary>
    /// <param name="owner">Owner entity</param>
    /// <param name="component">Component instance.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public ComponentException(Entity owner, Component component, Exception innerException)
        : base(CreateMessage(owner, component.GetType(), innerException), innerException)
    {
        // EntityName is never assigned in this class, so it stays null; only ComponentType is set.
        this.ComponentType = component.GetType();
    }

    /// <summary>
    /// Gets the Entity name.
    /// </summary>
    [MaybeNull]
    public string EntityName { get; private set; }

    /// <summary>
    /// Gets the type of the component.
    /// </summary>
    [MaybeNull]
    public Type ComponentType { get; private set; }

    private static string CreateMessage(Entity owner, Type type, Exception innerException)
    {
        // The owner may be null, which the message turns into an empty path, but the component and
        // inner exception must not be null.
        return $"Component exception InstanceType: {type.Name} Entity: {owner?.EntityPath ?? string.Empty} Message: {innerException.Message}";
    }
}
