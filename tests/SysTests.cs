/*
 * Checks opening and releasing a board, the version strings, the process-wide last error with its
 * messages, and the string and folder helpers. BoardTest gives the other test classes a board
 * opened on the shared connection string and released when the test's instance is disposed.
 */
using System;
using System.IO;
using HSDAQNet;
using Xunit;

// The stand-in driver keeps one last-error code for the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SysTests
{
    /// <summary>
    /// A PCIe connection string that the driver accepts; BoardTest opens every board with it.
    /// </summary>
    public const string Conn = "connType=PCIE,Bus=0,Device=8,Func=0,Slot=0";

    [Fact]
    public void OpenGivesVersionsAndReleases()
    {
        IntPtr board = Sys.HS_Device_Create(Conn);
        Assert.NotEqual(IntPtr.Zero, board);
        int packed = Sys.GetSDKVersion(new byte[Sys.PAC_32BIT]);
        // The packed version holds the major part in the high 16 bits and the minor part in the
        // low 16, so 0x00020001 prints as 2.1.
        Assert.Equal((packed >> 16) + "." + (packed & 0xffff), Sys.GetPacSDKVersion());
        Assert.NotEqual("", Sys.HS_GetFirmwareVersion(board));
        Assert.Equal("1.0.0.0", Sys.GeHSDAQNetVersion());
        Assert.True(Sys.HS_Device_Release(board));
    }

    [Fact]
    public void FailuresSetLastErrorWithItsMessage()
    {
        Assert.Equal(IntPtr.Zero, Sys.HS_Device_Create("connType=USB,comPort=COM1"));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_PARAMETER, ErrHandling.GetLastError());
        Assert.Equal("Invalid parameter", ErrHandling.GetErrorMessage(ErrHandling.GetLastError()));
        // A string with no connType is refused as well.
        Assert.Equal(IntPtr.Zero, Sys.HS_Device_Create("Bus=0"));

        Assert.False(Sys.HS_Device_Release(IntPtr.Zero));
        Assert.Equal((uint)ErrCode.HS_ERR_INVALID_HANDLE_VALUE, ErrHandling.GetLastError());

        ErrHandling.SetLastError((uint)ErrCode.HS_ERR_DEVICE_OPEN_FAILED);
        Assert.Equal("Open a device failed", ErrHandling.GetErrorMessage(ErrHandling.GetLastError()));
        ErrHandling.ClearLastError();
        Assert.Equal(0u, ErrHandling.GetLastError());
        // Codes with no message map to Unknown.
        Assert.Equal("Unknown", ErrHandling.GetErrorMessage(12345));
    }

    [Fact]
    public void MiscConvertsStringsAndFindsFolders()
    {
        // AnsiString appends a zero byte and WideString reads up to the first zero, so copying
        // into a zeroed buffer reads back as 2.1.
        Assert.Equal(new byte[] { 97, 98, 0 }, MISC.AnsiString("ab"));
        byte[] buffer = new byte[Sys.PAC_32BIT];
        MISC.AnsiString("2.1").CopyTo(buffer, 0);
        Assert.Equal("2.1", MISC.WideString(buffer));

        Assert.True(File.Exists(Path.Combine(MISC.GetAppPath(), "HSDAQNet.dll")));
        Assert.Equal(Path.GetDirectoryName(Environment.ProcessPath), MISC.GetCurrentDirectory());
    }
}

/// <summary>Opens a board for each test and releases it after.</summary>
public abstract class BoardTest : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this opens one board per test and Dispose
    /// releases it.
    /// </summary>
    protected readonly IntPtr board = Sys.HS_Device_Create(SysTests.Conn);

    /// <summary>
    /// Virtual so that subclasses can add cleanup after the release.
    /// </summary>
    public virtual void Dispose() => Sys.HS_Device_Release(board);
}
