using System;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
	/// <summary>
	/// メッセージの色
	/// </summary>
	[Serializable]
	public struct SColor
	{
		/// <summary>
		/// R
		/// </summary>
		public float r;
		/// <summary>
		/// G
		/// </summary>
		public float g;
		/// <summary>
		/// B
		/// </summary>
		public float b;
		/// <summary>
		/// A
		/// </summary>
		public float a;

		/// <summary>
		/// Initializes a new instance of the <see cref="SColor"/> struct.
		/// </summary>
		/// <param name="_r">The red component (0..1).</param>
		/// <param name="_g">The green component (0..1).</param>
		/// <param name="_b">The blue component (0..1).</param>
		/// <param name="_a">The alpha component (0..1).</param>
		public SColor(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		/// <summary>
		/// The colors are added.
		/// </summary>
		/// <param name="_c">The color to be added.</param>
		public void Add(SColor _c)
		{
			// There is no clamping, so sums may leave 0..1 until Divide brings them back. Adding
			// two colors and dividing by 2 gives their average.
			r += _c.r;
			g += _c.g;
			b += _c.b;
			a += _c.a;
		}

		/// <summary>
		/// Divides the values of each color component.
		/// </summary>
		/// <param name="_divisor">Divisor.</param>
		public void Divide(float _divisor)
		{
			// Float division never throws, so a zero divisor gives infinity or NaN.
			r /= _divisor;
			g /= _divisor;
			b /= _divisor;
			a /= _divisor;
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="SColor"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="SColor"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
		/// <see cref="SColor"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
            if (obj is SColor)
			{
				SColor cobj = (SColor)obj;
				return (cobj.r == r && cobj.g == g && cobj.b == b && cobj.a == a);
			}

			return base.Equals(obj);
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="SColor"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode()
		{
			// Packs each channel, scaled to 0..255, into one byte: r highest, then b, g, and a
			// lowest. r=1, a=1, g=b=0 gives 0xFF0000FF. Values outside 0..1 spill into the
			// neighbouring byte.
			int i = (int)(a * 255.0f);
			i += ((int)(g * 255.0f)) << 8;
			i += ((int)(b * 255.0f)) << 16;
			i += ((int)(r * 255.0f)) << 24;

			return i;
		}
	}
}
