/*
 * Resolves shader constant-buffer fields that carry an engine semantic to delegates that write
 * engine-supplied values into mapped constant-buffer memory. CBufferEngineData groups these field
 * records under one constant-buffer slot. Each CBufferFieldEngineData looks up its updater once,
 * when it is constructed, in a static table indexed by the integer value of the parameter's
 * semantic. SetField later calls that updater with the mapped pointer and the field's offset. The
 * static constructor fills the table before any instance is built, so every lookup sees the
 * finished table.
 */
using System;
using Evergine.Common.Collections;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Constant buffer engine data
    /// </summary>
    public class CBufferEngineData
    {
        /// <summary>
        /// Constant-buffer slot that the fields in FieldsData belong to. It is set once by the
        /// constructor.
        /// </summary>
        public int Slot;
        /// <summary>
        /// Starts empty. The constructor adds nothing, so callers must fill it with one record per
        /// engine field of this slot.
        /// </summary>
        public FastList<CBufferFieldEngineData> FieldsData;

        /// <summary>
        /// Initializes a new instance of the <see cref="CBufferEngineData"/> class.
        /// </summary>
        /// <param name="slot">The CBUffer slot.</param>
        public CBufferEngineData(int slot)
        {
            this.Slot = slot;
            this.FieldsData = new FastList<CBufferFieldEngineData>();
        }
    }

    /// <summary>
    /// Fiedl engine data
    /// </summary>
    public struct CBufferFieldEngineData
    {
        public ParameterInfo ParameterInfo;
        public FieldDataUpdaterDelegate FieldDataUpdater;
        /// <summary>
        /// Shared table indexed by (int)EngineFieldSemantic. Any index not assigned below stays
        /// null, so a field with that semantic gets a null updater and SetField does nothing for
        /// it.
        /// </summary>
        private static FieldDataUpdaterDelegate[] UpdaterBySemantic;

        /// <summary>
        /// Runs once for the type before its first use, so the table is complete before any
        /// constructor reads it.
        /// </summary>
        static CBufferFieldEngineData()
        {
            // The length is fixed. A semantic whose integer value is negative or at least this
            // length is not an error: the range check in the constructor gives it a null updater.
            UpdaterBySemantic = new FieldDataUpdaterDelegate[54];
            // Each factory is called once here, and its delegate is shared by every field with the
            // same semantic. The Effects. prefix is needed because, inside this struct, the bare
            // name FieldDataUpdater would refer to the instance field.
            UpdaterBySemantic[(int)EngineFieldSemantic.World] = Effects.FieldDataUpdater.SetWorldField();
            UpdaterBySemantic[(int)EngineFieldSemantic.PreWorld] = Effects.FieldDataUpdater.SetPreWorldField();
            UpdaterBySemantic[(int)EngineFieldSemantic.View] = Effects.FieldDataUpdater.SetViewField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ViewInverse] = Effects.FieldDataUpdater.SetViewInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.Projection] = Effects.FieldDataUpdater.SetProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.UnjitteredProjection] = Effects.FieldDataUpdater.SetUnjitteredProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ProjectionInverse] = Effects.FieldDataUpdater.SetProjectionInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ViewProjection] = Effects.FieldDataUpdater.SetViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.UnjitteredViewProjection] = Effects.FieldDataUpdater.SetUnjitteredViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.PreviousViewProjection] = Effects.FieldDataUpdater.SetPreviousViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.WorldViewProjection] = Effects.FieldDataUpdater.SetWorldViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.WorldViewProjectionInverse] = Effects.FieldDataUpdater.SetWorldViewProjectionInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.UnjitteredWorldViewProjection] = Effects.FieldDataUpdater.SetUnjitteredWorldViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.WorldInverse] = Effects.FieldDataUpdater.SetWorldInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.WorldInverseTranspose] = Effects.FieldDataUpdater.SetWorldInverseTransposeField();
            UpdaterBySemantic[(int)EngineFieldSemantic.Time] = Effects.FieldDataUpdater.SetTimeField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraPosition] = Effects.FieldDataUpdater.SetCameraPositionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraJitter] = Effects.FieldDataUpdater.SetCameraJitterField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraPreviousJitter] = Effects.FieldDataUpdater.SetCameraPreviousJitterField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraFocalDistance] = Effects.FieldDataUpdater.SetCameraFocalDistanceField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraFocalLength] = Effects.FieldDataUpdater.SetCameraFocalLengthField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraAperture] = Effects.FieldDataUpdater.SetCameraAperture();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraExposure] = Effects.FieldDataUpdater.SetCameraExposure();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraFieldOfView] = Effects.FieldDataUpdater.SetCameraFieldOfView();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraNearPlane] = Effects.FieldDataUpdater.SetCameraNearPlaneField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraFarPlane] = Effects.FieldDataUpdater.SetCameraFarPlaneField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ClipDepthMin] = Effects.FieldDataUpdater.SetClipDepthMin();
            UpdaterBySemantic[(int)EngineFieldSemantic.ClipDepthMax] = Effects.FieldDataUpdater.SetClipDepthMax();
            UpdaterBySemantic[(int)EngineFieldSemantic.ReverseDepth] = Effects.FieldDataUpdater.SetReverseDepth();
            UpdaterBySemantic[(int)EngineFieldSemantic.ReverseDepthFactor] = Effects.FieldDataUpdater.SetReverseDepthFactor();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraRight] = Effects.FieldDataUpdater.SetCameraRightField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraUp] = Effects.FieldDataUpdater.SetCameraUpField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraForward] = Effects.FieldDataUpdater.SetCameraForwardField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ViewProjectionInverse] = Effects.FieldDataUpdater.SetViewProjectionInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewCount] = Effects.FieldDataUpdater.SetMultiviewCountField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewProjection] = Effects.FieldDataUpdater.SetMultiviewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewView] = Effects.FieldDataUpdater.SetMultiviewViewField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewViewProjection] = Effects.FieldDataUpdater.SetMultiviewViewProjectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewViewProjectionInverse] = Effects.FieldDataUpdater.SetMultiviewViewProjectionInverseField();
            UpdaterBySemantic[(int)EngineFieldSemantic.MultiviewPosition] = Effects.FieldDataUpdater.SetMultiviewPositionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraRight] = Effects.FieldDataUpdater.SetCameraRightField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraUp] = Effects.FieldDataUpdater.SetCameraUpField();
            UpdaterBySemantic[(int)EngineFieldSemantic.CameraForward] = Effects.FieldDataUpdater.SetCameraForwardField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ForwardLightMask] = Effects.FieldDataUpdater.SetForwardLightMaskField();
            UpdaterBySemantic[(int)EngineFieldSemantic.LightCount] = Effects.FieldDataUpdater.SetLightCountField();
            UpdaterBySemantic[(int)EngineFieldSemantic.LightBuffer] = Effects.FieldDataUpdater.SetLightBufferField();
            UpdaterBySemantic[(int)EngineFieldSemantic.ShadowViewProjectionBuffer] = Effects.FieldDataUpdater.SetShadowViewProjectionBufferField();
            UpdaterBySemantic[(int)EngineFieldSemantic.SunDirection] = Effects.FieldDataUpdater.SetSunDirectionField();
            UpdaterBySemantic[(int)EngineFieldSemantic.SunColor] = Effects.FieldDataUpdater.SetSunColorField();
            UpdaterBySemantic[(int)EngineFieldSemantic.SunIntensity] = Effects.FieldDataUpdater.SetSunIntensityField();
            UpdaterBySemantic[(int)EngineFieldSemantic.SkyboxTransform] = Effects.FieldDataUpdater.SetSkyboxTransform();
            UpdaterBySemantic[(int)EngineFieldSemantic.IBLMipMapLevel] = Effects.FieldDataUpdater.SetIBLMipMapLevelField();
            UpdaterBySemantic[(int)EngineFieldSemantic.IBLLuminance] = Effects.FieldDataUpdater.SetIBLLuminanceField();
            UpdaterBySemantic[(int)EngineFieldSemantic.IrradianceSH] = Effects.FieldDataUpdater.SetIrradianceSHField();
            UpdaterBySemantic[(int)EngineFieldSemantic.EV100] = Effects.FieldDataUpdater.SetEV100Field();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CBufferFieldEngineData"/> struct.
        /// </summary>
        /// <param name="parameterInfo">The parameter information.</param>
        public CBufferFieldEngineData(ParameterInfo parameterInfo)
        {
            this.ParameterInfo = parameterInfo;
            // The enum's integer value is the table index. For example, a semantic with value 3
            // picks UpdaterBySemantic[3], while a value of -1 or of UpdaterBySemantic.Length falls
            // to the else branch.
            int semanticindex = (int)this.ParameterInfo.Semantic;
            // Guards against IndexOutOfRangeException for semantics outside the table's range.
            if (semanticindex >= 0 && semanticindex < UpdaterBySemantic.Length)
            {
                // This may still be null if the semantic is inside the range but has no entry in
                // the table.
                this.FieldDataUpdater = UpdaterBySemantic[semanticindex];
            }
            else
            {
                // Assigning null explicitly leaves the updater set on both branches. SetField
                // treats null as "no engine value to write".
                this.FieldDataUpdater = null;
            }
        }

        /// <summary>
        /// Sets the field.
        /// </summary>
        /// <param name="cB">constant buffer.</param>
        /// <param name="ptr">ptr to constant buffer data created by <see cref="GraphicsContext.MapBuffer(Buffer, MapMode, int)"/>.</param>
        /// <param name="engineShaderParameters">Engine shader parameters.</param>
        public void SetField(ConstantBuffer cB, long ptr, IEngineShaderParameters engineShaderParameters)
        {
            // The null-conditional call skips fields that have no updater. The offset comes from
            // ParameterInfo, so the same shared delegate can write into any buffer layout at the
            // position reported for this field.
            this.FieldDataUpdater?.Invoke(cB, ptr, this.ParameterInfo.Offset, engineShaderParameters);
        }

        /// <summary>
        /// Signature shared by every updater in the table: the target buffer, the mapped data
        /// pointer, the field offset and the source of engine values.
        /// </summary>
        public delegate void FieldDataUpdaterDelegate(ConstantBuffer constantBuffer, long ptr, int offset, IEngineShaderParameters engineShaderParameters);
    }
}
