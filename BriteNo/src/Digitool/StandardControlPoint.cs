/*
 * Base for numeric control points that hold a knob position and keep it in step with a hardware
 * command. Derived classes supply the conversions between position and real-world value, and the
 * Hardware2RealWorld and RealWorld2Hardware delegates convert between real value and the command's
 * ushort. Setting Value clamps the position, writes the hardware value to the command and
 * refreshes the display string. UpdateFromHW runs the same path with the Command notification
 * suppressed, and the ValueString setter parses typed text into a position.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using DigitoolInterface;
using TomUtils;


namespace BriteNo.Digitool
{
  public abstract class StandardControlPoint : TomsPropertyChangedBase
  {    
    public bool Enabled
    {
      get
      {
        return _enabled;
      }
      set
      {
        if (_enabled != value)
        {
          _enabled = value;
          OnPropertyChanged("Enabled");
        }
      }
    }
    private bool _enabled;


    /// <summary>
    /// Read only by the Value setter to decide whether to raise the Command notification.
    /// </summary>
    public bool ShouldNotify { get; set; }
    public Func<double, string> StringDelegate { get { return stringDelegate; } }
    protected Func<double, string> stringDelegate;
    protected ValidationRule _validationRule;
    protected string _stringValue;
    protected double _value;
    protected double defaultValue;
    public Func<ushort, double> Hardware2RealWorld;
    public Func<double, ushort> RealWorld2Hardware;

    public string Name { get; set; }
    public IDigitoolCommand Command { get; set; }

    public ValidationRule ValidationRule { get { return _validationRule; } }

    public abstract double RealWorldFromControlVal(double pos);
    public abstract double ControlValFromRealWorld(double realVal);


    public void SetRealWorldValue(double realWorldQuantity)
    {
      Value = ControlValFromRealWorld(realWorldQuantity);
    }


    public virtual string ValueString
    {
      get
      {
        return _stringValue;
      }
      set
      {
        if (_stringValue != value)
        {
          try
          {
            string substr = value;
            // Strips unit suffixes such as "Hz", "dB", "dBu" or "oct" so the number can be parsed; a
            // trailing k or K then scales by 1000, so "2.5kHz" gives 2500.
            substr = substr.TrimEnd(new char[] { 'h', 'H', 'z', 'Z', 'D', 'd', 'B', 'b', 'o', 'c', 't', 'u' });
            
            double expo = 1.0;
            if (substr.EndsWith("k") || substr.EndsWith("K"))
            {
              substr = substr.TrimEnd(new char[] { 'k', 'K' });
              expo = 1000;
            }
            double parsedValue = Double.Parse(substr) * expo;

            parsedValue = ControlValFromRealWorld(parsedValue);

            Value = parsedValue;
          }
          catch (Exception )
          {

            // On any parse or conversion failure the text is rebuilt from the current position;
            // the ValueString event below still fires so the view shows it again.
            _stringValue = stringDelegate(RealWorldFromControlVal(Value));
            
          }
          OnPropertyChanged("ValueString");
        }
      }
    }

    public ushort HardwareFromKnobPos(double value)
    {
      return RealWorld2Hardware(RealWorldFromControlVal(value));
    }

    public double KnobPosFromHardware(ushort val)
    {
      return ControlValFromRealWorld(Hardware2RealWorld(val)); 
    }


    public void UpdateFromCommand(IDigitoolCommand command)
    {
      UpdateFromHW((ushort)command.Value);
    }

    public void UpdateFromHW(ushort HWVal)
    {
      // Clearing the flag makes the Value setter skip the Command notification for values that
      // came from the hardware.
      ShouldNotify = false;
      double val = KnobPosFromHardware(HWVal);
      Value = val;
      ShouldNotify = true;
    }


    public StandardControlPoint(IDigitoolCommand command)
    {

      _enabled = true;

      stringDelegate = delegate(double x) { return x.ToString(); };

      _validationRule = new ExceptionValidationRule();

      // These are defaults a derived constructor may replace: a mid-scale position, a plain
      // ToString display and casting hardware conversions.
      _value = 0.5;
      defaultValue = 0.5;
      ShouldNotify = true;

      Command = command;

      Hardware2RealWorld = x => (double)x;
      RealWorld2Hardware = x => (ushort)x;
    }



    protected virtual double Max() { return 1.0; }

    public double Value
    {
      get { return _value; }

      set
      {
        double val = value;
        // The comparison uses the unclamped input, so an out-of-range value still runs the clamp
        // and conversion, while an exact repeat of the stored position does nothing.
        if (_value != val)
        {
          if (val < 0.0)
          {
            val = 0.0;
          }
          if (val > Max())
          {
            val = Max();
          }
          
          // Converts the clamped position through the derived real-world mapping and
          // RealWorld2Hardware; the command is written only when its value differs.
          ushort v = HardwareFromKnobPos(val);

          if (Command != null)
          {
            if (Command.Value != v)
            {
              Command.Value = v;
            }

            if (ShouldNotify == true)
            {
              OnPropertyChanged("Command");
            }
          }

          _value = val;
          _stringValue = stringDelegate(RealWorldFromControlVal(_value));

          OnPropertyChanged("Value");
          OnPropertyChanged("ValueString");
        }
      }
    }

    public Brush Colour
    {
      get;
      set;
    }

  }


}
