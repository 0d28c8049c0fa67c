/*
 * A mutable float rectangle; Image stores and returns clones so callers' edits don't reach its
 * source area.
 */
namespace CanonGfx 
{ 
	public class Rectangle 
	{ 
		public float X;
		public float Y; 
		public float Width; 
		public float Height; 

		public Rectangle(float x,float y, float width,float height) 
		{
			X=x;
			Y=y; 
			Width=width; 
			Height=height; 
		}

		public Rectangle clone() 
		{ 
			return new Rectangle(X,Y,Width,Height); 
		} 
	} 
} 
