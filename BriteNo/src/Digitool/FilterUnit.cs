using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace BriteNo.Digitool
{
    /// <summary>
    /// One equaliser band: type, gain, frequency and bandwidth in octaves (drawn as Q). Its
    /// controls' changes are raised as its own, so the filter curve redraws it.
    /// </summary>
    public class FilterUnit : ProcessingUnit, IFilterDevice
    {
        enum_controlPoint _type;
        dB_ControlPoint _gain;
        Hz_ControlPoint _freq;
        linear_ControlPoint _bandwidth;

        public FilterUnit(int channel, int func, PropertyChangedEventHandler handler)
            : base(channel, func, handler)
        {
            foreach (INotifyPropertyChanged control in Controls)
                control.PropertyChanged += PropertyChangedStealer;
        }

        public FilterTypes Type
        {
            get { return (FilterTypes)_type.enum_elements[(int)_type.Value].command_value; }
        }

        public double Freq
        {
            get { return _freq.RealWorldFromControlVal(_freq.Value); }
        }

        public double Gain
        {
            get { return _gain.RealWorldFromControlVal(_gain.Value); }
        }

        public double Q
        {
            get { return _bandwidth.RealWorldFromControlVal(_bandwidth.Value); }
        }

        public bool Bypassed
        {
            get { return Bypass.ValueBool; }
        }

        public bool IgnoreInDraw()
        {
            return Bypassed;
        }

        /// <summary>
        /// Sub-functions: 0x00 gain, 0x01 frequency, 0x02 bandwidth (8.8, as the compressor's
        /// ratio).
        /// </summary>
        protected override ObservableCollection<IControlPoint> MakeContinuousControls()
        {
            var list = new ObservableCollection<IControlPoint>();
            list.Add(_gain = new dB_ControlPoint(MakeCommand(0x00), controlChangeHander, 18, -18, 0.5, 0.0)
            {
                Name = "Gain",
                Colour = new SolidColorBrush(Color.FromArgb(255, 0, 82, 173))
            });
            // The knob starts at 1kHz.
            list.Add(_freq = new Hz_ControlPoint(MakeCommand(0x01), controlChangeHander, 20000, 20, Math.Log(1000.0 / 20, 20000.0 / 20))
            {
                Name = "Freq"
            });
            list.Add(_bandwidth = new linear_ControlPoint(MakeCommand(0x02), controlChangeHander,
                3, 0.004, 1.0 / 256, 1.0, Utils.Fixed88ToDouble, Utils.DoubleToFixed88,
                x => string.Format("{0:0.00}", x) + "oct")
            {
                Name = "BW",
                Colour = new SolidColorBrush(Color.FromArgb(255, 33, 113, 64))
            });
            return list;
        }

        /// <summary>
        /// The type selector, sub-function 0x03: the shapes before the loudspeaker ones, each
        /// sent as its FilterTypes number.
        /// </summary>
        protected override ObservableCollection<IControlPoint> CompileControlList()
        {
            var types = new ObservableCollection<enum_element>();
            for (ushort t = 0; t <= (ushort)FilterTypes.horn; t++)
                types.Add(new enum_element() { command_value = t, name = ((FilterTypes)t).ToString() });
            _type = new enum_controlPoint(MakeCommand(0x03), controlChangeHander, types, (int)FilterTypes.peq) { Name = "Type" };
            return new ObservableCollection<IControlPoint>(new IControlPoint[] { _type });
        }
    }
}
