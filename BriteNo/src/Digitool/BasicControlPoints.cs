/*
 * Turns a knob position into a real-world quantity and back in several ways: linear scaling
 * snapped to a step, a logarithmic time scale kept to one significant digit, an index into a list
 * of named hardware values, and a two-state switch. Each class overrides the two conversions that
 * StandardControlPoint calls from its Value setter, its hardware update and its text parsing. Each
 * also sets the hardware and display delegates those paths use. The gate variant of the list
 * control also raises modeChanged when the unit reports off or repeats the current mode.
 */
using System;
using System.Collections.ObjectModel;
using DigitoolInterface;
using System.ComponentModel;


namespace BriteNo.Digitool
{
  public class linear_ControlPoint : StandardControlPoint , IControlPoint
  {
    
    private double max, min, step;

    /// <summary>
    /// Maps the position linearly onto the range, then rounds to the nearest step with
    /// Convert.ToInt32, where ties go to the even integer. With min -10, max 10, step 0.5 and pos
    /// 0.63: 0.63 * 20 - 10 = 2.6, 2.6 / 0.5 = 5.2 rounds to 5, and 5 / 2 = 2.5.
    /// </summary>
    public override double RealWorldFromControlVal(double pos)
    {
      double diff = Math.Abs(max - min);
      double realval = pos * diff + min;
      double mult = 1.0 / step ;
      int i = Convert.ToInt32(realval / step);

      realval = i / mult;


      return realval;
    }

    public override double ControlValFromRealWorld(double realVal)
    {
      // A real value above max is cast to short before scaling, and nothing is clamped here. A
      // result above 1 is clamped later by the Value setter.
      double realValToUse = (realVal > max) ? (double)(short)realVal : realVal;

      double diff = Math.Abs(max - min);
      double val = (realValToUse - min) / diff;     
      return val;
    }


    public linear_ControlPoint(IDigitoolCommand command,PropertyChangedEventHandler handler, double max, double min, double step, double defaultReal,
      Func<ushort, double> hard2real = null,
      Func<double, ushort> real2hard = null,
      Func<double, string> strDel = null) : base(command)
    {
      // The range and step must be stored before the conversions below run, since both read them.
      this.max = max;
      this.min = min;
      this.step = step;


      // Without a display delegate the real value is cast to short and given a dBu suffix, so 2.5
      // shows as "2dBu".
      stringDelegate = (strDel == null) ?
        delegate(double x) { return (short)x + "dBu"; }
        :
        strDel;

      Hardware2RealWorld = (hard2real == null) ? 
        x => (double)x
        : 
        hard2real;
      
      RealWorld2Hardware = (real2hard == null) ? 
        x => (ushort)x
        :
        real2hard;


      // Writing _value directly skips the Value setter, so construction sends nothing to the
      // command and raises no events; the handler is attached only afterwards.
      _value = ControlValFromRealWorld(defaultReal);
      _stringValue = stringDelegate(RealWorldFromControlVal(_value));
      this.PropertyChanged += handler;
    }
  }


  /// <summary>
  /// Pairs a display name with the hardware value sent for it; ToString gives the name, so a list
  /// of these can be shown directly.
  /// </summary>
  public class enum_element
  {
    public string name;
    public ushort command_value;
    public override string ToString()
    {
      return name;
    }
  }


  public class enum_controlPoint : StandardControlPoint , IControlPoint
  {
    ObservableCollection<enum_element> _enum_elements;
    public ObservableCollection<enum_element> enum_elements
    {
      get
      {
        return _enum_elements;
      }
    }

    /// <summary>
    /// The position is cast to an index into the list. An index outside the list is logged to the
    /// console and falls back to the first entry's hardware value.
    /// </summary>
    public override double RealWorldFromControlVal(double pos)
    {
      try
      {
        enum_element el = enum_elements[(int)pos];
        return el.command_value;
      }
      catch
      {
        Console.Out.WriteLine("Bad enum value recived from unit");
        return enum_elements[0].command_value;
      }
    }

    /// <summary>
    /// Finds the first entry whose command_value equals the value cast to ushort. An unknown value
    /// is logged and yields the last index.
    /// </summary>
    public override double ControlValFromRealWorld(double realVal)
    {
      for (int i = 0; i < enum_elements.Count; i++)
      {
        if (enum_elements[i].command_value == (ushort)realVal)
        {
          return i;
        }
      }
      Console.Out.WriteLine("Bad enum value recived from unit");
      return Max();
    }

    /// <summary>
    /// An empty list gives 0 rather than -1, so the Value setter still clamps into a non-negative
    /// range.
    /// </summary>
    protected override double Max() { return (enum_elements.Count < 1) ? 0 : enum_elements.Count - 1; }

    /// <summary>
    /// Returns the name at the current index. The setter ignores its input, so typed text cannot
    /// change this control.
    /// </summary>
    public override string ValueString
    {
      get
      {
        return enum_elements[(int)Value].name;
      }
      set
      {
      }
    }

    public enum_controlPoint(IDigitoolCommand command, PropertyChangedEventHandler handler, ObservableCollection<enum_element> enum_elements, int defaultVal) :base(command)
    {
      // Sets the position and default to the index directly, without the setter, so nothing is
      // sent to the command here.
      _value = defaultValue = defaultVal;
      Command = command;
      _enum_elements = enum_elements;
      this.PropertyChanged += handler;
      Hardware2RealWorld = x => (double)x;
      RealWorld2Hardware = x => (ushort)x;
    }
  }


