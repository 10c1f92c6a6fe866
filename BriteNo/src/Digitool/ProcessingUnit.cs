using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using TomUtils;
using DigitoolInterface;

namespace BriteNo.Digitool
{
    /// <summary>
    /// A processing unit in ProTools terms are the things where there's loads of knobs. These correspond
    /// with processors on the card that handle things like compression, dynamics,  eq,  etc.
    /// </summary>
    public abstract class ProcessingUnit : TomsPropertyChangedBase
    {
        /// <summary>
        /// Defines the settings for the processing unit. It is expected that there are things that derive from this that provide collections of controls for the processor.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="func"></param>
        /// <param name="handler"> will be called to handle control points being changed by the user.</param>
        /// <param name="byPassbyDefault">if true the bypass starts with the value 1, otherwise with 0</param>
        public ProcessingUnit(int channel, int func, PropertyChangedEventHandler handler, bool byPassbyDefault = false)
        {
            // The hardware channel is numbered one higher than the channel passed in, so 0 becomes
            // 1.
            this.channel = (ushort)(channel + 1);
            this.func = (ushort)func;
            this.controlChangeHander = handler;
            // initialise the continuous controls. These are the knobs,.
            _continuousControls = MakeContinuousControls();
            // initialise the general set of controls. This collection defines the layout and ordering of the controls: first any extras from CompileControlList, then bypass, then continuous controls.
            _controls = CompileControlList();
            // initialise the bypass control. It is added to the control list after CompileControlList is called.
            _bypass = new boolean_ControlPoint(
                            new DigitoolIndexedNumericCommand()
                                    {
                                        channel = this.channel,
                                        func = this.func,
                                        subfunc = 0x0B
                                    },
                            controlChangeHander,
                            0, 1,
                            byPassbyDefault ? 1 : 0,
                            x => x.ToString());
            // Adding here fixes the order: extras from CompileControlList, then bypass, then
            // continuous controls. The lazy getter repeats that order when _controls is null.
            _controls.Add(_bypass);
            foreach (IControlPoint c in ContinuousControls)
                _controls.Add(c);
        }


        /// <summary>
        /// Function called when a control point needs to be edited. Should call the controls OnChangeFromModel to update its value.
        /// These derived processors pass that change back onto this function to permit processors to catch the notifications of change.
        /// In ths way the processing unit isn't self contained, rather permits the controls to be contained in the processor wrappers
        /// without being too tightly coupled.
        /// </summary>
        public PropertyChangedEventHandler controlChangeHander;

        /// <summary>
        /// make the control channel parameter.
        /// </summary>
        /// <param name="sf"></param>
        /// <returns></returns>
        protected DigitoolIndexedNumericCommand MakeCommand(ushort sf)
        {
            // Each command carries this unit's channel and func, with only the sub-function
            // varying per control.
            return new DigitoolIndexedNumericCommand()
                    {
                        channel = channel,
                        func = func,
                        subfunc = sf
                    };
        }

        // the hardware channel setting
        protected ushort channel;
        protected ushort func;


        private ObservableCollection<IControlPoint> _controls;
        /// <summary>
        /// These are the view models of the processor paramaters
        /// </summary>
        public ObservableCollection<IControlPoint> Controls
        {
            get
            {
                if (_controls == null)
                {
                    _controls = CompileControlList();
                    _controls.Add(Bypass);
                    foreach (IControlPoint c in ContinuousControls)
                        _controls.Add(c);
                }
                return _controls;
            }
        }
        /// <summary>
        /// Derived processor classes override this to return the set of controls for the processor.
        /// This should not include the bypass or the derived processors need to handle a bypass appropriately themselves.
        /// </summary>
        /// <returns></returns>
        protected abstract ObservableCollection<IControlPoint> CompileControlList();

        private ObservableCollection<IControlPoint> _continuousControls;
        /// <summary>
        /// Exposes the collection of continuous controls
        /// </summary>
        public ObservableCollection<IControlPoint> ContinuousControls
        {
            get
            {
                if (_continuousControls == null)
                {
                    _continuousControls = MakeContinuousControls();
                }
                return _continuousControls;
            }
        }

        /// <summary>
        /// Derived filter classes override this to return the set of controls for the filter.
        /// This should not include the bypass or the derived filters need to handle a bypass appropriately themselves.
        /// </summary>
        protected abstract ObservableCollection<IControlPoint> MakeContinuousControls();
        /// <summary>
        /// The name and colour that identify this unit.
        /// </summary>
        public string Name { get; set; }
        public Brush Colour { get; set; }

        protected boolean_ControlPoint _bypass;

        /// <summary>
        /// Exposes the dedicated bypass control point for this processing unit.
        /// </summary>
        public boolean_ControlPoint Bypass
        {
            get
            {
                // Used only when no bypass exists yet; this fallback always starts at 0 and
                // ignores byPassbyDefault.
                if (_bypass == null)
                    _bypass = new boolean_ControlPoint(
                            new DigitoolIndexedNumericCommand()
                                    {
                                        channel = channel,
                                        func = func,
                                        subfunc = 0x0B
                                    },
                            controlChangeHander,
                            0, 1,
                            0, //  off by default
                            x => x.ToString());
                return _bypass;
            }
        }


    }
}
