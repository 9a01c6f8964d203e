using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace HSDAQNet
{
    /// <summary>
    /// Signature of the event callback handed to HS_SetEventCallback; Param carries one unsigned
    /// 32-bit value from the driver.
    /// </summary>
    public delegate void CallBackFun(uint Param);

    public enum ConfigCode
    {
        BOARD_CONFIG = 0,
        IO_CONFIG = 1,
        HSDAQ_CONFIG = 2,
        DATALOG_CONFIG = 4
    }

    /// <summary>
    /// Parameter codes used with DATALOG_CONFIG in the Config get and set calls.
    /// </summary>
    public enum DataLogPara
    {
        LOGFOLDERTYPE = 1, // Configure log file path to folder=1, device =2
        LOGFILEMAXSIZE = 2 //Config Logger max file size= (1, LogFileSize)
    }

    public class Sys
    {
        public const int PAC_PARALLEL = 128;
        public const int PAC_PARALLEL_RW = 129;
        public const int PAC_SCAN = 64;
        public const int PAC_DI32 = 227;
        public const int PAC_32BIT = 32;
        public const int PAC_DO32 = 224;
        public const int PAC_DI16DO16 = 226;
        public const int PAC_DI16 = 195;
        public const int PAC_DO16 = 192;
        public const int PAC_DI8DO8 = 194;

        public const int PAC_8K = 8000;

        /// <summary>
        /// Get the version number of Hand Sharp SDK
        /// <para>Get the version number of Hand Sharp SDK.</para>
        /// </summary>
        /// <param name="sdk_version">
        /// [OUT] SDK version number
        /// </param>
        /// <returns>
        /// The version major number and the version minor number of SDK.
        /// </returns>
        [DllImport("HSDAQ.dll", EntryPoint = "HS_GetSDKVersion")]
        public static extern int GetSDKVersion(byte[] sdk_version);

        /// <summary>
        /// Reboot the module.
        /// </summary>
        /// <param name="hobj">
        /// [IN] The board handle
        /// </param>
        [DllImport("HSDAQ.dll")]
        public static extern void HS_Reboot(IntPtr hobj);

        /// <summary>
        /// Get the version number of firmware
        /// <para>Get the version number of firmware.</para>
        /// </summary>
        /// <param name="hobj">
        /// [IN] The board handle
        /// </param>
        /// <param name="cpu_version">
        /// [out] the version number of firmware
        /// <para>Specify a variable to read the firmware version string.</para>
        /// </param>
        [DllImport("HSDAQ.dll")]
        public static extern void HS_GetFirmwareVersion(IntPtr hobj, byte[] cpu_version);

        /// <summary>
        /// Create PAC device object
        /// <para>Specifies the connection of device.</para>
        /// <para>Example:</para>
        /// <para>connectionstring = &quot;connType=PCIE,Bus=0,Device=8,Func=0,Slot=0&quot;</para>
        /// <para>            = &quot;connType=TSB,dstAddr=192.168.0.151&quot;</para>
        /// <para>            = &quot;connType=COM,comPort=COM1,baudrate=115200,unit=0&quot;</para>
        /// </summary>
        /// <param name="ConnectionString">
        /// [in] Specify the connection and parameter.
        /// </param>
        /// <returns>
        /// Device Handle
        /// </returns>
        [DllImport("HSDAQ.dll")]
        public static extern IntPtr HS_Device_Create(byte[] ConnectionString);

        /// <summary>
        /// Release PAC device object
        /// <para>Release device handle.</para>
        /// </summary>
        /// <param name="hobj">
        /// [in] Device handle.
        /// </param>
        /// <returns>
        /// Return true if success, false otherwise.
        /// </returns>
        [DllImport("HSDAQ.dll")]
        public static extern bool HS_Device_Release(IntPtr hobj);

        public static string GeHSDAQNetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>Get the version number of Pac SDK</summary>
        public static string GetPacSDKVersion()
        {
            // The buffer holds 32 bytes; the native call gets no size argument, so this length
            // must be at least the longest version string the driver writes.
            byte[] StrBufferDriver = new Byte[Sys.PAC_32BIT];
            Sys.GetSDKVersion(StrBufferDriver);
            return MISC.WideString(StrBufferDriver);
        }

        public static string HS_GetFirmwareVersion(IntPtr hobj)
        {
            // The firmware version buffer holds 128 bytes and is passed without a length, so the
            // driver's output must fit in it.
            byte[] StrBufferDriver = new Byte[Sys.PAC_PARALLEL];
            Sys.HS_GetFirmwareVersion(hobj, StrBufferDriver);
            return MISC.WideString(StrBufferDriver);
        }

        /// <summary>
        /// Converts the connection string to a NUL-terminated ASCII byte array before calling the
        /// native overload; the caller owns the returned handle and frees it with
        /// HS_Device_Release.
        /// </summary>
        public static IntPtr HS_Device_Create(string ConnectionString)
        {
            return HS_Device_Create(MISC.AnsiString(ConnectionString));
        }
    }
}

