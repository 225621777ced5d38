using System;
using System.Diagnostics.CodeAnalysis;
using Evergine.Common;
using Evergine.Framework.Services;

namespace Evergine.Framework.Exceptions;

/// <summary>
/// Service exception.
/// </summary>
public class ServiceException : EvergineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceException" /> class.
    /// </summary>
    /// <param name="service">Service instance.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public ServiceException(Service service, Exception innerException)
        : base(CreateMessage(service.GetType(), innerException), innerException)
    {
        // The stored type is the concrete runtime service type, the same one named in the message.
        this.ServiceType = service.GetType();
    }

    /// <summary>
    /// Gets the type of the service.
    /// </summary>
    [MaybeNull]
    public Type? ServiceType { get; private set; }

    private static string CreateMessage(Type type, Exception innerException)
    {
        // The inner exception cannot be null here because its Message is read while building the
        // base message.
        return "Service exception \"" + type.Name + "\": " + innerException.Message;
    }
}
