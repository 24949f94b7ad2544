/*
 * Checks helpers that need no target: 128-bit printing and hex parsing, bit-range and byte-order
 * conversions, and the records built for CPU ids that the data store does not list.
 */
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.DataType;
using LANLETRA.HDT.Functions.DB;
using Xunit;

namespace HDT.Tests
{
	/// <summary>The Functions part's own rules: 128-bit values, bit and byte conversions, CPU records.</summary>
	public class FunctionsTests
	{
		[Fact]
		public void UInt128PrintsDecimalAndHex()
		{
			UInt128 max = new UInt128(ulong.MaxValue, ulong.MaxValue);
			Assert.Equal("340282366920938463463374607431768211455", max.ToString());
			// Parse reads hex digits, so "1F" is 31.
			UInt128 v = UInt128.Parse("1F");
			Assert.Equal("31", v.ToString());
			Assert.Equal("0000000000000000000000000000001F", v.ToString(FormatStyle.HEX));
			// The constructor takes the high word first, so 17 hex digits put 1 in the high word
			// and 0x1F in the low word.
			Assert.Equal(new UInt128(1, 0x1F), UInt128.Parse("1000000000000001F"));
			Assert.Equal("0", new UInt128(0, 0).ToString());
		}

		[Fact]
		public void BitsAndByteArraysConvert()
		{
			Assert.Equal(0x5ul, HDTUtilities.GetBits(0xABCD5ul, 0, 3));
			// The selected bits stay in place rather than being shifted down, so bit 3 of 0x0F
			// gives 8.
			Assert.Equal(8ul, HDTUtilities.GetBitsValue(0x0Ful, 3, 3));
			Assert.Equal(0xfffffffffffffffful, HDTUtilities.GetBitsValue(1, 5, 2));
			ulong v = 0x1122334455667788;
			Assert.Equal(v, HDTUtilities.ConvertByteArrayToUlong(HDTUtilities.ConvertUlongToByteArray(v)));
			// Bytes are read last to first, so {0x34, 0x12} prints "1234". An odd digit count is
			// padded with a zero at the high end, as "12345" shows.
			Assert.Equal("1234", HDTUtilities.ConvertByteArrayToString(new byte[] { 0x34, 0x12 }));
			Assert.Equal(new byte[] { 0x45, 0x23, 0x01 }, HDTUtilities.ConvertStringToByteArray("12345"));
			ulong dest = 0;
			Assert.True(HDTUtilities.SetBitsValue(ref dest, 4, 7, 0xA));
			Assert.Equal(0xA0ul, dest);
		}

		[Theory]
		[InlineData(0x642u, 7, 4, 2, 462)]
		[InlineData(0x622u, 7, 2, 2, 370)]
		[InlineData(0x12u, 8, 0, 2, 940)]
		[InlineData(0x51u, 8, 1, 1, 940)]
		[InlineData(0xF51u, 8, 17, 1, 940)]
		[InlineData(0x1F3u, 8, 3, 3, 939)]
		public void UnknownCpuIdsGetTemporaryRecords(uint cpuId, int family, int rev, int stepping, int pins)
		{
			CpuRec rec = DataStore.CreateTemporyRecord(cpuId);
			Assert.Equal(cpuId.ToString("X"), rec.CPUId);
			Assert.Equal(family, (int)rec.FamilyId);
			Assert.Equal(rev, (int)rec.RevId);
			Assert.Equal(stepping, (int)rec.Stepping);
			Assert.Equal(pins, (int)rec.NumPins);
			// For 0x642 the key is 7 × 10000 + 4 × 100 + 2 = 70402.
			Assert.Equal(family * 10000 + rev * 100 + stepping, rec.RevKey);
		}
	}
}
