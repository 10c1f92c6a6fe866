/*
 * Control point whose knob position is the real value itself, clamped by the Value setter to
 * between 0 and max, with hardware conversions and a display formatter that callers can replace.
 */
using System;
using DigitoolInterface;
using System.ComponentModel;
using System.Windows.Controls;

namespace BriteNo.Digitool
{
  public class basic_ControlPoint : StandardControlPoint, IControlPoint
  {
    private double max;
    private double min;
    private double step;

    
    public override double RealWorldFromControlVal(double pos){return pos;}
    public override double ControlValFromRealWorld(double realVal){return realVal;}
    protected override double Max() { return max; }

    public basic_ControlPoint(IDigitoolCommand command, PropertyChangedEventHandler handler,
      double max, double min, double step, double defaultReal,
      Func<ushort, double> hard2real = null,
      Func<double, ushort> real2hard = null,
      Func<double, string> strDel = null): base(command)
    {
      this.max = max;
      this.min = min;
      this.step = step;


      // The default display casts to short and adds dBu, so 3.7 shows as "3dBu".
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

      // Set directly, skipping the setter, so construction writes nothing to the command and
      // raises no events.
      _value = ControlValFromRealWorld(defaultReal);
      _stringValue = stringDelegate(RealWorldFromControlVal(_value));
      this.PropertyChanged += handler;
    }
  }
}