namespace PACNET
{
    public class DATALOG
    {
        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StartLogger(IntPtr hobj, [Out] byte[] filePath, int interval, int filetype);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StopLogger(IntPtr hobj);

        [DllImport("HSDAQ.dll")]
        public static extern IntPtr HS_LogFile_Open(byte[] filePath);

        [DllImport("HSDAQ.dll")]
        public static extern bool HS_LogFile_Close(IntPtr hobj);

        [DllImport("HSDAQ.dll")]
        public static extern bool HS_GetLogFileInfo(IntPtr hobj, ref uint filesize, ref int filetype, ref int fileversion);

        [DllImport("HSDAQ.dll")]
        public static extern bool HS_GetLogFile_AIScanConfigInfo(IntPtr hobj, ref short rChCnt, ref short pacerGain, ref short triggerMode, ref long sampleRate, ref short DataTransMethod);

        [DllImport("HSDAQ.dll")]
        public static extern bool HS_GetLogFile_GainOffset(IntPtr hobj, int ch, ref short gainVal, ref short offsetVal);

        [DllImport("HSDAQ.dll")]
        public static extern bool HS_GetLogFile_AIScanSampleInfo(IntPtr hobj, ref uint sampleCount, byte[] StartDate, byte[] StartTime);

        /// <summary>
        /// fAIData is the first element of a caller array with room for at least count floats; the
        /// return value is the number actually copied.
        /// </summary>
        [DllImport("HSDAQ.dll")]
        public static extern uint HS_GetLogFile_AIData(IntPtr hobj, int StartIndx, uint count, ref float fAIData);

        /// <summary>
        /// AIData is the first element of a caller array with room for at least count raw values.
        /// </summary>
        [DllImport("HSDAQ.dll")]
        public static extern uint HS_GetLogFile_AIDataHex(IntPtr hobj, int StartIndx, uint count, ref uint AIData);
    }
}

namespace HSDAQNet
{
    public enum HSDAQIOPara
    {
        HSDAQ_CONNECT_TIMEOUT = 1
    }

    public class Config
    {
        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetConfig(IntPtr hobj, int configtype, int param, ref long settingval);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetConfigString(IntPtr hobj, int configtype, int param,  byte[] settingstr, ref int maxstr);
        
        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetConfig(IntPtr hobj, int configtype, int param, long settingval);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetConfigString(IntPtr hobj, int configtype, int param, byte[] settingstr, ref int maxstr);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ReadGainOffset(IntPtr hobj, int ch, ref ushort gainVal, ref short offsetVal);
    }

    public class IO
    {
        [DllImport("HSDAQ.dll", EntryPoint = "HS_WriteDO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteDO(IntPtr hobj, ulong val);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_WriteDOBit")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WriteDOBit(IntPtr hobj, int ChannelIndex, bool val);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_ReadAI")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadDI(IntPtr hobj, int ChannelIndex, ref float ai);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_ReadDIO")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadDIO(IntPtr hobj, ref ulong diVal, ref ulong doVal);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_ReadAIALL")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ReadAIAll(IntPtr hobj, Single[] fValue);

        /// <summary>
        /// Returns true when bit index of value is set, for index 0 to 31; C# masks the shift count
        /// to five bits, so index 32 tests bit 0 again. Example: value 6, index 1 gives true, index
        /// 0 gives false.
        /// </summary>
        public static bool GetBit(int value, int index)
        {
            if ((value & (1 << index)) == 0)
            { 
                return false;
            }
            return true;
        }
    }

    public class ErrHandling
    {
        [DllImport("HSDAQ.dll", EntryPoint = "HS_GetErrorMessage", CharSet = CharSet.Unicode)]
        public static extern void GetErrorMessage(UInt32 dwMessageID, string lpBuffer);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_GetLastError")]
        public static extern UInt32 GetLastError();

        [DllImport("HSDAQ.dll", EntryPoint = "HS_SetLastError")]
        public static extern void SetLastError(UInt32 errno);

        [DllImport("HSDAQ.dll", EntryPoint = "HS_ClearLastError")]
        public static extern void ClearLastError();


