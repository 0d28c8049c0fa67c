using Microsoft.DirectX; 
using Microsoft.DirectX.Direct3D; 
using System; 
using System.Drawing; 
using Canon; 

namespace CanonGfx 
{ 
	public class Gfx 
	{
		/// <summary>
		/// The Application-defined global device object.
		/// </summary>
		public Device dev; 
		
		/// <summary>
		/// The current World Matrix value.
		/// </summary>
		public Matrix CurrentMatrix 
		{ 
			get{return dev.Transform.World;} 
			set{dev.Transform.World=value;} 
		}
		
		// variables for device recovery
		private bool Lost; 
		private PresentParameters pp; 
		
		/// <summary>
		/// Constructs the Drawing.Gfx object.
		/// </summary>
		/// <param name="dev">An instance of the Device.</param>
		public Gfx(Device dev) 
		{ 
			this.dev=dev; 
			pp=dev.PresentationParameters; 
		} 

		/// <summary>
		/// Begins the scene. Sets default device values. 
		/// </summary>
		public void beginScene() 
		{ 
			if(Lost) 
				attemptDeviceRecovery(); 
			if(Lost)
				return;
			dev.BeginScene(); 
			dev.RenderState.ZBufferEnable=false;
			dev.RenderState.Lighting=false; 
			dev.RenderState.CullMode=Cull.None; 
			dev.RenderState.AlphaBlendEnable=true; 
			dev.RenderState.SourceBlend=Blend.SourceAlpha; 
			dev.RenderState.DestinationBlend=Blend.InvSourceAlpha; 
			dev.SetTextureStageState(0,TextureStageStates.ColorArgument1,(int)TextureArgument.TextureColor);
			dev.SetTextureStageState(0,TextureStageStates.AlphaArgument1,(int)TextureArgument.TextureColor);
			dev.SetTextureStageState(0,TextureStageStates.AlphaArgument2,(int)TextureArgument.Diffuse);
			dev.SetTextureStageState(0,TextureStageStates.AlphaOperation,(int)TextureOperation.Modulate); 
			dev.Transform.Projection=Matrix.OrthoLH(Game.screenWidth,Game.screenHeight,1f,-1f)*Matrix.Scaling(1f,-1f,1f); 
			dev.Transform.View=Matrix.Translation(-320.5f,-180.5f,0f); 
		} 

		/// <summary>
		/// Ends the scene. Prepares device for default transformation mode. 
		/// </summary>
		public void endScene() 
		{
			dev.Transform.World=Matrix.Identity;
			try 
			{ 
				dev.EndScene(); 
				dev.Present(); 
			} 
			catch(Exception) 
			{ 
				Lost=true; 
			} 
		} 

		/// <summary>
		/// Attempts the device recovery. 
		/// </summary>
		private void attemptDeviceRecovery() 
		{ 
			try 
			{ 
				dev.TestCooperativeLevel(); 
				Lost=false; 
			} 
			catch(DeviceLostException) 
			{ 
			} 
			catch(DeviceNotResetException) 
			{ 
				try 
				{ 
					dev.Reset(new PresentParameters[]{pp}); 
					Lost=false; 
				} 
				catch(DeviceLostException) 
				{ 
				} 
			} 
		} 

		/// <summary>
		/// Clears the screen with a solid color.
		/// </summary>
		/// <param name="c">The color the screen is filled with.</param>
		public void clearScreen(System.Drawing.Color c) 
		{
			dev.Clear(ClearFlags.Target,c,1f,0); 
		}

		/// <summary>
		/// Returns a new instance of the Font object.
		/// </summary>
		/// <param name="imageFile">The image files which contains the font image.</param>
		/// <param name="sizeFile">The file which defines the font sizes.</param>
		/// <returns>A Font object.</returns>
		public Font createFont(string imageFile, string sizeFile) 
		{
			return new Font(this,imageFile,sizeFile); 
		} 

