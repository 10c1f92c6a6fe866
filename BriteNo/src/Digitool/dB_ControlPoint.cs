/*
 * Decibel control: positions map linearly between min and max dB and are snapped to a step, while
 * hardware values are converted by the Utils helpers.
 */
using System;
using DigitoolInterface;
using System.ComponentModel;


namespace BriteNo.Digitool
{
  public class dB_ControlPoint : StandardControlPoint , IControlPoint
  {
    public double min, max;

    private double _dbValue;
    private double _step_dB;

    public override double RealWorldFromControlVal(double pos)
    {
      double diff = Math.Abs(max - min);



      _dbValue = pos * diff + min;
      double mult = 1.0 / _step_dB;

      // The cast truncates toward zero, so with a step of 0.5, -3.7 becomes -3.5 and 3.7 becomes
      // 3.5. Rounding first keeps a step that the arithmetic lands a hair short of.
      int i = (int)Math.Round(_dbValue / _step_dB, 9);

      _dbValue = i / mult;

      return _dbValue;
    }

    /// <summary>
    /// Snaps by truncation toward zero rather than rounding, then normalizes. With min -12, max 12
    /// and step 0.5, 3.7 becomes 3.5, and (3.5 + 12) / 24 is about 0.646.
    /// </summary>
    public override double ControlValFromRealWorld(double realVal)
    {
      double mult = 1.0 / _step_dB;

      int i = (int)(realVal / _step_dB);

      realVal = i / mult;


      double val = (realVal - min) / Math.Abs(max - min);
      return val;
    }

    public dB_ControlPoint(IDigitoolCommand command,PropertyChangedEventHandler handler, double max_dB, double min_dB,double step_dB, double default_dB) : base(command)
    {

      // Prints _dbValue from the last RealWorldFromControlVal call, not its argument, so it must
      // follow that call.
      stringDelegate = delegate(double x) { return string.Format("{0:0.0}", _dbValue) + "dB"; };

      max = max_dB;
      min = min_dB;
      _step_dB = step_dB;
      Hardware2RealWorld =  Utils.Fixed88ToDouble;

      RealWorld2Hardware =  Utils.DoubleToFixed88;

      Colour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255));

      // The default goes through the Value setter, so it is clamped and written to the command.
      Value = (default_dB - min) / Math.Abs(max - min);
      _stringValue = stringDelegate(RealWorldFromControlVal(_value));
      this.PropertyChanged += handler;

    }
  }
}