        public static string GetErrorMessage(UInt32 dwMessageID)
        {
            // The native call writes into the memory behind this string, so it must be created
            // fresh here and never be an interned literal; 512 spaces sets the capacity the driver
            // may fill.
            string buffer = new string(' ', 512);	//allocate some memory for the return value
            GetErrorMessage(dwMessageID, buffer);
            // Only the text before the first NUL is kept; if the driver writes no NUL, the
            // trailing padding spaces remain in the result.
            return buffer.Split('\0')[0];
        }
    }

    public class HSIO
    {
        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_SetAIScanParam(IntPtr hobj, Int16 pacerChCnt, Int16 pacerGain, Int16 triggerMode, int sampleRate, UInt32 targetCnt, Int16 DataTransMethod, Int16 AutoRun);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIScanParam(IntPtr hobj, ref Int16 pacerChCnt, ref Int16 pacerGain, ref Int16 triggerMode, ref int sampleRate, ref UInt32 targetCnt, ref Int16 DataTransMethod, ref Int16 AutoRun);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetAIBufferStatus(IntPtr hobj, ref UInt16 wBufferStatus, ref UInt32 dwDataCountOnBuffer);

        /// <summary>
        /// dwBufferSize must not exceed wBuffer.Length; the return value is the number of samples
        /// copied.
        /// </summary>
        [DllImport("HSDAQ.dll")]
        public static extern UInt32 HS_GetAIBufferHex(IntPtr hobj, UInt16[] wBuffer, UInt32 dwBufferSize);

        /// <summary>
        /// dwBufferSize must not exceed fBuffer.Length; the return value is the number of samples
        /// copied.
        /// </summary>
        [DllImport("HSDAQ.dll")]
        public static extern UInt32 HS_GetAIBuffer(IntPtr hobj, Single[] fBuffer, UInt32 dwBufferSize);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_ClearAIBuff(IntPtr hobj);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StartAIScan(IntPtr hobj);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_StopAIScan(IntPtr hobj);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_GetTotalSamplingStatus(IntPtr hobj, ref UInt32 totalReadCnt, ref UInt32 triggerStatus);

        [DllImport("HSDAQ.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HS_TransmitDataCmd(IntPtr hobj);
		
		/// <summary>
		/// The driver keeps the delegate passed here; the caller must hold a reference to it for as
		/// long as the callback is registered, or the garbage collector may reclaim it while native
		/// code still calls it.
		/// </summary>
		[DllImport("HSDAQ.dll")]
        public static extern UInt16 HS_SetEventCallback(IntPtr hobj, UInt16 wEventType, UInt16 EventParam, CallBackFun CallbackFunction, IntPtr pdwCallBackParameter);

        /// <summary>
        /// Same bit test as IO.GetBit: value 5 (binary 101) gives true for index 0 and 2, false for
        /// index 1.
        /// </summary>
        public static bool GetBit(int value, int index)
        {
            if ((value & (1 << index)) == 0)
            { 
                return false;
            }
            return true;
        }
    }

    public class MISC
    {
        public static byte[] AnsiString([In] string str)
        {
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;

            byte[] unicodeBytes = unicode.GetBytes(str);
            // Characters outside ASCII become the encoder's replacement character, so connection
            // strings and paths must be plain ASCII.
            byte[] asciiBytes = System.Text.Encoding.Convert(unicode, ascii, unicodeBytes);

            // One byte longer than the converted text, so the last byte stays zero and the native
            // side receives a NUL-terminated ANSI string.
            byte[] buf = new byte[asciiBytes.Length + 1];
            asciiBytes.CopyTo(buf, 0);

            return buf;
        }

        public static string WideString(byte[] CharStr)
        {
            Encoding ascii = Encoding.ASCII;
            // Every byte of the buffer is decoded; only the text before the first NUL is kept, so
            // the NUL padding after the text is dropped.
            char[] chars = new char[ascii.GetCharCount(CharStr, 0, CharStr.Length)];
            ascii.GetChars(CharStr, 0, CharStr.Length, chars, 0);
            return new string(chars).Split('\0')[0];
        }

        public static string GetAppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GetCurrentDirectory()
        {
            string curDir = "";
            StringBuilder sb = new StringBuilder(256);
            // The capacity is passed as the buffer size, so a path longer than 256 characters
            // comes back truncated; a zero return means failure and yields an empty string.
            if (GetModuleFileName(IntPtr.Zero, sb, sb.Capacity) > 0)
            {
                curDir = sb.ToString();
            }
            else
            {
                return "";
            }
            curDir = Path.GetDirectoryName(curDir);

            return curDir;
        }

        [DllImport("coredll.dll")]
        private static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFileName, int nSize);
    }

    /// <summary>
    /// Codes returned by GetLastError; text for any of them can be read with
    /// ErrHandling.GetErrorMessage.
    /// </summary>
    public enum ErrCode
    {
        HS_ERR_SUCCESS = 0,						/*  0 No error */
        HS_ERR_UNKNOWN = 1,						/*  1 Unknown */

