/*
 * Describes each side of a crossover as a filter read live from control points, and provides the
 * processing unit that owns those points. CrossoverUnit creates the two frequency points in
 * MakeContinuousControls and the two type selectors lazily on first access. It then wraps them in
 * one low-pass and one high-pass CrossoverShoulder, both sharing the unit's Bypass point. The
 * shoulders read type, frequency and bypass from the points on every property access, and route
 * the points' change events to PropertyChangedStealer.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

using TomUtils;
using DigitoolInterface;

namespace BriteNo.Digitool
{
    public abstract class CrossoverShoulder : TomsPropertyChangedBase, IFilterDevice
    {
        enum_controlPoint _typePoint;
        Hz_ControlPoint _freqPoint;
        boolean_ControlPoint _bypass;

        FilterTypes _firstType;

        /// <summary>
        /// All three points are subscribed, so a change in any of them is passed on through this
        /// object's own change handling.
        /// </summary>
        public CrossoverShoulder(enum_controlPoint type, Hz_ControlPoint freq, FilterTypes firstType, boolean_ControlPoint bypass)
        {
            _typePoint = type;
            _freqPoint = freq;
            _firstType = firstType;
            _typePoint.PropertyChanged += PropertyChangedStealer;
            _freqPoint.PropertyChanged += PropertyChangedStealer;
            _bypass = bypass;
            _bypass.PropertyChanged += PropertyChangedStealer;
        }

        public FilterTypes Type
        { 
            get 
            {
                // Adds the selected element's command value to the base type. With firstType
                // bt_lpf6 and element LR-12 (command value 4) the result is bt_lpf6 + 4, so the
                // FilterTypes order has to follow the element list.
                return (_firstType + _typePoint.enum_elements[(int)_typePoint.Value].command_value);
            } 
        }
        
        public double Freq
        {
            // Converts the stored control value into a frequency each time it is read.
            get { return _freqPoint.RealWorldFromControlVal( _freqPoint.Value); }
        }

        /// <summary>
        /// Crossover sides report no gain and a fixed Q of 1.
        /// </summary>
        public double Gain { get { return 0; } }
        public double Q {get {return 1;}}

        public bool Bypassed
        {
            get { return _bypass.ValueBool; }
        }

        /// <summary>
        /// Lets each side decide when it is left out of drawing.
        /// </summary>
        public abstract bool IgnoreInDraw();
    }

    public class HPFCrossoverShoulder : CrossoverShoulder
    {
        public override bool IgnoreInDraw()
        {
            // A high-pass side is hidden only when it is bypassed.
            return Bypassed;
        }

        public HPFCrossoverShoulder(enum_controlPoint type, Hz_ControlPoint freq, FilterTypes firstType, boolean_ControlPoint bypass) : base(type, freq, firstType, bypass) {}
    }

    public class LPFCrossoverShoulder : CrossoverShoulder
    {
        public override bool IgnoreInDraw()
        {
            // A low-pass side is also hidden when the converted frequency is exactly 20000, an
            // exact floating-point comparison.
            return Bypassed || Freq == 20000;
        }

        public LPFCrossoverShoulder(enum_controlPoint type, Hz_ControlPoint freq, FilterTypes firstType, boolean_ControlPoint bypass) : base(type, freq, firstType, bypass) {}
    }

    public class CrossoverUnit : ProcessingUnit
    {
        enum_controlPoint _hPF_Type;
        enum_controlPoint _lPF_Type;

        /// <summary>
        /// These must already be assigned by MakeContinuousControls when the constructor runs;
        /// otherwise the shoulder constructor receives null and throws when it subscribes.
        /// </summary>
        Hz_ControlPoint _loPassShoulder;
        Hz_ControlPoint _hiPassShoulder;

        public CrossoverUnit(int channel, int func, System.ComponentModel.PropertyChangedEventHandler handler)
            : base(channel, func, handler, true)
        {
            Colour = new SolidColorBrush(Color.FromArgb(255, 132, 28, 19));
            Name = "CrossoverUnit";

            // Both shoulders share the single Bypass point, so bypassing the unit hides both sides
            // in drawing.
            LoPassShoulder = new LPFCrossoverShoulder(LPF_Type, _loPassShoulder, FilterTypes.bt_lpf6, Bypass);
            HiPassShoulder = new HPFCrossoverShoulder(HPF_Type, _hiPassShoulder, FilterTypes.bt_hpf6, Bypass);
        }

        public CrossoverShoulder LoPassShoulder { get; private set; }
        public CrossoverShoulder HiPassShoulder { get; private set; }

        /// <summary>
        /// Default unit for channel 1, function 0 with no change handler.
        /// </summary>
        public CrossoverUnit() : this(1, 0, null) { }

        public enum_controlPoint HPF_Type
        {
            get
            {
                // Created on first read with command 16 and the same nine shapes as LPF_Type.
                if (_hPF_Type == null)
                {
                    _hPF_Type = new enum_controlPoint(MakeCommand(16),
                        controlChangeHander,
                        new ObservableCollection<enum_element>(){
                            new enum_element(){command_value = 0, name = "Bt-6"},
                            new enum_element(){command_value = 1, name = "Bt-12"},
                            new enum_element(){command_value = 2, name = "Bt-18"},
                            new enum_element(){command_value = 3, name = "Bt-24"},

                            new enum_element(){command_value = 4, name = "LR-12"},
                            new enum_element(){command_value = 5, name = "LR-24"},
                                
                            new enum_element(){command_value = 6, name = "Bs-12"},
                            new enum_element(){command_value = 7, name = "Bs-18"},
                            new enum_element(){command_value = 8, name = "Bs-24"},
                        },
                        0);
                }
                return _hPF_Type;
            }
        }

        public enum_controlPoint LPF_Type
        {
            get
            {
                if (_lPF_Type == null)
                {
                    _lPF_Type = new enum_controlPoint(MakeCommand(17),
                        controlChangeHander,
                        new ObservableCollection<enum_element>(){
                            new enum_element(){command_value = 0, name = "Bt-6"},
                            new enum_element(){command_value = 1, name = "Bt-12"},
                            new enum_element(){command_value = 2, name = "Bt-18"},
                            new enum_element(){command_value = 3, name = "Bt-24"},

                            new enum_element(){command_value = 4, name = "LR-12"},
                            new enum_element(){command_value = 5, name = "LR-24"},
                                
                            new enum_element(){command_value = 6, name = "Bs-12"},
                            new enum_element(){command_value = 7, name = "Bs-18"},
                            new enum_element(){command_value = 8, name = "Bs-24"},
                        },
                        0);
                    // Unlike HPF_Type, the low-pass selector also has Value set to 0 after
                    // creation, which selects the first element, Bt-6.
                    this._lPF_Type.Value = 0;
                }
                return _lPF_Type;
            }
        }


        #region ProcessingUnit
        protected override ObservableCollection<IControlPoint> MakeContinuousControls()
        {
            var list = new ObservableCollection<IControlPoint>();
            // Each field is assigned inside the Add call, so the shoulders built in the
            // constructor wrap these same objects; the HPF point comes first in the list.
            list.Add(_hiPassShoulder = new Hz_ControlPoint(MakeCommand(18),
                controlChangeHander, 20000, 10, 0) { Name = "HPF Freq", Colour = new SolidColorBrush(Color.FromArgb(255,0,150,225)) });
            list.Add(_loPassShoulder = new Hz_ControlPoint(MakeCommand(19),
                controlChangeHander, 20000, 10, 1) { Name = "LPF Freq", Colour = new SolidColorBrush(Color.FromArgb(255,0,150,225)) });

            return list;
        }

        protected override ObservableCollection<IControlPoint> CompileControlList()
        {
            // Reading the properties here creates the type selectors if nothing has done so yet.
            return new ObservableCollection<IControlPoint>(new IControlPoint[]
            {
                HPF_Type,
                LPF_Type,
            });
        }
        #endregion
    }
}
