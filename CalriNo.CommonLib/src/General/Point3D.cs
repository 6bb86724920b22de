using System;

namespace CalriNo.CommonLib.General
{
	/// <summary>
	///		Simple 3D representation of a point
	/// </summary>
	public class Point3D
	{
		#region Public Members

		public double	X;
		public double	Y;
		public double	Z;

		#endregion Public Members

		/// <summary>
		/// Overloaded CTOR, initializes the members to the values of the parameters which are
		/// supplied.
		/// </summary>
		/// <param name="pdX">Value for the Point3D.X member</param>
		/// <param name="pdY">Value for the Point3D.Y member</param>
		/// <param name="pdZ">Value for the Point3D.Z member</param>
		public Point3D(double pdX, double pdY, double pdZ)
		{
			X		= pdX;			// init X
			Y		= pdY;			// init Y
			Z		= pdZ;			// init Z
		}			// ctor

		/// <summary>
		/// Static member function that returns a new Point3D, containing the absolute values
		/// of the specified original coordinate point.
		/// </summary>
		/// <param name="point">The original coordinate point3d value; this is the "input" value</param>
		/// <returns>Returns a new Point3D value with absolute values of the specified coordinate</returns>
		public static Point3D Abs(Point3D point)
		{
			return new Point3D(Math.Abs(point.X), Math.Abs(point.Y), Math.Abs(point.Z));
		}

		/// <summary>
		/// Static member that returns the 3D distance between two 3D coordinates
		/// </summary>
		/// <param name="point1">The first point3D coordinate</param>
		/// <param name="point2">The second point3D coordinate</param>
		/// <returns>Returns the 3D distance between two 3D coordinates</returns>
		public static double Distance(Point3D point1, Point3D point2)
		{
			return Math.Sqrt((((point2.X - point1.X) * (point2.X - point1.X)) +
				((point2.Y - point1.Y) * (point2.Y - point1.Y)) +
				((point2.Z - point1.Z) * (point2.Z - point1.Z))));
		}

		/// <summary>
		/// Custom class operator that allows for multiple Point3D coordinates to be added
		/// via the "+" operator.
		/// </summary>
		/// <param name="point1">The first coordinate</param>
		/// <param name="point2">The second coordinate</param>
		/// <returns>The point value gotten out of the summation of the two point parameters.</returns>
		public static Point3D operator+(Point3D point1, Point3D point2)
		{
			return new Point3D(point1.X + point2.X, point1.Y + point2.Y, point1.Z + point2.Z);
		}

		/// <summary>
		/// Custom class operator that allows for multiple Point3D coordinates to be subtracted
		/// via the "-" operator.
		/// </summary>
		/// <param name="point1">The first coordinate</param>
		/// <param name="point2">The second coordinate</param>
		/// <returns>The point value gotten out of the subtraction of the two point parameters.</returns>
		public static Point3D operator-(Point3D point1, Point3D point2)
		{
			return new Point3D(point1.X - point2.X, point1.Y - point2.Y, point1.Z - point2.Z);
		}
	}			// class Point3D
}
