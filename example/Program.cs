using System;
using HSDAQNet;

// Opens the board named by the connection string given as the argument and runs the library's jobs on it.
class Program
{
    static void Main(string[] args)
    {
        IntPtr board = Sys.HS_Device_Create(args[0]);
        Console.WriteLine("SDK " + Sys.GetPacSDKVersion() + ", firmware " + Sys.HS_GetFirmwareVersion(board)
            + ", HSDAQNet " + Sys.GeHSDAQNetVersion());

        Sys.HS_Device_Release(board);

        Sys.HS_Device_Create("connType=USB");
        uint err = ErrHandling.GetLastError();
        Console.WriteLine("Bad connection string: error " + err + ", " + ErrHandling.GetErrorMessage(err));
    }
}
