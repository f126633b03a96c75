/*
 * Checks MyFileAccess's file helpers on files under a GUID-named temp folder. xunit builds a new
 * instance for each test, so each test gets its own folder. Helpers that start another program are
 * checked through WaitFor, which waits for that program's effect on disk.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

///<summary>
///Description:MyFileAccess on files the tests make, under mono with MONO_IOMAP=all as run-tests.sh runs it.
///</summary>
public class MyFileAccessTests
{
    private readonly string sFolder = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));

    public MyFileAccessTests()
    {
        Directory.CreateDirectory(sFolder);
    }

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, about 10 seconds in all, then returns one last check of
    /// the condition.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        return condition();
    }

    [Fact]
    public void TextFilesAreAppendedWrittenAndRead()
    {
        string sFile = Path.Combine(sFolder, "a.txt");
        Assert.Equal(0, MyFileAccess.AppendLine(sFile, "one"));
        Assert.Equal(0, MyFileAccess.AppendLine(sFile, "two"));
        // Lines read back are joined by "\r\n" with no trailing line break.
        Assert.Equal("one\r\ntwo", MyFileAccess.ReadTextFileContent(sFile));
        Assert.Equal(0, MyFileAccess.WriteFile(sFile, "new"));
        Assert.Equal("new", MyFileAccess.ReadTextFileContent(sFile));
        Assert.Equal("", MyFileAccess.ReadTextFileContent(Path.Combine(sFolder, "missing.txt")));
    }

    [Fact]
    public void MakeDirMakesTheMissingParents()
    {
        string sDir = Path.Combine(sFolder, "a/b/c");
        string sMade = MyFileAccess.MakeDir(sDir);
        Assert.True(Directory.Exists(sDir));
        // The returned path may end in a backslash, so it is trimmed before comparing; a trailing
        // slash on the input does not appear in the result.
        Assert.Equal(sDir, sMade.TrimEnd('\\'));
        Assert.Equal(sDir, MyFileAccess.MakeDir(sDir + "/"));
        // A blank path makes nothing and returns an empty string.
        Assert.Equal("", MyFileAccess.MakeDir(" "));
    }

    [Fact]
    public void DeletesReturnZeroAlsoWhenNothingIsThere()
    {
        string sFile = Path.Combine(sFolder, "f.txt");
        string sSub = Path.Combine(sFolder, "sub");
        Directory.CreateDirectory(Path.Combine(sSub, "inner"));
        File.WriteAllText(sFile, "x");
        File.WriteAllText(Path.Combine(sSub, "g.txt"), "x");
        // Only files directly in the folder are removed; the subfolder inner stays.
        Assert.Equal(0, MyFileAccess.MyDeleteDirectoryFiles(sSub));
        Assert.False(File.Exists(Path.Combine(sSub, "g.txt")));
        Assert.True(Directory.Exists(Path.Combine(sSub, "inner")));
        Assert.Equal(0, MyFileAccess.MyDeleteFile(sFile));
        Assert.False(File.Exists(sFile));
        // Removes the folder with everything still in it. The three calls after it show that an
        // absent file or folder still gives 0.
        Assert.Equal(0, MyFileAccess.MyDeleteDirectory(sFolder));
        Assert.False(Directory.Exists(sFolder));
        Assert.Equal(0, MyFileAccess.MyDeleteFile(sFile));
        Assert.Equal(0, MyFileAccess.MyDeleteDirectory(sFolder));
        Assert.Equal(0, MyFileAccess.MyDeleteDirectoryFiles(sFolder));
    }

    [Fact]
    public void GetFileTypeGivesTheExtension()
    {
        File.WriteAllText(Path.Combine(sFolder, "call.wav"), "x");
        File.WriteAllText(Path.Combine(sFolder, "README"), "x");
        Assert.Equal("wav", MyFileAccess.GetFileType(Path.Combine(sFolder, "call.wav")));
        // A name without a dot gives an empty extension, and so does a file that does not exist.
        Assert.Equal("", MyFileAccess.GetFileType(Path.Combine(sFolder, "README")));
        Assert.Equal("", MyFileAccess.GetFileType(Path.Combine(sFolder, "missing.wav")));
    }

    [Fact]
    public void OpenDirectoryWithExplorerOpensTheFolder()
    {
        // The test reads the opened folder back from this log, one path per line; it is deleted
        // first so only this test's lines are compared.
        string sLog = Environment.GetEnvironmentVariable("EXPLORER_LOG") ?? "/tmp/explorer.log";
        string sFile = Path.Combine(sFolder, "call.wav");
        File.WriteAllText(sFile, "x");
        File.Delete(sLog);
        Assert.Equal(0, MyFileAccess.OpenDirectoryWithExplorer(sFolder));
        Assert.True(WaitFor(delegate { return File.Exists(sLog) && File.ReadAllText(sLog) == sFolder + "\n"; }));
        // Given a file, the helper opens the folder holding it, so the log gains sFolder a second
        // time.
        Assert.Equal(0, MyFileAccess.OpenDirectoryWithExplorer(sFile));
        Assert.True(WaitFor(delegate { return File.ReadAllText(sLog) == sFolder + "\n" + sFolder + "\n"; }));
        // A path that does not exist returns -1.
        Assert.Equal(-1, MyFileAccess.OpenDirectoryWithExplorer(Path.Combine(sFolder, "missing")));
    }

    [Fact]
    public void MyShellStartsTheFile()
    {
        string sScript = Path.Combine(sFolder, "play.sh");
        File.WriteAllText(sScript, "#!/bin/sh\ntouch \"$(dirname \"$0\")/played\"\n");
        // The script has to be executable before the helper can start it.
        System.Diagnostics.Process.Start("chmod", "+x " + sScript).WaitForExit();
        Assert.Equal(0, MyFileAccess.MyShell(sScript));
        // The script shows that it ran by touching played beside itself; the wait covers it
        // running as a separate process.
        Assert.True(WaitFor(delegate { return File.Exists(Path.Combine(sFolder, "played")); }));
        Assert.Equal(-1, MyFileAccess.MyShell(Path.Combine(sFolder, "missing.sh")));
    }
}
