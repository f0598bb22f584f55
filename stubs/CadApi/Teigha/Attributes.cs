// Stands in for the CAD system's API (Teigha.DatabaseServices texts and attributes): an in-memory stand-in, not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.Runtime;
using Exception = Teigha.Runtime.Exception;

namespace Teigha.DatabaseServices
{
	public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
	public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }

	public enum AttachmentPoint
	{
		TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8,
		BottomRight = 9, BaseLeft = 10, BaseCenter = 11, BaseRight = 12, BaseAlign = 13, BottomAlign = 14, MiddleAlign = 15, TopAlign = 16,
		BaseFit = 17, BottomFit = 18, MiddleFit = 19, TopFit = 20, BaseMid = 21, BottomMid = 22, MiddleMid = 23, TopMid = 24
	}

	public class DBText : Entity
	{
		internal string m_sText = "";
		internal Point3d m_pos, m_align;
		internal double m_dHeight = 2.5, m_dRotation, m_dOblique, m_dThickness, m_dWidthFactor = 1;
		internal TextHorizontalMode m_hor;
		internal TextVerticalMode m_ver;
		internal bool m_bMirrorX, m_bMirrorY;
		internal ObjectId m_styleId, m_fieldId;
		internal Vector3d m_normal = Vector3d.ZAxis;

		internal override string DxfName => "TEXT";

		public string TextString { get => m_sText; set => m_sText = value ?? ""; }
		public Point3d Position { get => m_pos; set => m_pos = value; }
		public Point3d AlignmentPoint { get => m_align; set => m_align = value; }
		public double Height { get => m_dHeight; set => m_dHeight = value; }
		public double Rotation { get => m_dRotation; set => m_dRotation = value; }
		public double Oblique { get => m_dOblique; set => m_dOblique = value; }
		public double Thickness { get => m_dThickness; set => m_dThickness = value; }
		public double WidthFactor { get => m_dWidthFactor; set => m_dWidthFactor = value; }
		public bool IsMirroredInX { get => m_bMirrorX; set => m_bMirrorX = value; }
		public bool IsMirroredInY { get => m_bMirrorY; set => m_bMirrorY = value; }
		public Vector3d Normal { get => m_normal; set => m_normal = value.GetNormal(); }
		public TextHorizontalMode HorizontalMode { get => m_hor; set => m_hor = value; }
		public TextVerticalMode VerticalMode { get => m_ver; set => m_ver = value; }
		public ObjectId TextStyleId { get => m_styleId; set => m_styleId = value; }
		public string TextStyleName => m_styleId.Target is TextStyleTableRecord r && r.Database != null ? r.Name : "";

		// Justification is the pair of modes: rows by vertical mode, columns by horizontal mode.
		private static readonly AttachmentPoint[,] s_just = {
			{ AttachmentPoint.BaseLeft, AttachmentPoint.BaseCenter, AttachmentPoint.BaseRight, AttachmentPoint.BaseAlign, AttachmentPoint.BaseMid, AttachmentPoint.BaseFit },
			{ AttachmentPoint.BottomLeft, AttachmentPoint.BottomCenter, AttachmentPoint.BottomRight, AttachmentPoint.BottomAlign, AttachmentPoint.BottomMid, AttachmentPoint.BottomFit },
			{ AttachmentPoint.MiddleLeft, AttachmentPoint.MiddleCenter, AttachmentPoint.MiddleRight, AttachmentPoint.MiddleAlign, AttachmentPoint.MiddleMid, AttachmentPoint.MiddleFit },
			{ AttachmentPoint.TopLeft, AttachmentPoint.TopCenter, AttachmentPoint.TopRight, AttachmentPoint.TopAlign, AttachmentPoint.TopMid, AttachmentPoint.TopFit } };

		public AttachmentPoint Justify
		{
			get { return s_just[(int)m_ver, (int)m_hor]; }
			set
			{
				for (int v = 0; v < 4; v++)
					for (int h = 0; h < 6; h++)
						if (s_just[v, h] == value)
						{
							m_ver = (TextVerticalMode)v;
							m_hor = (TextHorizontalMode)h;
						}
			}
		}

		public bool HasFields => m_fieldId.Target is Field f && f.Database != null && !f.IsErased;
		public ObjectId GetField() => HasFields ? m_fieldId : ObjectId.Null;
		/// <summary>
		/// This stub ignores propertyName and returns the text's one field for any name, unlike the
		/// CAD, which looks up the field of the named property.
		/// </summary>
		public ObjectId GetField(string propertyName) => GetField();

		// The text then shows the field's evaluated value.
		public ObjectId SetField(Field field)
		{
			m_fieldId = field.Ptr;
			if (m_db != null)
				m_db.Register(field, Ptr);
			field.m_ownerId = Ptr;
			field.Evaluate();
			return field.ObjectId;
		}

		internal override void OnRegistered()
		{
			base.OnRegistered();
			if (m_styleId.IsNull)
				m_styleId = m_db.Textstyle;
			if (m_fieldId.Target is Field f && f.Database == null)
				m_db.Register(f, Ptr);
		}

		// The text shown in the drawing (an attribute definition shows its tag).
		internal virtual string ShownText => m_sText;

		// Approximate box: each character 0.6 of the height wide (times the width factor), one height tall.
		internal override void AddExtents(ref Extents3d ext, ref bool bHas, Matrix3d m)
		{
			double w = ShownText.Length * m_dHeight * m_dWidthFactor * 0.6, h = m_dHeight;
			bool bLeft = Justify == AttachmentPoint.BaseLeft || m_hor == TextHorizontalMode.TextAlign || m_hor == TextHorizontalMode.TextFit;
			Point3d anchor = bLeft ? m_pos : m_align;
			double dx = bLeft ? 0 : m_hor == TextHorizontalMode.TextRight ? -w : m_hor == TextHorizontalMode.TextLeft ? 0 : -w / 2;
			double dy = bLeft ? 0 : m_ver == TextVerticalMode.TextTop ? -h : m_ver == TextVerticalMode.TextVerticalMid ? -h / 2 : 0;
			Matrix3d ocs = Matrix3d.PlaneToWorld(m_normal);
			Point3d a = ocs.Inverse().Apply(anchor);
			Matrix3d t = m * ocs * Matrix3d.Rotation(m_dRotation, Vector3d.ZAxis, a);
			foreach (double x in new[] { dx, dx + w })
				foreach (double y in new[] { dy, dy + h })
					AddPoint(ref ext, ref bHas, t.Apply(new Point3d(a.X + x, a.Y + y, a.Z)));
		}

		public override void TransformBy(Matrix3d transform)
		{
			Matrix3d ocs = Matrix3d.PlaneToWorld(m_normal) * Matrix3d.Rotation(m_dRotation, Vector3d.ZAxis, Point3d.Origin);
			Vector3d x = transform.Apply(ocs.Apply(Vector3d.XAxis));
			Vector3d y = transform.Apply(ocs.Apply(Vector3d.YAxis));
			m_pos = transform.Apply(m_pos);
			m_align = transform.Apply(m_align);
			m_normal = transform.Apply(m_normal).GetNormal();
			m_dRotation = AngleInPlane(x, m_normal);
			m_dHeight *= y.Length;
			if (y.Length != 0)
				m_dWidthFactor *= x.Length / y.Length;
		}
	}

	public class AttributeDefinition : DBText
	{
		internal string m_sTag = "", m_sPrompt = "";
		internal bool m_bConstant, m_bInvisible, m_bMText;

		internal override string DxfName => "ATTDEF";
		internal override string ShownText => m_sTag;

		public string Tag { get => m_sTag; set => m_sTag = value; }
		public string Prompt { get => m_sPrompt; set => m_sPrompt = value; }
		public bool Constant { get => m_bConstant; set => m_bConstant = value; }
		public bool Invisible { get => m_bInvisible; set => m_bInvisible = value; }
	}

	public class AttributeReference : DBText
	{
		internal string m_sTag = "";
		internal bool m_bConstant, m_bInvisible, m_bMText;

		internal override string DxfName => "ATTRIB";

		public string Tag { get => m_sTag; set => m_sTag = value; }
		public bool Invisible { get => m_bInvisible; set => m_bInvisible = value; }
		public bool IsConstant => m_bConstant;
		public bool IsMTextAttribute => m_bMText;
		public MText MTextAttribute => m_bMText ? new MText { Contents = m_sText } : null;

		// Takes tag, text and text properties from the definition, placed by the block transform.
		public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blockTransform)
		{
			m_sTag = attDef.m_sTag; m_sText = attDef.m_sText; m_bConstant = attDef.m_bConstant; m_bInvisible = attDef.m_bInvisible;
			m_bMText = attDef.m_bMText;
			m_pos = attDef.m_pos; m_align = attDef.m_align; m_dHeight = attDef.m_dHeight; m_dRotation = attDef.m_dRotation;
			m_dOblique = attDef.m_dOblique; m_dThickness = attDef.m_dThickness; m_dWidthFactor = attDef.m_dWidthFactor;
			m_hor = attDef.m_hor; m_ver = attDef.m_ver; m_bMirrorX = attDef.m_bMirrorX; m_bMirrorY = attDef.m_bMirrorY;
			m_normal = attDef.m_normal; m_styleId = attDef.m_styleId; m_layerId = attDef.m_layerId; m_sLayer = attDef.Layer;
			m_color = attDef.m_color; m_bVisible = attDef.m_bVisible;
			TransformBy(blockTransform);
		}
	}
}
