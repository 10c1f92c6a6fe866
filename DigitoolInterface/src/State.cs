/*
 * Decodes a raw device state image into typed per-channel settings, decodes packed meter readings,
 * and provides a unit that loads its state from a file instead of a live connection. DigitoolState
 * owns a byte image sized by channel count. LoadStatefromBuffer fills the image, and Parse must
 * then run to copy each region into the public arrays and structs. Parse uses byte offsets that
 * start with the 8-channel layout and switches them to the 16-channel layout when needed. Most
 * regions are read as packed structs laid end to end, so each array's stride is the marshalled
 * size of its element type. MeterLevels turns one or two 36-byte banks of 4-bit readings into
 * channel-indexed arrays, and a bank that fails its check keeps its earlier values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using TomUtils;

namespace DigitoolInterface
{
    public class DigitoolState
    {
        /// <summary>
        /// Sets the length of every per-channel array and selects the layout in two places: the
        /// constructor tests for exactly 8 channels, while Parse tests for exactly 16.
        /// </summary>
        readonly int channels;
        public readonly UInt32 stateBufferSize;
        public readonly UInt32 stateReadAddress;
        
        /// <summary>
        /// Filled by LoadStatefromBuffer and read by every parse step; rawBuffer returns this same
        /// array rather than a copy.
        /// </summary>
        private byte[] rawStateBuffer;

        public byte presetMask;

        public byte[] inputMutes;
        public byte[] outputMutes;

        /// <summary>
        /// ParseMatrix copies these byte for byte, so each float takes the native in-memory form of
        /// four consecutive image bytes.
        /// </summary>
        public float[,] matrixGains;
        public byte[,] matrixPoints;

        /// <summary>
        /// The first index is the filter slot (5 slots on inputs, 7 on outputs) and the second is
        /// the channel.
        /// </summary>
        public Filter[,] inputFilters;
        public Filter[,] outputFilters;

        public Compressor[] inputComps;
        public Compressor[] outputComps;

        public Delay[] inputDelays;
        public Delay[] outputDelays;

        public Crossover[] outputCrossovers;
        public Gate[] inputGates;

        public Hardware[] inputHardware;
        public HardwareOut[] outputHardware;

        public string[] inputNames;
        public string[] outputNames;

        public LevelToMatrix[] inputlevelsMatrix;
        public LevelToMatrix[] outputlevelsMatrix;

        public MuteBus[] priorityMutes;

        public FunctionGenerator functionGenerator;
        public UnitIDSettings unitIDSettings;

        public CVSUtility[] cvsUtility;
        public CVSUtility[] serialUtility;

        /// <summary>
        /// One byte per matrix cell, copied in row-major order like matrixPoints.
        /// </summary>
        public byte[,] xPointMutes;

        public SecuritySetup security;

        public string[] savePresetNames;
        public string[] loadPresetNames;

        public bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Copies the given buffer to the start of the image. A shorter buffer leaves the remaining
        /// bytes from earlier loads in place, and a longer one makes Buffer.BlockCopy throw
        /// ArgumentException. Call Parse afterwards to refresh the decoded fields.
        /// </summary>
        public void LoadStatefromBuffer(byte[] buffer)
        {
            Buffer.BlockCopy(buffer, 0, rawStateBuffer, 0, buffer.Length);
        }

        #region Raw state buffer offsets

        /// <summary>
        /// These are the 8-channel positions; Parse overwrites them when channels is 16, and the
        /// new values stay in the instance. Neighbouring regions line up with element sizes: 8
        /// gates of 22 bytes starting at 1888 end at 2064, which is inputFilterAddress.
        /// </summary>
        int gateOffset = 1888;

        int inCompOffset = 3024;
        /// <summary>
        /// The gap of 3160 minus 3024 is 136 bytes, which holds eight 17-byte Compressor records.
        /// </summary>
        int outCompOffset = 3160;

        int inDelayOffset = 3296;
        int outDelayOffset = 3368;

        int outCrossoverOffset = 3504;

        /// <summary>
        /// The gap of 1848 minus 1792 is 56 bytes, which holds eight 7-byte Hardware records.
        /// </summary>
        int inHardwareOffset = 1792;
        int outHardwareOffet = 1848;

        int inputNamesOffset = 440;
        int outputNamesOffset = 512;

        int inputlevelsMatrixOffset = 3440;
        int outputlevelsMatrixOffset = 3472;

        int priorityMuteOffset = 76;
        int functionGeneratorOffset = 0x6ec;
        /// <summary>
        /// serialUtility's 124 nine-byte records start at 584 and end at 1700 (0x6a4), where the 8
        /// CVSUtility records begin; those end at 0x6ec, the function generator.
        /// </summary>
        int cvsUtilityOffset = 0x6a4;
        int serialUtilityOffset = 584;
        
        /// <summary>
        /// Parse skips 3 bytes after each preset offset, so 8 names of 9 bytes starting at 3595 end
        /// exactly at 3667.
        /// </summary>
        int savePresetOffset = 3592;
        int loadPresetOffset = 3667;

        /// <summary>
        /// ParseIDs fills bytes 0 to 59, so the security block directly follows it.
        /// </summary>
        int securityOffset = 60;

        #endregion

        #region Fixed sizes buffer offsets

        int inputFilterAddress = 0x810;
        int ouputFilterAddress = 0x9a0;



        /// <summary>
        /// An 8 by 8 grid of 4-byte gains starting at 120 spans 256 bytes and ends at 376,
        /// matrixPointOffset.
        /// </summary>
        int matrixGainOffset = 120;
        int matrixPointOffset = 376;

        int inputMuteOffset = 100;
        int outputMuteOffset = 108;

        int xPointOffset = 0xea0;
        
        #endregion


        /// <summary>
        /// Allocates every array once so that Parse only fills them, and their lengths never
        /// change. The filter slot counts, 4 priority mutes, 8 CVS records, 124 serial records and
        /// 8 preset names do not depend on the channel count.
        /// </summary>
        public DigitoolState(int channels)
        {
            this.channels = channels;

            //setting arrays here keeps too much logic out of our serialization
            this.inputMutes = new byte[channels];
            this.outputMutes = new byte[channels];

            this.matrixGains = new float[channels, channels];
            this.matrixPoints = new byte[channels, channels];
            xPointMutes = new byte[channels,channels];

            inputFilters = new Filter[5, channels];
            outputFilters = new Filter[7, channels];

            inputComps = new Compressor[channels];
            outputComps = new Compressor[channels];

            inputDelays = new Delay[channels];
            outputDelays = new Delay[channels];

            outputCrossovers = new Crossover[channels];
            inputGates = new Gate[channels];

            inputHardware = new Hardware[channels];
            outputHardware = new HardwareOut[channels];


            inputNames = new string[channels];
            outputNames = new string[channels];

            inputlevelsMatrix = new LevelToMatrix[channels];
            outputlevelsMatrix = new LevelToMatrix[channels];

            priorityMutes = new MuteBus[4];

            functionGenerator = new FunctionGenerator();
            unitIDSettings = new UnitIDSettings();

            cvsUtility = new CVSUtility[8];
            serialUtility = new CVSUtility[124];

            security = new SecuritySetup();

            savePresetNames = new string[8];
            loadPresetNames = new string[8];

            // Only exactly 8 channels selects the smaller image; any other count, including 16,
            // gets the larger one.
            if (channels == 8)
            {
                //mx16
                stateBufferSize = 0xee0;
                stateReadAddress = 0xff803000;
            }
            else
            {
                //mx32
                stateBufferSize = 0x1B28;
                stateReadAddress = 0xff802000;
            }
            // The image size is fixed here, and every parse offset plus its length must fall
            // inside it.
            rawStateBuffer = new byte[stateBufferSize];
        }

        public byte[] rawBuffer { get { return rawStateBuffer; }  }


        /// <summary>
        /// Decodes the whole image into the public fields and must follow LoadStatefromBuffer. The
        /// offset switch at the top has to happen before any region is read. After that, each step
        /// reads its own region, so their order does not affect the result.
        /// </summary>
        public void Parse()
        {
            // This is the name field width including one dropped trailing byte: 9 bytes give 8
            // characters and 10 give 9.
            Int32 stringLength = 9;

            if (channels == 16)
            {
                stringLength = 10;

                gateOffset = 0xc20;

                inCompOffset = 0x1500;
                outCompOffset = 0x1610;

                inDelayOffset = 0x1720;
                outDelayOffset = 0x17B0;

                outCrossoverOffset = 0x18C0;

                inHardwareOffset = 0xB60;
                outHardwareOffet = 0xBD0;

                inputNamesOffset = 0x568;
                outputNamesOffset = 0x608;

                inputlevelsMatrixOffset =  0x1840;
                outputlevelsMatrixOffset = 0x1880;

                priorityMuteOffset = 76;

                functionGeneratorOffset = 0xB4C;
                cvsUtilityOffset = 0xB04;
                serialUtilityOffset = 0x6a8;

                savePresetOffset = 0x1970;
                loadPresetOffset = 0x19bb;

                securityOffset = 60;


                inputFilterAddress = 0xd80;
                ouputFilterAddress = 0x10a0;


                matrixGainOffset = 104;
                matrixPointOffset = 0x468;

                inputMuteOffset= 0x1a08;
                outputMuteOffset = 0x1a18;

                xPointOffset = 0x1a28;
            }

            // Byte 96 holds presetMask in both layouts, since this position is not switched.
            presetMask = rawBuffer[96];

            ParseMutes();

            //matrix
            ParseMatrix();
            ParseInputFilters(inputFilterAddress);
            ParseOutputFilters(ouputFilterAddress);
            ParseStructArray(inputGates, gateOffset);
            ParseStructArray(inputComps, inCompOffset);
            ParseStructArray(outputComps, outCompOffset);

            ParseStructArray(inputDelays, inDelayOffset);
            ParseStructArray(outputDelays, outDelayOffset);

            ParseStructArray(outputCrossovers, outCrossoverOffset);

            //in/out hardware
            ParseStructArray(inputHardware, inHardwareOffset);
            ParseStructArray(outputHardware, outHardwareOffet);

            ParseStrings(inputNames, inputNamesOffset, stringLength);
            ParseStrings(outputNames, outputNamesOffset, stringLength);

            ParseStructArray(inputlevelsMatrix, inputlevelsMatrixOffset);
            ParseStructArray(outputlevelsMatrix, outputlevelsMatrixOffset);

            ParseStructArray(priorityMutes, priorityMuteOffset);

            // A single record is assigned directly instead of filling an existing array.
            functionGenerator = StructureFromBuffer<FunctionGenerator>(functionGeneratorOffset);

            ParseStructArray(cvsUtility, cvsUtilityOffset);
            ParseStructArray(serialUtility, serialUtilityOffset);

            // The 3 bytes before each preset name block are skipped; each name is a 9-byte field
            // that yields 8 characters.
            ParseStrings(savePresetNames, savePresetOffset+3, 9);
            ParseStrings(loadPresetNames, loadPresetOffset+3, 9);

            // The identity fields are always read from the very start of the image.
            ParseIDs(0);
            ParseSecurity(securityOffset);

        }

        /// <summary>
        /// Reads consecutive fixed-width text fields: 11 bytes (10 characters), then three 16-byte
        /// fields (15 characters each), then one byte. Starting from 0, the DHCP byte lands at 59.
        /// Padding inside a field is kept because ParseString does not trim.
        /// </summary>
        public void ParseIDs(int offset)
        {
            unitIDSettings.UnitName = ParseString(offset, 11);
            offset += 11;
            unitIDSettings.TcpIp = ParseString(offset, 16);
            offset += 16;
            unitIDSettings.Subnet = ParseString(offset, 16);
            offset += 16;
            unitIDSettings.Gateway = ParseString(offset, 16);
            offset += 16;
            unitIDSettings.DHCP = rawStateBuffer[offset];
            
            DigiIPv4Address dia = new DigiIPv4Address(unitIDSettings.TcpIp);
            dia.IPString = unitIDSettings.Subnet;
            dia.IPString = unitIDSettings.Gateway;

        }

        /// <summary>
        /// ParseIDs fills this field by field instead of marshalling it from the image, so the
        /// layout attribute plays no part in how it is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UnitIDSettings
        {
            public String UnitName;
            public String TcpIp;
            public String Subnet;
            public String Gateway;
            public byte DHCP;
        }

        /// <summary>
        /// Reads a lock byte, a 5-byte password field (4 characters) and a load byte; starting from
        /// 60 these cover bytes 60 to 66.
        /// </summary>
        public void ParseSecurity(int offset)
        {
            security.Lock = rawStateBuffer[offset];
            offset++;
            security.pass = ParseString(offset, 5);
            offset += 5;
            security.Load = rawStateBuffer[offset];
            offset++;

        }

        /// <summary>
        /// ParseSecurity sets only Lock, pass and Load.
        /// </summary>
        public struct SecuritySetup
        {
            public byte Lock;
            public String pass;
            public byte Load;
            public string temp_pass;
            public string dummy;
        }

        /// <summary>
        /// Decodes stringLength bytes as ASCII and drops the last one, so a 9-byte field gives 8
        /// characters. Null or padding bytes in the kept part remain as characters, and bytes above
        /// 0x7F become '?'. A length of 0 makes Substring throw.
        /// </summary>
        public String ParseString(int address, int stringLength)
        {
            byte[] strin = new byte[stringLength];
            Buffer.BlockCopy(rawStateBuffer, address, strin, 0, stringLength);
            String text = Encoding.ASCII.GetString(strin);
            return text.Substring(0, stringLength - 1);
            
        }

        /// <summary>
        /// Fills the whole array from back-to-back fields of equal width, moving the address
        /// forward by stringLength each time.
        /// </summary>
        public void ParseStrings(string[] stringArray, Int32 address, int stringLength)
        {
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = ParseString(address, stringLength);
                address += stringLength;
            }
        }

        /// <summary>
        ///  take a chunk of memory and turn it into a structure - just copies the bytes across
        /// </summary>
        public T StructureFromBuffer<T>(Int32 address)
        {
            // With Sequential layout and Pack = 1, the marshalled size is the sum of the field
            // sizes, and char fields marshal as one byte under the default ANSI character set. For
            // example, Filter comes to 1+2+2+4+1 = 10 bytes.
            int byteSize = Marshal.SizeOf(typeof(T));
            byte[] buffer = new byte[byteSize];
            Buffer.BlockCopy(rawStateBuffer, address, buffer, 0, byteSize);
            // Pinning keeps the array's address fixed while PtrToStructure reads it; multi-byte
            // fields are read in the machine's native byte order.
            GCHandle bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            T structRetVal = (T)Marshal.PtrToStructure(bufferHandle.AddrOfPinnedObject(), typeof(T));
            // The handle can be freed here because the built struct no longer refers to the
            // temporary array.
            bufferHandle.Free();
            return structRetVal;
        }

        /// <summary>
        /// Reads consecutive records, advancing by the marshalled size each time. For example, 8
        /// Delay records of 9 bytes starting at 3296 end at 3368, the output delay offset.
        /// </summary>
        void ParseStructArray<T>(T[] array, Int32 address)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = StructureFromBuffer<T>(address);
                address += Marshal.SizeOf(typeof(T));
            }
        }
        
        // 1 byte for every mute
        void ParseMutes()
        {
            // With 8 channels, input mutes occupy bytes 100 to 107 and output mutes bytes 108 to
            // 115.
            Buffer.BlockCopy(rawStateBuffer, inputMuteOffset, inputMutes, 0, inputMutes.Length);
            Buffer.BlockCopy(rawStateBuffer, outputMuteOffset, outputMutes, 0, outputMutes.Length);
        }

        void ParseMatrix()
        {
            // Buffer.BlockCopy counts bytes, not elements, so the gain length is the element count
            // times four bytes per float. The point and crosspoint arrays hold bytes, so their
            // element counts are already byte counts.
            Int32 gainLength = matrixGains.Length * 4;
            Int32 pointLength = matrixPoints.Length;
            Int32 xPointLength = xPointMutes.Length;


            Buffer.BlockCopy(rawStateBuffer, matrixGainOffset, matrixGains, 0, gainLength);
            Buffer.BlockCopy(rawStateBuffer, matrixPointOffset, matrixPoints, 0, pointLength);
            Buffer.BlockCopy(rawStateBuffer, xPointOffset, xPointMutes, 0, xPointLength);
        }

        /// <summary>
        /// Reads slot by slot, covering all channels of slot 0 before slot 1. With 8 channels and
        /// 10-byte filters, the 5 input slots take 400 bytes from 0x810 to 0x9a0, where the output
        /// filters start.
        /// </summary>
        public void ParseInputFilters(Int32 address)
        {
            for (int filterNum = 0; filterNum < 5; filterNum++)
            {
                for (int channel = 0; channel < channels; channel++)
                {
                    inputFilters[filterNum, channel] = StructureFromBuffer<Filter>(address);
                    address += Marshal.SizeOf(typeof(Filter));
                }
            }
        }

        public void ParseOutputFilters(Int32 address)
        {
            for (int filterNum = 0; filterNum < 7; filterNum++)
            {
                for (int channel = 0; channel < channels; channel++)
                {
                    outputFilters[filterNum, channel] = StructureFromBuffer<Filter>(address);
                    address += Marshal.SizeOf(typeof(Filter));
                }
            }
        }

        #region digitool structures
        /// <summary>
        /// Each record marshals to 9 bytes, which is the stride ParseStructArray uses for
        /// cvsUtility and serialUtility.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CVSUtility
        {
            public Int16 LevelMin;
            public Int16 LevelMax;
            public byte Target;
            public byte ControlType;
            public Int16 array;
            public byte status;
        };

        /// <summary>
        /// Each record marshals to 17 bytes: 2+4+4+4+2+1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Compressor
        {
            public Int16 threshold;
            public float ratio;
            public Int32 attack;
            public Int32 release;
            public Int16 gain;
            public byte bypass;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Crossover
        {
            public char AlignLow;
            public float LoCornFreq;
            public char AlignHigh;
            public float HiCornFreq;
            public byte bypass;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Delay
        {
            public float time;
            public float distance;
            public byte bypass;
        };
        [StructLayout( LayoutKind.Sequential, Pack = 1)]
        public struct Filter
        {
            public char type;
            public Int16 gain;
            public Int16 frequency;
            public float bw;
            public byte bypass;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FunctionGenerator
        {
            public float level;
            public byte waveform;
            public Int32 frequency;
            public Int32 inChan;
            public Int32 outChan;
        }

        /// <summary>
        /// Each record marshals to 22 bytes: five 4-byte fields plus two single-byte ones.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Gate
        {
            public float threshold;
            public float attenuation;
            public Int32 attack;
            public Int32 release;
            public Int32 hold;
            public char mode;
            public byte bypass;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Hardware
        {
            public char source;
            public Single sensitivity;
            public char polarity;
            public char phantom_pw;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct HardwareOut
        {
            public char polarity;
            public float level;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LevelToMatrix
        {
            public float level;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MuteBus
        {
            public byte master;
            public Int32 slaves;
        }
        #endregion digitool structures

    }

    public class UnitInfo
    {
        /// <summary>
        /// MX32 maps to 16 channels, while MX16 and Live map to 8, the two counts DigitoolState and
        /// MeterLevels are built around.
        /// </summary>
        public static int Channels(UnitType type)
        {
            if (type == UnitType.MX32)
                return 16;
            return 8;
        }

        /// <summary>
        /// Returns an empty string for any value outside the three named members.
        /// </summary>
        public static string Name(UnitType type)
        {
            switch (type)
            {
                case UnitType.MX16: return "MX16";
                case UnitType.Live: return "Live";
                case UnitType.MX32: return "MX32";
            }
            return "";
        }

    }

    /// <summary>
    /// a version that reads state files instead of live states
    /// </summary>
    public class DigitoolUnit32Test : DigitoolUnit
    {

        public DigitoolUnit32Test(DigitoolHardwareManager manager, uint index, uint pid) : base(manager, index, pid) {}

        /// <summary>
        /// As we are not connected, commands are ignored without contacting the unit.
        /// </summary>
        public override void WriteCommand(IDigitoolCommand cmd, bool overWriteExistingCommandInQueue)
        {
        }

        /// <summary>
        /// No error state possible, so always declare normal.
        /// </summary>
        public override DigitoolOpState getOpState()
        {
            return DigitoolOpState.Normal;
        }

        /// <summary>
        /// Reports 1 without reading anything.
        /// </summary>
        public override int ReadUpdates()
        {
            // do nothing
            return 1;
        }

        /// <summary>
        /// A cancelled dialog leaves the state buffer as it was, but ParseState still runs and the
        /// method returns true either way. A file longer than the state buffer makes
        /// LoadStatefromBuffer throw.
        /// </summary>
        public override bool readState()
        {
            // load state file here
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.FileName = ""; // Default file name
            dialog.DefaultExt = ".bin"; // Default file extension
            bool? result = dialog.ShowDialog();
            
            // Load the selected file into the state buffer
            if (result == true)
            {
                this.state.LoadStatefromBuffer(System.IO.File.ReadAllBytes(dialog.FileName));
            }


            ParseState();

            return true;
        }
    }

    public class MeterLevels
    {
        private readonly int nChannels;

        /// <summary>
        /// A per-bank decode target covering 8 channels. It keeps its last values between updates,
        /// so any level that updateBank does not rewrite is copied out unchanged.
        /// </summary>
        class bank
        {
            public UInt32[] outputLevels = new UInt32[8];            
            public UInt32[] inputLevels = new UInt32[8];

            public UInt32[] inputCompLevels = new UInt32[8];
            public UInt32[] outputCompLevels = new UInt32[8];

            public UInt32[] gateStatus = new UInt32[8];
        }

        public UInt32[] outputLevels;
        public UInt32[] inputLevels;

        public UInt32[] inputCompLevels;
        public UInt32[] outputCompLevels;

        public UInt32[] gateStatus;


        /// <summary>
        /// Both banks are always created, but the second is used only when nChannels is 16.
        /// </summary>
        List<bank> banks = new List<bank>();

        public MeterLevels(int nChannels)
        {
            this.nChannels = nChannels;

            outputLevels = new UInt32[nChannels];
            inputLevels = new UInt32[nChannels];
            inputCompLevels = new UInt32[nChannels];
            outputCompLevels = new UInt32[nChannels];
            gateStatus = new UInt32[nChannels];

            banks.Add(new bank());
            banks.Add(new bank());
        }

        UInt32 firstNibble(byte input)
        {
            // The low nibble goes to the even channel of a pair and the high nibble to the odd
            // one; 0xA3 gives 3 and 10.
            return (UInt32)(input & 0xF);
        }
        UInt32 secondNibble(byte input)
        {
            return (UInt32)((input & 0xF0) >> 4);
        }

        //4bits/0-15 per input meter
        bool updateBank(byte[] inputBuffer, bank _bank)
        {
            // Input pairs sit in 4-byte groups: a level byte, then a compressor byte two further
            // on. The loop reads levels at 2, 6, 10 and 14 and compressor levels at 4, 8, 12 and
            // 16.
            int bufferOffset = 2; // first 2 bytes make no sense
            
            //input levels, input comp levels
            for (int i = 0; i < 8; i += 2)
            {
                //first comes offset  0-7
                if (inputBuffer[bufferOffset - 1] == i)
                {
                    // Input levels change only when the preceding byte holds the pair's first
                    // channel index (byte 1 = 0, byte 5 = 2, byte 9 = 4, byte 13 = 6); compressor
                    // levels are taken in every case.
                    _bank.inputLevels[i] = firstNibble(inputBuffer[bufferOffset]);
                    _bank.inputLevels[i + 1] = secondNibble(inputBuffer[bufferOffset]);
                }
                _bank.inputCompLevels[i] = firstNibble(inputBuffer[bufferOffset + 2]);
                _bank.inputCompLevels[i + 1] = secondNibble(inputBuffer[bufferOffset + 2]);
                bufferOffset += 4; // skip 2 after 2 meters
            }
            
            //skip state - dont know what this is
            bufferOffset = 18;

            //output levels, output comp levels
            for (int i = 0; i < 8; i += 2)
            {
                // Output groups have the same shape starting at byte 18: levels at 18, 22, 26 and
                // 30 and compressor levels two bytes later, with no index check.
                _bank.outputLevels[i] = firstNibble(inputBuffer[bufferOffset]);
                _bank.outputLevels[i + 1] = secondNibble(inputBuffer[bufferOffset]);
                _bank.outputCompLevels[i] = firstNibble(inputBuffer[bufferOffset + 2]);
                _bank.outputCompLevels[i + 1] = secondNibble(inputBuffer[bufferOffset + 2]);
                bufferOffset += 4; // skip 2 after 2 meters
            }

            //gate status, one bit per channel
            UInt32 gateBit = 1;
            for (int i = 0; i < 8; i++)
            {
                // Stores the masked bit rather than 0 or 1, so byte 34 = 0x05 gives channel 0 the
                // value 1 and channel 2 the value 4, with all others 0. Any nonzero value means
                // the gate bit is set.
                _bank.gateStatus[i] = inputBuffer[34] & gateBit;
                gateBit <<= 1;
            }

            return true;
        }
        /// <summary>
        /// inputBuffer must hold at least 36 bytes, or 72 when nChannels is 16, or Buffer.BlockCopy
        /// throws.
        /// </summary>
        public bool updateFromBuffer(byte[] inputBuffer, int size)
        {
            byte[] meterBuffer = new byte[36];

            Buffer.BlockCopy(inputBuffer, 0, meterBuffer, 0, meterBuffer.Length);
            bool firstBankValid = true;
            // A bank counts as valid only when each odd byte from 3 to 33 (16 bytes) is nonzero.
            // An invalid first bank is skipped, channels 0 to 7 keep their previous values, and
            // processing continues.
            for (int i = 3; i <= 33; i += 2)
            {
                if (meterBuffer[i] == 0)
                {
                    firstBankValid = false;
                    break;
                }
            }

            if (firstBankValid)
            {
                updateBank(meterBuffer, banks[0]);

                //copy bank0 across
                for (int i = 0; i < 8; i++)
                {
                    outputLevels[i] = banks[0].outputLevels[i];
                    inputLevels[i] = banks[0].inputLevels[i];
                    inputCompLevels[i] = banks[0].inputCompLevels[i];
                    outputCompLevels[i] = banks[0].outputCompLevels[i];
                    gateStatus[i] = banks[0].gateStatus[i];
                }
            }

            
            // only read other buffer when 16 channels 
            if(nChannels == 16)
            {
                // The second bank occupies bytes 36 to 71, and the check reads those same bytes
                // from inputBuffer at i + 36. A failure returns false after the first bank may
                // already have been applied, leaving channels 8 to 15 unchanged.
                Buffer.BlockCopy(inputBuffer, meterBuffer.Length, meterBuffer, 0, meterBuffer.Length);
                for (int i = 3; i <= 33; i += 2)
                {
                    if (inputBuffer[i + 36] == 0)
                        return false;
                }
                updateBank(meterBuffer, banks[1]);

                //copy bank1 across
                for (int i = 0; i < 8; i++)
                {
                    outputLevels[i+8] = banks[1].outputLevels[i];
                    inputLevels[i+8] = banks[1].inputLevels[i];
                    inputCompLevels[i+8] = banks[1].inputCompLevels[i];
                    outputCompLevels[i+8] = banks[1].outputCompLevels[i];
                    gateStatus[i+8] = banks[1].gateStatus[i];
                }

            }

            // Also returned when the first bank was skipped as invalid.
            return true;
        }

    }
}
