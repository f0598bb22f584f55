/*
 * Base record for drawing entities, holding layer, colour, identity, owning drawing and extents.
 * Rotation is stored in radians through RotationRad, and Rotation converts it to degrees with
 * dm.AsDegrees.
 */
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Colors;


namespace lantara.datamngr
{
	public class CEntity
	{
		public string layer = "";
		public int colorIndex = 256; // ByLayer

		public string dwgName;
		public string layout;
		public long handle;
		public Database database;
		public ObjectId objectId;

		public Point3d pointMin;
		public Point3d pointMax;

		public Color color;
		public bool visible = true;

	    private double rotation;
		public double Rotation
		{
			get { return dm.AsDegrees(rotation); }
		}
		public double RotationRad
		{
			get { return rotation; }
			set { rotation = value; }
		}
	}
}
