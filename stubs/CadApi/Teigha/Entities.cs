// Stands in for the CAD system's API (Teigha.DatabaseServices entities): an in-memory stand-in, not the real thing.
// Entities keep their geometry in their own coordinate system; extents and transformations are computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;
using Btr = Teigha.DatabaseServices.BlockTableRecord;

namespace Teigha.DatabaseServices
{
	public abstract class Entity : DBObject
	{
		internal ObjectId m_layerId;
		internal string m_sLayer = "0";   // used until the entity is in a drawing
		internal Color m_color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
		internal bool m_bVisible = true;

		// The DXF type name ("INSERT", "LWPOLYLINE", ...), used by selection filters.
		internal abstract string DxfName { get; }

		public string Layer
		{
			get { return m_layerId.Target is LayerTableRecord ltr && ltr.Database != null ? ltr.Name : m_sLayer; }
			set
			{
				if (m_db == null)
					m_sLayer = value;
				else
					m_layerId = m_db.Table<LayerTable>(m_db.LayerTableId)[value];
			}
		}

		public ObjectId LayerId { get => m_layerId; set => m_layerId = value; }
		public Color Color { get => m_color; set => m_color = value; }

		public int ColorIndex
		{
			get { return m_color.ColorIndex; }
			set { m_color = Color.FromColorIndex(value == 0 ? ColorMethod.ByBlock : value == 256 ? ColorMethod.ByLayer : ColorMethod.ByAci, (short)value); }
		}

		public bool Visible { get => m_bVisible; set => m_bVisible = value; }

		// The block record the entity lives in (for an attribute: the one of its block reference).
		public ObjectId BlockId => m_ownerId.Target is BlockReference br ? br.BlockId : m_ownerId;

		public Extents3d GeometricExtents
		{
			get
			{
				Extents3d ext = new Extents3d();
				bool bHas = false;
				AddExtents(ref ext, ref bHas, Matrix3d.Identity);
				if (!bHas)
					throw new Exception(ErrorStatus.InvalidExtents);
				return ext;
			}
		}

		/// <summary>
		/// The base does nothing in this stub, so an entity type without its own override (MText,
		/// for one) stays where it is, whereas the CAD API transforms every entity.
		/// </summary>
		public virtual void TransformBy(Matrix3d transform) { }

		/// <summary>
		/// Types without an override add no points, so GeometricExtents throws InvalidExtents for
		/// them (MText, for one) in this stub, while the CAD API gives the extents of such
		/// entities.
		/// </summary>
		internal virtual void AddExtents(ref Extents3d ext, ref bool bHas, Matrix3d m) { }

		internal static void AddPoint(ref Extents3d ext, ref bool bHas, Point3d p)
		{
			if (bHas)
				ext.AddPoint(p);
			else
				ext = new Extents3d(p, p);
			bHas = true;
		}

		internal override void OnRegistered()
		{
			LayerTable lt = m_db.Table<LayerTable>(m_db.LayerTableId);
			if (m_layerId.IsNull && lt != null)
				m_layerId = (lt.Find(m_sLayer) ?? lt.Find("0"))?.Ptr ?? ObjectId.Null;
		}

		// The rotation (in the plane of normal) of a direction vector.
		internal static double AngleInPlane(Vector3d dir, Vector3d normal)
		{
			Vector3d v = Matrix3d.PlaneToWorld(normal).Inverse().Apply(dir);
			double a = Math.Atan2(v.Y, v.X);
			return a < 0 ? a + 2 * Math.PI : a;
		}
	}

	internal struct PolylineVertex
	{
		internal Point2d Point;
		internal double Bulge, StartWidth, EndWidth;
	}

	// A lightweight polyline: 2D vertices (with bulges) in the plane of Normal at Elevation.
	public class Polyline : Entity
	{
		internal List<PolylineVertex> m_verts = new List<PolylineVertex>();
		internal bool m_bClosed;
		internal double m_dThickness, m_dElevation;
		internal Vector3d m_normal = Vector3d.ZAxis;

		public Polyline() { }
		public Polyline(int vertices) { }

		internal override string DxfName => "LWPOLYLINE";

