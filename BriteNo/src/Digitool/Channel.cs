/*
 * Models one channel of a Digitool device as a WPF view model. It builds the control points that
 * address that channel on the device, sorts them into input and output sets, and wraps the
 * processing chains in popups. Every control point reports changes through controlChangeHander,
 * which re-raises them as ControlPointCommandValueChanged. Channels form a doubly linked chain
 * through PreviousChannel and NextChannel. Linking a channel to its neighbour subscribes each
 * channel's copy handler to the other's event, so a value change on one channel is copied to the
 * matching control point on the other. CycleLinkModeCommand steps the output link between off,
 * linked and crossover, within the limits checked by CrossoverGroupingValid and LinkGroupingValid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DigitoolInterface;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using TomUtils;

namespace BriteNo.Digitool
{
    /// <summary>
    /// Holds the per-channel state and is also one node of the channel chain. Most collections and
    /// control points are created lazily, and each one created is also appended to ControlPoints.
    /// The order in which the constructor first reads these members therefore decides the order of
    /// ControlPoints.
    /// </summary>
    public class Channel : TomsPropertyChangedBase
    {
        /// <summary>
        /// Copy/paste helpers for the input side and the output side; both are built with a
        /// reference back to this channel.
        /// </summary>
        CopyPasteClass _inCopy;
        public CopyPasteClass InCopy { get { return _inCopy; } }
        CopyPasteClass _outCopy;
        public CopyPasteClass OutCopy { get { return _outCopy; } }
        /// <summary>
        /// Assigned near the end of the main constructor. GroupedToNextChannel reads
        /// NextChannel.InputProcessingPopup, so the neighbour must be fully constructed before
        /// grouping is switched on.
        /// </summary>
        public AudioProcessingIOPopup InputProcessingPopup { get; set; }
        public AudioProcessingIOPopup OutputProcessingPopup { get; set; }
        public CrossoverGroup CrossoverGroup;

        /// <summary>
        /// Raised once for each property change of any control point built with
        /// controlChangeHander. The grouping setters attach the neighbour's ChannelInGroupChanged
        /// handlers here, so this event is the only path by which linked channels see each other's
        /// edits.
        /// </summary>
        public event PropertyChangedEventHandler ControlPointCommandValueChanged;
        /// <summary>
        /// Passed as the change callback to every control point and processing unit, so sender is
        /// the control point that changed and e carries its property name.
        /// </summary>
        void controlChangeHander(object sender, PropertyChangedEventArgs e)
        {
            ControlPointCommandValueChanged(sender, e);
        }

        List<IControlPoint> _controlPoints;
        /// <summary>
        /// Aggregate of every control point this channel creates, whether in the constructor, in a
        /// lazy getter or in a processing unit. It is created on first read, so the lazy getters
        /// can append to it at any time.
        /// </summary>
        public List<IControlPoint> ControlPoints
        {
            get
            {
                if (_controlPoints == null)
                { _controlPoints = new List<IControlPoint>(); }
                return _controlPoints;
            }
        }

        /// <summary>
        /// Copies an input-side value from a grouped neighbour. Changes other than "Value" are
        /// ignored.
        /// </summary>
        void ChannelInGroupChangedIn(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;
            // The sender is always one of the neighbour's control points, because the handler is
            // only attached to the neighbour's ControlPointCommandValueChanged.
            var cp = sender as IControlPoint;
            foreach (var mycp in ControlPointsInput)
            {
                // A match needs the same command apart from value and channel number, and also the
                // same runtime control-point type. Only the first match is updated because of the
                // break. For example, a change to channel 2's InputPolarity reaches channel 3's
                // InputPolarity even though the channel fields are 2 and 3.
                if (mycp.Command != null && mycp.Command.MatchesIgnoreValueAndChannel(cp.Command) && mycp.GetType() == cp.GetType())
                {
                    mycp.Value = cp.Value;
                    break;
                }
            }
        }

        /// <summary>
        /// The output-side counterpart of ChannelInGroupChangedIn. It searches ControlPointsOutput
        /// instead of ControlPointsInput.
        /// </summary>
        void ChannelInGroupChangedOut(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;
            var cp = sender as IControlPoint;
            foreach (var mycp in ControlPointsOutput)
            {
                // There is no type comparison and no break here, so every output control point
                // whose command matches, ignoring value and channel, receives the value.
                if (mycp.Command != null && mycp.Command.MatchesIgnoreValueAndChannel(cp.Command))
                {
                    mycp.Value = cp.Value;
                }
            }
        }

        bool _groupedToNextChannel;
        public Channel PreviousChannel { get; set; }
        public Channel NextChannel { get; set; }
        /// <summary>
        /// Input grouping with NextChannel. The setter wires the two channels' events to each
        /// other's input copy handler, in both directions.
        /// </summary>
        public bool GroupedToNextChannel
        {
            get { return _groupedToNextChannel; }
            set
            {
                // Returning early on an unchanged value keeps the += and -= below balanced.
                // Without it, setting true twice would subscribe the handlers twice and each
                // change would be copied twice.
                if (_groupedToNextChannel == value)
                    return;
                _groupedToNextChannel = value;
                if (_groupedToNextChannel)
                {
                    // NextChannel and its InputProcessingPopup must be non-null when grouping is
                    // turned on. The next channel's input panel is hidden while grouped; turning
                    // grouping off does not touch DisplayPanel.
                    NextChannel.InputProcessingPopup.DisplayPanel = false;
                    // Edits on this channel now reach the next channel's input copy, and edits on
                    // the next channel reach this channel's.
                    ControlPointCommandValueChanged += NextChannel.ChannelInGroupChangedIn;
                    NextChannel.ControlPointCommandValueChanged += ChannelInGroupChangedIn;
                }
                else
                {
                    ControlPointCommandValueChanged -= NextChannel.ChannelInGroupChangedIn;
                    NextChannel.ControlPointCommandValueChanged -= ChannelInGroupChangedIn;
                }
                OnPropertyChanged("GroupedToNextChannel");
            }
        }
        bool _crossoverToNextChannel;
        /// <summary>
        /// A plain field with no change notification. It is written only by the previous channel's
        /// CrossoverToNextChannel setter, so it mirrors that flag on the neighbour.
        /// </summary>
        public bool CrossoverToPreviousChannel;
        bool _groupedToNextChannelOut;

        /// <summary>
        /// Counts the channels a new crossover from this channel to NextChannel would join. It
        /// starts at 2 for this channel and the next one. It then walks back while each channel
        /// crosses over to its previous one, and forward from NextChannel while each channel
        /// crosses over to its next one. Example: with crossovers 1→2 and 2→3 in place, this
        /// channel is 3, and 4→5 also exists. The backward walk adds 2, the forward walk adds 1,
        /// and the total of 5 is over the limit, so the result is false.
        /// </summary>
        private bool CrossoverGroupingValid()
        {
            int grouped = 2;
            var checkChan = this;
            while (checkChan.CrossoverToPreviousChannel == true)
            {
                checkChan = checkChan.PreviousChannel;
                grouped++;
            }

            // The forward walk starts at NextChannel because that channel is already counted in
            // the initial 2. NextChannel must be non-null here.
            checkChan = NextChannel;
            while (checkChan.CrossoverToNextChannel == true)
            {
                checkChan = checkChan.NextChannel;
                grouped++;
            }
            // A crossover group may span at most four channels.
            if (grouped > 4)
                return false;
            return true;
        }

        /// <summary>
        /// An output link to the next channel is refused while this channel is the target of a
        /// crossover from PreviousChannel, or while NextChannel takes part in any crossover.
        /// </summary>
        private bool LinkGroupingValid()
        {
            if (PreviousChannel != null && PreviousChannel.CrossoverToNextChannel == true)
                return false;
            if (NextChannel != null && NextChannel.InCrossover == true)
                return false;
            return true;
        }

        /// <summary>
        /// Clears both output link modes. CrossoverToNextChannel and GroupedToNextChannelOut are
        /// mutually exclusive in every Set* helper.
        /// </summary>
        private void SetLinkOff()
        {
            CrossoverToNextChannel = false;
            GroupedToNextChannelOut = false;
        }

        /// <summary>
        /// Enables the output value link. The crossover flag is then cleared, which also resets
        /// NextChannel.CrossoverToPreviousChannel through that setter.
        /// </summary>
        private void SetLinkOn()
        {
            GroupedToNextChannelOut = true;
            CrossoverToNextChannel = false;
        }

        /// <summary>
        /// Enables the crossover and drops the output link here and on both neighbours.
        /// </summary>
        private void SetCrossoverOn()
        {
            // Clearing the link first detaches the output copy handlers before the crossover flag
            // is raised, so this channel and NextChannel stop mirroring each other.
            GroupedToNextChannelOut = false;
            CrossoverToNextChannel = true;
            // A neighbour's output link would overlap the crossover group, so it is switched off
            // on both sides.
            if (PreviousChannel != null && PreviousChannel.GroupedToNextChannelOut == true)
                PreviousChannel.GroupedToNextChannelOut = false;
            if (NextChannel != null && NextChannel.GroupedToNextChannelOut == true)
                NextChannel.GroupedToNextChannelOut = false;
        }

        /// <summary>
        /// Steps through the modes off → linked → crossover → off, skipping any step whose check
        /// fails. From crossover it always goes to off. From linked it goes to crossover if
        /// CrossoverGroupingValid passes, otherwise to off. From off it goes to linked if
        /// LinkGroupingValid passes, else to crossover if that is valid.
        /// </summary>
        private void CycleLinkMode()
        {
            if (CrossoverToNextChannel == true)
            {
                SetLinkOff();
                return;
            }

            if (GroupedToNextChannelOut == true)
            {
                if (CrossoverGroupingValid())
                {
                    SetCrossoverOn();
                    return;
                }
                SetLinkOff();
                return;
            }
            if (LinkGroupingValid())
            {
                SetLinkOn();
                return;
            }
            // When neither check passes from off, the channel stays off and nothing changes.
            if (CrossoverGroupingValid())
                SetCrossoverOn();
        }

        /// <summary>
        /// Bound by the UI. It is created at the end of the main constructor with a can-execute
        /// that always returns true.
        /// </summary>
        public ICommand CycleLinkModeCommand { get; private set; }
        /// <summary>
        /// Hidden rather than collapsed when false, so the element keeps its layout space.
        /// </summary>
        public Visibility CrossoverToNextChannelVisible
        { get { if (CrossoverToNextChannel==false) {return Visibility.Hidden;} else {return Visibility.Visible;}}}
        /// <summary>
        /// The crossover flag toward NextChannel. The setter also mirrors the value into
        /// NextChannel.CrossoverToPreviousChannel, so NextChannel must be non-null whenever the
        /// value changes.
        /// </summary>
        public bool CrossoverToNextChannel
        {
            get { return _crossoverToNextChannel; }
            set
            {
                if (_crossoverToNextChannel == value)
                    return;
                _crossoverToNextChannel = value;
                NextChannel.CrossoverToPreviousChannel = value;
                // The visibility and brush properties are derived from this flag, so they are
                // re-notified together with it.
                OnPropertyChanged("CrossoverToNextChannelVisible");
                OnPropertyChanged("CrossoverToNextChannel");
                OnPropertyChanged("CrossOverButtonBrush");
            }
        }

        /// <summary>
        /// Output linking with NextChannel. It is wired like GroupedToNextChannel, but uses the
        /// ChannelInGroupChangedOut handlers. The equality guard keeps the subscriptions balanced.
        /// </summary>
        public bool GroupedToNextChannelOut
        {
            get
            {
                return _groupedToNextChannelOut;
            }
            set
            {
                if (_groupedToNextChannelOut == value)
                    return;
                _groupedToNextChannelOut = value;
                if (_groupedToNextChannelOut)
                {
                    ControlPointCommandValueChanged += NextChannel.ChannelInGroupChangedOut;
                    NextChannel.ControlPointCommandValueChanged += ChannelInGroupChangedOut;
                }
                else
                {
                    ControlPointCommandValueChanged -= NextChannel.ChannelInGroupChangedOut;
                    NextChannel.ControlPointCommandValueChanged -= ChannelInGroupChangedOut;
                }
                OnPropertyChanged("GroupedToNextChannelOut");
                // CrossOverButtonBrush depends on this flag as well as on CrossoverToNextChannel.
                OnPropertyChanged("CrossOverButtonBrush");
            }
        }

        public Brush Colour { get; set; }
        int _channelNumber;
        /// <summary>
        /// Zero-based. Every device command and label adds 1, so ChannelIndex 0 addresses channel 1
        /// and is labelled "Input1".
        /// </summary>
        public int ChannelIndex { get { return _channelNumber; } }

        MeterViewModel _inputMeter;
        MeterViewModel _outputMeter;
        IControlPoint _inputTrim;
        IControlPoint _levelToMatrix;
        GateUnit _gate;
        IControlPoint _levelFromMatrix;
        linear_ControlPoint _maxLevel;

        /// <summary>
        /// Four on/off control points per collection. Their Name values are "1" to "4".
        /// </summary>
        ObservableCollection<boolean_ControlPoint> _pmSlave;
        ObservableCollection<boolean_ControlPoint> _pmMaster;

        boolean_ControlPoint _inOut;
        boolean_ControlPoint _outputToMatrix;
        boolean_ControlPoint _outputPolarity;
        boolean_ControlPoint _inputPolarity;

        boolean_ControlPoint _phantomPower;
        boolean_ControlPoint _sourceSelect;

        StringControlPoint _inputLabel;
        StringControlPoint _outputLabel;

        ObservableCollection<ProcessingUnit> _inputProcessing;
        CompressorUnit _inComp;
        CompressorUnit _outcomp;
        /// <summary>
        /// Sets how many matrix elements MatrixElements builds, one per input channel.
        /// </summary>
        int numChannels;

        ObservableCollection<MatrixElement> _matrixElements;
        ObservableCollection<ProcessingUnit> _outputProcessing;

        /// <summary>
        /// Created on first read. There is one meter for the input and one for the output.
        /// </summary>
        public MeterViewModel InputMeter
        {
            get
            {
                if (_inputMeter == null)
                { _inputMeter = new MeterViewModel(); }
                return _inputMeter;
            }
        }
        public MeterViewModel OutputMeter
        {
            get
            {
                if (_outputMeter == null)
                { _outputMeter = new MeterViewModel(); }
                return _outputMeter;
            }
        }

        /// <summary>
        /// The input-side and output-side subsets searched by the grouping copy handlers. Only the
        /// control points added here are mirrored between grouped channels.
        /// </summary>
        public ObservableCollection<IControlPoint> ControlPointsInput = new ObservableCollection<IControlPoint>();
        public ObservableCollection<IControlPoint> ControlPointsOutput = new ObservableCollection<IControlPoint>();

        /// <summary>
        /// Parameterless constructor. Outside design mode it returns at once and leaves every field
        /// unset.
        /// </summary>
        public Channel()
        {
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            // Design-time defaults: channel index 1 among 8 channels. All other members are then
            // built by their lazy getters when the designer reads them.
            _channelNumber = 1;
            numChannels = 8;
            _inCopy = new CopyPasteClass(CopyPasteClass.InOutType.In, this);
            _outCopy = new CopyPasteClass(CopyPasteClass.InOutType.Out, this);
        }

        /// <summary>
        /// Builds every control point eagerly, in a fixed order. Because the fields are already
        /// set, the lazy getters afterwards just return them and add nothing further to
        /// ControlPoints.
        /// </summary>
        public Channel(int channelNumber, int numChannels, Action<IDigitoolCommand> CommandToSend)
        {
            _channelNumber = channelNumber;
            this.numChannels = numChannels;
            _inCopy = new CopyPasteClass(CopyPasteClass.InOutType.In, this);
            _outCopy = new CopyPasteClass(CopyPasteClass.InOutType.Out, this);

            // The lazy InputTrim getter builds the same command with a last argument of 0 instead
            // of 20. It only runs when this constructor has not set the field.
            ControlPoints.Add(_inputTrim =
                new linear_ControlPoint(new DigitoolIndexedStringNumericCommand("SENSITIVITY", ChannelIndex + 1), controlChangeHander,
                24, -39, 1, 20));

            // Numeric commands are addressed by command 83, the 1-based channel, and a
            // func/subfunc pair. This pair is func 0, subfunc 11.
            DigitoolIndexedNumericCommand pol = new DigitoolIndexedNumericCommand()
            {
                command = 83,
                channel = (ushort)(ChannelIndex + 1),
                func = 0,
                subfunc = 11
            };
            // Displays "+" for a value of 0 and "-" for any other value.
            ControlPoints.Add(_inputPolarity = new boolean_ControlPoint(pol, controlChangeHander, (ushort)1, (ushort)0, order: 0, dispDel: delegate(double x) { return (x == 0) ? "+" : "-"; }));

            DigitoolIndexedNumericCommand toMtx = new DigitoolIndexedNumericCommand()
            {
                command = 83,
                channel = (ushort)(ChannelIndex + 1),
                func = 11,
                subfunc = 0
            };
            // Uses the level lookup table with Fixed88 conversion in both directions. The display
            // text has one decimal place plus "dB", so -6 shows as "-6.0dB".
            ControlPoints.Add(_levelToMatrix = new lut_ControlPoint(toMtx, controlChangeHander, Tables.LevelToFromMatrix, 0, 0.5, delegate(double x) { return string.Format("{0:0.0}", x) + "dB"; }, Utils.DoubleToFixed88, Utils.Fixed88ToDouble));

            DigitoolIndexedNumericCommand fromMtx = new DigitoolIndexedNumericCommand()
            {
                command = 83,
                channel = (ushort)(ChannelIndex + 1),
                func = 20,
                subfunc = 0
            };
            ControlPoints.Add(_levelFromMatrix = new lut_ControlPoint(fromMtx, controlChangeHander, Tables.LevelToFromMatrix, 0, 0.5, delegate(double x) { return string.Format("{0:0.0}", x) + "dB"; },Utils.DoubleToFixed88, Utils.Fixed88ToDouble));


            ControlPoints.Add(_maxLevel =
                new linear_ControlPoint(new DigitoolIndexedStringNumericCommand("MAXOUTLEVEL", ChannelIndex + 1), controlChangeHander,
                24, -24, 1, 20));


            // The slave subfunc is 16 + 2·i, giving 16, 18, 20 and 22 for i = 0 to 3.
            _pmSlave = new ObservableCollection<boolean_ControlPoint>();
            for (ushort i = 0; i < 4; i++)
            {
                _pmSlave.Add(new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 4,
                    subfunc = (ushort)(16 + i * 2)
                },
                controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));
                _pmSlave[i].Name = (i + 1).ToString();
                ControlPoints.Add(_pmSlave[i]);
            }

            // The master subfunc is 15 + 2·i, giving 15, 17, 19 and 21, which interleave with the
            // slave subfuncs.
            _pmMaster = new ObservableCollection<boolean_ControlPoint>();
            for (ushort i = 0; i < 4; i++)
            {
                _pmMaster.Add(new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 4,
                    subfunc = (ushort)(15 + i * 2)
                },
                controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));
                // In this constructor the master points are kept only in _pmMaster and are not
                // appended to ControlPoints.
                _pmMaster[i].Name = (i + 1).ToString();
            }

            ControlPoints.Add(_inOut =
                new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 11,
                    subfunc = 27
                },
                controlChangeHander, (ushort)32768, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));

            ControlPoints.Add(_outputToMatrix =
                new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 20,
                    subfunc = 27
                },
                controlChangeHander, (ushort)32768, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));

            ControlPoints.Add(_outputPolarity =
                new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
            {
                command = 83,
                channel = (ushort)(ChannelIndex + 1),
                func = 0,
                subfunc = 13
            },
                controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return (x == 0) ? "+" : "-"; }));

            // Phantom power uses a string-addressed command rather than a func/subfunc pair.
            ControlPoints.Add(_phantomPower = new boolean_ControlPoint(new DigitoolIndexedStringNumericCommand("PHANTOMPOW", ChannelIndex + 1), controlChangeHander));

            // The display text comes from sourceStringDelegate and therefore depends on this
            // channel's index.
            ControlPoints.Add(_sourceSelect = new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
            {
                command = 83,
                channel = (ushort)(ChannelIndex + 1),
                func = 0,
                subfunc = 15
            },
                controlChangeHander,
                dispDel:sourceStringDelegate
                ));

            // The default names follow the 1-based channel, so ChannelIndex 2 gets "Input3" and
            // "Output3".
            ControlPoints.Add(_inputLabel = new StringControlPoint(new DigitoolIndexedStringStringCommand("INPUTNAME", ChannelIndex + 1, "Input" + (ChannelIndex + 1)),
                controlChangeHander, "Input" + (ChannelIndex + 1)));

            ControlPoints.Add(_outputLabel = new StringControlPoint(new DigitoolIndexedStringStringCommand("OUTPUTNAME", ChannelIndex + 1, "Output" + (ChannelIndex + 1)),
                controlChangeHander, "Output" + (ChannelIndex + 1)));


            // These getters return the fields set above. The order here is the order of
            // ControlPointsInput.
            ControlPointsInput.Add(InputPolarity);
            ControlPointsInput.Add(InputToMatrix);
            ControlPointsInput.Add(SourceSelect);
            ControlPointsInput.Add(LevelToMatrix);
            ControlPointsInput.Add(PhantomPower);
            ControlPointsInput.Add(InputTrim);

            // This is the first read of InputProcessing. It builds the input units, sets _gate and
            // _inComp, and appends the units' controls to ControlPoints before they are added to
            // ControlPointsInput here.
            foreach (ProcessingUnit unit in InputProcessing)
                foreach (IControlPoint cp in unit.Controls)
                    ControlPointsInput.Add(cp);

            ControlPointsOutput.Add(OutputToMatrix);
            ControlPointsOutput.Add(MaxLevel);
            ControlPointsOutput.Add(OutputPolarity);
            ControlPointsOutput.Add(LevelFromMatrix);


            // This is the first read of OutputProcessing. It builds the output chain, sets
            // Crossover, and appends its controls to ControlPoints. The filter graph flag is true
            // for the input popup and false for the output popup.
            InputProcessingPopup = new AudioProcessingIOPopup(this, InputProcessing, ChannelIndex + 1, InputLabel, new FilterGraphViewModel(this, true));
            OutputProcessingPopup = new AudioProcessingIOPopup(this, OutputProcessing, ChannelIndex + 1, OutputLabel, new FilterGraphViewModel(this, false));

            // The output units' controls follow the four fixed output points in
            // ControlPointsOutput.
            foreach (ProcessingUnit unit in OutputProcessing)
                foreach (IControlPoint cp in unit.Controls)
                    ControlPointsOutput.Add(cp);

            CycleLinkModeCommand = new TomsDelegateCommand(() => CycleLinkMode(), () => true);


        }
        /// <summary>
        /// True when this channel is on either end of a crossover link.
        /// </summary>
        public bool InCrossover { get { return CrossoverToPreviousChannel || CrossoverToNextChannel; } }

        public string IndexString
        {
            // ChannelIndex 0 gives "1:".
            get { return (ChannelIndex+1).ToString() + ":"; }
        }
        /// <summary>
        /// The lazy fallback used when the constructor has not built the trim, which is the
        /// design-time case.
        /// </summary>
        public IControlPoint InputTrim
        {
            get
            {
                if (_inputTrim == null)
                {
                    _inputTrim = new linear_ControlPoint(new DigitoolIndexedStringNumericCommand("SENSITIVITY", ChannelIndex + 1), controlChangeHander,
                        24, -39, 1, 0);
                    ControlPoints.Add(_inputTrim);
                }
                return _inputTrim;
            }
        }

        public IControlPoint LevelToMatrix
        {
            get
            {
                if (_levelToMatrix == null)
                {
                    DigitoolIndexedNumericCommand toMtx = new DigitoolIndexedNumericCommand()
                    {
                        command = 83,
                        channel = (ushort)(ChannelIndex + 1),
                        func = 11,
                        subfunc = 0
                    };
                    _levelToMatrix = new lut_ControlPoint(toMtx, controlChangeHander, Tables.LevelToFromMatrix, 0, 0.5, delegate(double x) { return string.Format("{0:0.0}", x) + "dB"; }, Utils.DoubleToFixed88, Utils.Fixed88ToDouble);
                    ControlPoints.Add(_levelToMatrix);
                }              
                return _levelToMatrix;
            }
        }
        /// <summary>
        /// Set as a side effect of the first read of InputProcessing, and null before that read.
        /// </summary>
        public GateUnit Gate
        {
            get
            {
                return _gate;
            }
        }
        public IControlPoint LevelFromMatrix
        {
            get
            {
                if (_levelFromMatrix == null)
                {
                    DigitoolIndexedNumericCommand fromMtx = new DigitoolIndexedNumericCommand()
                    {
                        command = 83,
                        channel = (ushort)(ChannelIndex + 1),
                        func = 20,
                        subfunc = 0
                    };
                    _levelFromMatrix = new lut_ControlPoint(fromMtx, controlChangeHander, Tables.LevelToFromMatrix, 0, 0.5, delegate(double x) { return string.Format("{0:0.0}", x) + "dB"; }, Utils.DoubleToFixed88, Utils.Fixed88ToDouble);
                    ControlPoints.Add(_levelFromMatrix);
                }              
                return _levelFromMatrix;
            }
        }
        public linear_ControlPoint MaxLevel
        {
            get
            {
                if (_maxLevel == null)
                {
                    _maxLevel = new linear_ControlPoint(new DigitoolIndexedStringNumericCommand("MAXOUTLEVEL", ChannelIndex + 1), controlChangeHander,
                        24, -24, 1, 0);
                    ControlPoints.Add(_maxLevel);
                }
                return _maxLevel;
            }
        }
        /// <summary>
        /// The lazy path appends each slave point to ControlPoints as it is created.
        /// </summary>
        public ObservableCollection<boolean_ControlPoint> PMSlave
        {
            get
            {
                if (_pmSlave == null)
                {                   
                    _pmSlave = new ObservableCollection<boolean_ControlPoint>();
                    for (ushort i = 0; i < 4; i++)
                    {
                        _pmSlave.Add(new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                        {
                            command = 83,
                            channel = (ushort)(ChannelIndex + 1),
                            func = 4,
                            subfunc = (ushort)(16 + i * 2)
                        },
                        controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));
                        _pmSlave[i].Name = (i + 1).ToString();
                        ControlPoints.Add(_pmSlave[i]);
                    }
                }               
                return _pmSlave;
            }
        }

        /// <summary>
        /// Unlike the constructor, the lazy path does append the master points to ControlPoints.
        /// </summary>
        public ObservableCollection<boolean_ControlPoint> PMMaster
        {
            get
            {
                if (_pmMaster == null)
                {
                    _pmMaster = new ObservableCollection<boolean_ControlPoint>();
                    for (ushort i = 0; i < 4; i++)
                    {
                        _pmMaster.Add(new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                        {
                            command = 83,
                            channel = (ushort)(ChannelIndex + 1),
                            func = 4,
                            subfunc = (ushort)(15 + i * 2)
                        },
                        controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return x.ToString(); }));
                        _pmMaster[i].Name = (i + 1).ToString();
                        ControlPoints.Add(_pmMaster[i]);
                    }
                }               
                return _pmMaster;
            }
        }

        /// <summary>
        /// There is no lazy fallback here. The value is null unless the main constructor has run.
        /// </summary>
        public boolean_ControlPoint InputToMatrix
        {
            get
            {
                return _inOut;
            }
        }
        public boolean_ControlPoint OutputToMatrix
        {
            get
            {
                if (_outputToMatrix == null)
                {
                    _outputToMatrix =
                new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 20,
                    subfunc = 27
                },
                controlChangeHander, (ushort)32768, (ushort)0, dispDel: delegate(double x) { return x.ToString(); });

                    ControlPoints.Add(_outputToMatrix);
                }              
                return _outputToMatrix;
            }
        }
        public boolean_ControlPoint OutputPolarity
        {
            get
            {
                if (_outputPolarity == null)
                {
                    _outputPolarity =
                new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                {
                    command = 83,
                    channel = (ushort)(ChannelIndex + 1),
                    func = 0,
                    subfunc = 13
                },
                controlChangeHander, (ushort)1, (ushort)0, dispDel: delegate(double x) { return (x == 0) ? "+" : "-"; });

                    ControlPoints.Add(_outputPolarity);
                }    
                        
                return _outputPolarity;
            }
        }
        public boolean_ControlPoint InputPolarity
        {
            get
            {
                if (_inputPolarity == null)
                {
                    DigitoolIndexedNumericCommand pol = new DigitoolIndexedNumericCommand()
                    {
                        command = 83,
                        channel = (ushort)(ChannelIndex + 1),
                        func = 0,
                        subfunc = 11
                    };
                    ControlPoints.Add(_inputPolarity = new boolean_ControlPoint(pol, controlChangeHander, (ushort)1, (ushort)0, order: 0, dispDel: delegate(double x) { return (x == 0) ? "+" : "-"; }));
                }
                return _inputPolarity;
            }
        }

        public boolean_ControlPoint PhantomPower
        {
            get
            {
                if (_phantomPower == null)
                {
                    _phantomPower = new boolean_ControlPoint(new DigitoolIndexedStringNumericCommand("PHANTOMPOW", ChannelIndex + 1), controlChangeHander);

                    ControlPoints.Add(_phantomPower);
                }              
                return _phantomPower;
            }
        }
        /// <summary>
        /// Display text for the source selector. 0 shows "mic/ln". Any other value shows "AES L" on
        /// even indexes and "AES R" on odd ones, so ChannelIndex 2 shows "AES L" and ChannelIndex 3
        /// shows "AES R".
        /// </summary>
        public string sourceStringDelegate(double val)
        {
            if (val == 0)
                return "mic/ln";
            if (ChannelIndex % 2 == 0)
                return "AES L";
            return "AES R";
        }
        public boolean_ControlPoint SourceSelect
        {
            get
            {
                if (_sourceSelect == null)
                {
                    _sourceSelect = new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                    {
                        command = 83,
                        channel = (ushort)(ChannelIndex + 1),
                        func = 0,
                        subfunc = 15
                    },
                    controlChangeHander,
                    dispDel: sourceStringDelegate
                    );

                    ControlPoints.Add(_sourceSelect);
                }             
                return _sourceSelect;
            }
        }
        public StringControlPoint InputLabel
        {
            get { return _inputLabel; }
        }
        public StringControlPoint OutputLabel
        {
            get
            {
                return _outputLabel;
            }
        }
        public bool CanLink { get; set; }
        /// <summary>
        /// Collapsed rather than hidden when linking is not allowed, so the element takes no layout
        /// space. Setting CanLink raises no notification for this property.
        /// </summary>
        public Visibility CanLinkVisible
        {
            get
            {
                if (CanLink == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Assigned inside the OutputProcessing getter, so it stays null until that collection is
        /// first read.
        /// </summary>
        public CrossoverUnit Crossover { get; private set; }
        public DelayUnit Delay { get; private set; }
        /// <summary>
        /// Builds the fixed input chain in this order: filter, gate, four more filters, compressor,
        /// delay. The second constructor argument of each unit differs per position in the chain.
        /// The gate and compressor are also kept in _gate and _inComp.
        /// </summary>
        public ObservableCollection<ProcessingUnit> InputProcessing
        {
            get
            {
                if (_inputProcessing == null)
                {
                    _inputProcessing = new ObservableCollection<ProcessingUnit>();
                    _inputProcessing.Add(new FilterUnit(ChannelIndex, 2, controlChangeHander)
                    {
                        Name = "Filter 1",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _inputProcessing.Add(_gate = new GateUnit(ChannelIndex, 4, controlChangeHander)
                    {
                        Name = "Gate/Automix",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 184, 159, 110))
                    });
                    _inputProcessing.Add(new FilterUnit(ChannelIndex, 5, controlChangeHander)
                    {
                        Name = "Filter 2",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _inputProcessing.Add(new FilterUnit(ChannelIndex, 6, controlChangeHander)
                    {
                        Name = "Filter 3",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _inputProcessing.Add(new FilterUnit(ChannelIndex, 7, controlChangeHander)
                    {
                        Name = "Filter 4",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _inputProcessing.Add(new FilterUnit(ChannelIndex, 8, controlChangeHander)
                    {
                        Name = "Filter 5",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _inputProcessing.Add(_inComp = new CompressorUnit(ChannelIndex, 9, controlChangeHander)
                    {
                        Name = "Compressor/Limiter",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 227, 135, 227))
                    });
                    _inputProcessing.Add(new DelayUnit(ChannelIndex, 10, controlChangeHander)
                    {
                        Name = "Delay",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 198, 198, 118))
                    });

                    // Each unit's controls are appended to ControlPoints once, when the collection
                    // is first built.
                    foreach (ProcessingUnit unit in _inputProcessing)
                        foreach (IControlPoint cp in unit.Controls)
                            ControlPoints.Add(cp);
                }
                return _inputProcessing;
            }
        }

        public CompressorUnit InComp
        {
            get { return _inComp; }
        }
        /// <summary>
        /// Finds the first CompressorUnit in the output chain and caches it. Reading this property
        /// builds OutputProcessing if it does not exist yet.
        /// </summary>
        public CompressorUnit OutComp
        {
            get
            {
                if (_outcomp == null)
                {
                    foreach (ProcessingUnit pu in OutputProcessing)
                    {
                        if (pu is CompressorUnit)
                        {
                            _outcomp = pu as CompressorUnit;
                            break;
                        }
                    }
                }
                return _outcomp;
            }
        }

        /// <summary>
        /// Returns a new brush on every read. The highlight colour is used when either output link
        /// mode is on, and grey otherwise.
        /// </summary>
        public Brush CrossOverButtonBrush
        {
            get
            {
                if (GroupedToNextChannelOut == true || CrossoverToNextChannel == true)
                { return new SolidColorBrush(Color.FromArgb(255, 201, 207, 121)); }
                return new SolidColorBrush(Color.FromArgb(255, 205, 205, 205));
            }
        }

        /// <summary>
        /// Builds one element per input channel, 0 to numChannels-1, all feeding this output
        /// channel. Each element gets a mute point and a level point, and both are appended to
        /// ControlPoints.
        /// </summary>
        public ObservableCollection<MatrixElement> MatrixElements
        {
            get
            {
                if (_matrixElements == null)
                {
                    _matrixElements = new ObservableCollection<MatrixElement>();
                    for (int i = 0; i < numChannels; ++i)
                    {
                        MatrixElement elem = new MatrixElement();
                        elem.Colour = new SolidColorBrush(Globals.Colours[i]);
                        elem.InputChannelIndex = i;
                        elem.OutputChannelIndex = ChannelIndex;
                        int order;
                        // The element that routes this channel's own input gets order 0 and every
                        // other element gets order 1.
                        if (ChannelIndex == i)
                            order = 0;
                        else
                            order = 1;

                        // Addresses the input channel i+1. func is ChannelIndex + 12 for the first
                        // eight outputs and ChannelIndex + 132 from index 8 upward, so output
                        // index 3 uses func 15 and output index 9 uses func 141.
                        elem.muteControl = new boolean_ControlPoint(new DigitoolIndexedNumericCommand()
                        {
                            command = 83,
                            channel = (ushort)(i + 1),
                            func = ChannelIndex < 8 ? (ushort)(ChannelIndex + 12) : (ushort)(ChannelIndex + 140 - 8),
                            subfunc = 27
                        },
                        controlChangeHander, (ushort)32768, (ushort)0, order: order, dispDel: delegate(double x) { return x.ToString(); });
                        ControlPoints.Add(elem.muteControl);

                        DigitoolIndexedNumericCommand levelCommand = new DigitoolIndexedNumericCommand()
                        {
                            command = 83,
                            channel = (ushort)(i + 1),
                            func = ChannelIndex < 8 ? (ushort)(ChannelIndex + 12) : (ushort)(ChannelIndex + 140 - 8),
                            subfunc = 0
                        };
                        // Uses the same func as the mute point with subfunc 0. Its values come
                        // from the MatrixLevel15 table rather than the table used by the to/from
                        // matrix levels.
                        elem.levelControl = new lut_ControlPoint(levelCommand, controlChangeHander, Tables.MatrixLevel15, 0, 0.5, delegate(double x) { return string.Format("{0:0.0}", x) + "dB"; }, Utils.DoubleToFixed88, Utils.Fixed88ToDouble);
                        ControlPoints.Add(elem.levelControl);

                        _matrixElements.Add(elem);
                    }
                }
                return _matrixElements;
            }
        }

        /// <summary>
        /// Builds the fixed output chain: crossover, seven filters, compressor, delay. Each unit is
        /// given its own second argument, and the crossover is stored in Crossover.
        /// </summary>
        public ObservableCollection<ProcessingUnit> OutputProcessing
        {
            get
            {
                if (_outputProcessing == null)
                {
                    _outputProcessing = new ObservableCollection<ProcessingUnit>();
                    _outputProcessing.Add(Crossover = new CrossoverUnit(ChannelIndex, 33, controlChangeHander)
                        {
                            Name = "Crossover",
                            Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 184, 159, 110))
                        });

                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 23, controlChangeHander)
                    {
                        Name = "Filter 1",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 24, controlChangeHander)
                    {
                        Name = "Filter 2",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 25, controlChangeHander)
                    {
                        Name = "Filter 3",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 26, controlChangeHander)
                    {
                        Name = "Filter 4",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 27, controlChangeHander)
                    {
                        Name = "Filter 5",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 28, controlChangeHander)
                    {
                        Name = "Filter 6",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new FilterUnit(ChannelIndex, 29, controlChangeHander)
                    {
                        Name = "Filter 7",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 127, 212, 84))
                    });
                    _outputProcessing.Add(new CompressorUnit(ChannelIndex, 30, controlChangeHander)
                    {
                        Name = "Compressor/Limiter",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 227, 135, 227))
                    });
                    _outputProcessing.Add(new DelayUnit(ChannelIndex, 31, controlChangeHander)
                    {
                        Name = "Delay",
                        Colour = new SolidColorBrush(Color.FromArgb(Globals.alpha, 198, 198, 118))
                    });

                    // As with the input chain, the unit controls join ControlPoints only when the
                    // collection is first built.
                    foreach (ProcessingUnit unit in _outputProcessing)
                        foreach (IControlPoint cp in unit.Controls)
                            ControlPoints.Add(cp);
                }
                return _outputProcessing;
            }
        }
    }
}
