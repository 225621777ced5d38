using System;
using System.Diagnostics.CodeAnalysis;
using Evergine.Common;

namespace Evergine.Framework.Exceptions;

/// <summary>
/// Scene exception.
/// </summary>
public class SceneException : EvergineException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SceneException" /> class.
    /// </summary>
    /// <param name="scene">Scene instance.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public SceneException(Scene scene, Exception innerException)
        : base(CreateMessage(scene.GetType(), innerException), innerException)
    {
        // The scene type is stored from the same instance used in the message, so SceneType is
        // never null after construction.
        this.SceneType = scene.GetType();
    }

    /// <summary>
    /// Gets the type of the scene.
    /// </summary>
    [MaybeNull]
    public Type? SceneType { get; private set; }

    private static string CreateMessage(Type type, Exception innerException)
    {
        // The inner exception is dereferenced here to read its message, so it must not be null.
        return "Scene exception \"" + type.Name + "\": " + innerException.Message;
    }
}