		public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
		{
			m_verts.Insert(index, new PolylineVertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
		}

		public int NumberOfVertices => m_verts.Count;
		public bool Closed { get => m_bClosed; set => m_bClosed = value; }
		public double Thickness { get => m_dThickness; set => m_dThickness = value; }
		public double Elevation { get => m_dElevation; set => m_dElevation = value; }
		public Vector3d Normal { get => m_normal; set => m_normal = value.GetNormal(); }

		private int SegmentCount => m_verts.Count < 2 ? 0 : m_bClosed ? m_verts.Count : m_verts.Count - 1;

		// Arc of segment i: centre, radius, start angle and signed sweep (false for a straight segment).
		private bool Arc(int i, out Point2d c, out double r, out double a0, out double sweep)
		{
			Point2d p1 = m_verts[i].Point, p2 = m_verts[(i + 1) % m_verts.Count].Point;
			double b = m_verts[i].Bulge;
			Vector2d d = p2 - p1;
			double chord = Math.Sqrt(d.X * d.X + d.Y * d.Y);
			c = p1; r = 0; a0 = 0; sweep = 0;
			if (b == 0 || chord == 0)
				return false;
			sweep = 4 * Math.Atan(b);
			r = chord * (1 + b * b) / (4 * Math.Abs(b));
			double off = chord * (1 - b * b) / (4 * b);
			c = new Point2d((p1.X + p2.X) / 2 - d.Y / chord * off, (p1.Y + p2.Y) / 2 + d.X / chord * off);
			a0 = Math.Atan2(p1.Y - c.Y, p1.X - c.X);
			return true;
		}

		public double Length
		{
			get
			{
				double len = 0;
				for (int i = 0; i < SegmentCount; i++)
				{
					if (Arc(i, out _, out double r, out _, out double sweep))
						len += r * Math.Abs(sweep);
					else
					{
						Vector2d d = m_verts[(i + 1) % m_verts.Count].Point - m_verts[i].Point;
						len += Math.Sqrt(d.X * d.X + d.Y * d.Y);
					}
				}
				return len;
			}
		}

		// The area enclosed as if closed: the polygon plus each arc's circular segment.
		public double Area
		{
			get
			{
				double a = 0;
				int n = m_verts.Count;
				for (int i = 0; i < n; i++)
				{
					Point2d p1 = m_verts[i].Point, p2 = m_verts[(i + 1) % n].Point;
					a += (p1.X * p2.Y - p2.X * p1.Y) / 2;
					if ((m_bClosed || i < n - 1) && Arc(i, out _, out double r, out _, out double sweep))
						a += Math.Sign(sweep) * r * r / 2 * (Math.Abs(sweep) - Math.Sin(Math.Abs(sweep)));
				}
				return Math.Abs(a);
			}
		}

		internal override void AddExtents(ref Extents3d ext, ref bool bHas, Matrix3d m)
		{
			Matrix3d w = m * Matrix3d.PlaneToWorld(m_normal);
			Vector3d u = w.Apply(Vector3d.XAxis), v = w.Apply(Vector3d.YAxis);
			foreach (double z in m_dThickness == 0 ? new[] { m_dElevation } : new[] { m_dElevation, m_dElevation + m_dThickness })
			{
				foreach (PolylineVertex pv in m_verts)
					AddPoint(ref ext, ref bHas, w.Apply(new Point3d(pv.Point.X, pv.Point.Y, z)));
				for (int i = 0; i < SegmentCount; i++)
				{
					if (!Arc(i, out Point2d c, out double r, out double a0, out double sweep))
						continue;
					Point3d wc = w.Apply(new Point3d(c.X, c.Y, z));
					// Extreme points along each world axis: where the derivative of the axis coordinate is zero.
					for (int k = 0; k < 3; k++)
						for (int s = 0; s < 2; s++)
						{
							double phi = Math.Atan2(v[k], u[k]) + s * Math.PI;
							double t = ((phi - a0) * Math.Sign(sweep)) % (2 * Math.PI);
							if (t < 0) t += 2 * Math.PI;
							if (t <= Math.Abs(sweep) + 1e-12)
								AddPoint(ref ext, ref bHas, wc + u * (r * Math.Cos(phi)) + v * (r * Math.Sin(phi)));
						}
				}
			}
		}

		public override void TransformBy(Matrix3d transform)
		{
			Matrix3d toWorld = transform * Matrix3d.PlaneToWorld(m_normal);
			Vector3d n = transform.Apply(m_normal).GetNormal();
			Matrix3d toOcs = Matrix3d.PlaneToWorld(n).Inverse();
			double scale = Math.Pow(Math.Abs(transform.Determinant), 1.0 / 3);
			bool bMirror = transform.Determinant < 0;
			for (int i = 0; i < m_verts.Count; i++)
			{
				PolylineVertex pv = m_verts[i];
				Point3d p = toOcs.Apply(toWorld.Apply(new Point3d(pv.Point.X, pv.Point.Y, m_dElevation)));
				pv.Point = new Point2d(p.X, p.Y);
				pv.Bulge = bMirror ? -pv.Bulge : pv.Bulge;
				pv.StartWidth *= scale;
				pv.EndWidth *= scale;
				m_verts[i] = pv;
				if (i == 0)
					m_dElevation = p.Z;
			}
			m_dThickness *= scale;
			m_normal = n;
		}
	}

