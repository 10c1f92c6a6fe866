/*
 * Stand-in for the units' USB driver (WinUSBDriverInterface.dll and SetupApiInterface.dll),
 * which can't be had: one attached MX16 unit in normal operation. It answers the four calls of
 * DigitoolHardwareManager.NativeMethods and echoes every command written to it as an update,
 * as a unit does with the commands it takes.
 *
 * Here:    gcc -shared -fPIC -o libdevice.so device.c
 * Windows: cl /LD device.c /Fe:WinUSBDriverInterface.dll, and again as SetupApiInterface.dll
 */
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#endif

#define METER_BLOCK 36
#define RECORD 32
#define MAX_RECORDS 30

static const char unitName[11] = "STAND-IN";
static unsigned char echo[MAX_RECORDS][RECORD];
static int numEchoes;
static unsigned int meterReads;

EXPORT int GetNumDevices(void)
{
    return 1;
}

EXPORT unsigned int GetPID(unsigned int unit)
{
    (void)unit;
    return 0xaad1;
}

/* Meters: each 4-byte group holds a level byte at 4k+2, its pair index 2k at 4k+1 (inputs),
 * a compressor byte at 4k+4 and a non-zero byte at every other odd place from 3 to 33; byte 34
 * is the gate status. The levels move on with each read. */
static void fillMeters(unsigned char *buffer)
{
    int i;
    for (i = 0; i < METER_BLOCK; ++i)
    {
        unsigned int a = (meterReads + i) % 15 + 1, b = (meterReads + 2 * i) % 15 + 1;
        buffer[i] = (i % 2 == 0) ? (unsigned char)(a | (b << 4)) : 1;
    }
    buffer[1] = 0;
    for (i = 1; i < 4; ++i)
        buffer[4 * i + 1] = (unsigned char)(2 * i);
    ++meterReads;
}

EXPORT int ReadBuffer(unsigned int unit, unsigned char *buffer, unsigned int size, unsigned long long address)
{
    unsigned int i;
    (void)unit;
    memset(buffer, 0, size);
    if (address == 0xff802ff8ULL || address == 0xff801ff8ULL)
        memcpy(buffer, "NORMAL00", size < 8 ? size : 8);
    else if (address == 0xff803000ULL || address == 0xff802000ULL)
        memcpy(buffer, unitName, size < sizeof unitName ? size : sizeof unitName);
    else if (address == 0x410000ULL && size >= METER_BLOCK)
    {
        fillMeters(buffer);
        for (i = 0; i < (unsigned int)numEchoes && METER_BLOCK + (i + 1) * RECORD <= size; ++i)
            memcpy(buffer + METER_BLOCK + i * RECORD, echo[i], RECORD);
        numEchoes = 0;
    }
    return 0;
}

/* A packet at 0x410800 is a run of commands: a binary one starts 0x53 0x00 and is 17 bytes
 * long, a text one ends at its '%'. */
EXPORT int WriteBuffer(unsigned int unit, unsigned char *buffer, unsigned int size, unsigned long long address)
{
    unsigned int pos = 0, len;
    (void)unit;
    if (address != 0x410800ULL)
        return 0;
    while (pos < size)
    {
        if (buffer[pos] == 0x53 && pos + 1 < size && buffer[pos + 1] == 0x00)
            len = 17;
        else
        {
            for (len = 1; pos + len < size && buffer[pos + len - 1] != '%'; ++len)
                ;
        }
        if (pos + len > size)
            len = size - pos;
        if (numEchoes < MAX_RECORDS)
        {
            memset(echo[numEchoes], 0, RECORD);
            memcpy(echo[numEchoes], buffer + pos, len < RECORD ? len : RECORD);
            ++numEchoes;
        }
        pos += len;
    }
    return 0;
}
