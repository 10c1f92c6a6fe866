using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DigitoolInterface;
using TomUtils;

namespace BriteNo.Digitool
{
    /// <summary>
    /// Joins the hardware manager to the controls: the channel sets of both unit sizes, the
    /// presets, ID and priority-mute models, what the user changes going out and what the unit
    /// reports coming in.
    /// </summary>
    public class DigitoolsControlsDataModel : TomsPropertyChangedBase, ICommandSender
    {
        DigitoolHardwareManager manager;
        CopyPasteCoordinator inCopy = new CopyPasteCoordinator();
        CopyPasteCoordinator outCopy = new CopyPasteCoordinator();
        // The presets' and ID's control points, matched against the unit's updates.
        List<IControlPoint> controls = new List<IControlPoint>();

        public DigitoolsControlsDataModel(DigitoolHardwareManager manager)
        {
            this.manager = manager;
            Chans8 = MakeChannels(8);
            Chans16 = MakeChannels(16);
            NumChannels = 8;

            manager.CommandUpdateFromUnit += CommandUpdateFromUnit;
            manager.metersChanged += MetersChanged;
            manager.DeviceAddRemove += DeviceAddRemove;
            manager.DeviceOpStateChanged += DeviceOpStateChanged;
            manager.SecurityChanged += value => ID.CheckLock(value);
            manager.UnlockEvent += value => ID.Locked = false;
            manager.StateChanged += unit => ApplyState(unit.state);
        }

        /// <summary>
        /// Channels joined to their neighbours; reading MatrixElements puts the matrix controls in
        /// each channel's ControlPoints.
        /// </summary>
        ObservableCollection<Channel> MakeChannels(int n)
        {
            var channels = new ObservableCollection<Channel>();
            for (int i = 0; i < n; i++)
            {
                var channel = new Channel(i, n, SendCommand) { CanLink = i < n - 1 };
                channel.ControlPointCommandValueChanged += ControlChanged;
                var matrix = channel.MatrixElements;
                if (i > 0)
                {
                    channel.PreviousChannel = channels[i - 1];
                    channels[i - 1].NextChannel = channel;
                }
                channels.Add(channel);
            }
            return channels;
        }

        /// <summary>
        /// Made after the model is registered with IoC: their constructors look it up there.
        /// </summary>
        public void MakeSubModels()
        {
            Presets = new PresetLoadSaveClass(controls, ControlChanged);
            ID = new ID_DataModel(controls);
            ID.PropertyChanged += ControlChanged;
            PriorityMutes = new PriorityMuteBusModel();
        }

        public ObservableCollection<Channel> Chans8 { get; private set; }
        public ObservableCollection<Channel> Chans16 { get; private set; }
        public PresetLoadSaveClass Presets { get; private set; }
        public ID_DataModel ID { get; private set; }
        public PriorityMuteBusModel PriorityMutes { get; private set; }
        public IOMatrix Holder { get; set; }

        public ObservableCollection<DigitoolUnit> Digitools
        {
            get { return manager.Digitools; }
        }

        /// <summary>
        /// The channel set of the active unit's size.
        /// </summary>
        public ObservableCollection<Channel> Channels
        {
            get { return NumChannels == 16 ? Chans16 : Chans8; }
        }

        int _numChannels;
        /// <summary>
        /// Also hands the current set's copy and paste items to the coordinators, inputs and
        /// outputs apart, so an output never pastes from an input.
        /// </summary>
        public int NumChannels
        {
            get { return _numChannels; }
            set
            {
                if (_numChannels == value)
                    return;
                _numChannels = value;
                inCopy.ClearManagedItems();
                outCopy.ClearManagedItems();
                foreach (var channel in Channels)
                {
                    inCopy.AddItemToManage(channel.InCopy);
                    outCopy.AddItemToManage(channel.OutCopy);
                }
                OnPropertyChanged("NumChannels");
                OnPropertyChanged("Channels");
            }
        }

        bool _connectedtoUnit;
        public bool ConnectedtoUnit
        {
            get { return _connectedtoUnit; }
            set
            {
                if (_connectedtoUnit != value)
                {
                    _connectedtoUnit = value;
                    OnPropertyChanged("ConnectedtoUnit");
                }
            }
        }

        /// <summary>
        /// A copy goes out, so the manager's sent list keeps the value that was sent and knows its
        /// echo.
        /// </summary>
        public void SendCommand(IDigitoolCommand cmd)
        {
            var unit = manager.ActiveUnit;
            if (unit != null)
                unit.WriteCommand(cmd.ReturnCopy());
        }

        public void ClearChannelLinks()
        {
            foreach (var channel in Chans8.Concat(Chans16))
            {
                channel.GroupedToNextChannel = false;
                channel.GroupedToNextChannelOut = false;
                channel.CrossoverToNextChannel = false;
            }
        }

        void ControlChanged(object sender, PropertyChangedEventArgs e)
        {
            var control = sender as IControlPoint;
            if (e.PropertyName == "Command" && control != null && control.Command != null)
                SendCommand(control.Command);
        }

