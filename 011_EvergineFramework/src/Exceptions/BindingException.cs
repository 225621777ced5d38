using System;
using Evergine.Common;

namespace Evergine.Framework.Exceptions;

/// <summary>
/// Binding Exception.
/// </summary>
public class BindingException : EvergineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BindingException"/> class.
    /// </summary>
    /// <param name="instanceId">Binding instance Id</param>
    /// <param name="instanceType">Binding instance Owner Type</param>
    /// <param name="bindType">Binding instance Type</param>
    /// <param name="memberName">Binding instance name</param>
    public BindingException(Guid instanceId, Type instanceType, Type bindType, string memberName)
        : base(CreateMessage(instanceId, instanceType, bindType, memberName))
    {
        this.InstanceId = instanceId;
        this.InstanceType = instanceType;
        this.BindType = bindType;
        this.MemberName = memberName;
    }

    /// <summary>
    /// Gets the instance Id of the owner of the binding in the exception
    /// </summary>
    public Guid InstanceId { get; }

    /// <summary>
    /// Gets the type of the instance of the owner of the binding in the exception.
    /// </summary>
    public Type InstanceType { get; }

    /// <summary>
    /// Gets the type of the instance of the binding in the exception.
    /// </summary>
    public Type BindType { get; }

    /// <summary>
    /// Gets the name of the instance of the binding in the exception.
    /// </summary>
    public string MemberName { get; }

    private static string CreateMessage(Guid instanceId, Type instanceType, Type bindType, string memberName)
    {
        // The message reads the instance and bind type names, so neither type may be null.
        return $"[{instanceType.Name}].{memberName} Failed resolving [{bindType.Name}], and wont be attached. InstanceId:[{instanceId}]";
    }
}
