using System;
using System.Linq;

namespace BriteNo.Digitool
{
    /// <summary>
    /// Maps a normalised knob position 0..1 onto an ordered table of real values by linear
    /// interpolation between neighbouring entries.
    /// </summary>
    public class LookupTable
    {
        private double[] table;

        public LookupTable(double[] table)
        {
            this.table = table;
        }

        /// <summary>
        /// Convert a value from a knob which is in the range 0 : 1 to a value in the range min:max.
        /// </summary>
        /// <param name="knobValue">the value in the range 0..1</param>
        /// <returns>the corresponding value in the range of the static table</returns>
        public double RealFromKnobRange(double knobValue)
        {
            // Out-of-range knob values clamp to the table extremes rather than indexing outside
            // the array.
            if (knobValue < 0)
                return table.Min();
            if (knobValue > 1)
                return table.Max();
            // Position in table units: with 5 entries and knob 0.6 this is 2.4, so the result lies
            // 40% of the way from table[2] to table[3]. When realValue is whole, floor equals
            // ceiling and range is zero.
            double realValue = (table.Length - 1) * knobValue;
            int ceiling = (int)Math.Ceiling(realValue);
            int floor = (int)Math.Floor(realValue);
            double range = (table[ceiling] - table[floor]);
            double alpha = range * (realValue - floor);
            return table[floor] + alpha;
        }

        public double KnobRangeFromReal(double realValue)
        {
            if (realValue < table.Min())
                return 0;
            if (realValue > table.Max())
                return 1;
            // Linear scan for the nearest entry; with equal distances the first index wins because
            // the comparison is strict.
            int i = 0;
            double diff = double.MaxValue;
            int foundClosestAt = 0;
            for (i = 0; i < table.Length; i++)
            {
                double ldiff = Math.Abs((table[i] - realValue));
                if (ldiff < diff)
                {
                    foundClosestAt = i;
                    diff = ldiff;
                }
            }
            // Within 0.01 of an entry the value snaps to that entry's exact knob position;
            // otherwise it interpolates between neighbours. Assumes ascending table order.
            if (diff > 0.01)
            {
                // ok, in this case we need to make an interpolation.
                // find which direction is closer.
                int foundBelow;
                if (realValue > table[foundClosestAt])
                    foundBelow = foundClosestAt;
                else
                {
                    // At index 0 the value cannot lie below the first entry here, so the segment
                    // starts at 0.
                    if (foundClosestAt > 0)
                        foundBelow = foundClosestAt - 1;
                    else
                        foundBelow = foundClosestAt;
                }
                // Relies on foundBelow never being the last index, which holds because realValue
                // above the maximum already returned 1.
                int foundAbove = foundBelow + 1;
                double range = (table[foundAbove] - table[foundBelow]);
                // Guards against repeated table entries, which would otherwise divide by zero.
                double amountWithin = range == 0 ? 0 : (realValue - table[foundBelow]) / range;
                return ((foundBelow + amountWithin) / (table.Length - 1));
            }
            return ((double)foundClosestAt / (table.Length - 1));
        }
    }
}