        void CommandUpdateFromUnit(IDigitoolCommand command)
        {
            if (PriorityMutes.getCommands().Any(c => c.MatchesIgnoreValueAndChannel(command)))
            {
                PriorityMutes.CommandUpdate(command as DigitoolIndexedNumericCommand);
                return;
            }
            foreach (var channel in Channels)
            {
                foreach (var element in channel.MatrixElements)
                {
                    if (new DigitoolIndexedDualStringNumericCommand("XPOINTMUTE", (element.OutputChannelIndex + 1).ToString(), element.InputChannelIndex + 1, 0).MatchesIgnoreValue(command))
                        element.Muted = command.Value != 0;
                }
            }
            foreach (var control in Channels.SelectMany(c => c.ControlPoints).Concat(controls))
            {
                if (control.Command != null && control.Command.MatchesIgnoreValue(command))
                    control.UpdateFromCommand(command);
            }
        }

        /// <summary>
        /// Raised on the manager's worker thread.
        /// </summary>
        void MetersChanged(MeterLevels levels)
        {
            var channels = Channels;
            for (int i = 0; i < Math.Min(channels.Count, levels.inputLevels.Length); i++)
            {
                channels[i].InputMeter.setNibbleValue(levels.inputLevels[i]);
                channels[i].OutputMeter.setNibbleValue(levels.outputLevels[i]);
                channels[i].InComp.Meter.setNibbleValue(levels.inputCompLevels[i]);
                channels[i].OutComp.Meter.setNibbleValue(levels.outputCompLevels[i]);
            }
        }

        void DeviceAddRemove(int count)
        {
            var unit = manager.ActiveUnit;
            ConnectedtoUnit = unit != null;
            if (unit != null)
            {
                NumChannels = unit.NumChannels;
                // The manager reads the state of a unit in normal operation only.
                if (unit.opState == DigitoolOpState.Normal)
                    ApplyState(unit.state);
            }
        }

