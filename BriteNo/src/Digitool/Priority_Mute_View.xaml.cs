/*
 * Models four priority-mute buses that share the data model's channel list. Each bus has a master
 * channel and one slave check box per channel. Setting a bus's Master disables and zeroes that
 * channel's own slave box, then sends an 'S' command with func 4 and subfunc 15 + 2 × bus index.
 * getCommands builds the same command for every bus, and CommandUpdate maps a received one back
 * onto a bus. Each bus listens for NumChannels changes to rebuild its slave list and rebind its
 * master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Caliburn.Micro;
using TomUtils;
using DigitoolInterface;

namespace BriteNo.Digitool
{
    public class PriorityMuteBusModel:TomsPropertyChangedBase
    {
        public PriorityMuteBusModel()
        {
            // Buses take indexes 0 to 3, which gives subfuncs 15, 17, 19 and 21.
            Busses = new ObservableCollection<PriorityMuteBusClass>();
            Busses.Add(new PriorityMuteBusClass(null, 0));
            Busses.Add(new PriorityMuteBusClass(null, 1));
            Busses.Add(new PriorityMuteBusClass(null, 2));
            Busses.Add(new PriorityMuteBusClass(null, 3));
        }

        public List<IDigitoolCommand> getCommands()
        {
            List<IDigitoolCommand> cmds = new List<IDigitoolCommand>();
            foreach(var bus in Busses)
            {
                // Example: bus 2 with master ChannelIndex 5 gives channel 6 and subfunc 19.
                cmds.Add(new DigitoolIndexedNumericCommand() { command = 'S', channel = (ushort)(bus.Master.ChannelIndex + 1), func = 4, subfunc = (ushort)(15 + bus.index * 2) });
            }
            return cmds;
        }

        public void CommandUpdate(DigitoolIndexedNumericCommand cmd)
        {
            // Inverse of getCommands: subfunc 19 gives idx 2, and channel 6 selects Channels[5].
            // Any exception from an out-of-range index is caught, leaving the buses unchanged.
            int idx = (cmd.subfunc - 15) / 2;
            try
            {
                Busses[idx].Master = Busses[idx].Channels[cmd.channel - 1];
            }
            catch (Exception)
            {
                // Do Nothing
            }
        }

        public ObservableCollection<PriorityMuteBusClass> Busses { get; private set; }
    }

    public class PriorityMuteBusClass:TomsPropertyChangedBase
    {
        DigitoolsControlsDataModel model;
        Channel _master;

        /// <summary>
        /// Holds each channel's own PMSlave[index] control, so one bus's slave boxes are shared
        /// with the channel objects.
        /// </summary>
        ObservableCollection<boolean_ControlPoint> _slaves = new ObservableCollection<boolean_ControlPoint>();
        public ObservableCollection<boolean_ControlPoint> Slaves
        {
            get
            {
                // fill up the slaves controls
                if (_slaves.Count != Channels.Count)
                {
                    _slaves.Clear();
                    foreach (var c in Channels)
                    {
                        _slaves.Add(c.PMSlave[index]);
                        c.PMSlave[index].Enabled = _master.ChannelIndex != c.ChannelIndex;
                        c.PMSlave[index].Name = (c.ChannelIndex + 1).ToString();
                        if (!c.PMSlave[index].Enabled)
                        {
                            c.PMSlave[index].Value = 0;
                        }
                    }
                }
                return _slaves;
            }
        }

        void modelChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumChannels")
            {
                OnPropertyChanged("Slaves");
                OnPropertyChanged("Channels");
                // Rebinds the master to the channel with the same index in the current list, or to
                // its first channel when the list is too short. A different instance passes the
                // setter's check and resends the command.
                Master = Channels.FirstOrDefault(x => x.ChannelIndex == _master.ChannelIndex) ?? Channels.First();
            }
        }
        /// <summary>
        /// Uses bus index 1.
        /// </summary>
        public PriorityMuteBusClass()
        {
            index = 1;

            var objModel = IoC.GetInstance(null, "DigitoolsControlsDataModel");
            if (objModel is DigitoolsControlsDataModel)
            {
                model = objModel as DigitoolsControlsDataModel;
                _master = model.Channels[0];
            }

            model.PropertyChanged += modelChanged;
        }

        public int index { get; private set; }
        public PriorityMuteBusClass(List<IControlPoint> controls, int index)
        {
            this.index = index;

            var objModel = IoC.GetInstance(null, "DigitoolsControlsDataModel");
            if (objModel is DigitoolsControlsDataModel)
            {
                model = objModel as DigitoolsControlsDataModel;
            }

            // The initial master is assigned to the field directly, so no command is sent during
            // construction.
            _master = model.Channels[0];

            model.PropertyChanged += modelChanged;
        }

        public Channel Master
        {
            get
            {
                return _master;
            }
            set
            {
                if (value == null)
                    return;

                // This is a reference comparison: assigning the same Channel instance sends
                // nothing.
                if (value != _master)
                {
                    _master = value;

                    // the master cannot be its own slave
                    for (int i = 0; i < Channels.Count; ++i)
                    {
                        Slaves[i].Enabled = i != _master.ChannelIndex;
                        if (!Slaves[i].Enabled)
                        {
                            Slaves[i].Value = 0;
                        }
                    }
                    // m1 channel chan S func 4 subfunc 15-15+16
                    model.SendCommand(new DigitoolIndexedNumericCommand() { 
                        command='S',
                        channel=(ushort)(_master.ChannelIndex+1),
                        func=4,
                        subfunc=(ushort)(15+index*2)
                    });
                    OnPropertyChanged("Master");
                }
            }
        }

        /// <summary>
        /// Returns the model's own collection, so every bus sees the same channels.
        /// </summary>
        public ObservableCollection<Channel> Channels
        {
            get
            {
                return model.Channels;
            }
        }
    }
}
