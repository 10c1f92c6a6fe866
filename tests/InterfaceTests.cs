/*
 * Exercises the Digitool interface library: the command parser and the text, binary and match
 * forms of each command family, DigitoolState's byte-image layout, MeterLevels' bank decoding,
 * DigitoolUnit against the native device library that DeviceStandIn resolves, and
 * DigitoolHardwareManager's command queue. Most tests build 32-byte records or raw images by hand,
 * pass them to Parse or updateFromBuffer, and compare the fields that come out. Unit tests fetch
 * the op state and call readState before reading Name or meters, and set opState to Normal before
 * writing, because a unit in any other state queues nothing.
 */
using System;
using System.Linq;
using System.Text;
using DigitoolInterface;
using Xunit;

namespace Tests
{
    public class WireProtocolTests
    {
        /// <summary>
        /// Pads ASCII text into a zeroed 32-byte record, so the bytes after the text stay zero; a
        /// text shorter than 32 bytes always ends at the first zero.
        /// </summary>
        static byte[] Record(string text)
        {
            var record = new byte[32];
            Encoding.ASCII.GetBytes(text).CopyTo(record, 0);
            return record;
        }

        /// <summary>
        /// Each case is a text the unit sends, ending in '%'; it must parse into the expected class
        /// and print back byte for byte, which checks that parsing and asString agree for every
        /// text family.
        /// </summary>
        [Theory]
        [InlineData("SENSITIVITY 3 -10%", typeof(DigitoolIndexedStringNumericCommand))]
        [InlineData("INPUTNAME 2 Lead Vox%", typeof(DigitoolIndexedStringStringCommand))]
        [InlineData("SC 1 LEVEL 5%", typeof(DigitoolIndexedDualStringNumericCommand))]
        [InlineData("SC 1 MUTE ALL 1%", typeof(DigitoolIndexedDualStringNumericCommand))]
        [InlineData("LOADP 3%", typeof(DigitoolIndexedStringCommandNoArgument))]
        [InlineData("ID MYUNIT%", typeof(DigitoolDualStringCommand))]
        public void TextFromTheUnitParsesToItsFamilyAndPrintsBack(string text, Type family)
        {
            var command = DigitoolCommandParser.Parse(Record(text));

            Assert.IsType(family, command);
            Assert.Equal(text, command.asString());
        }

        [Fact]
        public void BinaryRecordAndSingleStringParse()
        {
            // A binary record: asBuffer writes the fields into the first bytes of the record, and
            // the rest stays zero as in a real 32-byte read.
            var sent = new DigitoolIndexedNumericCommand() { channel = 3, func = 11, subfunc = 27, value = 0x8000 };
            var record = new byte[32];
            sent.asBuffer().CopyTo(record, 0);

            var binary = DigitoolCommandParser.Parse(record) as DigitoolIndexedNumericCommand;
            Assert.True(binary.Matches(sent));
            // The string prints each 16-bit field as its two bytes, low byte first: channel 3 is
            // 0300, func 11 is 0B00, subfunc 27 is 1B00, and value 0x8000 is 0080.
            Assert.Equal("5300 0300 0B00 1B00 0080", binary.asString());

            var text = DigitoolCommandParser.Parse(Record("SENSITIVITY 3 -10%"));
            Assert.Equal(3, (text as DigitoolIndexedStringNumericCommand).index);
            // The numeric argument is signed, so "-10" gives Value -10 through the
            // IDigitoolCommand interface.
            Assert.Equal(-10, text.Value);

            var lockCommand = DigitoolCommandParser.Parse(Record("LOCK%"));
            Assert.IsType<DigitoolSingleStringCommand>(lockCommand);
            Assert.Equal("LOCK%", lockCommand.asString());
            // A command made from the bare name "LOCK" matches the parsed one, so asString adds
            // the '%' and the name is stored without it.
            Assert.True(lockCommand.Matches(new DigitoolSingleStringCommand("LOCK")));
        }

        [Fact]
        public void DualStringNumberAndTextStayTogether()
        {
            var dhcp = new DigitoolDualStringCommand("DHCP", "1");
            // Setting Value on a dual-string command rewrites its text argument, so the printed
            // command shows 0 rather than the "1" it was built with.
            dhcp.Value = 0;
            Assert.Equal("DHCP 0%", dhcp.asString());

            var security = DigitoolCommandParser.Parse(Record("SECURITY 2%"));
            // ReturnCopy keeps the number parsed from the text argument.
            Assert.Equal(2, security.ReturnCopy().Value);
        }