        HS_ERR_UNKNOWN_MODULE = 0x13003,		/*  77827 Unknown module */
        HS_ERR_INVALID_MAC = 0x13004,			/*  77828 Invalid MAC/IP address or the device/service is error */
        HS_ERR_FUNCTION_NOT_SUPPORT = 0x13006,	/*  77830 The function is not supported by OS or device */
        HS_ERR_MODULE_UNEXISTS = 0x13007,		/*  77831 Unable to find the module (Maybe it doesn't be opened) */
        HS_ERR_FUNCTION_REPEAT_CALLED = 0x13009, /*  77833 The function has been repeatedly called */
        HS_ERR_INVALID_HANDLE_VALUE = 0x1300a,	/*  77834 Get the invalid handle value(Maybe it’s a null value) */
        HS_ERR_DEVICE_IO_CONTROL = 0x1300b,		/*  77835 Device I/O error */
        HS_ERR_INVALID_PARAMETER = 0x1300c,		/*  77836 Invalid parameter */
        HS_ERR_SDK_LOADING = 0x1300d,			/*  77837 The error occurs when loads SDK */
        HS_ERR_MEMORY_ALLOCATED = 0x1300e,		/*  77838 The error occurs when using memory */
        HS_ERR_MEMORY_INVALID_SIZE = 0x14008,	/*  81928 Invalid size of data */

        HS_ERR_WDT_INVALID_VALUE = 0x15001,		/*  86017 Invalid time value for watchdog */
        HS_ERR_WDT_UNEXIST = 0x15002,			/*  86018 Undetected watchdog status, or the device is not supported*/
        HS_ERR_WDT_BASE_NOT_SET = 0x15003,		/*  86019 Base address of Watchdog is invalid, maybe it doesn’t be installed */
        HS_ERR_WDT_OS_FOR_OS_STARTUP = 0x15004, /*  86020 OS for Watchdog error */

        HS_ERR_DEVICE_CHECKSUM = 0x17001,		/*  94209 Checksum error */
        HS_ERR_DEVICE_READ_TIMEOUT = 0x17002,	/*  94210 ReadLine timeout */
        HS_ERR_DEVICE_RESPONSE = 0x17003,		/*  94211 An unexpected response occurs */
        HS_ERR_DEVICE_UNDER_INPUT_RANGE = 0x17004, /*  94212 Input range exceeded */
        HS_ERR_DEVICE_EXCEED_INPUT_RANGE = 0x17005, /*  94213 Input range exceeded */
        HS_ERR_DEVICE_OPEN_FAILED = 0x17006,	/*  94214 Open a device failed */
        HS_ERR_DEVICE_INVALID_VALUE = 0x17008,	/*  94216 The parameter value error */
        HS_ERR_DEVICE_INTERNAL_BUFFER_OVERFLOW = 0x17009, /*  94217 Data overflow from the driver or the device occurs */
        HS_ERR_DEVICE_SEND = 0x1700A,			/*  94218 Sending the command is failed */
        HS_ERR_DEVICE_DATA_CONNECT = 0x1700B,	/*  94219 Device connect status error when transfer data */

        HS_ERR_IO_NOT_SUPPORT = 0x18001,		/* 98305 The operation of the IO is not supported */
        HS_ERR_IO_ID = 0x18002,			/* 98306 The IO board type is an invalid value */
        HS_ERR_IO_SLOT = 0x18003,		/* 98307 The IO board slot index is an invalid value */
        HS_ERR_IO_CHANNEL = 0x18004,		/* 98308 The IO channel index is an invalid value */
        HS_ERR_IO_GAIN = 0x18005,		/* 98309 The IO gain index is an invalid value */
        HS_ERR_IO_INT_MODE = 0x18006,		/* 98310 The IO trigger mode setting is an invalid value */
        HS_ERR_IO_VALUE_OUT_OF_RANGE = 0x18007, /* 98311 The IO value is out of range */
        HS_ERR_IO_CHANNEL_OUT_OF_RANGE = 0x18008,	/* 98312 The IO channel index is out of range */
        HS_ERR_IO_DO_CANNOT_OVERWRITE = 0x1800a,	/* 98314 Using "WriteDOBit" to write the DO port after WriteDIO? */
        HS_ERR_IO_AO_CANNOT_OVERWRITE = 0x1800b,	/* 98315 Duplicate calls the WriteAO function */
        HS_ERR_IO_OPERATION_MODE = 0x1800c		/* 98316 Set operational mode when triggering PWM */
    }

}
