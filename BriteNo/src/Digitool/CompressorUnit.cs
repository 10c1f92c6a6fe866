/*
 * Models a compressor processor for one hardware channel. During construction, the base class
 * calls MakeContinuousControls and CompileControlList, then builds the list as the extras, then
 * the bypass, then the knobs. Each knob's command carries the unit's channel, its function and its
 * own subfunction, along with the shared change handler.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using DigitoolInterface;
namespace BriteNo.Digitool
{
    public class CompressorUnit : ProcessingUnit
    {
        /// <summary>
        /// Passes true for bypass-by-default, so the bypass starts at 1. The base stores channel +
        /// 1 as the hardware channel.
        /// </summary>
        public CompressorUnit(int channel, int func, System.ComponentModel.PropertyChangedEventHandler handler)
            : base(channel, func, handler, true)
        {
            // This is assigned after the base constructor has already called the overridden
            // control builders, so those builders must not use _meter.
            _meter = new MeterViewModel();
        }
        /// <summary>
        /// Initialise the Unit from a single command
        /// </summary>
        public CompressorUnit()
            : base(1, 0, null)
        {
            // With a null handler, control changes are not forwarded. base(1, 0, null) gives
            // hardware channel 2 and func 0.
            _meter = new MeterViewModel();
            Name = "Compressor";
            Colour = new SolidColorBrush(Color.FromArgb(136, 56, 56, 19));
            // The base got bypass-off here, so the bypass is set to 1 afterwards to match the
            // other constructor.
            Bypass.Value = 1;
        }


        MeterViewModel _meter;
        public MeterViewModel Meter
        {
            get { return _meter; }
        }

        /// <summary>
        /// Runs inside the base constructor after controlChangeHander is set, so every knob gets
        /// the handler. This order is the order of the knobs after the bypass.
        /// </summary>
        protected override ObservableCollection<IControlPoint> MakeContinuousControls()
        {
            ObservableCollection<IControlPoint> toret = new ObservableCollection<IControlPoint>();
            toret.Add(new dB_ControlPoint(
                                        MakeCommand(0x05),
                                        controlChangeHander,
                                        0, -127, 0.5, 0.0)
            {
                Name = "Thresh",
                Colour = new SolidColorBrush(Color.FromArgb(255, 190, 190, 0))
            });

            // Converts with Utils.Fixed88ToDouble and Utils.DoubleToFixed88, and shows one
            // decimal, e.g. 4 displays as "4.0".
            toret.Add(new linear_ControlPoint(
                                        MakeCommand(0x07),
                                        controlChangeHander,
                                        20, 1, 0.5, 4.0, Utils.Fixed88ToDouble, Utils.DoubleToFixed88,
                                        x => string.Format("{0:0.0}", x))
            {
                Name = "Ratio",
                Colour = new SolidColorBrush(Color.FromArgb(255, 33, 113, 64))
            });
            // gain 

            toret.Add(new dB_ControlPoint(
                                        MakeCommand(0x00),
                                        controlChangeHander,
                                        24, 0, 0.5, 0.0)
            {
                Name = "Gain",
                Colour = new SolidColorBrush(Color.FromArgb(255, 0, 82, 173))
            });
            // attack

            toret.Add(new time_ControlPoint(
                                        MakeCommand(0x03),
                                        controlChangeHander,
                                        1000, 1, 20)
            {
                Name = "Attack",
                Colour = new SolidColorBrush(Color.FromArgb(255, 143, 118, 69))
            });
            // release
            toret.Add(new time_ControlPoint(
                                        MakeCommand(0x04),
                                        controlChangeHander,
                                        1000, 1, 500)
            {
                Name = "Release",
                Colour = new SolidColorBrush(Color.FromArgb(255, 113, 88, 39))
            });
            return toret;
        }



        /// <summary>
        /// Returns an empty list, so Controls holds only the bypass followed by the five knobs.
        /// </summary>
        protected override ObservableCollection<IControlPoint> CompileControlList()
        {
            ObservableCollection<IControlPoint> _tmp = new ObservableCollection<IControlPoint>();
            // add any controls you want for the processor here
            return _tmp;
        }
    }
}
