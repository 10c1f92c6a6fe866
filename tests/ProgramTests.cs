/*
 * Checks the level lookup tables and the signed 8.8 fixed-point helpers used to convert values.
 */
using BriteNo.Digitool;
using Xunit;

namespace Tests
{
    public class LevelTableTests
    {
        [Fact]
        public void TablesAscendAndMapZeroDecibelsBothWays()
        {
            // Both tables must rise strictly, start at -50 or lower, and keep 0 dB strictly inside
            // the knob range.
            foreach (var data in new[] { Tables.LevelToFromMatrix, Tables.MatrixLevel15 })
            {
                for (int i = 1; i < data.Length; i++)
                    Assert.True(data[i] > data[i - 1]);
                var table = new LookupTable(data);
                Assert.Equal(data[0], table.RealFromKnobRange(0));
                Assert.Equal(data[data.Length - 1], table.RealFromKnobRange(1));
                var zero = table.KnobRangeFromReal(0);
                Assert.InRange(zero, 0.01, 0.99);
                // Knob position and real value must round-trip: the knob position found for 0 maps
                // back to 0 within six decimals.
                Assert.Equal(0, table.RealFromKnobRange(zero), 6);
                Assert.True(data[0] <= -50);
            }
            Assert.Equal(15, Tables.MatrixLevel15[Tables.MatrixLevel15.Length - 1]);
        }

        [Fact]
        public void Fixed88ConvertsBothWaysWithNegatives()
        {
            Assert.Equal(0x0180, Utils.DoubleToFixed88(1.5));
            // Negative values use 16-bit two's complement: -2.5 times 256 is -640, and 65536 - 640
            // = 0xFD80.
            Assert.Equal(0xFD80, Utils.DoubleToFixed88(-2.5));
            Assert.Equal(-2.5, Utils.Fixed88ToDouble(0xFD80));
            Assert.Equal(-60.0, Utils.Fixed88ToDouble(Utils.DoubleToFixed88(-60)));
            Assert.Equal(0x0180, Utils.FloatToFixed88(1.5f));
        }
    }
}
