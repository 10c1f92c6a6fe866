using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace BriteNo.Digitool
{
    /// <summary>
    /// The input's gate or automix. The unit turns it off by reporting mode 0, which shows here as
    /// bypassed; reporting the current mode again shows it active.
    /// </summary>
    public class GateUnit : ProcessingUnit
    {
        gate_enumControl _mode;

        public GateUnit(int channel, int func, PropertyChangedEventHandler handler)
            : base(channel, func, handler, true)
        {
            _mode.modeChanged += ModeChanged;
        }

        void ModeChanged(double mode)
        {
            // The bypass control is sent 0 (trueval) for bypassed and 1 for active.
            Bypass.UpdateFromHW((ushort)(mode == 0 ? 0 : 1));
        }

        /// <summary>
        /// Sub-functions: 0x05 threshold, 0x06 attenuation, 0x03 attack, 0x04 release, 0x07 hold.
        /// </summary>
        protected override ObservableCollection<IControlPoint> MakeContinuousControls()
        {
            var list = new ObservableCollection<IControlPoint>();
            list.Add(new dB_ControlPoint(MakeCommand(0x05), controlChangeHander, 0, -80, 0.5, -60)
            {
                Name = "Thresh",
                Colour = new SolidColorBrush(Color.FromArgb(255, 190, 190, 0))
            });
            list.Add(new dB_ControlPoint(MakeCommand(0x06), controlChangeHander, 0, -80, 0.5, -80)
            {
                Name = "Atten"
            });
            list.Add(new time_ControlPoint(MakeCommand(0x03), controlChangeHander, 1000, 1, 1)
            {
                Name = "Attack",
                Colour = new SolidColorBrush(Color.FromArgb(255, 143, 118, 69))
            });
            list.Add(new time_ControlPoint(MakeCommand(0x04), controlChangeHander, 1000, 1, 100)
            {
                Name = "Release",
                Colour = new SolidColorBrush(Color.FromArgb(255, 113, 88, 39))
            });
            list.Add(new time_ControlPoint(MakeCommand(0x07), controlChangeHander, 1000, 1, 100)
            {
                Name = "Hold"
            });
            return list;
        }

        /// <summary>
        /// The mode, sub-function 0x08: 1 gate, 2 automix (0, off, is no choice).
        /// </summary>
        protected override ObservableCollection<IControlPoint> CompileControlList()
        {
            _mode = new gate_enumControl(MakeCommand(0x08), controlChangeHander,
                new ObservableCollection<enum_element>()
                {
                    new enum_element() { command_value = 1, name = "Gate" },
                    new enum_element() { command_value = 2, name = "Automix" },
                },
                0) { Name = "Mode" };
            return new ObservableCollection<IControlPoint>(new IControlPoint[] { _mode });
        }
    }
}
