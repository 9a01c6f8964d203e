/*
 * Drives one board end to end from the connection string in the first argument. It prints
 * versions, sets and reads back digital outputs and analog inputs, and round-trips a log-size
 * setting. It then runs two short analog scans while a logger writes them to a temp file. After
 * stopping the scan and the logger it reopens that file and prints its header, scan setup, start
 * time and values, then releases the board. Last it opens a connection string the driver refuses,
 * to show the code and message that failure leaves behind.
 */
using System;
using System.IO;
using HSDAQNet;
using PACNET;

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

        // 0x5 sets outputs 0 and 2, and setting bit 1 next makes them 0x7, which ReadDIO reports
        // back as the output word.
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
        // Three channels with a target of 2 gives the six values read below; the arguments follow
        // HS_GetAIScanParam's order of channel count, gain, trigger, rate, target, method and
        // autorun.
        HSIO.HS_SetAIScanParam(board, 3, 0, 0, 1000, 2, 0, 0);
        string path = Path.Combine(Path.GetTempPath(), "hsdaq-example.log");
        // The logger starts before the scan so the scanned values land in the file.
        DATALOG.HS_StartLogger(board, MISC.AnsiString(path), 1, 1);
        HSIO.HS_StartAIScan(board);
        float[] volts = new float[6];
        HSIO.HS_GetAIBuffer(board, volts, 6);
        Console.WriteLine("Scan of AI0-2, volts: " + string.Join(" ", volts));
        HSIO.HS_StartAIScan(board);
        ushort[] raw = new ushort[6];
        HSIO.HS_GetAIBufferHex(board, raw, 6);
        Console.WriteLine("Scan of AI0-2, raw: " + string.Join(" ", raw));
        HSIO.HS_StopAIScan(board);
        DATALOG.HS_StopLogger(board);

        IntPtr log = DATALOG.HS_LogFile_Open(MISC.AnsiString(path));
        uint size = 0, count = 0;
        int type = 0, version = 0;
        short chCnt = 0, gain = 0, trigger = 0, method = 0;
        long rate = 0;
        byte[] date = new byte[16], time = new byte[16];
        DATALOG.HS_GetLogFileInfo(log, ref size, ref type, ref version);
        DATALOG.HS_GetLogFile_AIScanConfigInfo(log, ref chCnt, ref gain, ref trigger, ref rate, ref method);
        DATALOG.HS_GetLogFile_AIScanSampleInfo(log, ref count, date, time);
        // Sized from the sample count stored in the log, and handed over as a reference to its
        // first element so the driver fills the array from there.
        float[] logged = new float[count];
        DATALOG.HS_GetLogFile_AIData(log, 0, count, ref logged[0]);
        Console.WriteLine("Log " + path + ": " + size + " bytes, type " + type + ", version " + version + "; " + chCnt
            + " channels at " + rate + " Hz; " + count + " values from " + MISC.WideString(date) + " " + MISC.WideString(time)
            + ": " + string.Join(" ", logged));
        DATALOG.HS_LogFile_Close(log);

        Sys.HS_Device_Release(board);

        // The tests show a USB connection string is refused, so this returns a zero handle and
        // sets the last error read next.
        Sys.HS_Device_Create("connType=USB");
        uint err = ErrHandling.GetLastError();
        Console.WriteLine("Bad connection string: error " + err + ", " + ErrHandling.GetErrorMessage(err));
    }
}