        [Fact]
        public void UnknownNamesThrowAndAnEmptyRecordIsNull()
        {
            Assert.Throws<ArgumentException>(() => DigitoolCommandParser.Parse(Record("NOSUCH 1%")));
            // Name lookup is case-sensitive: the known name in lowercase throws just like an
            // unknown one.
            Assert.Throws<ArgumentException>(() => DigitoolCommandParser.Parse(Record("sensitivity 1 2%")));
            // An all-zero record, which is what an empty read gives, parses to null and does not
            // throw.
            Assert.Null(DigitoolCommandParser.Parse(new byte[32]));
        }

        /// <summary>
        /// The three match levels compare fewer fields each time: Matches compares all of them,
        /// MatchesIgnoreValue drops the value, and MatchesIgnoreValueAndChannel drops the channel
        /// as well, but the control (func and subfunc, or the name) must still agree.
        /// </summary>
        [Fact]
        public void MatchLevelsDropValueThenChannel()
        {
            var numeric = new DigitoolIndexedNumericCommand() { channel = 1, func = 4, subfunc = 16, value = 1 };
            var otherValue = new DigitoolIndexedNumericCommand() { channel = 1, func = 4, subfunc = 16, value = 0 };
            var otherChannel = new DigitoolIndexedNumericCommand() { channel = 2, func = 4, subfunc = 16, value = 0 };
            var otherControl = new DigitoolIndexedNumericCommand() { channel = 1, func = 4, subfunc = 18, value = 1 };
            Assert.True(numeric.Matches(numeric.ReturnCopy()));
            Assert.False(numeric.Matches(otherValue));
            Assert.True(numeric.MatchesIgnoreValue(otherValue));
            Assert.False(numeric.MatchesIgnoreValue(otherChannel));
            Assert.True(numeric.MatchesIgnoreValueAndChannel(otherChannel));
            Assert.False(numeric.MatchesIgnoreValueAndChannel(otherControl));

            var text = new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 5);
            Assert.True(text.Matches(text.ReturnCopy()));
            Assert.False(text.Matches(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 6)));
            Assert.True(text.MatchesIgnoreValue(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 6)));
            Assert.False(text.MatchesIgnoreValue(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 2, 6)));
            Assert.True(text.MatchesIgnoreValueAndChannel(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 2, 6)));
            Assert.False(text.MatchesIgnoreValueAndChannel(new DigitoolIndexedStringNumericCommand("MAXOUTLEVEL", 1, 5)));
            // Commands of different families never match, even when value and channel are ignored.
            Assert.False(text.MatchesIgnoreValueAndChannel(numeric));
        }
    }

    public class StateTests
    {
        static void Put(byte[] image, int offset, string text)
        {
            Encoding.ASCII.GetBytes(text).CopyTo(image, offset);
        }

        /// <summary>
        /// Each row gives one model's layout: channel count, name length, then the offsets of the
        /// input and output names, input and output mutes, input filters and input compressors in
        /// the raw image.
        /// </summary>
        [Theory]
        [InlineData(8, 9, 440, 512, 100, 108, 0x810, 3024)]
        [InlineData(16, 10, 0x568, 0x608, 0x1a08, 0x1a18, 0xd80, 0x1500)]
        public void ParsePutsEachValueInItsField(int channels, int nameLength, int inNames, int outNames,
            int inMutes, int outMutes, int inFilters, int inComps)
        {
            var state = new DigitoolState(channels);
            // The test writes straight into the state's own rawBuffer and then calls Parse, so
            // Parse reads what was placed here.
            var image = state.rawBuffer;
            Put(image, 0, "StageLeft");
            Put(image, 11, "192.168.1.20");
            Put(image, 27, "255.255.255.0");
            Put(image, 43, "192.168.1.1");
            // Unit name at 0, then IP at 11, subnet at 27 and gateway at 43, each a 16-byte field,
            // and the DHCP byte at 59.
            image[59] = 1;
            Put(image, inNames + nameLength, "Vocal");
            Put(image, outNames + (channels - 1) * nameLength, "Sub");
            image[inMutes + 2] = 1;
            image[outMutes + channels - 1] = 1;
            // Band 0 of channel 1: type, gain, frequency, bandwidth, bypass (10 bytes a filter).
            int filter = inFilters + 10;
            image[filter] = 2;
            // Multi-byte fields are written with BitConverter, so the test expects Parse to read
            // them in the machine's byte order.
            BitConverter.GetBytes((short)-768).CopyTo(image, filter + 1);
            BitConverter.GetBytes((short)1000).CopyTo(image, filter + 3);
            BitConverter.GetBytes(1.5f).CopyTo(image, filter + 5);
            image[filter + 9] = 1;
            // Compressor of channel 0: threshold, ratio, attack, release, gain, bypass.
            BitConverter.GetBytes((short)-2560).CopyTo(image, inComps);
            // The compressor record is packed with no padding: a short threshold at 0, a float
            // ratio at 2, int attack at 6 and int release at 10; gain is left zero and bypass is
            // at 16.
            BitConverter.GetBytes(4.0f).CopyTo(image, inComps + 2);
            BitConverter.GetBytes(20).CopyTo(image, inComps + 6);
            BitConverter.GetBytes(500).CopyTo(image, inComps + 10);
            image[inComps + 16] = 1;

            state.Parse();

            // UnitName keeps one trailing NUL from the zeroed image, so it is compared untrimmed
            // as 10 characters, while the other strings are trimmed.
            Assert.Equal("StageLeft\0", state.unitIDSettings.UnitName);
            Assert.Equal("192.168.1.20", state.unitIDSettings.TcpIp.TrimEnd('\0'));
            Assert.Equal("255.255.255.0", state.unitIDSettings.Subnet.TrimEnd('\0'));
            Assert.Equal("192.168.1.1", state.unitIDSettings.Gateway.TrimEnd('\0'));
            Assert.Equal(1, state.unitIDSettings.DHCP);
            Assert.Equal("Vocal", state.inputNames[1].TrimEnd('\0'));
            Assert.Equal("Sub", state.outputNames[channels - 1].TrimEnd('\0'));
            Assert.Equal(new byte[] { 0, 0, 1 }, state.inputMutes.Take(3));
            Assert.Equal(1, state.outputMutes[channels - 1]);
            var f = state.inputFilters[0, 1];
            // The second 10-byte record after inFilters is read back as inputFilters[0, 1], each
            // field from its offset: type, gain, frequency, bandwidth and bypass.
            Assert.Equal((2, -768, 1000, 1.5f, 1), ((int)f.type, (int)f.gain, (int)f.frequency, f.bw, (int)f.bypass));
            // The first filter record was left zero, so its frequency stays 0, which shows Parse
            // did not shift records by one.
            Assert.Equal(0, state.inputFilters[0, 0].frequency);
            var c = state.inputComps[0];
            Assert.Equal((-2560, 4.0f, 20, 500, 1), ((int)c.threshold, c.ratio, c.attack, c.release, (int)c.bypass));
        }
    }

    public class MeterTests
    {
        /// <summary>A 36-byte bank as a unit sends it: pair markers at 1, 5, 9 and 13.</summary>
        static byte[] Bank(byte level)
        {
            // All bytes start at 1, so any byte the loop does not set is 1.
            var bank = Enumerable.Repeat((byte)1, 36).ToArray();
            for (int i = 0; i < 4; i++)
            {
                // Markers count 0, 2, 4, 6; the input level bytes are at 2, 6, 10, 14 and the
                // output level bytes at 18, 22, 26, 30.
                bank[4 * i + 1] = (byte)(2 * i);
                bank[4 * i + 2] = level;
                bank[4 * i + 18] = level;
            }
            // Byte 34 carries the gate bits; 0x05 has bits 0 and 2 set.
            bank[34] = 0x05;
            return bank;
        }

        [Fact]
        public void ValidBankSetsLevelsAndAZeroMarkerKeepsThem()
        {
            var meters = new MeterLevels(8);
            Assert.True(meters.updateFromBuffer(Bank(0x3A), 36));
            // Each level byte fills two channels, low nibble first: 0x3A gives 10 then 3.
            Assert.Equal(new uint[] { 10, 3, 10, 3, 10, 3, 10, 3 }, meters.inputLevels);
            Assert.Equal(new uint[] { 10, 3, 10, 3, 10, 3, 10, 3 }, meters.outputLevels);
            // Gate entries hold the bit values themselves: bit 0 gives 1 at channel 0 and bit 2
            // gives 4 at channel 2.
            Assert.Equal(new uint[] { 1, 0, 4, 0, 0, 0, 0, 0 }, meters.gateStatus);

            var broken = Bank(0x77);
            // Byte 7 is 1 in every bank Bank builds; zeroing it makes updateFromBuffer keep the
            // old levels, so channel 0 stays 10 instead of becoming 7, the low nibble of 0x77.
            broken[7] = 0;
            meters.updateFromBuffer(broken, 36);
            Assert.Equal(10u, meters.inputLevels[0]);
        }

        [Fact]
        public void SixteenChannelsReadTheSecondBank()
        {
            var meters = new MeterLevels(16);
            // With 16 channels the 72-byte buffer holds two banks, and the second drives channels
            // 8 to 15: 0x54 gives 4 at input 8 and 5 at output 15.
            Assert.True(meters.updateFromBuffer(Bank(0x21).Concat(Bank(0x54)).ToArray(), 72));
            Assert.Equal(1u, meters.inputLevels[0]);
            Assert.Equal(4u, meters.inputLevels[8]);
            Assert.Equal(5u, meters.outputLevels[15]);
        }
    }

    public class UnitTests
    {
        [Fact]
        public void AnMx16UnitReadsItsStateAndMeters()
        {
            var unit = new DigitoolUnit(new DigitoolHardwareManager(), 0, DigitoolUnit.PID_DIGITOOL16);
            // A new unit is not in Normal state until opState is set from getOpState.
            unit.opState = unit.getOpState();
            Assert.Equal(DigitoolOpState.Normal, unit.opState);

            unit.readState();
            Assert.StartsWith("MX16: STAND-IN", unit.Name);

            // ReadUpdates returns 0 when the device reports no pending updates.
            Assert.Equal(0, unit.ReadUpdates());
            Assert.True(unit.UpdateMeters());
            Assert.All(unit.meterLevels.inputLevels, level => Assert.NotEqual(0u, level));
        }

        [Fact]
        public void AnMx32UnitHasSixteenChannelsAndItsOwnAddresses()
        {
            var unit = new DigitoolUnit(new DigitoolHardwareManager(), 0, DigitoolUnit.PID_DIGITOOL32);
            Assert.Equal(UnitType.MX32, unit.Type);
            Assert.Equal(16, unit.NumChannels);
            // The MX32 reads its op state 8 bytes below the start of its state image.
            Assert.Equal(0xff801ff8u, unit.opStateReadAddress);
            Assert.Equal(0xff802000u, unit.state.stateReadAddress);
            Assert.Equal(DigitoolOpState.Normal, unit.getOpState());
            unit.readState();
            Assert.StartsWith("MX32: STAND-IN", unit.Name);
        }

        [Fact]
        public void AUnitNotInNormalStateQueuesNothing()
        {
            var manager = new DigitoolHardwareManager();
            var unit = new DigitoolUnit(manager, 0, DigitoolUnit.PID_DIGITOOL16);
            // opState has not been set yet, so this write is dropped and the queue stays empty.
            unit.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 3));
            Assert.Equal(0, manager.NumCommandsInQueue());
            unit.opState = DigitoolOpState.Normal;
            unit.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 3));
            Assert.Equal(1, unit.NumCommandsInQueue());
        }
    }

    public class CommandQueueTests
    {
        [Fact]
        public void OverwriteKeepsOneCommandPerControlButNotForTheExcludedPattern()
        {
            var manager = new DigitoolHardwareManager();
            // With overwrite true, a command that matches a queued one apart from its value
            // replaces it, so channel 1 keeps one entry with value 4.
            manager.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 3), true);
            manager.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 1, 4), true);
            Assert.Equal(1, manager.NumCommandsInQueue());
            manager.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 2, 4), true);
            // With overwrite false the new command is added even though a command for channel 2 is
            // already queued, giving 3 in all.
            manager.WriteCommand(new DigitoolIndexedStringNumericCommand("SENSITIVITY", 2, 5), false);
            Assert.Equal(3, manager.NumCommandsInQueue());

            // Func 4 subfunc 11 is exempt from overwriting: both copies are queued even with
            // overwrite true, taking the count from 3 to 5.
            var excluded = new DigitoolIndexedNumericCommand() { channel = 5, func = 4, subfunc = 11, value = 1 };
            manager.WriteCommand(excluded, true);
            manager.WriteCommand(excluded.ReturnCopy(), true);
            Assert.Equal(5, manager.NumCommandsInQueue());
        }

        [Fact]
        public void TheArrayFormQueuesOnlyTheFirstCommand()
        {
            var manager = new DigitoolHardwareManager();
            manager.WriteCommand(new IDigitoolCommand[]
            {
                new DigitoolIndexedDualStringNumericCommand("XPOINTMUTE", "1", 2, 1),
                new DigitoolIndexedNumericCommand() { channel = 2, func = 12, subfunc = 27 },
                new DigitoolIndexedNumericCommand() { channel = 2, func = 12, subfunc = 0 },
            });
            // Only the first command of the array reaches the queue; the two binary commands that
            // follow are not added.
            Assert.Equal(1, manager.NumCommandsInQueue());
        }
    }
}