		/// <summary>
		/// Draws text with a font.
		/// </summary>
		/// <param name="f">The Font object.</param>
		/// <param name="x">The X Position of the text.</param>
		/// <param name="y">The Y Position of the text.</param>
		/// <param name="texte">The text to write.</param>
		/// <param name="color">The color of the text.</param>
		public void drawText(Font f,float x,float y,string texte, Color color) 
		{ 
			int col=color.ToArgb();
			CustomVertex.PositionColoredTextured[] verts=new CustomVertex.PositionColoredTextured[6*texte.Length];
			int nbVerts=0;
			foreach(char c in texte) 
			{
				int charw=f.charWidth(c)+3; 
				int charh=f.TextureHeight; 

				float x0=(float)f.charPosOnTexture(c)/f.TextureWidth; 
				float w=(float)charw/f.TextureWidth;

				float h0=0,h=1; 
			
				verts[nbVerts].Position=new Vector3(x,y,0f);
				verts[nbVerts].Tu=x0; 
				verts[nbVerts].Tv=h0; 
				verts[nbVerts++].Color=col; 
			
				verts[nbVerts].Position=new Vector3(x+charw,y,0f);
				verts[nbVerts].Tu=x0+w; 
				verts[nbVerts].Tv=h0; 
				verts[nbVerts++].Color=col; 
			
				verts[nbVerts].Position=new Vector3(x,y+charh,0f);
				verts[nbVerts].Tu=x0; 
				verts[nbVerts].Tv=h0+h; 
				verts[nbVerts++].Color=col; 
			
				verts[nbVerts].Position=new Vector3(x+charw,y,0f);
				verts[nbVerts].Tu=x0+w; 
				verts[nbVerts].Tv=h0; 
				verts[nbVerts++].Color=col; 
			
				verts[nbVerts].Position=new Vector3(x,y+charh,0f);
				verts[nbVerts].Tu=x0; 
				verts[nbVerts].Tv=h0+h; 
				verts[nbVerts++].Color=col; 
			
				verts[nbVerts].Position=new Vector3(x+charw,y+charh,0f);
				verts[nbVerts].Tu=x0+w; 
				verts[nbVerts].Tv=h0+h; 
				verts[nbVerts++].Color=col; 

				x+=f.charWidth(c); 
			} 

			dev.VertexFormat=CustomVertex.PositionColoredTextured.Format;
			setBilinearFiltering(true); 
			dev.SetTexture(0,f.Texture); 
			dev.DrawUserPrimitives(PrimitiveType.TriangleList,nbVerts/3,verts); 
			dev.SetTexture(0,null); 
		}

		/// <summary>
		/// Loads an image file into an Image object.
		/// </summary>
		/// <param name="file">The image file.</param>
		/// <returns>An Image object.</returns>
		public Image createImage(string file) 
		{ 
			return new Image(TextureLoader.FromFile(dev,Game.getResourceFile(file),0,0,1,Usage.None,Format.A8B8G8R8,Pool.Managed, 
				Filter.None,Filter.None,0));
		}

		/// <summary>
		/// Loads an image file into an Image object.
		/// </summary>
		/// <param name="file">The image file.</param>
		/// <param name="width">The width of the image.</param>
		/// <param name="height">The height of the image.</param>
		/// <returns>An Image object.</returns>
		public Image createImage(string file, int width, int height) 
		{
			return createImage(file,width,height,Format.A8B8G8R8);
		}

		/// <summary>
		/// Loads an image file into an Image object.
		/// </summary>
		/// <param name="file">The image file.</param>
		/// <param name="width">The width of the image.</param>
		/// <param name="height">The height of the image.</param>
		/// <param name="f">The Format of the image.</param>
		/// <returns>An Image object.</returns>
		public Image createImage(string file, int width, int height, Format f) 
		{
			return new Image(TextureLoader.FromFile(dev,Game.getResourceFile(file),width,height,1,Usage.None,f,Pool.Managed, 
				Filter.Linear,Filter.Linear,0),width,height); 
		}

		/// <summary>
		/// Draws an Image object.
		/// </summary>
		/// <param name="img">An Image object.</param>
		public void drawImage(Image img) 
		{ 
			if(img.Angle!=0.0f) 
			{ 
			 float oldx=img.X; 
			 float oldy=img.Y; 
			 Matrix m=CurrentMatrix; 
			 moveScreen(img.X,img.Y); 
			 rotateScreen(-img.Angle,img.ScaleWidth/2f,img.ScaleHeight/2f); 
			 img.X=img.Y=0; 
			 drawImageSimple(img); 
			 img.X=oldx; 
			 img.Y=oldy; 
			 CurrentMatrix=m; 
			} 
			else 
				drawImageSimple(img); 
		} 

