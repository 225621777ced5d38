using System;
using System.Diagnostics.CodeAnalysis;
using Evergine.Common;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;

namespace Evergine.Framework.Exceptions;

/// <summary>
/// SceneManager exception.
/// </summary>
public class SceneManagerException : EvergineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SceneManagerException" /> class.
    /// </summary>
    /// <param name="sceneManager">SceneManager instance.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public SceneManagerException(SceneManager sceneManager, Exception innerException)
        : base(CreateMessage(sceneManager.GetType(), innerException), innerException)
    {
        // The type comes from GetType on the instance, so the stored value is the runtime subclass
        // and not SceneManager.
        this.SceneManagerType = sceneManager.GetType();
    }

    /// <summary>
    /// Gets the type of the sceneManager.
    /// </summary>
    [MaybeNull]
    public Type? SceneManagerType { get; private set; }

    private static string CreateMessage(Type type, Exception innerException)
    {
        // The message quotes only the type's short name and the inner exception's message.
        return "SceneManager exception \"" + type.Name + "\": " + innerException.Message;
    }
}
