// Stands in for the CAD system's API (Teigha.GraphicsInterface): an in-memory stand-in, not the real thing.
namespace Teigha.GraphicsInterface
{
	// A text style for measuring text. The stand-in has no fonts and draws nothing.
	public class TextStyle
	{
		public TextStyle(string fontName, string bigFontName, double textSize, double xScale, double obliqueAngle, double trackPercent,
			bool isBackward, bool isUpsideDown, bool isVertical, bool isOverlined, bool isUnderlined, string styleName)
		{
		}

		// Loads the style's font record; 0: nothing to load.
		public int LoadStyleRec => 0;
	}
}