		/// <summary>
		/// Draw the Image without a consideration of Img.Angle.
		/// </summary>
		/// <param name="img">An Image object.</param>
		public void drawImageSimple(Image img) 
		{ 
			CustomVertex.PositionColoredTextured[] verts=new CustomVertex.PositionColoredTextured[4]; 
			Rectangle r=img.getSourceRect(); 
			int col=img.ColorARGB; 

			verts[0].Position=new Vector3(img.X,img.Y,0f); 
			verts[0].Tu=r.X; 
			verts[0].Tv=r.Y; 
			verts[0].Color=col;

			verts[1].Position=new Vector3(img.X+img.ScaleWidth,img.Y,0f); 
			verts[1].Tu=r.X+r.Width; 
			verts[1].Tv=r.Y; 
			verts[1].Color=col;

			verts[2].Position=new Vector3(img.X,img.Y+img.ScaleHeight,0f); 
			verts[2].Tu=r.X; 
			verts[2].Tv=r.Y+r.Height; 
			verts[2].Color=col;

			verts[3].Position=new Vector3(img.X+img.ScaleWidth,img.Y+img.ScaleHeight,0f); 
			verts[3].Tu=r.X+r.Width; 
			verts[3].Tv=r.Y+r.Height; 
			verts[3].Color=col; 

			dev.VertexFormat=CustomVertex.PositionColoredTextured.Format; 
			setBilinearFiltering(img.BilinearFiltering); 
			setWrapping(img.Wrapping);
			dev.SetTexture(0,img.Tex); 
			dev.DrawUserPrimitives(PrimitiveType.TriangleStrip,2,verts); 
			dev.SetTexture(0,null);
		} 

		/// <summary>
		/// Draws a filled rectangle.
		/// </summary>
		/// <param name="x0">The X Position.</param>
		/// <param name="y0">The Y Position.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		/// <param name="color">The argb color of the rectangle.</param>
		public void drawFillRect(float x0,float y0,float width,float height,int color) 
		{
			CustomVertex.PositionColored[] verts=new CustomVertex.PositionColored[4];
			verts[0].Position=new Vector3(x0,y0,0f);
			verts[0].Color=color;
			verts[1].Position=new Vector3(x0+width,y0,0f); 
			verts[1].Color=color; 
			verts[2].Position=new Vector3(x0,y0+height,0f);
			verts[2].Color=color; 
			verts[3].Position=new Vector3(x0+width,y0+height,0f);
			verts[3].Color=color; 
			dev.VertexFormat=CustomVertex.PositionColored.Format; 
			dev.DrawUserPrimitives(PrimitiveType.TriangleStrip,2,verts); 
		}

		/// <summary>
		/// Rotates the World Matrix (Translation*Rotation*Translation);
		/// </summary>
		/// <param name="angle">The angle of rotation around the Z Axis.</param>
		/// <param name="x">The x value of the rotation point.</param>
		/// <param name="y">The y value of the rotation point.</param>
		public void rotateScreen(float angle,float x, float y) 
		{ 
			dev.Transform.World = Matrix.Translation(-x,-y,0f)*
			Matrix.RotationZ(angle)* 
			Matrix.Translation(x,y,0f)* 
			dev.Transform.World; 
		} 

		/// <summary>
		/// Scales the World Matrix.
		/// </summary>
		/// <param name="x">The X Value.</param>
		/// <param name="y">The Y Value.</param>
		public void scaleScreen(float x, float y) 
		{
			dev.Transform.World=Matrix.Scaling(x,y,1f)*dev.Transform.World; 
		} 

		/// <summary>
		/// Moves the World Matrix.
		/// </summary>
		/// <param name="x">The X Value.</param>
		/// <param name="y">The Y Value.</param>
		public void moveScreen(float x, float y)
		{
			dev.Transform.World=Matrix.Translation(x,y,0f)*dev.Transform.World; 
		} 

		/// <summary>
		/// Enables or Disables bilinear filtering for scaling an image.
		/// </summary>
		/// <param name="enable">if true bilinear filtering will be enabled; if false disabled.</param>
		private void setBilinearFiltering(bool enable) 
		{ 
			if(enable) 
			{ 
				dev.SetSamplerState(0,SamplerStageStates.MinFilter,(int)TextureFilter.Linear); 
				dev.SetSamplerState(0,SamplerStageStates.MagFilter,(int)TextureFilter.Linear); 
			} 
			else 
			{
				dev.SetSamplerState(0,SamplerStageStates.MinFilter,(int)TextureFilter.None); 
				dev.SetSamplerState(0,SamplerStageStates.MagFilter,(int)TextureFilter.None); 
			}
		}

		/// <summary>
		/// Enables or disables the tiling for this image.
		/// </summary>
		/// <param name="enable">If true tiling will be enabled if false disabled.</param>
		private void setWrapping(bool enable)
		{
			if(enable) 
			{ 
				Game.Drawer.dev.SetSamplerState(0,SamplerStageStates.AddressU,(int)TextureAddress.Wrap); 
				Game.Drawer.dev.SetSamplerState(0,SamplerStageStates.AddressV,(int)TextureAddress.Wrap); 
			} 
			else 
			{
				Game.Drawer.dev.SetSamplerState(0,SamplerStageStates.AddressU,(int)TextureAddress.Border); 
				Game.Drawer.dev.SetSamplerState(0,SamplerStageStates.AddressV,(int)TextureAddress.Border);
			}		
		}
	}
} 
