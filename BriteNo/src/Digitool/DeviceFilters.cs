using DigitoolInterface;
using System;
using TomUtils;

namespace BriteNo.Digitool
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order. Inserting or reordering one
    /// changes the number of every later member, so add new shapes at the end.
    /// </summary>
    public enum FilterTypes
    {
        lpf12,
        hpf12,
        peq,
        allpass1,
        allpass2,
        lpf6,
        hpf6,
        loshelf,
        hishelf,
        bandpass,
        bandstop,
        horn,

        // LOUDSPEAKER
        bt_lpf6, // butterworth lpf 6-24dB/oct
        bt_lpf12,
        bt_lpf18,
        bt_lpf24,
        lw_lpf12, // linkwitz lpf 12-24dB/oct
        lw_lpf24,
        bs_lpf12, // bessel lpf 12-24dB/oct
        bs_lpf18,
        bs_lpf24,

        bt_hpf6, // butterworth hpf 6-24dB/oct
        bt_hpf12,
        bt_hpf18,
        bt_hpf24,
        lw_hpf12, // linkwitz hpf 12-24dB/oct
        lw_hpf24,
        bs_hpf12, // bessel hpf 12-24dB/oct
        bs_hpf18,
        bs_hpf24,
    }

    /// <summary>
    /// Callers pass commands through this interface and do not depend on how they reach the device.
    /// </summary>
    public interface ICommandSender
    {
        void SendCommand(IDigitoolCommand cmd);
    }

    public interface IControlPoint
    {
        string Name { get; set; }
        IDigitoolCommand Command { get; set; }
        double Value { get; set; }
        string ValueString { get; set; }
        void UpdateFromCommand(IDigitoolCommand command);
        bool ShouldNotify { get; set; }
        bool Enabled { get; set; }
    }

    /// <summary>
    /// A "device" or "block" representing a digital filter.
    /// </summary>
    public interface IFilterDevice
    {
        FilterTypes Type { get; }
        double Freq { get; }
        double Gain { get; }
        double Q { get; }
        bool Bypassed { get; }
        /// <summary>
        /// Drawing checks this separately from Bypassed, so a device can be left out of the
        /// response plot whether or not it is bypassed.
        /// </summary>
        bool IgnoreInDraw();
    }
}
