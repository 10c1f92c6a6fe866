namespace DigitoolInterface
{
    public enum DigitoolOpState
    {
        /// <summary>
        /// Normal is zero so a default-initialised state means normal operation.
        /// </summary>
        Normal = 0,             // normal operation
        NeedMacAddr,            // Try Reading Mac Address
        NeedMacConfirm,         // need to read back and confirm mac address
        ReadyForFirmware,       // readback good, ready for firmware
        FirmwareUpdateComplete,   // firmware update complete
        Invalid,                // invalid MAC Address OR Invalid state
        NotRepsonding,
    }

    /// <summary>
    /// Values are explicit and must not be renumbered.
    /// </summary>
    public enum UnitType
    {
        MX16=0, 
        Live=1,
        MX32=2
    }
}
