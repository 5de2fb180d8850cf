/*
 * Checks the fixed-point and small integer types used in config data. It covers Frac16 and SFrac16
 * conversion, saturation or overflow, arithmetic and comparison, and the range limits of U24 and
 * Nibble. Comparing a Frac16, U24 or Nibble with a plain int is expected to throw
 * ArgumentException.
 */
using System;
using LANNERIO.DataTypes;
using Xunit;

namespace MCV.Tests
{
	public class Frac16Tests
	{
		[Fact]
		public void ConvertsToAndFromFloat()
		{
			// Frac16 scales by 32768: 0.5 gives 16384, and -8192 gives -0.25.
			Frac16 half = 0.5f;
			Assert.Equal(16384, half.RAW);
			Assert.Equal(-0.25f, (float)new Frac16(-8192));
			Assert.Equal(8192, Frac16.Parse("0.25").RAW);
		}

		[Fact]
		public void SaturatesAtTheEndsOfTheRange()
		{
			// 30000 + 10000 = 40000 is above 32767, and (-1)·(-1) and -(-1) give 1, which Frac16
			// cannot hold, so all of these clamp to MaxValue. A negative value divided by zero
			// gives MinValue.
			Assert.Equal(Frac16.MaxValue, new Frac16(30000) + new Frac16(10000));
			Assert.Equal(Frac16.MaxValue, Frac16.MinValue * Frac16.MinValue);
			Assert.Equal(Frac16.MaxValue, -Frac16.MinValue);
			Assert.Equal(Frac16.MinValue, new Frac16(-5) / new Frac16(0));
			// The implicit conversion throws on 1.5, while ToFrac16 clamps it.
			Assert.Throws<OverflowException>(() => { Frac16 x = 1.5f; });
			Assert.Equal(Frac16.MaxValue, Frac16.ToFrac16(1.5f));
			Assert.Equal(Frac16.MinValue, Frac16.ToFrac16ByScale(-3, 2));
		}

		[Fact]
		public void ParseFailsOnBadTextAndComparesByValue()
		{
			Frac16 v;
			Assert.False(Frac16.TryParse("abc", out v));
			// "2" is a number but lies outside the range, so TryParse fails.
			Assert.False(Frac16.TryParse("2", out v));
			Assert.True(new Frac16(-1) < new Frac16(1));
			Assert.Equal(-1, new Frac16(-1).CompareTo(new Frac16(1)));
			Assert.Throws<ArgumentException>(() => new Frac16(1).CompareTo(1));
		}
	}

	public class SFrac16Tests
	{
		[Fact]
		public void ScalesLargeAndSmallValuesIntoTheMantissa()
		{
			SFrac16 three = 3.0f;
			// A value of 24576 is 0.75 of 32768, and scale 2 multiplies by 4, giving 3.
			Assert.Equal(24576, three.value);
			Assert.Equal(2, three.scale);
			Assert.Equal(3.0f, (float)three);
			Assert.Equal(0.125f, (float)SFrac16.Parse("0.125"));
			Assert.Equal(0.0f, (float)(SFrac16)0.0f);
		}

		[Fact]
		public void OverflowsBeyondItsRange()
		{
			Assert.Throws<OverflowException>(() => { SFrac16 x = float.MaxValue; });
			SFrac16 v;
			Assert.False(SFrac16.TryParse("x", out v));
		}

		[Fact]
		public void ArithmeticKeepsTheValue()
		{
			Assert.Equal(5.0f, (float)((SFrac16)3.0f + (SFrac16)2.0f));
			Assert.Equal(6.0f, (float)((SFrac16)3.0f * (SFrac16)2.0f));
			Assert.Equal(3.0f, (float)SFrac16.Abs((SFrac16)(-3.0f)));
			// Scales 42 apart: the quarter is shifted out entirely.
			SFrac16 big = 1099511627776f, quarter = 0.25f;
			Assert.Equal(1099511627776f, (float)(big + quarter));
			Assert.Equal(1099511627776f, (float)(quarter + big));
			Assert.Equal(1099511627776f, (float)(big - quarter));
			// Negating Epsilon must give exactly its negative, and subtracting equal values must
			// give zero.
			Assert.Equal(-(float)SFrac16.Epsilon, (float)(-SFrac16.Epsilon));
			Assert.True(big - big == (SFrac16)0.0f);
		}

		[Fact]
		public void ComparesBySignedValue()
		{
			SFrac16 minusFour = -4.0f, one = 1.0f, quarter = 0.25f;
			Assert.True(minusFour < one);
			Assert.False(minusFour > one);
			Assert.True(one > quarter);
			Assert.True(minusFour <= quarter);
			Assert.Equal(-1, minusFour.CompareTo(one));
		}
	}

	public class U24Tests
	{
		[Fact]
		public void HoldsTwentyFourBits()
		{
			// 16777215 is 0xFFFFFF, the largest 24-bit value; one more overflows both on parse and
			// on addition.
			Assert.Equal(0xFFFFFF, (int)U24.Parse("16777215"));
			Assert.Throws<OverflowException>(() => U24.Parse("16777216"));
			Assert.Throws<OverflowException>(() => U24.MaxValue + (U24)1);
			Assert.Throws<OverflowException>(() => (U24)3 - (U24)5);
			// 0x800000 shifted left is 0x1000000, one bit past 24.
			Assert.Throws<OverflowException>(() => (U24)0x800000 << 1);
		}

		[Fact]
		public void ComparesByValue()
		{
			Assert.True((U24)5 > (U24)3);
			Assert.Equal(1, ((U24)5).CompareTo((U24)3));
			Assert.Throws<ArgumentException>(() => ((U24)5).CompareTo(5));
		}
	}

	public class NibbleTests
	{
		[Fact]
		public void HoldsZeroToFifteen()
		{
			Assert.Equal(7, (int)Nibble.Parse("7"));
			Assert.Throws<OverflowException>(() => Nibble.Parse("16"));
			Assert.Throws<OverflowException>(() => Nibble.MaxValue + (Nibble)1);
			Assert.Throws<OverflowException>(() => (Nibble)3 - (Nibble)5);
			// 8 shifted left is 16, past 15, while shifting it right gives 4.
			Assert.Throws<OverflowException>(() => (Nibble)8 << 1);
			Assert.Equal(4, (int)((Nibble)8 >> 1));
		}

		[Fact]
		public void ComparesByValue()
		{
			Assert.True((Nibble)2 < (Nibble)9);
			Assert.True(((Nibble)2).CompareTo((Nibble)9) < 0);
			Assert.Throws<ArgumentException>(() => ((Nibble)2).CompareTo(2));
		}
	}
}
