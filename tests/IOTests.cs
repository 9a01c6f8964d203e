/*
 * Checks digital and analog I/O and configuration on a board opened fresh for each test. The
 * board's digital inputs mirror its outputs, and an analog input is expected to read 5 V when its
 * matching output bit is set and 0 V otherwise, so one write can be checked through several reads.
 * Configuration numbers and text must read back as written and survive a reboot, while the reboot
 * clears outputs and the scan buffer. Failing calls return false and leave a code in the
 * process-wide last error.
 */
using System;
using HSDAQNet;
using Xunit;

public class IOTests : BoardTest
{
    [Fact]
    public void DigitalInputsReadBackTheOutputs()
    {
        // 0x5 sets bits 0 and 2; setting bit 1 gives 0x7 and clearing bit 0 leaves 0x6, the value
        // checked below.
        Assert.True(IO.WriteDO(board, 0x5));
        Assert.True(IO.WriteDOBit(board, 1, true));
        Assert.True(IO.WriteDOBit(board, 0, false));
        ulong di = 0, dout = 0;
        Assert.True(IO.ReadDIO(board, ref di, ref dout));
        Assert.Equal(0x6ul, dout);
        Assert.Equal(dout, di);
        Assert.True(IO.GetBit((int)di, 2));
        Assert.False(HSIO.GetBit((int)di, 0));
    }

    [Fact]
    public void AnalogInputsFollowTheirDoBits()
    {
        // Only bit 2 is set, so AI2 alone should read 5 V; the 3 passed to the first Assert.Equal
        // below is the number of decimal places compared.
        IO.WriteDO(board, 0x4);
        float ai = -1;
        Assert.True(IO.ReadDI(board, 2, ref ai));
        Assert.Equal(5.0f, ai, 3);
        float[] all = new float[8];
        Assert.True(IO.ReadAIAll(board, all));
        Assert.Equal(new float[] { 0, 0, 5, 0, 0, 0, 0, 0 }, all);
    }

    [Fact]
    public void RebootClearsOutputsAndKeepsConfig()
    {
        // Outputs, a config value and a running scan are all set up before the reboot, so each can
        // be checked after it.
        IO.WriteDO(board, 0xff);
        Config.HS_SetConfig(board, (int)ConfigCode.IO_CONFIG, 3, 42);
        HSIO.HS_SetAIScanParam(board, 2, 0, 0, 1000, 4, 0, 0);
        HSIO.HS_StartAIScan(board);
        Sys.HS_Reboot(board);
        // Nonzero starting values prove that the reads below overwrite them.
        ulong di = 1, dout = 1;
        IO.ReadDIO(board, ref di, ref dout);
        Assert.Equal(0ul, dout);
        ushort status = 1;
        uint count = 1;
        HSIO.HS_GetAIBufferStatus(board, ref status, ref count);
        Assert.Equal((0, 0u), (status, count));
        long val = 0;
        Assert.True(Config.HS_GetConfig(board, (int)ConfigCode.IO_CONFIG, 3, ref val));
        Assert.Equal(42, val);
    }

    [Fact]
    public void ConfigKeepsNumbersAndText()
    {
        long val = -1;
        Assert.True(Config.HS_GetConfig(board, (int)ConfigCode.HSDAQ_CONFIG, (int)HSDAQIOPara.HSDAQ_CONNECT_TIMEOUT, ref val));
        // A connect timeout that was never set reads 0.
        Assert.Equal(0, val);
        Assert.True(Config.HS_SetConfig(board, (int)ConfigCode.HSDAQ_CONFIG, (int)HSDAQIOPara.HSDAQ_CONNECT_TIMEOUT, 5000));
        Assert.True(Config.HS_GetConfig(board, (int)ConfigCode.HSDAQ_CONFIG, (int)HSDAQIOPara.HSDAQ_CONNECT_TIMEOUT, ref val));
        Assert.Equal(5000, val);

        byte[] text = MISC.AnsiString("logs");
        // AnsiString adds a terminating zero, so size is 5 here, while the read-back below reports
        // 4, the text without it.
        int size = text.Length;
        Assert.True(Config.HS_SetConfigString(board, (int)ConfigCode.DATALOG_CONFIG, (int)DataLogPara.LOGFOLDERTYPE, text, ref size));
        byte[] read = new byte[16];
        // size goes in as the buffer's capacity and comes back as the length read.
        size = read.Length;
        Assert.True(Config.HS_GetConfigString(board, (int)ConfigCode.DATALOG_CONFIG, (int)DataLogPara.LOGFOLDERTYPE, read, ref size));
        Assert.Equal(4, size);
        Assert.Equal("logs", MISC.WideString(read));

        ushort gain = 0;
        short offset = 0;
        // Channel 7 must report a nonzero gain.
        Assert.True(Config.HS_ReadGainOffset(board, 7, ref gain, ref offset));
        Assert.NotEqual(0, gain);
    }

    [Fact]
    public void BadChannelsTypesSizesAndHandlesFail()
    {
        float ai = 0;
        ushort gain = 0;
        short offset = 0;
        // Bit 32 and analog channel 8 lie past the valid channels; the last error is cleared
        // between checks so each code comes from its own call.
        Assert.False(IO.WriteDOBit(board, 32, true));
        Assert.Equal((uint)ErrCode.HS_ERR_IO_CHANNEL_OUT_OF_RANGE, ErrHandling.GetLastError());
        ErrHandling.ClearLastError();
        Assert.False(IO.ReadDI(board, 8, ref ai));
        Assert.Equal((uint)ErrCode.HS_ERR_IO_CHANNEL_OUT_OF_RANGE, ErrHandling.GetLastError());
        ErrHandling.ClearLastError();
        Assert.False(Config.HS_ReadGainOffset(board, -1, ref gain, ref offset));
        Assert.Equal((uint)ErrCode.HS_ERR_IO_CHANNEL_OUT_OF_RANGE, ErrHandling.GetLastError());

        // Config code 3 is not one the driver accepts, so it fails with an invalid-parameter code
        // rather than a channel error.
        Assert.False(Config.HS_SetConfig(board, 3, 1, 1));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_PARAMETER, ErrHandling.GetLastError());

        byte[] text = MISC.AnsiString("logs");
        int size = text.Length;
        Config.HS_SetConfigString(board, (int)ConfigCode.DATALOG_CONFIG, 1, text, ref size);
        // The stored "logs" needs more than four bytes, so a four-byte buffer fails with the size
        // error and size still reads 4 afterwards.
        size = 4;
        Assert.False(Config.HS_GetConfigString(board, (int)ConfigCode.DATALOG_CONFIG, 1, new byte[4], ref size));
        Assert.Equal((uint)ErrCode.HS_ERR_MEMORY_INVALID_SIZE, ErrHandling.GetLastError());
        Assert.Equal(4, size);

        // A zero handle fails with its own handle error.
        Assert.False(IO.WriteDO(IntPtr.Zero, 1));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_HANDLE_VALUE, ErrHandling.GetLastError());
    }
}
