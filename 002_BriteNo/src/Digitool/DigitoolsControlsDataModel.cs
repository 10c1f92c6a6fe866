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
            manager.SecurityChanged += value => ID.CheckLock(value);
            manager.UnlockEvent += value => ID.Locked = false;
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
        /// Made after the model is registered with IoC, which their constructors ask for it.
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

        public DigitoolUnit ActiveUnit
        {
            get { return manager.ActiveUnit; }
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
                NumChannels = unit.NumChannels;
            OnPropertyChanged("ActiveUnit");
        }
    }
}
