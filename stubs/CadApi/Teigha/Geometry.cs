// Stands in for the CAD system's API (Teigha.Geometry): an in-memory stand-in, not the real thing.
// Points, vectors, scale, affine 3D matrices and extents, computed for real.
using System;
using System.Globalization;

namespace Teigha.Geometry
{
	public struct Point2d
	{
		public Point2d(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
		public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
		public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
		public override string ToString() => "(" + Geo.S(X) + "," + Geo.S(Y) + ")";
	}

	public struct Vector2d
	{
		public Vector2d(double x, double y) { X = x; Y = y; }
		public double X { get; }
		public double Y { get; }
		public static Vector2d operator /(Vector2d v, double d) => new Vector2d(v.X / d, v.Y / d);
		public static Vector2d operator *(Vector2d v, double d) => new Vector2d(v.X * d, v.Y * d);
	}

	public struct Point3d
	{
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public static Point3d Origin => new Point3d(0, 0, 0);
		public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
		public double DistanceTo(Point3d p) => (this - p).Length;
		public Point3d TransformBy(Matrix3d m) => m.Apply(this);
		public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => Matrix3d.Rotation(angle, axis, center).Apply(this);
		public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
		public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
		public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Point3d operator *(Point3d p, double d) => new Point3d(p.X * d, p.Y * d, p.Z * d);
		public static bool operator ==(Point3d a, Point3d b) => a.DistanceTo(b) <= 1e-10;
		public static bool operator !=(Point3d a, Point3d b) => !(a == b);
		public override bool Equals(object o) => o is Point3d p && p == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		public override string ToString() => "(" + Geo.S(X) + "," + Geo.S(Y) + "," + Geo.S(Z) + ")";
	}