  public class gate_enumControl : enum_controlPoint
  {
    public gate_enumControl(IDigitoolCommand command, PropertyChangedEventHandler handler, ObservableCollection<enum_element> enum_elements, int defaultVal) : base(command, handler, enum_elements, defaultVal)
    {

    }



    public event Action<double> modeChanged;

    /// <summary>
    /// A reported 0 raises modeChanged with 0 and keeps the current index. A known value raises
    /// modeChanged only when its index equals the current Value, then returns that index; a value
    /// that moves to a different index raises nothing here.
    /// </summary>
    public override double ControlValFromRealWorld(double realVal)
    {
      if (realVal == 0)
      {
        //gate is turning off
        if (modeChanged != null)
        {
          modeChanged(realVal);
        }

        return Value;
      }

      for (int i = 0; i < enum_elements.Count; i++)
      {
        if (enum_elements[i].command_value == (ushort)realVal)
        {
          if (i == Value)
          {
            if (modeChanged != null)
            {
              modeChanged(realVal);
            }
          }

          return i;
        }
      }
      Console.Out.WriteLine("Bad enum value recived from unit");
      return Max();
    }

  }



  public class time_ControlPoint : StandardControlPoint, IControlPoint
  {

    int time;
    float max, min;

    /// <summary>
    /// Interpolates in log10 between min and max, then truncates to one significant digit and keeps
    /// it in the time field for display. With min 1, max 1000 and pos 0.85: the log value is 2.55,
    /// 10^2.55 rounds to 355, the magnitude is 100, so the result is 300.
    /// </summary>
    public override double RealWorldFromControlVal(double pos)
    {
      double diff = Math.Log10(max) - Math.Log10(min);
      double logTime = Math.Log10(min) + pos * diff;

      time = Convert.ToInt32(Math.Pow(10, logTime));
      int tmp = (int)Math.Log10(time);
      int mult = (int)(Math.Pow(10, tmp));
      time /= mult;
      time *= mult;
      return time;
    }

    /// <summary>
    /// Inverts the log mapping without the digit truncation; min and realVal must be positive for
    /// the logarithms to be finite.
    /// </summary>
    public override double ControlValFromRealWorld(double realVal)
    {

      double diff = Math.Log10(max) - Math.Log10(min);
      double lTime = Math.Log10(realVal);
      
      double val = (lTime - Math.Log10(min)) / diff;
      return val;

    }

    /// <summary>
    /// Ignores its argument and prints the time field, so it gives the right text only directly
    /// after RealWorldFromControlVal, which is the order the base class uses.
    /// </summary>
    private string del(double val) { return time.ToString() + "ms"; }

    public time_ControlPoint(DigitoolIndexedNumericCommand command, PropertyChangedEventHandler handler, float max, float min, float defaultVal) : base(command)
    {
      stringDelegate = new Func<double, string>(del);
      this.max = max;
      this.min = min;

      _value = ControlValFromRealWorld(defaultVal);
      _stringValue = stringDelegate(RealWorldFromControlVal(_value));
      this.PropertyChanged += handler;
    }

  }


  public class boolean_ControlPoint : StandardControlPoint, IControlPoint
  {
    /// <summary>
    /// Re-raises every Value change as ValueBool so bindings to the boolean view refresh too.
    /// </summary>
    void ValueHandler(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName.Equals("Value"))
        OnPropertyChanged("ValueBool");
    }
    public bool ValueBool { 
      get
      {
        if (Value != 0)
          return true;
        else
          return false;
      }
    }

    Func<ushort> trueVal, falseVal;

    /// <summary>
    /// Position and real value are the same 0 or 1; the base Max of 1 clamps Value into that range.
    /// </summary>
    public override double RealWorldFromControlVal(double pos) { return pos; }
    public override double ControlValFromRealWorld(double realVal) { return realVal; }

    public boolean_ControlPoint(IDigitoolCommand cmd, PropertyChangedEventHandler handler, Func<ushort> trueval, Func<ushort> falseval, double defaultValue, Func<double, string> strDel = null) : base(cmd)
    {
      if(strDel != null)
        stringDelegate = strDel;

      trueVal = trueval; falseVal = falseval;
      // The true and false delegates are called on every conversion rather than read once, so the
      // hardware values they return can change after construction. Any hardware value other than
      // the true one reads as 0, and any nonzero real value writes the true one.
      Hardware2RealWorld = (hardwareVal) => {return (hardwareVal == trueval()) ? (double)1 : (double)0;};
      
      RealWorld2Hardware = (realVal) => { return (realVal == 0) ? falseval() : trueval(); };
      
      // Goes through the Value setter, so the default is converted and written to the command, but
      // before the handlers are attached, so they see no event for it.
      Value = defaultValue;
      this.PropertyChanged += handler;
      this.PropertyChanged += new PropertyChangedEventHandler(ValueHandler);
    }

    /// <summary>
    /// Fixed hardware values for on and off; order is the start value.
    /// </summary>
    public boolean_ControlPoint(IDigitoolCommand cmd, PropertyChangedEventHandler handler, ushort trueval = 1, ushort falseval = 0, double order = 0, Func<double, string> dispDel = null)
      : this(cmd, handler, () => trueval, () => falseval, order, dispDel)
    {
    }
  }
}
