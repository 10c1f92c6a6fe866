/*
 * Models one attached device, picked out by its USB product ID, and passes every read, write and
 * command to a shared DigitoolHardwareManager under the unit's Index. The constructor uses the pid
 * to choose the model's values: channel count, opState read address, meter buffer size and
 * firmware id byte. These values also size the meter and state objects. A caller polls getOpState
 * and assigns the result to opState, whose setter rewrites the displayed Name. Command and meter
 * calls reach the manager only in Normal state. In the update states the unit takes a MAC address
 * and then a firmware image, and both are written to the same device address.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using TomUtils;

namespace DigitoolInterface
{
    /// <summary>
    /// This class represents single device
    /// </summary>
    public class DigitoolUnit : TomsPropertyChangedBase
    {
        /// <summary>
        /// Every UnitType value as an Array, for example for listing unit types.
        /// </summary>
        public static Array Types = Enum.GetValues(typeof(UnitType));
        
        public UnitType Type { get; private set; }

        /// <summary>
        /// The constructor compares its pid with these values to choose Type and the model
        /// settings; a pid that matches none of them leaves Type at its default.
        /// </summary>
        public static uint PID_DIGITOOL16 = 0xaad1;
        public static uint PID_DIGITOOL32 = 0xaad2;
        public static uint PID_DIGITOOLLIVE = 0xaad0;



        private string _fwString = "";
        /// <summary>
        /// Set only after a firmware write returns 0, and cleared when getOpState reads UPDATE03;
        /// while it is set, entering NotRepsonding does not overwrite Name.
        /// </summary>
        public bool FirmwareUpdateInProcess { get; private set; }
        /// <summary>
        /// Converts the current contents of readbuffer into meterLevels using this model's
        /// meterbufferSize, so it is meant to follow a ReadUpdates that returned 0.
        /// </summary>
        public bool UpdateMeters()
        {
            return meterLevels.updateFromBuffer(readbuffer, meterbufferSize);
        }
        public string FWString
        {
            get { return _fwString; }
            set
            {
                if (_fwString != value) { _fwString = value; OnPropertyChanged("FWString"); }
            }
        }

        private string _name;

        private DigitoolOpState _opState = DigitoolOpState.Invalid;

        public byte[] readbuffer = new byte[totalReadbufferSize]; // make sure readbuffer is cleared before it is read into, a response MAY not have fillers at end to write over old data
                
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private bool connected {get;set;}

        public uint Index { get; set; }

        /// <summary>
        /// The setter acts only when the value changes. Each listed state replaces Name with Type
        /// plus a status text, while Normal and any other value leave Name as it is, for example as
        /// set by ParseState.
        /// </summary>
        public DigitoolOpState opState
        {
            get { return _opState;}
            set
            {
                if (value!=_opState)
                {
                    _opState = value;
                    switch (_opState)
                    {                                
                        // A unit being flashed may stop answering, so Name keeps showing the
                        // updating text in that case.
                        case DigitoolOpState.NotRepsonding:
                            if (!FirmwareUpdateInProcess)
                            Name = Type + ": Unit not responding, please re-attach";
                            break;
                        case DigitoolOpState.Invalid:
                            Name = "Invalid unit";
                            break;
                        case DigitoolOpState.NeedMacAddr:
                            Name = Type + ":MAC required";
                            break;
                        case DigitoolOpState.NeedMacConfirm:
                            Name = Type + ":Confirm Mac";
                            break;
                        case DigitoolOpState.ReadyForFirmware:
                            Name = Type + ":Ready for firmware"; 
                            break;
                        case DigitoolOpState.FirmwareUpdateComplete:
                            Name = Type + ":Firmware updated" ;
                            break;
                        default:
                        break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Tries the state read at most five times, 100 ms apart. The counter goes 0 to 4 before
        /// the test fails at 5. It throws if the last result is still non-zero, and otherwise
        /// parses the raw bytes into state and Name.
        /// </summary>
        public virtual bool readState() 
        {
            int nRetries = 0;
            int result=int.MaxValue;
            while (nRetries++<5 && (result = manager.ReadBuffer(Index, state.rawBuffer, state.stateBufferSize, state.stateReadAddress)) != 0) System.Threading.Thread.Sleep(100);

            if (result != 0) 
                throw new Exception("ReadState fail... result " + result + "\n");
        
            ParseState(); // this processes the character array into the C# structure.
            return true;
        }
        /// <summary>
        /// Reads 8 bytes at opStateReadAddress with the same five-try loop and maps the ASCII text
        /// to a state. The caller must assign the result to opState, since this method does not set
        /// it.
        /// </summary>
        public virtual DigitoolOpState getOpState()
        {
            byte[] opStateBuf = new byte[8];
            uint address = opStateReadAddress; 
            int nRetries = 0;
            int result=int.MaxValue;
            while (nRetries++<5 && (result = manager.ReadBuffer(Index, opStateBuf, 8, address)) != 0) System.Threading.Thread.Sleep(100);

            if (result != 0)
                return DigitoolOpState.NotRepsonding; // unit is not responding       

            // For example, the bytes "UPDATE01" decode to that exact string and select
            // NeedMacConfirm; any text not listed falls through to Invalid.
            string str = System.Text.Encoding.ASCII.GetString(opStateBuf, 0, 8);
            switch (str)
            {
                case "NORMAL00":
                    return DigitoolOpState.Normal;
                case "UPDATE00":
                    return DigitoolOpState.NeedMacAddr;
                case "UPDATE01":
                    return DigitoolOpState.NeedMacConfirm;
                case "UPDATE02":
                    return DigitoolOpState.ReadyForFirmware;
                case "UPDATE03":
                    FirmwareUpdateInProcess = false;
                    return DigitoolOpState.FirmwareUpdateComplete;
                default:
                break;
            }
            return DigitoolOpState.Invalid; // the returned string is not valid, will have to reset unit
        }
        


        /// <summary>
        /// Bindable command to make this unit the "active one"
        /// </summary>
        public ICommand SwitchtoUnitCommand { get; private set; }

        /// <summary>
        /// Does nothing unless the user presses OK; otherwise the manager is handed this unit to
        /// make active. The command's CanExecute check stops it from being offered while the unit
        /// is already Active.
        /// </summary>
        private void SwitchToMe()
        {

            if (MessageBox.Show("Switch active unit?", "Confirmation required",MessageBoxButton.OKCancel) != MessageBoxResult.OK) return;
            manager.SetActive(this);
        }

        private bool _active;
        public bool Active
        {
            get { return _active; }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    OnPropertyChanged("Active");
                }
            }
        }

        public uint opStateReadAddress { get; set; }

        public int NumChannels { get; set; }

        /// <summary>
        /// Sets up the DMX-16 defaults first, then the pid branch overrides them for the 32 model.
        /// </summary>
        public DigitoolUnit(DigitoolHardwareManager manager, uint index, uint pid)
        {
            SwitchtoUnitCommand = new TomsDelegateCommand(SwitchToMe, () => {return !Active;});
            FirmwareUpdateInProcess = false;
            this.manager = manager;
            Index = index;
            this.pid = pid;

            opStateReadAddress = 0xff802ff8; // default for dmx-16

            // A firmware image must start with this byte for SendFirmware to accept it on this
            // model.
            idCode = 0x16;
            NumChannels 		= 8;
            meterbufferSize 		= 36; // 36, this just means it is from a dmx-16

				
            // MX32 has 16 channels and a 72-byte meter buffer, twice the 36 bytes used for 8
            // channels. It also has its own opState address and id byte 0x32. Live keeps all the
            // 16-model values.
            if (pid == PID_DIGITOOL16)		{Type = UnitType.MX16;}
            else if (pid == PID_DIGITOOL32)		{Type = UnitType.MX32; idCode = 0x32;NumChannels = 16; opStateReadAddress = 0xff801ff8;meterbufferSize = 72; }
            else if (pid == PID_DIGITOOLLIVE)	{Type = UnitType.Live;}
            // Created after the pid branch so that they are sized by the final NumChannels, which
            // is 8 or 16.
            meterLevels = new MeterLevels(NumChannels);
            state = new DigitoolState(NumChannels);
            _name = "Invalid unit";
        }

        ~DigitoolUnit()
        {
                
        }        
        /// <summary>
        /// Any exception from state.Parse is replaced by a generic one, so the original detail is
        /// not passed on. On success, Name becomes the model name plus the unit name stored on the
        /// device.
        /// </summary>
        public void ParseState()
        {
            try
            {
                state.Parse();            
            }
            catch
            {
                throw new Exception("Exception parsing device state");
            }            
            Name = UnitInfo.Name(Type) + ": "+ state.unitIDSettings.UnitName;
        }

        /// <summary>
        /// For example, '7' (0x37) gives true and '.' gives false.
        /// </summary>
        public static bool isAsciiNumber(byte b) { return (b >= '0' && b <= '9'); }
        // send a firmware image to unit, they must be in "firmware wait" state for this to have any chance of working
        public bool SendFirmware(byte[] buffer)
        {
            // Returns false when the unit is not waiting for firmware or the image is rejected. It
            // returns true when the user declines and also after a write attempt, so only
            // FirmwareUpdateInProcess shows whether the write returned 0.
            if (opState != DigitoolOpState.ReadyForFirmware) return false;
            if ((buffer[0] != 0x16) && (buffer[0] != 0x32))
            {                    
                MessageBox.Show("Selected file is not a valid firmware image", "Digitool Info", MessageBoxButton.OK);                    
                return false;
            }
            if (buffer[0] != idCode)
            {
                MessageBox.Show("Selected file is not a valid firmware image", "Digitool Info", MessageBoxButton.OK);                    
                return false;
            }
            // Bytes 1 to 3 carry the version, either already dotted or as three digits. For
            // example, "1.4" is kept as it is, while "123" passes the digit check and becomes
            // "1.23".
            string fwver = Encoding.ASCII.GetString(buffer, 1, 3);
            if (fwver[1] != '.')
            {
                if (!isAsciiNumber(buffer[1]) || !isAsciiNumber(buffer[2]) || !isAsciiNumber(buffer[3]))
                {
                    MessageBox.Show("Selected file is not a valid firmware image", "Digitool Info", MessageBoxButton.OK);                    
                    return false;
                }
                else fwver = fwver.Substring(0,1) + "." + fwver.Substring(1,2);
            }
           
            if (MessageBox.Show("Version of selected firmware image is " + fwver + "\n\nDo you wish to proceed with the update?", "Digitool Info", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return true;

            Name = Type + ":Updating firmware...";

            if (manager.WriteBuffer(Index, buffer, buffer.Length, 0x800000) == 0) // 0x800000 is the default position for firmware loads/snapshots, constant on firmware side - don't change this!
                FirmwareUpdateInProcess = true;
            return true;
        }
        /// <summary>
        /// The six bytes go to the same device address as firmware images and are read by the unit
        /// while it is in NeedMacAddr state. Returns the manager's result code, where 0 means
        /// success.
        /// </summary>
        public int SetMacAddress(byte b1,byte b2,byte b3,byte b4,byte b5,byte b6)
        {
            byte[] macb = new byte[] { b1,b2,b3,b4,b5,b6};
            return manager.WriteBuffer(Index,macb,macb.Length,0x800000);
        }

        // commands are just written down "one at a time" from the hardware manager, this lets units get commands without having to wait for a full packet to "flush"
        public virtual int NumCommandsInSentQueue() 
        { 
            // The queue belongs to the manager, not to this unit; outside Normal state it reports
            // 0.
            if (opState != DigitoolOpState.Normal)  return 0;
            return manager.NumCommandsInSentQueue(); 
        }

        public virtual int NumCommandsInQueue() 
        { 
            if (opState != DigitoolOpState.Normal)  return 0;
            return manager.NumCommandsInQueue();     
        }

        /// <summary>
        /// Unlike the single-command overload, this forwards without checking opState.
        /// </summary>
        public void WriteCommand(IDigitoolCommand[] cmds) { manager.WriteCommand(cmds); }
        /// <summary>
        /// Commands are dropped silently unless the unit is Normal. The overwrite flag is passed to
        /// the manager unchanged.
        /// </summary>
        public virtual void WriteCommand(IDigitoolCommand cmd, bool overWriteExistingCommandInQueue = true)
        {
            if (opState != DigitoolOpState.Normal)
                return;
            manager.WriteCommand(cmd, overWriteExistingCommandInQueue);
        }
        public MeterLevels meterLevels;
        public DigitoolState state;
        
        public int meterbufferSize { get; private set; }

        // Read meter and update info. Meter data gets "converted" into MeterLevel class
        public virtual int ReadUpdates()
        {
            // Returns 1 without reading when not Normal. Otherwise it reads a full readbuffer of
            // totalReadbufferSize bytes from device address 0x410000, and the manager's result of
            // 0 means the buffer is ready for UpdateMeters.
            if (opState != DigitoolOpState.Normal) return 1;
            return manager.ReadBuffer(Index, readbuffer, totalReadbufferSize, 0x410000);
        }

        public uint pid;
        private DigitoolHardwareManager manager;
        /// <summary>
        /// Sets both the size of readbuffer and the length of every ReadUpdates read.
        /// </summary>
        public const int totalReadbufferSize = 1024;

        private byte idCode = 0x16;
    }


}
