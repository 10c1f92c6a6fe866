/*
 * Control point that maps positions through a LookupTable built from caller data and rounds the
 * result to the nearest step; the display and hardware conversions all come from the caller.
 */
using System;
using DigitoolInterface;
using System.ComponentModel;

namespace BriteNo.Digitool
{
  public class lut_ControlPoint : StandardControlPoint , IControlPoint
  {
    double realValue;
    LookupTable table;
    double _step;
    
    /// <summary>
    /// Rounds the table's value to the nearest step: with step 0.5, a table value of 2.8 gives 5.6,
    /// which rounds to 6, so 3.0.
    /// </summary>
    public override double RealWorldFromControlVal(double pos)
    {
      realValue = table.RealFromKnobRange(pos);

      double mult = 1.0 / _step;
      double vat = realValue / _step;
      int i = Convert.ToInt32(vat);

      realValue = i / mult;

      return realValue;
    }

    public override double ControlValFromRealWorld(double realVal)
    {
      return table.KnobRangeFromReal(realVal);
    }



    public lut_ControlPoint(IDigitoolCommand cmd, PropertyChangedEventHandler handler, double[] tableData, double defaultRealValue,double step,
      
      Func<double, string> stringDelegate,
      Func<double, ushort> realToHw,
      Func<ushort, double> hwToReal) : base(cmd)
    {
      // The parameter has the same name as the field, so this. is needed to store it.
      this.stringDelegate = stringDelegate;

      table = new LookupTable(tableData);

      realValue = defaultRealValue;

      _step = step;

      Hardware2RealWorld =  hwToReal;
      RealWorld2Hardware =  realToHw;

      // Set directly, so construction sends nothing to the command and raises no events.
      _value = table.KnobRangeFromReal(defaultRealValue);

      _stringValue = stringDelegate(RealWorldFromControlVal(_value));

      this.PropertyChanged += handler;
    }
  }
}
