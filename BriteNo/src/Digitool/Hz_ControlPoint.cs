/*
 * Logarithmic frequency control: positions are interpolated in log10 between min and max hertz,
 * rounded to three significant digits from 1000 Hz up, and shown in Hz or kHz.
 */
using System;
using DigitoolInterface;
using System.ComponentModel;

namespace BriteNo.Digitool
{
  public class Hz_ControlPoint : StandardControlPoint , IControlPoint
  {
    public float min;
    public float max;


    int _HzValue;

    /// <summary>
    /// With min 20, max 20000 and pos 0.95, 10^4.151 gives 14158. Its magnitude digit 4 minus 2
    /// gives a multiplier of 100, so the result is 14100; below 1000 Hz the multiplier is 1.
    /// </summary>
    public override double RealWorldFromControlVal(double pos)
    {
      double diff = Math.Log10(max) - Math.Log10(min);

      double logHz = Math.Log10(min) + pos * diff;

      _HzValue =  Convert.ToInt32(Math.Pow(10, logHz));
      int tempInt = (int)Math.Log10(_HzValue);
      tempInt = (tempInt >= 3) ? tempInt - 2 : 0;
      int mult = Convert.ToInt32(Math.Pow(10, tempInt));
      _HzValue /= mult;
      _HzValue *= mult;
  
      return _HzValue;
    }

    public override double ControlValFromRealWorld(double realVal)
    {
      double diff = Math.Log10(max) - Math.Log10(min);
      double lHz = Math.Log10(realVal);

      double val = (lHz - Math.Log10(min)) / diff;
      return val;
    }

    /// <summary>
    /// Reads _HzValue from the last RealWorldFromControlVal call rather than its argument, so 14100
    /// shows as "14.1kHz" and 950 as "950Hz".
    /// </summary>
    private string del(double x)
    {
      string tempStr;

      if (_HzValue >= 10000)
        tempStr = string.Format("{0:0.0}", _HzValue / 1000d) + "kHz";
      else
        tempStr = _HzValue.ToString() + "Hz";

      return tempStr;
    }

    public Hz_ControlPoint(DigitoolIndexedNumericCommand command, PropertyChangedEventHandler handler, float max_Hz, float min_Hz, double defaultValue) : base(command)
    {
      stringDelegate = new Func<double, string>(del);
      max = max_Hz;
      min = min_Hz;
      Hardware2RealWorld =    x => (double)x;
      RealWorld2Hardware =    x => (ushort)x;


      Colour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255));

      // The default is a knob position and goes through the Value setter, so it is clamped and
      // written to the command before the handler is attached.
      Value = defaultValue;
      _stringValue = stringDelegate(RealWorldFromControlVal(_value));

      this.PropertyChanged += handler;
    }
  }
}
