/*
 * Three-component double vector used for positions, velocities, thrust and friction. Arithmetic
 * works per component: * and / between two triplets combine matching axes, and a double operand
 * applies to every axis. As a struct it is copied on assignment, so the mutating members change
 * only the copy they are called on.
 */
using System;

namespace MDSharp
{
	public struct triplet
	{
		public double x, y, z;
		
		public triplet(double x, double y, double z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public void Assign(double x, double y, double z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		// Addition
		public static triplet operator+(triplet t1, triplet t2) {
			return new triplet(t1.x + t2.x, t1.y + t2.y, t1.z + t2.z);
		}
		
		public static triplet operator+(triplet t1, double t2) {
			return new triplet(t1.x + t2, t1.y + t2, t1.z + t2);
		}
		
		// Subtraction
		public static triplet operator-(triplet t1, triplet t2) {
			return new triplet(t1.x - t2.x, t1.y - t2.y, t1.z - t2.z);
		}
		
		public static triplet operator-(triplet t1, double t2) {
			return new triplet(t1.x - t2, t1.y - t2, t1.z - t2);
		}
		
		// Multiplication
		public static triplet operator*(triplet t1, triplet t2) {
			return new triplet(t1.x * t2.x, t1.y * t2.y, t1.z * t2.z);
		}
		
		public static triplet operator*(double t1, triplet t2) {
			return new triplet(t1 * t2.x, t1 * t2.y, t1 * t2.z);
		}
		
		public static triplet operator*(triplet t1, double t2) {
			return t2*t1;
		}
		
		// Division
		public static triplet operator/(triplet t1, triplet t2) {
			return new triplet(t1.x / t2.x, t1.y / t2.y, t1.z / t2.z);
		}
		
		public static triplet operator/(triplet t1, double t2) {
			return new triplet(t1.x / t2, t1.y / t2, t1.z / t2);
		}
		
		// Equality
		public static Boolean operator ==(triplet t1, triplet t2) {
			return (t1.x==t2.x && t1.y == t2.y && t1.z == t2.z);
		}
		
		public static Boolean operator !=(triplet t1, triplet t2) {
			return !(t1 == t2);
		}
		
		/// <summary>
		/// Euclidean length; for example, (3,4,0) gives 5.
		/// </summary>
		public double Scalar {
			get {
				
				return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2) + Math.Pow(z, 2));
			}
		}
		
		/// <summary>
		/// Clamps each axis in place and returns a copy. The min checks run last, so if min &gt;
		/// max every axis ends at min. (5,-3,12) with 0 and 10 gives (5,0,10).
		/// </summary>
		public triplet SetBounds(int min, int max) {
			
			if (x > max) x = max;
			if (y > max) y = max;
			if (z > max) z = max;
			
			if (x < min) x = min;
			if (y < min) y = min;
			if (z < min) z = min;
			
			return this;
		}
		
		/// <summary>
		/// Sign of each axis, not a unit vector: (3,-0.2,0) gives (1,-1,0), whose length can reach
		/// the square root of 3.
		/// </summary>
		public triplet direction() {
			
			int tmpx, tmpy, tmpz;
			
			if (x > 0) tmpx = 1;
			else if (x < 0) tmpx = -1;
			else tmpx = 0;
			
			if (y > 0) tmpy = 1;
			else if (y < 0) tmpy = -1;
			else tmpy = 0;
			
			if (z > 0) tmpz = 1;
			else if (z < 0) tmpz = -1;
			else tmpz = 0;
			
			return new triplet(tmpx, tmpy, tmpz);
		}
		
		/// <summary>
		/// 1 on axes above zero and 0 elsewhere, including axes equal to zero.
		/// </summary>
		public triplet PositiveMask {
			get {
				int tmpx, tmpy, tmpz;
				
				if (x > 0) tmpx = 1;
				else tmpx = 0;
				
				if (y > 0) tmpy = 1;
				else tmpy = 0;
				
				if (z > 0) tmpz = 1;
				else tmpz = 0;
				
				return new triplet(tmpx, tmpy, tmpz);
			}
		}
		
		/// <summary>
		/// Truncates for display, so (1.9,-1.9,0) prints as (1,-1,0). PrintDouble keeps the full
		/// values, formatted in the current culture.
		/// </summary>
		public override string ToString()
		{
			return String.Format("({0},{1},{2})", (int)x, (int)y, (int)z);
		}
		
		public string PrintDouble {
			get {
				return String.Format("({0},{1},{2})", x, y, z);
			}
		}
	}
}
