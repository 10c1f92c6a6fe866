/*
 * Holds shared helpers for a channel matrix: a named model type with a channel count, 8.8
 * fixed-point conversions, a colour palette, and a matrix element that can be unmuted. Unmuting
 * clears the Muted flag, which raises change notification, then sends a command through a sender
 * looked up from the IoC container.
 */
using System;
using System.Windows.Media;
using TomUtils;
using DigitoolInterface;
using System.Windows.Input;
using Caliburn.Micro;

namespace BriteNo.Digitool
{
	[Serializable]
	public class ModelType
	{
		public string Name { get; set; }
		public int Channels { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public static class Utils
	{
		/// <summary>
		/// Scales by 256 and rounds, so 1.5 becomes 384 (0x0180).
		/// </summary>
		public static UInt16 FloatToFixed88(float input)
		{
			return (UInt16)Math.Round(input * (1 << 8), 0);
		}

		public static UInt16 DoubleToFixed88(double input)
		{
			return (UInt16)Math.Round(input * (1 << 8), 0);
		}

		/// <summary>
		/// The cast to short reads the top bit as a sign, so 0xFF00 becomes -256 and yields -1.0,
		/// while 384 yields 1.5.
		/// </summary>
		public static double Fixed88ToDouble(UInt16 input)
		{
			short i = (short)input;
			return (double)i / (1 << 8);
		}
	}

	internal class Globals
	{
		public static Byte alpha = 255;
		/// <summary>
		/// Sixteen entries: the second eight repeat the first eight in order.
		/// </summary>
		public static Color[] Colours = new Color[] { Color.FromArgb(alpha,0x84,0x1C,0x13), Color.FromArgb(alpha,0x17,0x67,0x36), Color.FromArgb(alpha,0x2F,0x35,0x8B), Color.FromArgb(alpha,0xC8,0x65,0x1F), Color.FromArgb(alpha,0x5B,0x49,0x8D), Color.FromArgb(alpha,0xA8,0x94,0x0E), Color.FromArgb(alpha,0x7C,0x39,0x00), Color.FromArgb(alpha,0x08,0x71,0x7F),
													  Color.FromArgb(alpha,0x84,0x1C,0x13), Color.FromArgb(alpha,0x17,0x67,0x36), Color.FromArgb(alpha,0x2F,0x35,0x8B), Color.FromArgb(alpha,0xC8,0x65,0x1F), Color.FromArgb(alpha,0x5B,0x49,0x8D), Color.FromArgb(alpha,0xA8,0x94,0x0E), Color.FromArgb(alpha,0x7C,0x39,0x00), Color.FromArgb(alpha,0x08,0x71,0x7F) };
	}

    public class MatrixElement : TomsPropertyChangedBase
    {
        private bool _muted;
        public bool Muted
        {
            get { return _muted; }
            set
            {
                if (_muted != value)
                {
                    _muted = value;
                    OnPropertyChanged("Muted");
                }
            }
        }

        public MatrixElement()
        {
            // The command can always run; UnMute does nothing when the element is already unmuted.
            UnMuteCommand = new TomsDelegateCommand(UnMute, () => { return true; });
        }

        private void UnMute()
        {
            // Returning here means no command is sent for an element that is not muted.
            if (Muted == false) return;
            Muted = false;
            var sender = IoC.GetInstance(null, "CommandSender") as ICommandSender;
            // Indices are 0-based but sent 1-based: input 0 and output 2 send output "3", input 1,
            // and value 0.
            sender.SendCommand(new DigitoolIndexedDualStringNumericCommand("XPOINTMUTE", (OutputChannelIndex + 1).ToString(), InputChannelIndex + 1, 0));
        }

		public Brush Colour { get; set; }
		public lut_ControlPoint levelControl { get; set; }
		public boolean_ControlPoint muteControl { get; set; }
		public int InputChannelIndex { get; set; }
		public int OutputChannelIndex { get; set; }
		public System.Windows.Point Pos { get; set; }

		/// <summary>
		/// Shows 1-based channels, so input 0 and output 2 give "1 -&gt; 3".
		/// </summary>
		public string ToolTip { get { return ((InputChannelIndex + 1).ToString() + " -> " + (OutputChannelIndex + 1).ToString()); } }
		public ICommand UnMuteCommand { get; private set; }
	}
}