        /// <summary>
        /// Raised on the manager's worker thread when a unit's op state changes: an active unit
        /// that has warmed up is read there and shown on the UI thread.
        /// </summary>
        void DeviceOpStateChanged(DigitoolUnit unit)
        {
            if (unit != manager.ActiveUnit || unit.opState != DigitoolOpState.Normal)
                return;
            unit.readState();
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => DeviceAddRemove(manager.Digitools.Count)));
        }

        /// <summary>
        /// Sets a control as an update from the unit sets it, so nothing is sent back. The value is
        /// the control's real one (a boolean's is 0 or 1).
        /// </summary>
        static void FromUnit(IControlPoint control, double realValue)
        {
            var point = (StandardControlPoint)control;
            point.UpdateFromHW(point.RealWorld2Hardware(realValue));
        }

        static void TextFromUnit(StringControlPoint control, string text)
        {
            control.ShouldNotify = false;
            control.ValueString = text.Split('\0')[0];
            control.ShouldNotify = true;
        }

        /// <summary>
        /// Shows the unit's settings. Two-dimensional arrays are [output, input], as the matrix
        /// commands are built; 8.8 values go to their controls as they are sent.
        /// </summary>
        void ApplyState(DigitoolState state)
        {
            // Linked channels copy each other's values and send them, so links go first, as
            // before a preset load.
            ClearChannelLinks();
            var channels = Channels;
            for (int i = 0; i < channels.Count; i++)
            {
                var channel = channels[i];
                TextFromUnit(channel.InputLabel, state.inputNames[i]);
                TextFromUnit(channel.OutputLabel, state.outputNames[i]);
                FromUnit(channel.InputTrim, state.inputHardware[i].sensitivity);
                FromUnit(channel.InputPolarity, state.inputHardware[i].polarity);
                FromUnit(channel.PhantomPower, state.inputHardware[i].phantom_pw);
                FromUnit(channel.SourceSelect, state.inputHardware[i].source);
                FromUnit(channel.OutputPolarity, state.outputHardware[i].polarity);
                FromUnit(channel.MaxLevel, state.outputHardware[i].level);
                FromUnit(channel.LevelToMatrix, state.inputlevelsMatrix[i].level);
                FromUnit(channel.LevelFromMatrix, state.outputlevelsMatrix[i].level);
                FromUnit(channel.InputToMatrix, state.inputMutes[i]);
                FromUnit(channel.OutputToMatrix, state.outputMutes[i]);

                for (int input = 0; input < channels.Count; input++)
                {
                    var element = channel.MatrixElements[input];
                    FromUnit(element.levelControl, state.matrixGains[i, input]);
                    FromUnit(element.muteControl, state.matrixPoints[i, input]);
                    element.Muted = state.xPointMutes[i, input] != 0;
                }

                var inputFilters = channel.InputProcessing.OfType<FilterUnit>().ToList();
                for (int band = 0; band < inputFilters.Count; band++)
                    FilterFromUnit(inputFilters[band], state.inputFilters[band, i]);
                var outputFilters = channel.OutputProcessing.OfType<FilterUnit>().ToList();
                for (int band = 0; band < outputFilters.Count; band++)
                    FilterFromUnit(outputFilters[band], state.outputFilters[band, i]);

                // Gate: threshold, attenuation, attack, release, hold; the mode last, as a mode
                // of 0 shows the gate bypassed.
                var gate = state.inputGates[i];
                var gateControls = channel.Gate.ContinuousControls;
                FromUnit(gateControls[0], gate.threshold);
                FromUnit(gateControls[1], gate.attenuation);
                FromUnit(gateControls[2], gate.attack);
                FromUnit(gateControls[3], gate.release);
                FromUnit(gateControls[4], gate.hold);
                FromUnit(channel.Gate.Bypass, gate.bypass);
                ((StandardControlPoint)channel.Gate.Controls[0]).UpdateFromHW(gate.mode);

                CompressorFromUnit(channel.InComp, state.inputComps[i]);
                CompressorFromUnit(channel.OutComp, state.outputComps[i]);
                DelayFromUnit(channel.InputProcessing.OfType<DelayUnit>().First(), state.inputDelays[i]);
                DelayFromUnit(channel.OutputProcessing.OfType<DelayUnit>().First(), state.outputDelays[i]);

                // Crossover: HPF Freq, then LPF Freq.
                var crossover = state.outputCrossovers[i];
                FromUnit(channel.Crossover.LPF_Type, crossover.AlignLow);
                FromUnit(channel.Crossover.ContinuousControls[1], crossover.LoCornFreq);
                FromUnit(channel.Crossover.HPF_Type, crossover.AlignHigh);
                FromUnit(channel.Crossover.ContinuousControls[0], crossover.HiCornFreq);
                FromUnit(channel.Crossover.Bypass, crossover.bypass);
            }

            for (int bus = 0; bus < state.priorityMutes.Length; bus++)
            {
                var mute = state.priorityMutes[bus];
                PriorityMutes.CommandUpdate(new DigitoolIndexedNumericCommand() { channel = mute.master, func = 4, subfunc = (ushort)(15 + 2 * bus) });
                for (int i = 0; i < channels.Count; i++)
                    FromUnit(channels[i].PMSlave[bus], (mute.slaves >> i) & 1);
            }

            TextFromUnit(ID.Name, state.unitIDSettings.UnitName);
            TextFromUnit(ID.TCPIP, state.unitIDSettings.TcpIp);
            TextFromUnit(ID.Subnet, state.unitIDSettings.Subnet);
            TextFromUnit(ID.Gateway, state.unitIDSettings.Gateway);
            FromUnit(ID.DHCP, state.unitIDSettings.DHCP);
            // The password first: its change lights Confirm, which the lock then withdraws.
            TextFromUnit(ID.Password, state.security.pass);
            FromUnit(ID.Security, state.security.Lock);
            ID.CheckLock(state.security.Lock);

            for (int k = 0; k < state.loadPresetNames.Length; k++)
            {
                TextFromUnit(Presets.Names[k], state.loadPresetNames[k]);
                FromUnit(Presets.SCEnas[k], (state.presetMask >> k) & 1);
            }
        }

        /// <summary>
        /// Controls: type first; continuous gain, frequency, bandwidth.
        /// </summary>
        static void FilterFromUnit(FilterUnit unit, DigitoolState.Filter filter)
        {
            FromUnit(unit.Controls[0], filter.type);
            ((StandardControlPoint)unit.ContinuousControls[0]).UpdateFromHW((ushort)filter.gain);
            FromUnit(unit.ContinuousControls[1], filter.frequency);
            FromUnit(unit.ContinuousControls[2], filter.bw);
            FromUnit(unit.Bypass, filter.bypass);
        }

        /// <summary>
        /// Continuous controls: threshold, ratio, gain, attack, release.
        /// </summary>
        static void CompressorFromUnit(CompressorUnit unit, DigitoolState.Compressor compressor)
        {
            var controls = unit.ContinuousControls;
            ((StandardControlPoint)controls[0]).UpdateFromHW((ushort)compressor.threshold);
            FromUnit(controls[1], compressor.ratio);
            ((StandardControlPoint)controls[2]).UpdateFromHW((ushort)compressor.gain);
            FromUnit(controls[3], compressor.attack);
            FromUnit(controls[4], compressor.release);
            FromUnit(unit.Bypass, compressor.bypass);
        }

        /// <summary>
        /// The time goes to the coarse control in whole ms and to the fine one in steps of the
        /// unit's factor (us); continuous controls: fine, coarse.
        /// </summary>
        static void DelayFromUnit(DelayUnit unit, DigitoolState.Delay delay)
        {
            double ms = Math.Floor(delay.time);
            FromUnit(unit.ContinuousControls[1], ms);
            FromUnit(unit.ContinuousControls[0], Math.Round((delay.time - ms) * 1000 / unit.factor));
            FromUnit(unit.Bypass, delay.bypass);
        }
    }
}
