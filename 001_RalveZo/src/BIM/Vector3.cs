/*
 * A mutable point or vector of three doubles, with straight-line distance and comma-separated
 * text.
 */
using Newtonsoft.Json;
using System;

namespace RalveZo.BIM
{
	public class Vector3
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public Vector3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vector3()
		{
		}

		/// <summary>
		/// Euclidean distance: from (0,0,0) to (3,4,0) the squared differences sum to 25, giving 5.
		/// </summary>
		public double DistanceTo(Vector3 point)
		{
			var x = (point.X - X);
			var y = (point.Y - Y);
			var z = (point.Z - Z);

			x *= x;
			y *= y;
			z *= z;

			var sum = x + y + z;
			var distance = Math.Sqrt(sum);
			return distance;
		}

		public string ToString()
		{
			return $"{X},{Y},{Z}";
		}
	}
}
