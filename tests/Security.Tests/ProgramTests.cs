/*
 * End-to-end tests that start the built Security.dll as a child process and feed it typed answers
 * through standard input. Each test gets its own temporary home with a Desktop folder and a small
 * sample file, then checks the console output and the files the program leaves behind. RunUntil
 * repeats a run when the program takes a random branch. Troubleshoot builds on it with the fixed
 * answers that reach the advanced menu. Dispose removes the whole home afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each test starts the built program as its user does, in a fresh home that holds a Desktop folder.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own GUID-named home and
    /// runs cannot see each other's files.
    /// </summary>
    readonly string home = Path.Combine(Path.GetTempPath(), "SecurityTests_" + Guid.NewGuid().ToString("N"));
    readonly string desktop;
    readonly string trace48;
    readonly string sample;
    /// <summary>
    /// Each value is cast to a byte and wraps around, so the 3000 bytes repeat 0..255 (for example,
    /// 256 becomes 0), which is longer than the 2048-byte resize target used below.
    /// </summary>
    readonly byte[] sampleBytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

    public ProgramTests()
    {
        desktop = Path.Combine(home, "Desktop");
        trace48 = Path.Combine(desktop, "TRACE48");
        sample = Path.Combine(home, "sample.bin");
        Directory.CreateDirectory(desktop);
        File.WriteAllBytes(sample, sampleBytes);
    }

    public void Dispose()
    {
        Directory.Delete(home, true);
    }

    string Run(string input)
    {
        // The test runs the program DLL from the test output folder through the dotnet host, with
        // the working directory set to the fresh home.
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Security.dll") + "\"")
        {
            WorkingDirectory = home,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["HOME"] = home;
        // With XDG_CONFIG_HOME removed, the Desktop folder the program looks up resolves under the
        // HOME set above.
        start.Environment.Remove("XDG_CONFIG_HOME");
        using (Process process = Process.Start(start))
        {
            process.StandardInput.Write(input);
            // Closing stdin lets the program see end of input instead of waiting for answers the
            // test never sends.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full output pipe cannot block the
            // child while the test waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    // The kernel connection and the advanced prompt are random; a run that meets the other
    // branch changes no file, so the same answers are given again until the expected line shows.
    string RunUntil(string input, string expected)
    {
        string output = "";
        // Up to 30 runs are tried. If the line never shows, the assertion below fails.
        for (int attempt = 0; attempt < 30 && !output.Contains(expected); attempt++)
        {
            output = Run(input);
        }
        Assert.Contains(expected, output);
        return output;
    }

    // Selects the sample file, enters Troubleshoot past the advanced prompt and answers the rest.
    string Troubleshoot(string answers, string expected)
    {
        // The answers are: main-menu option 2, the sample path, Y to select it, option 1
        // (Troubleshoot), then Y at the advanced prompt.
        return RunUntil($"2\n{sample}\nY\n1\nY\n{answers}", expected);
    }

    static int Count(string output, string text)
    {
        // The text is escaped so that it matches literally, and the count is of non-overlapping
        // occurrences.
        return Regex.Matches(output, Regex.Escape(text)).Count;
    }

    [Fact]
    public void MainMenuRefusesOtherChoices()
    {
        Assert.Contains("Invalid choice. Exiting...", Run("3\n"));
    }

    [Fact]
    public void CreatesTraceDumpFilesAndRefusesBadSizeOrQuantity()
    {
        Assert.Contains("Invalid file size. Exiting...", Run("1\n.dmp\n0\n"));
        Assert.Contains("Invalid file quantity. Exiting...", Run("1\n.dmp\n4\n4\n"));
        // Refused runs leave no TRACE48 folder behind.
        Assert.False(Directory.Exists(trace48));

        Assert.Contains("Files created and stored in " + trace48, Run("1\n.dmp\n4\n2\n"));
        Assert.Equal(new[] { "TraceDumpFile_1.dmp", "TraceDumpFile_2.dmp" },
            Directory.GetFiles(trace48).Select(Path.GetFileName).OrderBy(name => name));
        // A size answer of 4 gives 4096-byte files, so sizes are counted in units of 1024 bytes.
        Assert.All(Directory.GetFiles(trace48), path => Assert.Equal(4096, new FileInfo(path).Length));
    }

    [Fact]
    public void SelectingAFileNeedsAnExistingPathAndAYes()
    {
        Assert.Contains("File not found. Exiting...", Run($"2\n{Path.Combine(home, "missing.bin")}\n"));
        Assert.Contains("File not selected for debugging. Exiting...", Run($"2\n{sample}\nN\n"));
    }

    [Fact]
    public void DebugSessionPrintsCountsAndCloses()
    {
        string output = RunUntil($"2\n{sample}\nY\n3\n", "Closing the window...");
        // The pattern's .* stops at a newline, so the three counts must come on consecutive lines,
        // each possibly after some leading text.
        Assert.Matches(@"Generated random events: \d+\n.*Generated random warnings: \d+\n.*Generated random errors: \d+", output);
    }

    [Fact]
    public void SafeWritesDebugTxtOnTheDesktop()
    {
        RunUntil($"2\n{sample}\nY\n2\n", "File created successfully.");
        Assert.Equal(1048576, new FileInfo(Path.Combine(desktop, "Debug.txt")).Length);
    }

    [Fact]
    public void DecliningTheAdvancedAreaShowsTheOptionMenuAgain()
    {
        string output = RunUntil($"2\n{sample}\nY\n1\nN\n3\n", "Closing the window...");
        // The prompt appears once before 1 is answered and again after N declines the advanced
        // area.
        Assert.Equal(2, Count(output, "Enter your choice (1, 2, or 3): "));
    }

    [Fact]
    public void RepairFile()
    {
        Troubleshoot("1\n", "File repaired successfully.");
    }

    [Fact]
    public void SecondCheckPrintsThreeMoreCounts()
    {
        string output = Troubleshoot("2\n", "Second check completed.");
        Assert.Equal(3, Count(output, "Generated additional random "));
    }

    [Fact]
    public void ResizeFileKeepsABackupOfTheOriginal()
    {
        string backup = Path.Combine(trace48, "sample_BACKUP.bin");
        Troubleshoot("3\n0\n", "Invalid file size. Exiting...");
        Assert.Equal(sampleBytes, File.ReadAllBytes(sample));

        Directory.CreateDirectory(trace48);
        // A stale 3-byte backup is planted first, so the check below shows that it is overwritten
        // with the original 3000 bytes.
        File.WriteAllBytes(backup, new byte[] { 1, 2, 3 });
        Troubleshoot("3\n2\n", "File resized successfully. Backup created: " + backup);
        Assert.Equal(2048, new FileInfo(sample).Length);
        Assert.Equal(sampleBytes, File.ReadAllBytes(backup));

        Troubleshoot("3\n2097152\n", "File resized successfully.");
        // 2097152 × 1024 = 2147483648 bytes, one more than Int32.MaxValue.
        Assert.Equal(2147483648L, new FileInfo(sample).Length);
    }

    [Fact]
    public void CreateBackupReplacesAnEarlierBackup()
    {
        string backup = Path.Combine(trace48, "sample_BACKUP.bin");
        Troubleshoot("4\n", "Backup created successfully: " + backup);
        Assert.Equal(sampleBytes, File.ReadAllBytes(backup));

        // The sample is changed so that the second backup can be told apart from the first.
        File.WriteAllBytes(sample, new byte[] { 7, 8, 9 });
        Troubleshoot("4\n", "Backup created successfully: " + backup);
        Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(backup));
    }

    [Fact]
    public void RunETLLogWritesFiftyKilobytes()
    {
        Troubleshoot("5\n", "ETL log created successfully:");
        // 51200 bytes is 50 × 1024.
        Assert.Equal(51200, new FileInfo(Path.Combine(trace48, "sample_ETLLog.txt")).Length);
    }

    [Fact]
    public void DeleteFileAsksFirst()
    {
        Troubleshoot("6\nN\n", "Deletion aborted.");
        Assert.True(File.Exists(sample));
        Troubleshoot("6\nY\n", "File deleted successfully.");
        Assert.False(File.Exists(sample));
    }
}
