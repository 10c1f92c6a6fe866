/*
 * Runs a background STA worker thread that talks to attached USB units through native DLL calls,
 * with each worker cycle about 100 ms apart. In each cycle the worker may poll device presence,
 * then applies any pending active-unit switch, may read meters and control updates from the active
 * unit, packs queued commands into one write packet and ages commands awaiting an echo. Callers on
 * any thread queue commands with WriteCommand and choose a unit with SetActive; both are guarded
 * by CommandQueueLockObject, which also serializes most native calls. Replies are read as 32-byte
 * records and matched against sent commands, so echoes are told apart from changes made on the
 * unit itself. Those changes are reported through events. start must succeed before anything is
 * sent, and SignalStopThread ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using TomUtils;
using System.IO;

namespace DigitoolInterface
{
    public class DigitoolHardwareManager
    {
        /// <summary>
        /// Upper bound in bytes for one write packet; PerformCommandSending packs queued commands
        /// into sendBuffer until the next one would pass this size.
        /// </summary>
        private const int maxPacketSizeBytes = 136;
        /// <summary>
        /// Sleep at the top of each worker cycle; polling and reading run on every 5th and every
        /// 2nd cycle of this length.
        /// </summary>
        private const int commandSendIntervalMS = 100;
        private const int devicePresencePollIntervalMS = 500;
        private const int meterReadIntervalMS = 100;
        /// <summary>
        /// Wait between read attempts in SetVersion; its 10 attempts give about 2 s.
        /// </summary>
        private const int unitSettingReadIntervalMS = 200;
        /// <summary>
        /// Named system mutex taken in start with a 1 s timeout, so a second manager waiting on the
        /// same name cannot start while another thread holds it.
        /// </summary>
        private Mutex HardwareMutex = new Mutex(false,"peaveyelectronics.com DigitoolManager");
        /// <summary>
        /// Settle time after the device count changes, before units are queried; it is doubled to
        /// 5000 ms if any unit reports PID_DIGITOOL32.
        /// </summary>
        private readonly int msDelayOnUnitDetection = 2500;

        /// <summary>
        /// A nonzero value makes the worker loop exit before its next cycle.
        /// </summary>
        private int stop;
        private Thread thread;
        /// <summary>
        /// Pending switch request written by SetActive under the lock; CheckForActiveUnitSwitch
        /// takes it and clears it.
        /// </summary>
        private DigitoolUnit newActiveUnit;
        /// <summary>
        /// Shared by the read path and the write path, so only the first failing transfer is
        /// logged, and recovery is logged once.
        /// </summary>
        private bool bFailed;
        /// <summary>
        /// Last value from GetNumDevices; it can exceed Digitools.Count when some units fail to be
        /// read.
        /// </summary>
        private int deviceCount;

        private readonly object CommandQueueLockObject = new object();
        private Queue<IDigitoolCommand> commandQueue = new Queue<IDigitoolCommand>();
        /// <summary>
        /// Commands already written to the unit that are still waiting for a matching reply;
        /// entries leave on a match or after aging out.
        /// </summary>
        private List<timeStampedCommand> sentCommands = new List<timeStampedCommand>();
        class timeStampedCommand
        {
            /// <summary>
            /// The stamp counts worker cycles since sending and starts at 0.
            /// </summary>
            public timeStampedCommand(IDigitoolCommand cmd)
            {
                command = cmd;
                timeStamp = 0;
            }
            public IDigitoolCommand command
            {
                get;
                private set;
            }
            public int timeStamp
            {
                get;
                private set;
            }

            public void increaseTimeStamp()
            {
                ++timeStamp;
            }
        }
        /// <summary>
        /// Follow-up actions waiting on a reply; when a parsed reply matches commandToWaitFor, one
        /// action runs and every entry matching that reply is removed.
        /// </summary>
        private List<MuteEventDetectedCallbackDisptacher> EventCommands = new List<MuteEventDetectedCallbackDisptacher>();
        class MuteEventDetectedCallbackDisptacher
        {
            public IDigitoolCommand commandToWaitFor;
            public Action operationtoPerform;
        }
        /// <summary>
        /// Reused for every packet; only the first index bytes filled in PerformCommandSending are
        /// written.
        /// </summary>
        private byte[] sendBuffer = new byte[maxPacketSizeBytes];
        public ObservableCollection<DigitoolUnit> Digitools = new ObservableCollectionEx<DigitoolUnit> ();

        /// <summary>
        /// DeviceAddRemove, SecurityChanged, StateChanged and CommandUpdateFromUnit are raised
        /// through the WPF dispatcher; DeviceOpStateChanged, metersChanged and UnlockEvent are
        /// raised directly on the worker thread.
        /// </summary>
        public event Action<int> DeviceAddRemove;
        public event Action<DigitoolUnit> DeviceOpStateChanged;
        public event Action<IDigitoolCommand> CommandUpdateFromUnit;
        public event Action<MeterLevels> metersChanged;
        public event Action<DigitoolUnit> StateChanged;
        public event Action<double> UnlockEvent;
        public event Action<double> SecurityChanged;

        public DigitoolHardwareManager(System.IO.StreamWriter file=null)
        {
        }

        /// <summary>
        /// Taking the queue lock serializes this native read with the other native calls made under
        /// that lock.
        /// </summary>
        public int ReadBuffer(uint unit, byte[] pBuff, uint sizeBytes, ulong address)
        {
                lock (CommandQueueLockObject)
                {
                    return NativeMethods.ReadBuffer(unit,  pBuff, sizeBytes,  address);
                }
        }

        public int WriteBuffer(uint index, byte[] buffer, int length, uint address)
        {
                lock (CommandQueueLockObject)
                {
                    return NativeMethods.WriteBuffer(index, buffer, (uint)length, address);
                }
        }

        /// <summary>
        /// Returns false without starting if the mutex is not acquired within 1 s. Because
        /// deviceCount starts at 0, the first poll rebuilds the unit list whenever any device is
        /// present.
        /// </summary>
        public bool start()
        {
            if (!HardwareMutex.WaitOne(TimeSpan.FromSeconds(1),false))
            {
                return false;
            }
            thread = new Thread(ThreadFunction);
            thread.SetApartmentState(ApartmentState.STA);
            ActiveUnit = null;
            thread.Start();
            return true;
        }
        ~DigitoolHardwareManager() {
            // stop thread if still running
            if (thread != null && thread.ThreadState == ThreadState.Running)
            {
                HardwareMutex.ReleaseMutex();
                SignalStopThread();
                thread.Join();
            }
        }
        /// <summary>
        /// Only raises the flag; the worker finishes its current cycle before it sees the change.
        /// </summary>
        public void SignalStopThread()
        {
            ++stop;
        }


     
        /// <summary>
        /// Queues a VERSION command on the unit and sends it at once. PerformCommandSending writes
        /// to ActiveUnit, which is the unit passed in from CheckForActiveUnitSwitch. It then reads
        /// without meters up to 10 times, 200 ms apart, until a VE reply parsed by
        /// ParseUnitControlUpdates fills FWString. This blocks the worker for up to about 2 s.
        /// </summary>
        void SetVersion(DigitoolUnit unit)
        {
            unit.WriteCommand(new DigitoolSingleStringCommand("VERSION"),true);
            PerformCommandSending();
            for (int i = 0; i < 10; ++i)
            {
                Thread.Sleep(unitSettingReadIntervalMS);
                ReadSettingsFromActiveUnit(false);
                if (unit.FWString.Length  > 0)
                    break;
            }
        }


        /// <summary>
        /// Runs on the worker every 5th cycle. If the count has changed it rebuilds the list, and
        /// if not it only re-reads each unit's op state.
        /// </summary>
        public void PollUnits()
        {
            try
            {
                int newCount = 0;
                lock (CommandQueueLockObject)
                {
                    newCount = NativeMethods.GetNumDevices();
                }
                // A change in device count rebuilds the whole unit list and drops every queued
                // command, because the queued commands belong to the old unit set. The count is
                // kept apart from the list, which leaves out units whose state cannot be read.
                if (newCount != deviceCount)
                {
                    deviceCount = newCount;
                    Digitools.Clear();
                    lock (CommandQueueLockObject)
                    {
                        commandQueue.Clear();
                    }
                    if (newCount != 0)
                    {
                        bool foundDigitool32 = false;
                        for (uint index = 0; index < newCount; index++)
                        {
                            if (NativeMethods.GetPID(index) == DigitoolUnit.PID_DIGITOOL32)
                            {
                                foundDigitool32 = true;
                            }
                        }
                        // For example, two units with one Digitool32 wait 5000 ms, and two units
                        // with none wait 2500 ms.
                        Thread.Sleep(foundDigitool32 ? msDelayOnUnitDetection*2 : msDelayOnUnitDetection);
                    }
                    else
                    {
                        ActiveUnit = null;
                    }
                    // A unit whose getOpState or readState throws is logged and left out of
                    // Digitools but still counted in deviceCount, so it is not retried until the
                    // count changes again.
                    for (uint index = 0; index < newCount; index++)
                    {
                        uint PID;
                        lock (CommandQueueLockObject)
                        {
                             PID = NativeMethods.GetPID(index);
                        }
                        var unit = new DigitoolUnit(this, index, PID);
                        

                        try
                        {
                            // Only units in the Normal op state have their full state read here;
                            // units in other states are listed with their op state alone.
                            unit.opState = unit.getOpState();
                            if (unit.opState == DigitoolOpState.Normal)
                                unit.readState();
                            Digitools.Add(unit);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message + "\n");
                        }
                    }
                    if (Digitools.Count > 0)
                    {
                        // Only records the first unit as pending; CheckForActiveUnitSwitch applies
                        // it later in this same cycle, because polling runs first.
                        SetActive(Digitools[0]);
                    }
                    if (DeviceAddRemove != null)
                    {
                        if (Application.Current != null)
                        {
                            // Invoke waits for the UI handlers to return before the worker
                            // continues.
                            Application.Current.Dispatcher.Invoke(new Action(() => DeviceAddRemove(Digitools.Count)));
                        }
                    }
                }
                else
                {
                    if (Digitools.Count > 0)
                    {
                        foreach (var unit in Digitools)
                        {
                            try
                            {
                                // A unit whose op state can no longer be read is logged and keeps
                                // its old state; it is not removed from the list.
                                var newState = unit.getOpState();
                                if (newState != unit.opState)
                                {
                                    unit.opState = newState;
                                    // warmup
                                    if (DeviceOpStateChanged != null)
                                    {
                                        DeviceOpStateChanged(unit);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e.Message + "\n");
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Can be called from any thread; the switch takes effect on the worker's next cycle, and
        /// if several calls come first only the last one counts.
        /// </summary>
        public void SetActive(DigitoolUnit unit)
        {
            lock (CommandQueueLockObject)
            {
                newActiveUnit = unit;
            }
        }

        private void CheckForActiveUnitSwitch()
        {
            
            // Taking and clearing the request under the lock means each request is applied once.
            DigitoolUnit na = null;
            lock (CommandQueueLockObject)
            {
                na = newActiveUnit;
                newActiveUnit = null;
            }
            if (na != null)
            {
                if (ActiveUnit !=null && ActiveUnit != na) 
                    ActiveUnit.Active = false;
                // Choosing the unit that is already active has no further effect.
                if (ActiveUnit != na)
                {
                    ActiveUnit = na;
                    ActiveUnit.Active = true;
                    // Only a Normal unit has its state and firmware version read; SetVersion can
                    // block the worker for about 2 s.
                    if (ActiveUnit.opState == DigitoolOpState.Normal)
                    {
                        ActiveUnit.readState();
                        SetVersion(ActiveUnit);
                    }
                    if (DeviceAddRemove != null && Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => DeviceAddRemove(Digitools.Count)));
                    }
                }
            }
        }
      

        /// <summary>
        /// Counter example: cycles 0, 5 and 10 poll, and cycles 0, 2 and 4 read. Reading comes
        /// before sending, so echoes of the last packet are matched before cleanup ages them.
        /// Cleanup runs after sending, so a command sent in this cycle already gets stamp 1.
        /// </summary>
        void ThreadFunction()
        {
            int ct = 0;
            while (stop == 0)
            {
                Thread.Sleep(commandSendIntervalMS);
                if (ct % 5 == 0)
                {
                    PollUnits();
                }
                CheckForActiveUnitSwitch();
                if (ct % 2 == 0)
                    ReadSettingsFromActiveUnit();
                PerformCommandSending();
                ++ct;
                cleanUpSentCommands();
            }
        }

        public DigitoolUnit ActiveUnit { get; private set; }
        /// <summary>
        /// ReadUpdates fills ActiveUnit.readbuffer and returns 0 on success; any other result skips
        /// all parsing for this cycle. Parse failures are rethrown with a prefixed message to the
        /// caller.
        /// </summary>
        void ReadSettingsFromActiveUnit(bool readMeters = true)
        {
            if (ActiveUnit == null)
                return;


            int res = ActiveUnit.ReadUpdates();
            if (res != 0)
            {
                if (!bFailed)
                {
                    Console.WriteLine("ReadBuffer fail... result " + res + "\n");
                    bFailed = true;
                }
                return;
            }
            else
            {
                if (bFailed)
                    Console.WriteLine("ReadBuffer sucess\n");
                bFailed = false;
            }

            // parse meters
            if (readMeters)
            {
                try
                {
                    if (metersChanged != null)
                    {
                        // UpdateMeters is called only while metersChanged has subscribers, and
                        // meterLevels is passed on only when it returns true.
                        if (ActiveUnit.UpdateMeters())
                        {
                            metersChanged(ActiveUnit.meterLevels);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Exception parsing meter data:\n" + ex.Message);
                }
            }
            try
            {
                ParseUnitControlUpdates(ActiveUnit.readbuffer);
            }
            catch (Exception e)
            {
                throw new Exception("Exception parsing control updates:\n" + e.Message);
            }
        }

        /// <summary>
        /// The buffer holds the meter region of meterbufferSize bytes, then 32-byte records. For
        /// example, with a length of 200 and a meter size of 40, records start at 40, 72, 104, 136
        /// and 168, since 168 + 32 = 200 still fits. The loop stops early at the first record the
        /// parser rejects.
        /// </summary>
        public void ParseUnitControlUpdates(byte[] buffer)
        {

            byte[] tmpBuff = new byte[32];
            if (ActiveUnit == null)
                return;
            for (int ptr = ActiveUnit.meterbufferSize; ptr + 32 <= buffer.Length; ptr += 32)
            {
                Buffer.BlockCopy(buffer, ptr, tmpBuff, 0, 32);
                var command = DigitoolCommandParser.Parse(tmpBuff);
                if (command == null)
                    break;
                Console.WriteLine("Rescived: " + command.asString());
                // Records whose first two bytes are 'S' and 0 skip the keyword switch. Others are
                // read as ASCII and split at NUL, '%' or space, so the first token selects the
                // case and, for VE, the second token becomes FWString.
                if (command.asBuffer()[0] != 'S' || command.asBuffer()[1] != 0)
                {
                    string s = System.Text.Encoding.ASCII.GetString(command.asBuffer(), 0, (int)command.sizeBytes());

                    var heading = (s.Split(new char[] {'\0', '%',' '}));
                    switch (heading[0])
                    {
                        case "SECURITY":
                            if (SecurityChanged != null && Application.Current != null)
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => SecurityChanged(command.Value)));
                            break;
                        case "UNLOCK":
                            if (UnlockEvent != null)
                                UnlockEvent(command.Value);
                            break;
                        case "VE":
                            ActiveUnit.FWString = heading[1];
                            break;
                        case "ID":
                            ActiveUnit.readState();
                            break;
                        case "LOADP":
                            // this one is special
                            // this function can be called several times in a row when we switch programs
                            if(ActiveUnit.Type == UnitType.MX32) Thread.Sleep(4000);
                            ActiveUnit.readState();
                            if (StateChanged != null)
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => StateChanged(ActiveUnit)));
                            break;

                        case "COPYIN":
                        case "COPYOUT":
                        case "CLEARMATRIX":
                        case "SAVEP":
                            ActiveUnit.readState();
                            if (StateChanged != null)
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => StateChanged(ActiveUnit)));
                            break;
                    }
                }
                bool bRecieved = false;
                // A reply matching any sent command counts as an echo. All matching entries are
                // removed, and echoes are not passed on to CommandUpdateFromUnit.
                if (sentCommands.RemoveAll(x => (x.command.Matches(command))) != 0)
                {
                    bRecieved = true;
                }


                lock (CommandQueueLockObject)
                {
                    // see MuteEventDetectedCallbackDisptacher
                    int index = EventCommands.FindLastIndex(e => e.commandToWaitFor.Matches(command));
                    if (index != -1)
                    {
                        EventCommands[index].operationtoPerform();
                        EventCommands.RemoveAll(e => e.commandToWaitFor.Matches(command));
                    }
                }
                // Only replies that match no sent command are reported as updates from the unit.
                if (CommandUpdateFromUnit != null && !bRecieved)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => CommandUpdateFromUnit(command)));
                    }
                    Console.WriteLine("read update\n");
                }
            }
            if (sentCommands.Count > 0)
            {
                Console.WriteLine("commands in buffer " + sentCommands.Count);
            }
        }

        /// <summary>
        /// Aging example: a command sent in cycle n reaches stamp 1 in n, 2 in n+1 and 3 in n+2,
        /// and is dropped in n+3 when it reaches 4. Because reads run on every second cycle only,
        /// it gets one or two chances to be matched.
        /// </summary>
        void cleanUpSentCommands()
        {
            // we assume every command takes 3 cycles to process
            foreach (var item in sentCommands)
            {
                item.increaseTimeStamp();
            }
            // correct for lossed packets
            sentCommands.RemoveAll(x => x.timeStamp > 3);
        }

        void PerformCommandSending()
        {

            if (ActiveUnit == null)
                return;
            try
            {
                IDigitoolCommand toSend = null;
                uint index = 0;

                lock (CommandQueueLockObject)
                {
                    // Packing example with 32-byte commands: indexes 0, 32, 64 and 96 pass the
                    // check against 136 - 32 = 104, giving 128 bytes. At 128 the check fails, and
                    // the rest stay queued for the next cycle.
                    while (commandQueue.Count > 0 && index <= maxPacketSizeBytes - commandQueue.First().sizeBytes())
                    {
                        toSend = commandQueue.Dequeue();
                        Buffer.BlockCopy(toSend.asBuffer(), 0, sendBuffer, (int)index, (int)toSend.sizeBytes());
                        index += toSend.sizeBytes();
                        sentCommands.Add(new timeStampedCommand(toSend));
                        // A PHANTOMPOW or SENSITIVITY command, whatever its channel or value, is
                        // always the last command in its packet.
                        if (toSend.MatchesIgnoreValueAndChannel(new DigitoolIndexedStringNumericCommand("PHANTOMPOW", 1)) ||
                            toSend.MatchesIgnoreValueAndChannel(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1)))
                        {
                            break;
                        }
                    }
                }
                if (index == 0)
                    return;
                // The packet always goes to the current active unit, whichever unit was active
                // when the commands were queued.
                int results = WriteBuffer(ActiveUnit.Index, sendBuffer, (int)index, 0x410800u);
                if (results != 0)
                {
                    if (!bFailed)
                    {
                        Console.WriteLine("USB Write transfer result fail: " + results); 
                        bFailed = true;
                    }
                }
                else
                {
                    if (bFailed)
                        Console.WriteLine("USB Write transfer result success: "); 
                    bFailed = false;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Both counters are read under the queue lock, so each returns a snapshot that may change
        /// at once.
        /// </summary>
        public int NumCommandsInSentQueue()
        {
            int count = 0;
            lock (CommandQueueLockObject)
            {
                count = sentCommands.Count;
            }
            return count;
        }
        public int NumCommandsInQueue()
        {
            int count = 0;
            lock (CommandQueueLockObject)
            {
                count = commandQueue.Count;
            }
            return count;
        }


        /// <summary>
        /// Needs at least three commands. The first is queued now, and once a reply matching it is
        /// parsed, the second and third are queued in that order from the worker thread.
        /// </summary>
        public void WriteCommand(IDigitoolCommand[] cmds)
        {
            lock (CommandQueueLockObject)
            {
                commandQueue.Enqueue(cmds[0]);
                var d = new MuteEventDetectedCallbackDisptacher();
                d.commandToWaitFor = cmds[0];
                d.operationtoPerform = () => { WriteCommand(cmds[1]); WriteCommand(cmds[2]); };
                EventCommands.Add(d);
            }
        }
        /// <summary>
        /// With overwriteExisting, every queued command that matches cmd apart from its value takes
        /// cmd's contents in place. So repeated writes to one control collapse into one queued
        /// command carrying the latest value. Commands matching the indexed pattern built below,
        /// apart from value and channel, are never overwritten, and cmd is appended only when
        /// nothing was overwritten.
        /// </summary>
        public void WriteCommand(IDigitoolCommand cmd, bool overwriteExisting = false)
        {
            lock (CommandQueueLockObject)
            {
                bool foundAndOverwritten = false;
                if (overwriteExisting)
                {
                    foreach (var command in commandQueue)
                    {
                        var x = new DigitoolIndexedNumericCommand() { command = 0x53, channel = 1, func = 4, subfunc = 11 };
                        if (command.MatchesIgnoreValue(cmd) && !command.MatchesIgnoreValueAndChannel(x))
                        {
                            command.CopyFrom(cmd);
                            foundAndOverwritten = true;
                        }
                    }
                }
                if(!foundAndOverwritten)
                    commandQueue.Enqueue(cmd);
            }
        }



        /// <summary>
        /// Cdecl entry points into the two native DLLs; callers here treat a zero result from
        /// WriteBuffer or ReadBuffer as success.
        /// </summary>
        static class NativeMethods
        {
            const string winUsbdllPath = @"..\dll\WinUSBDriverInterface.dll";
            const string setupApidllPath = @"..\dll\SetupApiInterface.dll";



            [DllImport(winUsbdllPath, CallingConvention = CallingConvention.Cdecl)]
            public static extern int WriteBuffer(uint unit, byte[] pBuff, uint sizeBytes, ulong address);

            [DllImport(winUsbdllPath, CallingConvention = CallingConvention.Cdecl)]
            public static extern int ReadBuffer(uint unit, byte[] pBuff, uint sizeBytes, ulong address);

            [DllImport(setupApidllPath, CallingConvention = CallingConvention.Cdecl)]
            public static extern int GetNumDevices();

            [DllImport(setupApidllPath, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint GetPID(uint unit);
        }

    }

}
