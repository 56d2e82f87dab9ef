/*
 * Tests how ExtendVar turns reply bytes into a value for each DataInfoType and back into bytes
 * through GetBytesValue. This covers the scaling and sign handling of Decimal values. It also
 * tests how ManufacVar turns its text value into bytes.
 */
using System.Collections.Generic;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    public class ExtendVarTests
    {
        private static ExtendVar Var(DataInfoType type, int byteNum, bool hasSign = false, string unit = "", decimal scale = 1)
        {
            // Every variable starts at byte index 1, so each info list below carries a filler byte
            // at index 0 that must be skipped.
            return new ExtendVar { VarDataType = type, VarByteNum = byteNum, VarByteIndex = 1, HasSign = hasSign, VarUnit = unit, VarScale = scale };
        }

        public static IEnumerable<object[]> RoundTrips()
        {
            yield return new object[] { DataInfoType.Ascii, new byte[] { 0x41, 0x42, 0x20 }, "AB " };
            // Hex text is "0x" plus two upper-case digits per byte, whatever the length.
            yield return new object[] { DataInfoType.Hex, new byte[] { 0x0A, 0xFF }, "0x0AFF" };
            yield return new object[] { DataInfoType.Hex, new byte[] { 0x0A, 0x0B, 0x0C }, "0x0A0B0C" };
            yield return new object[] { DataInfoType.IP, new byte[] { 192, 168, 1, 10 }, "192.168.1.10" };
            // Binary text shows all eight bits, leading zeros included.
            yield return new object[] { DataInfoType.Binary, new byte[] { 0x05 }, "00000101" };
        }

        [Theory]
        [MemberData(nameof(RoundTrips))]
        public void TextTypesUpdateAndGoBackToBytes(DataInfoType type, byte[] bytes, string text)
        {
            ExtendVar v = Var(type, bytes.Length);
            // 0x99 fills index 0 and must not show up in the value.
            List<byte> info = new List<byte> { 0x99 };
            info.AddRange(bytes);

            v.UpdateValue(info);

            Assert.Equal(text, (string)v.VarValue);
            Assert.Equal(bytes, v.GetBytesValue());
        }

        [Fact]
        public void DecimalIsScaledAndSignedByWidth()
        {
            // From index 1 the bytes read 0xFF, 0x38, 0, 0.
            List<byte> info = new List<byte> { 0, 0xFF, 0x38, 0, 0 };
            ExtendVar unsigned = Var(DataInfoType.Decimal, 2, false, "V", 0.01M);
            ExtendVar signed = Var(DataInfoType.Decimal, 2, true, "V", 0.01M);
            ExtendVar oneByte = Var(DataInfoType.Decimal, 1, true, "", 1);
            ExtendVar fourBytes = Var(DataInfoType.Decimal, 4, true, "", 1);

            unsigned.UpdateValue(info);
            signed.UpdateValue(info);
            oneByte.UpdateValue(info);
            fourBytes.UpdateValue(info);

            // Unsigned, 0xFF38 is 65336, which times 0.01 gives 653.36.
            Assert.Equal(653.36M, (decimal)unsigned.VarValue);
            // Signed, the same bytes are -200, which gives -2.00.
            Assert.Equal(-2.00M, (decimal)signed.VarValue);
            // The single byte 0xFF read signed is -1.
            Assert.Equal(-1M, (decimal)oneByte.VarValue);
            // Four bytes read high byte first give 0xFF380000, a negative int.
            Assert.Equal(unchecked((int)0xFF380000), (int)(decimal)fourBytes.VarValue);
            // GetBytesValue returns the raw two bytes, not the scaled value.
            Assert.Equal(new byte[] { 0xFF, 0x38 }, unsigned.GetBytesValue());
        }

        [Fact]
        public void CurrentAndTemperatureAreSignExtendedWhateverTheSign()
        {
            List<byte> info = new List<byte> { 0, 0xFF, 0xF6 };
            // HasSign is false for both variables, yet the unit "A" or "℃" makes 0xFFF6 read as
            // -10. At 0.1 per count the current is -1.0 A.
            ExtendVar current = Var(DataInfoType.Decimal, 2, false, "A", 0.1M);
            ExtendVar temperature = Var(DataInfoType.Decimal, 2, false, "℃", 1);

            current.UpdateValue(info);
            temperature.UpdateValue(info, "°F");

            Assert.Equal(-1.0M, (decimal)current.VarValue);
            Assert.Equal(new byte[] { 0xFF, 0xF6 }, current.GetBytesValue());
            // A temperature of -10 ℃ is reported as 14 when "°F" is passed.
            Assert.Equal(14M, (decimal)temperature.VarValue);
        }
    }

    public class ManufacVarTests
    {
        [Theory]
        [InlineData(DataInfoType.Ascii, "AB", new byte[] { 0x41, 0x42, 0x20 })]
        [InlineData(DataInfoType.Hex, "0A 1b", new byte[] { 0x0A, 0x1B, 0x00 })]
        [InlineData(DataInfoType.Decimal, "12 34", new byte[] { 12, 34, 0 })]
        public void GetBytesValueFollowsTheType(DataInfoType type, string value, byte[] bytes)
        {
            // In each case the result is three bytes. ASCII is padded with spaces. Hex reads
            // space-separated pairs in either letter case, and Decimal reads space-separated
            // numbers; both are padded with 0.
            ManufacVar v = new ManufacVar("name", 0, 3, type) { ManufacValue = value };

            Assert.Equal(bytes, v.GetBytesValue());
        }
    }
}
