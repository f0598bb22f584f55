/*
 * Adds text content, style, alignment, mirroring and size data to the CEntity record. CAttrib
 * inherits these fields and fills them from attribute definitions and references.
 */
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace lantara.datamngr
{
	public class CText : CEntity
	{

		public string textString = "";
		public string textStyle = "";
		public ObjectId textStyleId;
		public TextHorizontalMode horizontalMode;
		public TextVerticalMode verticalMode;
		public double height;
		public AttachmentPoint justify;
		public bool isMirroredX;
		public bool isMirroredY;
		public double oblique;
		public double thickness;
		public double widthFactor;
		public Point3d pointOrigin;
	}
}
