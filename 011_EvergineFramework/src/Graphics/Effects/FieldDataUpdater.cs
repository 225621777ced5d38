using Evergine.Mathematics;
using System;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Static class that define a set of methods to update a CBuffer Field.
    /// </summary>
    public static class FieldDataUpdater
    {
        /// <summary>
        /// Creates the updater for world.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetWorldField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Simple updaters write at ptr + offset and ignore cB. The number of bytes written is
            // the size of the property's type, so changing that type changes how many bytes of the
            // slot are filled.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.World);
        };

        /// <summary>
        /// Creates the updater for previous frame world.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetPreWorldField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Same pattern as the world updater. The value for the previous frame is written as
            // is; keeping it in step with World from frame to frame is up to whoever fills the
            // parameters.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.PreWorld);
        };

        /// <summary>
        /// Creates the updater for view.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetViewField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.View);
        };

        /// <summary>
        /// Creates the updater for view inverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetViewInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ViewInverse);
        };

        /// <summary>
        /// Creates the updater for projection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.Projection);
        };

        /// <summary>
        /// Creates the updater for unjittered projection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetUnjitteredProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // The unjittered projection sits beside the jittered one so shaders can have both.
            // This updater only copies the value and computes nothing.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.UnjitteredProjection);
        };

        /// <summary>
        /// Creates the updater for projection inverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetProjectionInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ProjectionInverse);
        };

        /// <summary>
        /// Creates the updater for view projection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ViewProjection);
        };

        /// <summary>
        /// Creates the updater for unjittered view projection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetUnjitteredViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.UnjitteredViewProjection);
        };

        /// <summary>
        /// Creates the updater for PreviousViewProjection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetPreviousViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.PreviousViewProjection);
        };

        /// <summary>
        /// Creates the updater for world view projection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetWorldViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.WorldViewProjection);
        };

        /// <summary>
        /// Creates the updater for world view projection inverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetWorldViewProjectionInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.WorldViewProjectionInverse);
        };

        /// <summary>
        /// Creates the updater for UnjitteredWorldViewProjection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetUnjitteredWorldViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.UnjitteredWorldViewProjection);
        };

        /// <summary>
        /// Creates the updater for world inverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetWorldInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.WorldInverse);
        };

        /// <summary>
        /// Creates the updater for world inverse transpose.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetWorldInverseTransposeField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.WorldInverseTranspose);
        };

        /// <summary>
        /// Creates the updater for Time.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetTimeField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // No range or wrap handling happens here. Time goes into the slot exactly as stored in
            // the parameters.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.Time);
        };

        /// <summary>
        /// Creates the updater for camera position.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraPositionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraPosition);
        };

        /// <summary>
        /// Creates the updater for camera jitter.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraJitterField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraJitter);
        };

        /// <summary>
        /// Creates the updater for CameraPreviousJitter.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraPreviousJitterField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraPreviousJitter);
        };

        /// <summary>
        /// Creates the updater for camera right.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraRightField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraRight);
        };

        /// <summary>
        /// Creates the updater for camera up.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraUpField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraUp);
        };

        /// <summary>
        /// Creates the updater for camera forward.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraForwardField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraForward);
        };

        /// <summary>
        /// Creates the updater for camera focal distance.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraFocalDistanceField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraFocalDistance);
        };

        /// <summary>
        /// Creates the updater for camera focal length.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraFocalLengthField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraFocalLength);
        };

        /// <summary>
        /// Creates the updater for CameraAperture.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraAperture() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraAperture);
        };

        /// <summary>
        /// Creates the updater for CameraExposure.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraExposure() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraExposure);
        };

        /// <summary>
        /// Creates the updater for view projection inverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetViewProjectionInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ViewProjectionInverse);
        };

        /// <summary>
        /// Creates the updater for MultiviewCount.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewCountField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // This count is written on its own and nothing here checks it against the multiview
            // arrays. Those arrays write as many elements as they hold, whatever this value is.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.MultiviewCount);
        };

        /// <summary>
        /// Creates the updater for MultiviewProjection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // The array is read once into a local, so the null check and the loop work on the same
            // array reference.
            var array = engineShaderParameters.MultiviewProjection;
            // A null array writes nothing and leaves the slot as it was. An empty array also
            // writes nothing.
            if (array != null)
            {
                // The slot is treated as tightly packed Matrix4x4 values, each 16 floats or 64
                // bytes. For example, two views fill 128 bytes starting at offset.
                Matrix4x4* pointer = (Matrix4x4*)(ptr + offset);
                // The element count comes from the array length, not from MultiviewCount. No bound
                // against the field's declared size is applied here.
                for (int i = 0; i < array.Length; ++i)
                {
                    Unsafe.Write(pointer, array[i]);
                    // Pointer arithmetic on Matrix4x4* moves forward by one whole matrix, 64
                    // bytes, per element.
                    pointer++;
                }
            }
        };

        /// <summary>
        /// Creates the updater for MultiviewView.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewViewField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Same packing as MultiviewProjection: one 64-byte matrix per element from offset
            // onward. A null array leaves the slot untouched.
            var array = engineShaderParameters.MultiviewView;
            if (array != null)
            {
                Matrix4x4* pointer = (Matrix4x4*)(ptr + offset);
                for (int i = 0; i < array.Length; ++i)
                {
                    Unsafe.Write(pointer, array[i]);
                    pointer++;
                }
            }
        };

        /// <summary>
        /// Creates the updater for MultiviewViewProjection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewViewProjectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Same layout rule: the array length decides how many matrices are written, and a null
            // array writes nothing.
            var array = engineShaderParameters.MultiviewViewProjection;
            if (array != null)
            {
                Matrix4x4* pointer = (Matrix4x4*)(ptr + offset);
                for (int i = 0; i < array.Length; ++i)
                {
                    Unsafe.Write(pointer, array[i]);
                    pointer++;
                }
            }
        };

        /// <summary>
        /// Creates the updater for MultiviewViewProjectionInverse.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewViewProjectionInverseField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Same layout rule: consecutive 64-byte matrices, one per array element, and nothing
            // written for null.
            var array = engineShaderParameters.MultiviewViewProjectionInverse;
            if (array != null)
            {
                Matrix4x4* pointer = (Matrix4x4*)(ptr + offset);
                for (int i = 0; i < array.Length; ++i)
                {
                    Unsafe.Write(pointer, array[i]);
                    pointer++;
                }
            }
        };

        /// <summary>
        /// Creates the updater for MultiviewPosition.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetMultiviewPositionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Positions are packed as Vector4, 16 bytes each, not as three-float vectors. For
            // example, two views write 32 bytes from offset.
            var array = engineShaderParameters.MultiviewPosition;
            if (array != null)
            {
                // The pointer type sets the stride. Changing it to another vector type would
                // change where each later element lands.
                Vector4* pointer = (Vector4*)(ptr + offset);
                for (int i = 0; i < array.Length; ++i)
                {
                    Unsafe.Write(pointer, array[i]);
                    pointer++;
                }
            }
        };

        /// <summary>
        /// Creates the updater for CameraNearPlane.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraNearPlaneField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraNearPlane);
        };

        /// <summary>
        /// Creates the updater for CameraFieldOfView.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraFieldOfView() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraFieldOfView);
        };

        /// <summary>
        /// Creates the updater for CameraFarPlane.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetCameraFarPlaneField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.CameraFarPlane);
        };

        /// <summary>
        /// Creates the updater for ClipDepthMin.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetClipDepthMin() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ClipDepthMin);
        };

        /// <summary>
        /// Creates the updater for ClipDepthMax.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetClipDepthMax() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ClipDepthMax);
        };

        /// <summary>
        /// Creates the updater for ReverseDepth.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetReverseDepth() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // The byte count written is the size of ReverseDepth's declared type. The shader field
            // has to match that size and layout.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ReverseDepth);
        };

        /// <summary>
        /// Creates the updater for ReverseDepthFactor.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetReverseDepthFactor() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ReverseDepthFactor);
        };

        /// <summary>
        /// Creates the updater for ForwardLightMask.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetForwardLightMaskField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.ForwardLightMask);
        };

        /// <summary>
        /// Creates the updater for LightCount.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetLightCountField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.LightCount);
        };

        /// <summary>
        /// Creates the updater for LightBuffer.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetLightBufferField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Large blocks come in as a raw pointer and a byte size instead of a typed value, so
            // they are copied with CopyBlock and not Unsafe.Write.
            var srcPtr = engineShaderParameters.LightBufferPtr;
            // A zero pointer means there is nothing to copy. The updater then neither grows the
            // buffer nor touches the slot, and the bytes already there stay.
            if (srcPtr != IntPtr.Zero)
            {
                // The requested capacity is offset plus block size and does not add StartOffset.
                // For example, offset 64 and LightBufferSize 512 ask for 576 bytes.
                cB.EnsureBufferCapacity((uint)offset + engineShaderParameters.LightBufferSize);
                // The destination is rebuilt from cB.PtrData and StartOffset after the capacity
                // call instead of using ptr. This way the copy goes into the buffer's storage as
                // it stands after any growth. The byte count is LightBufferSize exactly, so the
                // source has to hold at least that many bytes.
                Unsafe.CopyBlock((void*)(cB.PtrData + (long)cB.StartOffset + offset), (void*)srcPtr, engineShaderParameters.LightBufferSize);
            }
        };

        /// <summary>
        /// Creates the updater for ShadowViewProjectionBuffer.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetShadowViewProjectionBufferField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Same rule as the light buffer: a zero pointer skips both growth and copy.
            var srcPtr = engineShaderParameters.ShadowViewProjectionBufferPtr;
            if (srcPtr != IntPtr.Zero)
            {
                // The capacity asked for is offset plus ShadowViewProjectionBufferSize, which has
                // to cover the whole block before the copy below runs.
                cB.EnsureBufferCapacity((uint)offset + engineShaderParameters.ShadowViewProjectionBufferSize);
                // As with the light buffer, the destination comes from cB after growing, not from
                // the ptr argument, and exactly ShadowViewProjectionBufferSize bytes are copied.
                Unsafe.CopyBlock((void*)(cB.PtrData + (long)cB.StartOffset + offset), (void*)srcPtr, engineShaderParameters.ShadowViewProjectionBufferSize);
            }
        };

        /// <summary>
        /// IBL mipmaps steps.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetIBLMipMapLevelField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // The value is copied as stored and no clamping to the number of mip levels happens
            // here.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.IBLMipMapLevel);
        };

        /// <summary>
        /// Creates the updater for the IBL Luminance.
        /// </summary>
        internal static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetIBLLuminanceField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // This updater is internal, like the irradiance one, unlike most updaters in this
            // class.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.IBLLuminance);
        };

        /// <summary>
        /// Creates the updater for IrradianceSH.
        /// </summary>
        internal static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetIrradianceSHField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // Irradiance data follows the same block pattern as the light and shadow buffers: a
            // raw pointer plus a byte size.
            var srcPtr = engineShaderParameters.IrradianceSHPtr;
            // With no source pointer the slot keeps its previous bytes and the buffer size is left
            // unchanged.
            if (srcPtr != IntPtr.Zero)
            {
                // Growth is requested before the copy, so a block larger than the current buffer
                // does not write past its end.
                cB.EnsureBufferCapacity((uint)offset + engineShaderParameters.IrradianceSHBufferSize);
                // The address is taken again from cB after the capacity check, and
                // IrradianceSHBufferSize bytes are copied from the source.
                Unsafe.CopyBlock((void*)(cB.PtrData + (long)cB.StartOffset + offset), (void*)srcPtr, engineShaderParameters.IrradianceSHBufferSize);
            }
        };

        /// <summary>
        /// Sets EV100.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetEV100Field() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // EV100 and Exposure are written separately. Neither is derived from the other here.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.EV100);
        };

        /// <summary>
        /// Sets Exposure.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetExposureField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.Exposure);
        };

        /// <summary>
        /// Creates the updater for SunDirection.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetSunDirectionField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.SunDirection);
        };

        /// <summary>
        /// Creates the updater for SunColor.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetSunColorField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.SunColor);
        };

        /// <summary>
        /// Creates the updater for SunIntensity.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetSunIntensityField() => (cB, ptr, offset, engineShaderParameters) =>
        {
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.SunIntensity);
        };

        /// <summary>
        /// Creates the updater for SkyboxTransform.
        /// </summary>
        public static unsafe CBufferFieldEngineData.FieldDataUpdaterDelegate SetSkyboxTransform() => (cB, ptr, offset, engineShaderParameters) =>
        {
            // The skybox transform is written as stored. Any inversion or composition with the
            // view has to happen before it reaches the parameters.
            Unsafe.Write((void*)(ptr + offset), engineShaderParameters.SkyboxTransform);
        };
    }
}