	public class MText : Entity
	{
		internal string m_sContents = "";
		internal override string DxfName => "MTEXT";
		public string Contents { get => m_sContents; set => m_sContents = value; }
		// The text without formatting: paragraph breaks become line breaks.
		public string Text => m_sContents.Replace("\\P", "\r\n");
	}

	public class BlockReference : Entity
	{
		internal ObjectId m_btrId;
		internal Point3d m_pos;
		internal double m_dRotation;
		internal Scale3d m_scale = new Scale3d(1);
		internal Vector3d m_normal = Vector3d.ZAxis;
		internal List<ObjectId> m_atts = new List<ObjectId>();
		internal Dictionary<string, object> m_dyn = new Dictionary<string, object>();

		public BlockReference(Point3d position, ObjectId blockTableRecord)
		{
			m_pos = position;
			m_btrId = blockTableRecord;
		}

		internal override string DxfName => "INSERT";
		internal Btr Definition => m_btrId.Target as Btr;

		public Point3d Position { get => m_pos; set => m_pos = value; }
		public double Rotation { get => m_dRotation; set => m_dRotation = value; }
		public Scale3d ScaleFactors { get => m_scale; set => m_scale = value; }
		public Vector3d Normal { get => m_normal; set => m_normal = value.GetNormal(); }
		public string Name => Definition?.Name ?? "";
		public ObjectId BlockTableRecord => m_btrId;
		public bool IsDynamicBlock => Definition?.IsDynamicBlock ?? false;
		// The stand-in keeps a dynamic reference on its definition itself (no anonymous copies).
		public ObjectId DynamicBlockTableRecord => m_btrId;
		public AttributeCollection AttributeCollection => new AttributeCollection(this);
		public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection => new DynamicBlockReferencePropertyCollection(this);

		// Block coordinates (relative to the definition's origin) to world: scale, rotate, then the normal's plane, then move.
		public Matrix3d BlockTransform
		{
			get
			{
				Vector3d o = (Definition?.m_origin ?? Point3d.Origin).GetAsVector();
				return Matrix3d.Displacement(m_pos.GetAsVector()) * Matrix3d.PlaneToWorld(m_normal)
					* Matrix3d.Rotation(m_dRotation, Vector3d.ZAxis, Point3d.Origin) * Matrix3d.Scaling(m_scale) * Matrix3d.Displacement(-o);
			}
		}

		internal override void AddExtents(ref Extents3d ext, ref bool bHas, Matrix3d m)
		{
			Btr btr = Definition;
			if (btr == null)
				return;
			Matrix3d t = m * BlockTransform;
			// An xref shows the model space of its drawing.
			IEnumerable<Entity> ents = btr.m_xrefDb == null ? btr.Entities
				: (btr.m_xrefDb.Table<BlockTable>(btr.m_xrefDb.BlockTableId).Find(Btr.ModelSpace) as Btr)?.Entities ?? Enumerable.Empty<Entity>();
			foreach (Entity ent in ents)
				ent.AddExtents(ref ext, ref bHas, t);
		}

