// Stand-in for the Direct3D device of Managed DirectX 1.1 (Microsoft.DirectX.Direct3D), which is
// Windows-only and served by no registry. A plain stand-in for the renderer: the device keeps what
// is set on it and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    public enum ClearFlags { Target }
    public enum Cull { None }
    public enum Blend { SourceAlpha, InvSourceAlpha }
    public enum TextureStageStates { ColorArgument1, AlphaArgument1, AlphaArgument2, AlphaOperation }
    public enum TextureArgument { TextureColor, Diffuse }
    public enum TextureOperation { Modulate }
    public enum SamplerStageStates { MinFilter, MagFilter, AddressU, AddressV }
    public enum TextureFilter { None, Linear }
    public enum TextureAddress { Wrap, Border }
    public enum PrimitiveType { TriangleList, TriangleStrip }

    [Flags]
    public enum VertexFormats { Position = 1, Diffuse = 2, Texture1 = 4 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
    }

    public class DeviceLostException : Exception { }

    public class DeviceNotResetException : Exception { }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        public bool ZBufferEnable;
        public bool Lighting;
        public Cull CullMode;
        public bool AlphaBlendEnable;
        public Blend SourceBlend;
        public Blend DestinationBlend;
        public bool ScissorTestEnable;
    }

    public static class CustomVertex
    {
        public struct PositionColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
            public Vector3 Position;
            public int Color;
            public float Tu;
            public float Tv;
        }

        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public Vector3 Position;
            public int Color;
        }
    }

    public class Device
    {
        readonly PresentParameters presentParameters;
        readonly Dictionary<string, int> states = new Dictionary<string, int>();
        readonly Texture[] textures = new Texture[8];

        public readonly Transforms Transform = new Transforms();
        public readonly RenderStates RenderState = new RenderStates();
        public VertexFormats VertexFormat;
        public System.Drawing.Rectangle ScissorRectangle;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters)
        {
            presentParameters = presentationParameters[0];
        }

        public PresentParameters PresentationParameters
        {
            get { return presentParameters; }
        }

        public void SetTextureStageState(int stage, TextureStageStates state, int value)
        {
            states[stage + ":" + state] = value;
        }

        public void SetSamplerState(int sampler, SamplerStageStates state, int value)
        {
            states[sampler + ":" + state] = value;
        }

        public void SetTexture(int stage, Texture texture)
        {
            textures[stage] = texture;
        }

        /// <summary>
        /// Clearing, scenes, Present and drawing are empty in this stub, so nothing reaches the
        /// window, whereas Direct3D renders into it.
        /// </summary>
        public void Clear(ClearFlags flags, System.Drawing.Color color, float zdepth, int stencil) { }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present() { }

        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }

        /// <summary>
        /// This stub never throws, unlike Direct3D, which throws DeviceLostException or
        /// DeviceNotResetException when the device is lost or needs a reset; Reset here does
        /// nothing.
        /// </summary>
        public void TestCooperativeLevel() { }

        public void Reset(params PresentParameters[] presentationParameters) { }
    }
}
