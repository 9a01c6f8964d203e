using System;
using HSDAQNet;

// Opens the board named by the connection string given as the argument and runs the library's jobs on it.
class Program
{
    // Held here for as long as the driver may call it.
    static readonly CallBackFun callback = count => Console.WriteLine("Callback: " + count + " values waiting");

    static void Main(string[] args)
    {
        IntPtr board = Sys.HS_Device_Create(args[0]);
        Console.WriteLine("SDK " + Sys.GetPacSDKVersion() + ", firmware " + Sys.HS_GetFirmwareVersion(board)
            + ", HSDAQNet " + Sys.GeHSDAQNetVersion());

        IO.WriteDO(board, 0x5);
        IO.WriteDOBit(board, 1, true);
        ulong di = 0, dout = 0;
        IO.ReadDIO(board, ref di, ref dout);
        float ai = 0;
        IO.ReadDI(board, 1, ref ai);
        float[] all = new float[8];
        IO.ReadAIAll(board, all);
        Console.WriteLine("DI 0x" + di.ToString("X") + ", DO 0x" + dout.ToString("X") + ", AI1 " + ai + " V, AI0-7 " + string.Join(" ", all));

        long maxSize = 0;
        Config.HS_SetConfig(board, (int)ConfigCode.DATALOG_CONFIG, (int)DataLogPara.LOGFILEMAXSIZE, 1048576);
        Config.HS_GetConfig(board, (int)ConfigCode.DATALOG_CONFIG, (int)DataLogPara.LOGFILEMAXSIZE, ref maxSize);
        Console.WriteLine("Log file max size " + maxSize);

        IO.WriteDOBit(board, 1, false);
        HSIO.HS_SetEventCallback(board, 0, 0, callback, IntPtr.Zero);
        HSIO.HS_SetAIScanParam(board, 3, 0, 0, 1000, 2, 0, 0);
        HSIO.HS_StartAIScan(board);
        float[] volts = new float[6];
        HSIO.HS_GetAIBuffer(board, volts, 6);
        Console.WriteLine("Scan of AI0-2, volts: " + string.Join(" ", volts));
        HSIO.HS_StartAIScan(board);
        ushort[] raw = new ushort[6];
        HSIO.HS_GetAIBufferHex(board, raw, 6);
        Console.WriteLine("Scan of AI0-2, raw: " + string.Join(" ", raw));
        HSIO.HS_StopAIScan(board);

        Sys.HS_Device_Release(board);

        Sys.HS_Device_Create("connType=USB");
        uint err = ErrHandling.GetLastError();
        Console.WriteLine("Bad connection string: error " + err + ", " + ErrHandling.GetErrorMessage(err));
    }
}