		// Moves, rotates and scales the reference, and its attributes with it.
		public override void TransformBy(Matrix3d transform)
		{
			Matrix3d ocs = Matrix3d.PlaneToWorld(m_normal) * Matrix3d.Rotation(m_dRotation, Vector3d.ZAxis, Point3d.Origin);
			Vector3d x = transform.Apply(ocs.Apply(Vector3d.XAxis));
			Vector3d y = transform.Apply(ocs.Apply(Vector3d.YAxis));
			Vector3d n = transform.Apply(m_normal);
			m_pos = transform.Apply(m_pos);
			m_normal = n.GetNormal();
			m_dRotation = AngleInPlane(x, m_normal);
			m_scale = new Scale3d(m_scale.X * x.Length, m_scale.Y * y.Length, m_scale.Z * n.Length);
			foreach (ObjectId id in m_atts)
				if (id.Target is AttributeReference att && !att.IsErased)
				{
					att.AutoWrite();
					att.TransformBy(transform);
				}
		}

		internal override void OnRegistered()
		{
			base.OnRegistered();
			foreach (ObjectId id in m_atts)
				if (id.Target is AttributeReference att && att.Database == null)
					m_db.Register(att, Ptr);
		}
	}

	public class AttributeCollection : IEnumerable
	{
		private readonly BlockReference m_ref;
		internal AttributeCollection(BlockReference owner) { m_ref = owner; }

		private List<ObjectId> Live => m_ref.m_atts.Where(id => id.Target is DBObject o && !o.IsErased && o.Database == m_ref.Database).ToList();

		public ObjectId AppendAttribute(AttributeReference attributeToAdd)
		{
			m_ref.m_atts.Add(attributeToAdd.Ptr);
			if (m_ref.Database != null)
				m_ref.Database.Register(attributeToAdd, m_ref.ObjectId);
			return attributeToAdd.ObjectId;
		}

		public int Count => Live.Count;
		public IEnumerator GetEnumerator() => Live.GetEnumerator();
	}

	public class DynamicBlockReferencePropertyCollection : IEnumerable, IDisposable
	{
		private readonly List<DynamicBlockReferenceProperty> m_list;

		internal DynamicBlockReferencePropertyCollection(BlockReference owner)
		{
			m_list = (owner.Definition?.m_dynProps ?? new List<DynPropDef>()).Select(d => new DynamicBlockReferenceProperty(owner, d)).ToList();
		}

		public bool IsDisposed { get; private set; }
		public void Dispose() { IsDisposed = true; }
		public IEnumerator GetEnumerator() => m_list.GetEnumerator();
	}

	public class DynamicBlockReferenceProperty
	{
		private readonly BlockReference m_ref;
		private readonly DynPropDef m_def;

		internal DynamicBlockReferenceProperty(BlockReference owner, DynPropDef def) { m_ref = owner; m_def = def; }

		public string PropertyName => m_def.Name;
		public string Description => m_def.Description;
		public short PropertyTypeCode => m_def.TypeCode;
		public bool ReadOnly => m_def.ReadOnly;
		public bool Show => m_def.Show;
		public object[] GetAllowedValues() => (object[])m_def.AllowedValues?.Clone();

		// A value of another kind than the definition's, or outside the allowed values, is refused with eInvalidInput.
		public object Value
		{
			get { return m_ref.m_dyn.TryGetValue(m_def.Name, out object v) ? v : m_def.Value; }
			set
			{
				if (m_def.ReadOnly)
					throw new Exception(ErrorStatus.NotApplicable, m_def.Name);
				if (value == null || m_def.Value == null || value.GetType() != m_def.Value.GetType())
					throw new Exception(ErrorStatus.InvalidInput, m_def.Name);
				if (m_def.AllowedValues != null && !m_def.AllowedValues.Any(a => Same(a, value)))
					throw new Exception(ErrorStatus.InvalidInput, m_def.Name + "=" + value);
				m_ref.AutoWrite();
				m_ref.m_dyn[m_def.Name] = value;
			}
		}

		private static bool Same(object a, object b) => a is double d ? Math.Abs(d - Convert.ToDouble(b)) < 1e-9 : Equals(a, b);
	}
}
