using System.Linq;
using TomUtils;
namespace BriteNo.Digitool
{
    /// <summary>
    /// Is updated with data from the hardware to display the level.
    /// </summary>
    public class MeterViewModel : TomsPropertyChangedBase
    {
        /// <summary>
        /// Starts at MaxHeight 40 with nibble 0; lastNibble is already 0, so this first call
        /// returns early and sends no notifications.
        /// </summary>
        public MeterViewModel()
        {
            Height = MaxHeight = 40;
            setNibbleValue(0);
        }

        // this is the max possible height of the meter pixels, so we can map a value from 0-max
        public double MaxHeight { get; set; }

        public double Height { get; set; }

        public double OtherVal { get; set; }

        uint lastNibble;
        // maps a value in the range 0:15 to 0:max
        public void setNibbleValue(uint nibble)
        {
            // Hardware readings above 15 clamp to full scale.
            if (nibble > 15)
                nibble = 15;
            // Skips repeated readings so unchanged levels raise no property notifications.
            if (lastNibble == nibble)
                return;
            lastNibble = nibble;
            // Height is the unlit part covering the meter from the top: nibble 6 with MaxHeight 40
            // gives a lit height of 16 and a mask of 25.
            double height = MaxHeight * (nibble / 15.0);
            Height = MaxHeight - height + 1;
            OtherVal = height;
            OnPropertyChanged("Height");
            OnPropertyChanged("OtherVal");
        }
    }
}
