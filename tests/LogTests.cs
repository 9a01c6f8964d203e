/*
 * Checks that a logger started alongside an analog scan writes a file whose header, scan settings,
 * calibration, start time and values read back through the log-file calls. Each test gets a temp
 * file path, stored as the zero-terminated bytes the logger calls take, and deletes that file
 * after the board is released. The failure cases cover a logger aimed at a folder that does not
 * exist, stopping a logger that never started, opening a missing file and asking for a channel
 * past the log's range.
 */
using System;
using System.IO;
using HSDAQNet;
using PACNET;
using Xunit;

public class LogTests : BoardTest
{
    /// <summary>
    /// Path.GetTempFileName creates the file on disk, and Dispose deletes it once the board is
    /// released.
    /// </summary>
    readonly byte[] path = MISC.AnsiString(Path.GetTempFileName());

    public override void Dispose()
    {
        base.Dispose();
        File.Delete(MISC.WideString(path));
    }

    [Fact]
    public void LoggedScanReadsBack()
    {
        // Bit 1 set makes AI1 read 5 V and AI0 0 V, so the two-channel scan logs 0,5,0,5,0,5; two
        // channels times a target of 3 gives the six samples checked below.
        IO.WriteDO(board, 0x2);
        HSIO.HS_SetAIScanParam(board, 2, 1, 0, 500, 3, 0, 0);
        Assert.True(DATALOG.HS_StartLogger(board, path, 1, 7));
        HSIO.HS_StartAIScan(board);
        Assert.True(DATALOG.HS_StopLogger(board));

        IntPtr log = DATALOG.HS_LogFile_Open(path);
        Assert.NotEqual(IntPtr.Zero, log);
        uint size = 0, count = 0;
        int type = 0, version = 0;
        Assert.True(DATALOG.HS_GetLogFileInfo(log, ref size, ref type, ref version));
        // The size in the header must equal the file's length on disk, and the logger's last
        // argument, 7, comes back as the type.
        Assert.Equal((new FileInfo(MISC.WideString(path)).Length, 7), (size, type));
        short chCnt = 0, gain = 0, trigger = -1, method = -1, offset = 0;
        long rate = 0;
        Assert.True(DATALOG.HS_GetLogFile_AIScanConfigInfo(log, ref chCnt, ref gain, ref trigger, ref rate, ref method));
        Assert.Equal((2, 1, 0, 500L, 0), (chCnt, gain, trigger, rate, method));
        ushort boardGain = 0;
        short boardOffset = 0;
        Config.HS_ReadGainOffset(board, 1, ref boardGain, ref boardOffset);
        // Channel 1's gain and offset in the log must match what the board reports for it.
        Assert.True(DATALOG.HS_GetLogFile_GainOffset(log, 1, ref gain, ref offset));
        Assert.Equal((boardGain, boardOffset), ((ushort)gain, offset));

        byte[] date = new byte[16], time = new byte[16];
        Assert.True(DATALOG.HS_GetLogFile_AIScanSampleInfo(log, ref count, date, time));
        Assert.Equal(6u, count);
        // Date and time come back as zero-terminated text in the forms yyyy/MM/dd and HH:mm:ss,
        // and the start must lie within a minute before now.
        DateTime start = DateTime.ParseExact(MISC.WideString(date) + " " + MISC.WideString(time), "yyyy/MM/dd HH:mm:ss", null);
        Assert.InRange(DateTime.Now - start, TimeSpan.Zero, TimeSpan.FromMinutes(1));

        float[] volts = new float[10];
        // Asking for 10 values from index 1 of 6 returns only the 5 that remain, which start at
        // AI1: 5,0,5,0,5.
        Assert.Equal(5u, DATALOG.HS_GetLogFile_AIData(log, 1, 10, ref volts[0]));
        Assert.Equal(new float[] { 5, 0, 5, 0, 5 }, volts[..5]);
        uint[] raw = new uint[2];
        // Indexes 3 and 4 hold an AI1 value and then an AI0 value.
        Assert.Equal(2u, DATALOG.HS_GetLogFile_AIDataHex(log, 3, 2, ref raw[0]));
        Assert.Equal(new uint[] { 49152, 32768 }, raw);
        Assert.True(DATALOG.HS_LogFile_Close(log));
    }

    [Fact]
    public void MissingFilesLoggersAndChannelsFail()
    {
        byte[] missing = MISC.AnsiString(Path.Combine(Path.GetTempPath(), "no-such-folder", "x.log"));
        Assert.False(DATALOG.HS_StartLogger(board, missing, 1, 0));
        Assert.Equal((uint)ErrCode.HS_ERR_DEVICE_OPEN_FAILED, ErrHandling.GetLastError());
        // No logger ever started, so stopping one fails too; the error is then cleared so the next
        // code comes from the open call.
        Assert.False(DATALOG.HS_StopLogger(board));
        ErrHandling.ClearLastError();
        Assert.Equal(IntPtr.Zero, DATALOG.HS_LogFile_Open(missing));
        Assert.Equal((uint)ErrCode.HS_ERR_DEVICE_OPEN_FAILED, ErrHandling.GetLastError());

        DATALOG.HS_StartLogger(board, path, 1, 0);
        DATALOG.HS_StopLogger(board);
        IntPtr log = DATALOG.HS_LogFile_Open(path);
        short gain = 0, offset = 0;
        Assert.False(DATALOG.HS_GetLogFile_GainOffset(log, 8, ref gain, ref offset));
        Assert.Equal((uint)ErrCode.HS_ERR_IO_CHANNEL_OUT_OF_RANGE, ErrHandling.GetLastError());
        DATALOG.HS_LogFile_Close(log);
    }
}