	public struct Vector3d
	{
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public static Vector3d XAxis => new Vector3d(1, 0, 0);
		public static Vector3d YAxis => new Vector3d(0, 1, 0);
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);
		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
		public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
		public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
		public Vector3d GetNormal() => Length == 0 ? this : this / Length;
		public Vector3d TransformBy(Matrix3d m) => m.Apply(this);
		public double GetAngleTo(Vector3d v)
		{
			double d = Length * v.Length;
			return d == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / d)));
		}
		public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
		public static Vector3d operator *(Vector3d v, double d) => new Vector3d(v.X * d, v.Y * d, v.Z * d);
		public static Vector3d operator *(double d, Vector3d v) => v * d;
		public static Vector3d operator /(Vector3d v, double d) => new Vector3d(v.X / d, v.Y / d, v.Z / d);
		public static bool operator ==(Vector3d a, Vector3d b) => (a - b).Length <= 1e-10;
		public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
		public override bool Equals(object o) => o is Vector3d v && v == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		public override string ToString() => "(" + Geo.S(X) + "," + Geo.S(Y) + "," + Geo.S(Z) + ")";
	}

	public struct Scale3d
	{
		public Scale3d(double factor) : this(factor, factor, factor) { }
		public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public override string ToString() => "(" + Geo.S(X) + "," + Geo.S(Y) + "," + Geo.S(Z) + ")";
	}

	public struct CoordinateSystem3d
	{
		public CoordinateSystem3d(Point3d origin, Vector3d x, Vector3d y, Vector3d z) { Origin = origin; Xaxis = x; Yaxis = y; Zaxis = z; }
		public Point3d Origin { get; }
		public Vector3d Xaxis { get; }
		public Vector3d Yaxis { get; }
		public Vector3d Zaxis { get; }
	}

	// Affine 4x4 matrix, row-major; a default (null) matrix is the identity.
	public struct Matrix3d
	{
		private readonly double[] m_a;

		private Matrix3d(double[] a) { m_a = a; }

		public double this[int row, int col] => m_a == null ? (row == col ? 1 : 0) : m_a[row * 4 + col];

		public static Matrix3d Identity => new Matrix3d(null);

		private static Matrix3d FromAxes(Vector3d x, Vector3d y, Vector3d z, Vector3d t)
		{
			return new Matrix3d(new double[] { x.X, y.X, z.X, t.X, x.Y, y.Y, z.Y, t.Y, x.Z, y.Z, z.Z, t.Z, 0, 0, 0, 1 });
		}

		public static Matrix3d Displacement(Vector3d v) => FromAxes(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, v);

		public static Matrix3d Scaling(double factor, Point3d center)
		{
			Vector3d c = center.GetAsVector();
			return FromAxes(Vector3d.XAxis * factor, Vector3d.YAxis * factor, Vector3d.ZAxis * factor, c - c * factor);
		}

		internal static Matrix3d Scaling(Scale3d s) => FromAxes(Vector3d.XAxis * s.X, Vector3d.YAxis * s.Y, Vector3d.ZAxis * s.Z, new Vector3d(0, 0, 0));

		// Rodrigues' rotation about an axis through center.
		public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
		{
			Vector3d k = axis.GetNormal();
			double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
			Vector3d x = new Vector3d(t * k.X * k.X + c, t * k.X * k.Y + s * k.Z, t * k.X * k.Z - s * k.Y);
			Vector3d y = new Vector3d(t * k.X * k.Y - s * k.Z, t * k.Y * k.Y + c, t * k.Y * k.Z + s * k.X);
			Vector3d z = new Vector3d(t * k.X * k.Z + s * k.Y, t * k.Y * k.Z - s * k.X, t * k.Z * k.Z + c);
			Matrix3d r = FromAxes(x, y, z, new Vector3d(0, 0, 0));
			Vector3d cv = center.GetAsVector();
			return Displacement(cv) * r * Displacement(-cv);
		}

		// The object coordinate system of a normal (the CAD's arbitrary axis algorithm).
		public static Matrix3d PlaneToWorld(Vector3d normal)
		{
			Vector3d z = normal.GetNormal();
			Vector3d x = (Math.Abs(z.X) < 1.0 / 64 && Math.Abs(z.Y) < 1.0 / 64) ? Vector3d.YAxis.CrossProduct(z) : Vector3d.ZAxis.CrossProduct(z);
			x = x.GetNormal();
			return FromAxes(x, z.CrossProduct(x).GetNormal(), z, new Vector3d(0, 0, 0));
		}

		public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(Apply(Point3d.Origin), Apply(Vector3d.XAxis), Apply(Vector3d.YAxis), Apply(Vector3d.ZAxis));

		public static Matrix3d operator *(Matrix3d a, Matrix3d b)
		{
			double[] r = new double[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i * 4 + j] += a[i, k] * b[k, j];
			return new Matrix3d(r);
		}

		internal double Determinant =>
			this[0, 0] * (this[1, 1] * this[2, 2] - this[1, 2] * this[2, 1]) - this[0, 1] * (this[1, 0] * this[2, 2] - this[1, 2] * this[2, 0])
			+ this[0, 2] * (this[1, 0] * this[2, 1] - this[1, 1] * this[2, 0]);

		public Matrix3d Inverse()
		{
			double d = Determinant;
			if (d == 0)
				throw new InvalidOperationException("singular matrix");
			double[] r = new double[16];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
				{
					// cofactor of element (j,i) over the determinant
					int r1 = (j + 1) % 3, r2 = (j + 2) % 3, c1 = (i + 1) % 3, c2 = (i + 2) % 3;
					r[i * 4 + j] = (this[r1, c1] * this[r2, c2] - this[r1, c2] * this[r2, c1]) / d;
				}
			for (int i = 0; i < 3; i++)
				r[i * 4 + 3] = -(r[i * 4] * this[0, 3] + r[i * 4 + 1] * this[1, 3] + r[i * 4 + 2] * this[2, 3]);
			r[15] = 1;
			return new Matrix3d(r);
		}

		internal Point3d Apply(Point3d p) => new Point3d(
			this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3],
			this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3],
			this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]);

		internal Vector3d Apply(Vector3d v) => new Vector3d(
			this[0, 0] * v.X + this[0, 1] * v.Y + this[0, 2] * v.Z,
			this[1, 0] * v.X + this[1, 1] * v.Y + this[1, 2] * v.Z,
			this[2, 0] * v.X + this[2, 1] * v.Y + this[2, 2] * v.Z);
	}

	public struct Extents3d
	{
		public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
		public Point3d MinPoint { get; private set; }
		public Point3d MaxPoint { get; private set; }

		public void AddPoint(Point3d p)
		{
			MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
			MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
		}

		// The box of the eight transformed corners.
		public void TransformBy(Matrix3d m)
		{
			Point3d a = MinPoint, b = MaxPoint;
			Point3d p0 = m.Apply(a);
			MinPoint = p0; MaxPoint = p0;
			for (int i = 1; i < 8; i++)
				AddPoint(m.Apply(new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z)));
		}

		public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
	}

	public struct Extents2d
	{
		public Extents2d(double minX, double minY, double maxX, double maxY) { MinPoint = new Point2d(minX, minY); MaxPoint = new Point2d(maxX, maxY); }
		public Point2d MinPoint { get; }
		public Point2d MaxPoint { get; }
	}

	internal static class Geo
	{
		internal static string S(double d) => d.ToString("R", CultureInfo.InvariantCulture);
	}
}
