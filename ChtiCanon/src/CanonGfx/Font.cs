/*
 * Reads a per-character width table alongside a font texture, so text can be measured and each
 * glyph found along one horizontal strip of that texture.
 */
using System.Drawing; 
using Microsoft.DirectX.Direct3D; 
using Canon; 

namespace CanonGfx 
{ 
	public class Font 
	{
		private Image texture;
		public Texture Texture 
		{
			get{return texture.Tex;} 
		} 
		private int[] sizes=new int[256]; 
		private int[] pos=new int[256]; 
		private int height; 
		public int CharHeight 
		{ 
			get{return height;} 
		} 

		public int TextureWidth 
		{ 
			get{return texture.Width;} 
		}

		public int TextureHeight 
		{ 
			get{return texture.Height;} 
		} 


		public Font(Gfx g,string imageFile,string sizeFile) 
		{ 
			int x=0; 
			System.IO.StreamReader read=new System.IO.StreamReader(Game.getResourceFile(sizeFile)); 
			texture=g.createImage(imageFile); 
			// The size file's first line is the glyph height; the next 256 lines give one width
			// per character code, in order.
			height=int.Parse(read.ReadLine());
			for(int i=0;i<256;i++) 
			{ 
				pos[i]=x; 
				sizes[i]=int.Parse(read.ReadLine()); 
				// Glyphs sit side by side with 4 pixels between them: widths 5 and 7 put glyph 0
				// at 0 and glyph 1 at 9.
				x+=sizes[i]+4; 
			} 
			read.Close(); 
		} 

		public int stringWidth(string s) 
		{
			int sum=0;
			foreach(char c in s) 
				sum+=charWidth(c); 
			return sum; 
		}

		// The font holds the first 256 characters; any other one stands as '?'.
		public int charWidth(char c) 
		{ 
			return sizes[c<256?c:'?']; 
		}

		public int charPosOnTexture(char c) 
		{ 
			return pos[c<256?c:'?']; 
		}
	} 
} 
