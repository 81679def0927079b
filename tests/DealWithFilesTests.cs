/*
 * xUnit tests that run DealWithFiles on a command line naming a stub executable plus two file
 * arguments, expecting 1 and an empty error on success, or 0 with a message that shows which stage
 * failed.
 */
using System.IO;
using U8FileServerExtendProc;
using Xunit;

public class DealWithFilesTests
{
    /// <summary>
    /// Resolved against the test's working directory, four levels up.
    /// </summary>
    static readonly string Stub = Path.GetFullPath("../../../../stubs/FileServerProcedure.exe");
    /// <summary>
    /// Rooted at the current drive.
    /// </summary>
    const string Log = "\\FileServer.log";

    [Fact]
    public void CopiesAFileThatExists()
    {
        File.WriteAllText("source.txt", "U8");
        File.Delete("copy.txt");
        // Starts as null; a success must still set it to "".
        string strErr = null;
        Assert.Equal(1, FileServerExtendProc.DealWithFiles(Stub + " source.txt copy.txt", ref strErr));
        Assert.Equal("", strErr);
        Assert.Equal("U8", File.ReadAllText("copy.txt"));
    }

    [Fact]
    public void ReturnsTheErrorThatStoppedIt()
    {
        string strErr = null;
        Assert.Equal(0, FileServerExtendProc.DealWithFiles(Stub + " missing.txt copy.txt", ref strErr));
        Assert.Contains("missing.txt", strErr);

        File.Delete(Log);
        // A directory at the log path makes reading the log fail, so the message switches to the
        // log-read prefix.
        Directory.CreateDirectory(Log);
        try
        {
            Assert.Equal(0, FileServerExtendProc.DealWithFiles(Stub + " missing.txt copy.txt", ref strErr));
            Assert.StartsWith("从日志里面获取错误信息出错，", strErr);
        }
        finally
        {
            // In finally so the log path is freed even when an assert fails.
            Directory.Delete(Log);
        }

        Assert.Equal(0, FileServerExtendProc.DealWithFiles("cp a b", ref strErr));
        Assert.StartsWith("创建新进程时出现异常，", strErr);

        File.Copy(Stub, "NotFileServerProcedure.exe", true);
        Assert.Equal(0, FileServerExtendProc.DealWithFiles(Path.GetFullPath("NotFileServerProcedure.exe") + " missing.txt copy.txt", ref strErr));
        Assert.StartsWith("创建新进程时出现异常，", strErr);
    }
}
