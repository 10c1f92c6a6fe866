/*
 * Models a delay as one number split across two control points: the whole part drives the coarse
 * control and the fractional part, scaled by factor, drives the fine control. Setting Value or
 * ValueString snaps the request to what the two controls can hold, writes both parts out and
 * raises change notifications. Changes coming from either control flow back through
 * FineCoarseUpdated, which rebuilds the stored value while keeping the other part. The fine and
 * coarse fields are only assigned in MakeContinuousControls, so Value cannot be set before that
 * has run.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

using DigitoolInterface;

namespace BriteNo.Digitool
{
    public class DelayUnit : ProcessingUnit
    {
        /// <summary>
        /// Default unit for channel 1, function 0 with no change handler; colour and name are set
        /// after the chained constructor has run.
        /// </summary>
        public DelayUnit() : this(1, 0, null)
        {
            Colour = new SolidColorBrush(Color.FromArgb(255, 70, 14, 10));
            Name = "Delay";
        }
        
        #region Location and Utility
        
        public DelayUnit(int channel, int func, PropertyChangedEventHandler handler) : base(channel, func, handler, true)
        { }

        /// <summary>
        /// Shows fewer decimals as the delay grows, e.g. 0.5 gives 0.500ms, 45.678 gives 45.68ms
        /// and 1234.4 gives 1234ms.
        /// </summary>
        static string strDel(double x)
        {
                if (x < 1)
                    return string.Format("{0:0.000}", x) + "ms";

                if (x < 10)
                    return string.Format("{0:0.000}", x) + "ms";

                if (x < 100)
                    return string.Format("{0:0.00}", x) + "ms";

                if (x < 1000)
                    return string.Format("{0:0.0}", x) + "ms";

                return string.Format("{0:0}", x) + "ms";
        }

        #endregion

        /// <summary>
        /// Starts as 0.000ms, matching the zero default of _value.
        /// </summary>
        public string _valueString = strDel(0);
        public string ValueString
        {
            get { return _valueString; }
            set
            {
                // Text that fails to parse is dropped silently; _valueString itself only changes
                // through the Value setter.
                if (value != _valueString)
                    try{
                    Value = double.Parse(value);
                    }catch{ }
            }
        }

        /// <summary>
        /// Width of one fine step in thousandths of a coarse unit, about 20.79.
        /// </summary>
        internal double factor = 1996d / 96d;
        double _value = 0;
        public double Value
        {
            get { return _value; }
            set
            {
                if (value == _value)
                    return;
            
                // For 3.5 the coarse part is 3 and fineVal is 500; 500 / factor is about 24.05,
                // which rounds to fine step 24, so actValue = 3 + 24 * factor / 1000 = 3.499.
                double newCV = Math.Floor(value);

                double fineVal = (value - newCV) * 1000;

                //need to set the integer and fine parts of the controller

                double newFine = System.Convert.ToInt16(fineVal/factor);

                double actValue = newCV + newFine * factor / 1000d;
                
                // The controls are written before the second equality check, so they are updated
                // even when the snapped value equals the stored one.
                coarse.Value = newCV;
                fine.Value = newFine;

                // Skips notifications when snapping lands on the value already held, e.g. setting
                // 3.5 while 3.499 is stored.
                if (actValue == _value)
                    return;

                _value = actValue;
                _valueString = strDel(actValue);

                OnPropertyChanged("Value");
                OnPropertyChanged("ValueString");
            }
        }
       
        void FineCoarseUpdated(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;

            // Each branch compares the control's command value with the matching part of _value
            // and returns if they agree, so a control repeating the current value causes no update
            // or notification.
            if(sender == coarse)
            {
                //cahange of the CV value part of the Delay Value
                //work out the fine portion to leave it alone
                ushort iValue = (ushort)Math.Floor(Value);
                if (iValue == coarse.Command.Value)
                    return;

                // _value is written directly rather than through Value, so nothing is written back
                // to the controls.
                _value = coarse.Command.Value + (_value - Math.Floor(_value));
            }
            else if (sender == fine)
            {
                //cahange of the fine value part of the Delay Value
                double fineVal = (_value - Math.Floor(_value)) * 1000 / factor;
                
                ushort iValue = System.Convert.ToUInt16(fineVal); ;
                if (iValue == fine.Command.Value)
                    return;

                // The fine command value is turned back into a fraction of a coarse unit, e.g.
                // step 24 gives 0.499.
                double act = (fine.Command.Value * factor) / 1000d;
                _value = Math.Floor(_value) + act;                
            }
            
            _valueString = strDel(_value);
            OnPropertyChanged("Value");
            OnPropertyChanged("ValueString");
        }

        #region ProcessingUnit
        basic_ControlPoint fine;
        basic_ControlPoint coarse;
        /// <summary>
        /// Builds both controls and subscribes to each, so their changes feed FineCoarseUpdated;
        /// the returned list puts fine before coarse.
        /// </summary>
        protected override ObservableCollection<IControlPoint> MakeContinuousControls()
        {
            fine = new basic_ControlPoint(MakeCommand(9),
                controlChangeHander, 48, 0, 1, 0);

            coarse = new basic_ControlPoint(MakeCommand(8),
                controlChangeHander, 2500, 0, 1, 0);


            fine.PropertyChanged += new PropertyChangedEventHandler(FineCoarseUpdated);
            coarse.PropertyChanged += new PropertyChangedEventHandler(FineCoarseUpdated);
            
            return new ObservableCollection< IControlPoint>(new IControlPoint[]
            {
                fine,
                coarse,
            });
        }

        /// <summary>
        /// This unit adds no controls beyond the continuous pair.
        /// </summary>
        protected override ObservableCollection<IControlPoint> CompileControlList()
        {
            return new ObservableCollection<IControlPoint>();
        }
        #endregion
    }
}
