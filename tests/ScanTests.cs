/*
 * Checks analog scanning. Parameters read back in the order they were set, a started scan fills
 * the buffer with channels interleaved, reads drain it, and clear and stop empty it. A scan with a
 * deferred transfer method holds its values until a transmit command, which fires the registered
 * callback once with the number waiting. Invalid channel counts, rates, targets and handles are
 * rejected with the matching error.
 */
using System;
using System.Collections.Generic;
using HSDAQNet;
using Xunit;

public class ScanTests : BoardTest
{
    [Fact]
    public void ScanFillsTheBufferInChannelOrder()
    {
        IO.WriteDO(board, 0x5);
        // Three channels times a target of 2 yields the six values counted below; 0x5 makes AI0
        // and AI2 read 5 V and AI1 0 V.
        Assert.True(HSIO.HS_SetAIScanParam(board, 3, 1, 2, 1000, 2, 0, 1));
        short chCnt = 0, gain = 0, trigger = 0, method = -1, autoRun = 0;
        int rate = 0;
        uint target = 0;
        Assert.True(HSIO.HS_GetAIScanParam(board, ref chCnt, ref gain, ref trigger, ref rate, ref target, ref method, ref autoRun));
        Assert.Equal((3, 1, 2, 1000, 2u, 0, 1), (chCnt, gain, trigger, rate, target, method, autoRun));

        Assert.True(HSIO.HS_StartAIScan(board));
        ushort status = 0;
        uint count = 0, total = 0, triggered = 0;
        Assert.True(HSIO.HS_GetAIBufferStatus(board, ref status, ref count));
        Assert.Equal((1, 6u), (status, count));
        Assert.True(HSIO.HS_GetTotalSamplingStatus(board, ref total, ref triggered));
        Assert.Equal((6u, 1u), (total, triggered));

        float[] volts = new float[3];
        // Reading three values takes them out of the buffer, so the request for eight below gets
        // only the three left.
        Assert.Equal(3u, HSIO.HS_GetAIBuffer(board, volts, 3));
        Assert.Equal(new float[] { 5, 0, 5 }, volts);
        ushort[] raw = new ushort[8];
        Assert.Equal(3u, HSIO.HS_GetAIBufferHex(board, raw, 8));
        Assert.Equal(new ushort[] { 49152, 32768, 49152 }, raw[..3]);

        // A second scan refills the buffer so that the clear and stop have something to empty.
        HSIO.HS_StartAIScan(board);
        Assert.True(HSIO.HS_ClearAIBuff(board));
        Assert.True(HSIO.HS_StopAIScan(board));
        HSIO.HS_GetAIBufferStatus(board, ref status, ref count);
        HSIO.HS_GetTotalSamplingStatus(board, ref total, ref triggered);
        Assert.Equal((0, 0u, 0u), (status, count, triggered));
    }

    [Fact]
    public void DeferredTransferCallsBackWithTheValuesWaiting()
    {
        List<uint> calls = new List<uint>();
        CallBackFun callback = calls.Add;
        Assert.Equal(1, HSIO.HS_SetEventCallback(board, 0, 0, callback, IntPtr.Zero));
        // The sixth argument, method 1, holds the data until HS_TransmitDataCmd, so no callback
        // fires when the scan starts.
        HSIO.HS_SetAIScanParam(board, 2, 0, 0, 1000, 3, 1, 0);
        HSIO.HS_StartAIScan(board);
        Assert.Empty(calls);
        Assert.True(HSIO.HS_TransmitDataCmd(board));
        Assert.Equal(new uint[] { 6 }, calls);
        Assert.Equal(6u, HSIO.HS_GetAIBufferHex(board, new ushort[6], 6));
        // Keeps the delegate reachable until after the driver has called it, since the driver
        // holds no reference the garbage collector can see.
        GC.KeepAlive(callback);
    }

    [Fact]
    public void BadScanParametersFail()
    {
        // A fresh board has no scan parameters, so starting a scan fails.
        Assert.False(HSIO.HS_StartAIScan(board));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_PARAMETER, ErrHandling.GetLastError());
        Assert.False(HSIO.HS_SetAIScanParam(board, 9, 0, 0, 1000, 1, 0, 0));
        Assert.Equal((uint)ErrCode.HS_ERR_IO_CHANNEL_OUT_OF_RANGE, ErrHandling.GetLastError());
        Assert.False(HSIO.HS_SetAIScanParam(board, 1, 0, 0, 0, 1, 0, 0));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_PARAMETER, ErrHandling.GetLastError());
        // Cleared because the previous call left the same code, so the check below would otherwise
        // not tell the two calls apart.
        ErrHandling.ClearLastError();
        Assert.False(HSIO.HS_SetAIScanParam(board, 1, 0, 0, 1000, 0, 0, 0));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_PARAMETER, ErrHandling.GetLastError());
        // Unlike most calls here this returns an int, 0 on failure.
        Assert.Equal(0, HSIO.HS_SetEventCallback(IntPtr.Zero, 0, 0, null, IntPtr.Zero));
    }
}
