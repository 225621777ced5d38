/*
 * An output port that can feed many inputs, keeping a list of connections, plus settings for the
 * texture it produces: a fixed size, a referenced input name, a scale factor and a pixel format.
 * Connecting adds the given connection to the list and points the target input back at this
 * output; disconnecting clears the input and removes the connection from the list.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Mathematics;

    public class PostProcessingOutputNodePort : PostProcessingNodePort
    {
        public Vector2 FixedSize
        {
            get;
            set;
        }

        [EvergineMember]
        public string ReferencedInput
        {
            get;
            set;
        }

        [EvergineMember]
        public float ScaleFactor
        {
            get;
            set;
        }

        [EvergineMember]
        public PixelFormat pixelFormat
        {
            get;
            set;
        }

        [EvergineMember]
        public List<PostProcessingPortConnection> ConnectedWith
        {
            get;
            internal set;
        }

        /// <summary>
        /// Passes a null type, which stays unset until deserialization fills it.
        /// </summary>
        public PostProcessingOutputNodePort()
            : this(name: null, type: null)
        {
        }

        public PostProcessingOutputNodePort(string name, APostProcessingNodePortType type)
            : base(name, type)
        {
            // Defaults are zero size, no referenced input, scale 1 and Unknown format.
            this.ConnectedWith = new List<PostProcessingPortConnection>();
            this.FixedSize = Vector2.Zero;
            this.ReferencedInput = string.Empty;
            this.ScaleFactor = 1.0f;
            this.pixelFormat = PixelFormat.Unknown;
        }

        public PostProcessingOutputNodePort AddConnection(PostProcessingPortConnection connection)
        {
            if (!(connection.Port is PostProcessingInputNodePort inputPort))
            {
                throw new Exception("Output port only can connect with input ports.");
            }

            // Overwrites the target input's single connection with one pointing back at this port.
            inputPort.ConnectedWith = new PostProcessingPortConnection(this);
            // There is no duplicate check, so adding the same connection twice lists it twice.
            this.ConnectedWith.Add(connection);
            return this;
        }

        public PostProcessingOutputNodePort RemoveConnection(PostProcessingPortConnection connection)
        {
            // A target that is not an input port makes the call a no-op.
            if (!(connection.Port is PostProcessingInputNodePort inputPort))
            {
                return this;
            }

            inputPort.ConnectedWith = null;
            // Removal uses reference equality, since the connection class does not override
            // Equals, so the caller must pass the same instance stored in this list.
            this.ConnectedWith.Remove(connection);
            return this;
        }
    }
}
