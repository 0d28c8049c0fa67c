/*
 * Holds a texture, the part of it to sample, and where and how large to draw it; Gfx.drawImage
 * reads these with color, filtering, wrapping and angle to build a textured quad.
 */
using Microsoft.DirectX.Direct3D; 

namespace CanonGfx 
{ 
	public class Image 
	{ 
		private Texture tex; 
		/// <summary>
		/// Source area in texture coordinates from 0 to 1, since Gfx uses X and Y directly as Tu
		/// and Tv; the default 0,0,1,1 covers the whole texture.
		/// </summary>
		protected Rectangle src; 
		/// <summary>
		/// Screen position and drawn size; setScale changes only the size.
		/// </summary>
		protected Rectangle dst; 
		protected int width; 
		protected int height; 

		internal Texture Tex 
		{ 
			get{return tex;} 
			private set{tex=value;} 
		} 
		
		public System.Drawing.Color Color 
		{ 
			get{return System.Drawing.Color.FromArgb(ColorARGB);} 
			set{ColorARGB=value.ToArgb();} 
		} 

		public float X 
		{ 
			get{return dst.X;} 
			set{dst.X=value;} 
		} 

		public float Y 
		{
			get{return dst.Y;}
			set{dst.Y=value;}
		}

		public int Width
		{
			get{return width;}
		}

		public int Height
		{
			get{return height;}
		}

		public Rectangle getSourceRect() 
		{ 
			return src.clone(); 
		} 

		public void setSourceRect(Rectangle r) 
		{ 
			src=r.clone(); 
		} 

		public void setSourceRectPixels(Rectangle r) 
		{ 
			// Converts pixels to texture coordinates: on a 256-pixel-wide image, X 64 and Width 32
			// become 0.25 and 0.125.
			src=new Rectangle(r.X/width,r.Y/height,r.Width/width,r.Height/height); 
		} 

		public void setPosition(float x,float y) 
		{ 
			dst.X=x; 
			dst.Y=y; 
		} 

		public void setScale(float x, float y) 
		{ 
			dst.Width=x; 
			dst.Height=y; 
		} 

		public float ScaleWidth 
		{
			get {return dst.Width;}
		}

		public float ScaleHeight 
		{ 
			get {return dst.Height;} 
		} 

		/// <summary>
		/// -1 sets every ARGB bit, giving opaque white.
		/// </summary>
		public int ColorARGB=-1;
		public bool BilinearFiltering=true; 
		public bool Wrapping=false; 
		public float Angle=0f; 

		public Image(Texture t) 
		{
			SurfaceDescription s=t.GetLevelDescription(0); 
			width=s.Width; 
			height=s.Height; 
			tex=t; 
			dst=new Rectangle(0,0,width,height); 
			src=new Rectangle(0,0,1,1); 
		} 

		/// <summary>
		/// Size comes from the caller instead of the texture's top level.
		/// </summary>
		public Image(Texture t, int width, int height) 
		{
			tex=t;
			this.width=width; 
			this.height=height; 
			dst=new Rectangle(0,0,width,height); 
			src=new Rectangle(0,0,1,1); 
		} 
	} 
} 
