/*
 * Runs a console menu that does one of two things. It can write one to three files of random bytes
 * into a TRACE48 folder on the desktop, or it can take an existing file path and run a simulated
 * debug session on that file. The debug path goes through SelectAndDebugFile, DebugSelectedFile,
 * PromptForDebugOptions and Troubleshoot, and ends in a file action. The static selectedFilePath
 * is written at the start of that path and read by the file actions, which can only be reached
 * after the path has passed the existence check. Most methods draw from the shared static random;
 * SecondCheck makes its own.
 */
using System;
using System.IO;
using System.Threading;

class Program
{
    /// <summary>
    /// Holds the path from SelectAndDebugFile, and only that method assigns it; ResizeFile,
    /// CreateBackup, RunETLLog and DeleteFile all act on it.
    /// </summary>
    static string selectedFilePath;
    /// <summary>
    /// One instance shared by the methods, so successive calls draw from the same sequence instead
    /// of reseeding.
    /// </summary>
    static Random random = new Random();

    static void Main()
    {
        Console.WriteLine("Welcome to the Debugging Console!");
        Console.WriteLine("1. Create a trace/dump file");
        Console.WriteLine("2. Select and debug an existing file");

        Console.Write("Enter your choice (1 or 2): ");
        // TryParse returns false for null or non-numeric input, and any number other than 1 or 2
        // also ends the program here.
        if (!int.TryParse(Console.ReadLine(), out int choice) || (choice != 1 && choice != 2))
        {
            Console.WriteLine("Invalid choice. Exiting...");
            return;
        }

        if (choice == 1)
        {
            CreateTraceDumpFile();
        }
        else
        {
            SelectAndDebugFile();
        }
    }

    static void CreateTraceDumpFile()
    {
        Console.WriteLine("Creating a trace/dump file...");
        Console.WriteLine("Choose a file extension (.dmp, .hdmp, .mdmp, .kdmp, .dll, .sys, .run): ");
        // The extension is used exactly as typed and appended straight to the name: ".dmp" gives
        // TraceDumpFile_1.dmp, while "dmp" gives TraceDumpFile_1dmp.
        string fileExtension = Console.ReadLine();

        Console.WriteLine("Enter file size in KB (1KB - 100000KB): ");
        // This range bounds the buffer allocated in CreateRandomDataFile.
        if (!int.TryParse(Console.ReadLine(), out int fileSize) || fileSize < 1 || fileSize > 100000)
        {
            Console.WriteLine("Invalid file size. Exiting...");
            return;
        }

        Console.WriteLine("Enter the quantity of files (max 3): ");
        if (!int.TryParse(Console.ReadLine(), out int fileQuantity) || fileQuantity < 1 || fileQuantity > 3)
        {
            Console.WriteLine("Invalid file quantity. Exiting...");
            return;
        }

        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string folderPath = Path.Combine(desktopPath, "TRACE48");

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        // Files are numbered from 1, so a quantity of 3 gives _1, _2 and _3; File.Create truncates
        // any existing file with the same name.
        for (int i = 1; i <= fileQuantity; i++)
        {
            string fileName = $"TraceDumpFile_{i}{fileExtension}";
            string filePath = Path.Combine(folderPath, fileName);

            CreateRandomDataFile(filePath, fileSize, fileExtension);
        }

        Console.WriteLine("Files created and stored in " + folderPath);
    }

    static void SelectAndDebugFile()
    {
        Console.WriteLine("Selecting and debugging an existing file...");
        
        Console.WriteLine("Enter the file path: ");
        selectedFilePath = Console.ReadLine();

        // File.Exists returns false for null, empty or directory paths, so those inputs end here
        // rather than reaching the file actions.
        if (!File.Exists(selectedFilePath))
        {
            Console.WriteLine("File not found. Exiting...");
            return;
        }

        Console.Write("Do you want to use this file for debugging? (Y/N): ");
        // The null-conditional handles a null read, which then compares unequal to "Y"; after
        // upper-casing, only "y" or "Y" continues.
        if (Console.ReadLine()?.ToUpper() != "Y")
        {
            Console.WriteLine("File not selected for debugging. Exiting...");
            return;
        }

        DebugSelectedFile(selectedFilePath);
    }

    static void DebugSelectedFile(string filePath)
    {
        Console.WriteLine("Debugging selected file...");

        // Simulate connection to the kernel (random chance of success)
        bool connectionSuccessful = random.Next(1, 101) <= 70; // 70% chance of success

        if (connectionSuccessful)
        {
            Console.WriteLine("Connection to kernel successful!");

            // Display random counts
            int randomEvents = random.Next(1, 201);       // 1 to 200 events
            int randomWarnings = random.Next(1, 301);    // 1 to 300 warnings
            int randomErrors = random.Next(1, 301);      // 1 to 300 errors

            Console.WriteLine($"Generated random events: {randomEvents}");
            Console.WriteLine($"Generated random warnings: {randomWarnings}");
            Console.WriteLine($"Generated random errors: {randomErrors}");

            // Prompt user with debug options
            PromptForDebugOptions(randomEvents, randomWarnings, randomErrors);
        }
        else
        {
            Console.WriteLine("Connection to kernel failed. Exiting...");
        }
    }

    /// <summary>
    /// Troubleshoot calls this method again when the user declines its advanced prompt, so the same
    /// counts are offered again and each repeat nests one call deeper.
    /// </summary>
    static void PromptForDebugOptions(int eventCount, int warningCount, int errorCount)
    {
        Console.Write("Select an option:\n" +
            "1. Troubleshoot\n" +
            "2. Safe\n" +
            "3. Close\n" +
            "Enter your choice (1, 2, or 3): ");
        // Non-numeric input exits here; numbers outside 1 to 3 fall through to the default case.
        if (!int.TryParse(Console.ReadLine(), out int choice))
        {
            Console.WriteLine("Invalid choice. Exiting...");
            return;
        }

        switch (choice)
        {
            case 1:
                Troubleshoot(eventCount, warningCount, errorCount);
                break;
            case 2:
                Safe();
                break;
            case 3:
                Console.WriteLine("Closing the window...");
                break;
            default:
                Console.WriteLine("Invalid choice. Exiting...");
                break;
        }
    }

    static void Troubleshoot(int eventCount, int warningCount, int errorCount)
    {
        // Either count alone triggers the prompt: warnings 120 with errors 60 asks, while errors
        // 75 with warnings 100 goes straight to the menu because both tests are strict.
        if (errorCount > 75 || warningCount > 100)
        {
            Console.Write("This area is advanced. Continue? (Y/N): ");
            if (Console.ReadLine()?.ToUpper() != "Y")
            {
                // Declining goes back to the top options with the same counts rather than ending
                // the program.
                PromptForDebugOptions(eventCount, warningCount, errorCount);
                return;
            }
        }

        Console.Write("Select an option:\n" +
            "1. Repair file\n" +
            "2. Second check\n" +
            "3. Resize file\n" +
            "4. Create backup\n" +
            "5. Run ETL log\n" +
            "6. Delete file\n" +
            "Enter your choice (1 - 6): ");
        if (!int.TryParse(Console.ReadLine(), out int choice))
        {
            Console.WriteLine("Invalid choice. Exiting...");
            return;
        }

        switch (choice)
        {
            case 1:
                RepairFile();
                break;
            case 2:
                SecondCheck();
                break;
            case 3:
                ResizeFile();
                break;
            case 4:
                CreateBackup();
                break;
            case 5:
                RunETLLog();
                break;
            case 6:
                DeleteFile();
                break;
            default:
                Console.WriteLine("Invalid choice. Exiting...");
                break;
        }
    }

    static void Safe()
    {
        Console.WriteLine("Safe option selected. Creating encrypted file 'Debug.txt' on the desktop...");

        // Create the file 'Debug.txt' on the desktop with random data
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        // File.Create truncates any existing Debug.txt, so each run replaces it with 1,048,576 new
        // random bytes.
        string filePath = Path.Combine(desktopPath, "Debug.txt");

        using (FileStream fs = File.Create(filePath))
        {
            byte[] randomData = new byte[1048576]; // 1 MB of random data
            random.NextBytes(randomData);
            fs.Write(randomData, 0, randomData.Length);
        }

        Console.WriteLine("File created successfully.");
    }

    static void RepairFile()
    {
        Console.WriteLine("Repairing the selected file...");

        // Simulate the repair process for 3 seconds
        DisplayLoadingAnimation(3);

        Console.WriteLine("File repaired successfully.");
    }

    static void DisplayLoadingAnimation(int seconds)
    {
        Console.Write("Loading");
        // Each pass prints one dot and sleeps 500 ms, so 3 seconds gives six dots over about three
        // seconds.
        for (int i = 0; i < seconds * 2; i++)
        {
            Console.Write(".");
            Thread.Sleep(500);
        }
        Console.WriteLine();
    }

    static void SecondCheck()
    {
        Console.WriteLine("Performing a second check on the selected file...");

        // Generate some random events, warnings, and errors for the second check
        Random random = new Random();
        // The local instance shadows the static field; these counts are only printed and are not
        // combined with the earlier ones.
        int additionalEvents = random.Next(1, 201);
        int additionalWarnings = random.Next(1, 301);
        int additionalErrors = random.Next(1, 301);

        Console.WriteLine($"Generated additional random events: {additionalEvents}");
        Console.WriteLine($"Generated additional random warnings: {additionalWarnings}");
        Console.WriteLine($"Generated additional random errors: {additionalErrors}");

        Console.WriteLine("Second check completed.");
    }

    static void ResizeFile()
    {
        Console.WriteLine("Resizing the selected file...");

        Console.WriteLine("Enter the new file size in KB: ");
        // Only a lower bound is checked; the size is multiplied by 1024L so the byte count is
        // computed as a long, for example 10 KB becomes 10,240 bytes.
        if (!int.TryParse(Console.ReadLine(), out int newFileSize) || newFileSize <= 0)
        {
            Console.WriteLine("Invalid file size. Exiting...");
            return;
        }

        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string folderPath = Path.Combine(desktopPath, "TRACE48");
        // CreateDirectory does nothing when the folder already exists, so no Exists check is
        // needed here or in the later methods.
        Directory.CreateDirectory(folderPath);
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(selectedFilePath);
        string fileExtension = Path.GetExtension(selectedFilePath);
        string backupFileName = fileNameWithoutExtension + "_BACKUP" + fileExtension;
        // GetFileNameWithoutExtension strips only the last extension, so C:\x\trace.1.dmp gives
        // trace.1_BACKUP.dmp in TRACE48.
        string backupFilePath = Path.Combine(folderPath, backupFileName);

        // Copy the selected file as a backup
        File.Copy(selectedFilePath, backupFilePath, true);

        // Open the selected file and resize it
        using (FileStream fs = File.Open(selectedFilePath, FileMode.OpenOrCreate))
        {
            // SetLength drops trailing bytes when the new size is smaller and lengthens the file
            // when it is larger.
            fs.SetLength(newFileSize * 1024L); // Multiply by 1024 to convert KB to bytes
        }

        Console.WriteLine("File resized successfully. Backup created: " + backupFilePath);
    }

    static void CreateBackup()
    {
        Console.WriteLine("Creating a backup copy of the selected file...");
        
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string folderPath = Path.Combine(desktopPath, "TRACE48");
        Directory.CreateDirectory(folderPath);
        // This builds the same name as ResizeFile, so a resize backup and a manual backup of the
        // same file overwrite each other.
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(selectedFilePath);
        string fileExtension = Path.GetExtension(selectedFilePath);
        string backupFileName = fileNameWithoutExtension + "_BACKUP" + fileExtension;
        string backupFilePath = Path.Combine(folderPath, backupFileName);

        // The backup goes into TRACE48 under the source file's base name, whatever folder the
        // source came from.
        File.Copy(selectedFilePath, backupFilePath, true);
        Console.WriteLine("Backup created successfully: " + backupFilePath);
    }

    static void RunETLLog()
    {
        Console.WriteLine("Running ETL log analysis...");
        
        // Simulate creating a 50 KB file for the ETL log
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string folderPath = Path.Combine(desktopPath, "TRACE48");
        Directory.CreateDirectory(folderPath);
        // The log name comes from the selected file's base name, for example a.dmp becomes
        // a_ETLLog.txt, and File.Create replaces any earlier log with that name.
        string logFileName = Path.GetFileNameWithoutExtension(selectedFilePath) + "_ETLLog.txt";
        string logFilePath = Path.Combine(folderPath, logFileName);

        using (FileStream fs = File.Create(logFilePath))
        {
            byte[] logData = new byte[50 * 1024]; // 50 KB of random data
            random.NextBytes(logData);
            fs.Write(logData, 0, logData.Length);
        }

        Console.WriteLine("ETL log created successfully: " + logFilePath);
    }

    static void DeleteFile()
    {
        Console.Write("Are you sure you want to delete the selected file? (Y/N): ");
        // Only "y" or "Y" deletes, and File.Delete raises no exception when the file no longer
        // exists.
        if (Console.ReadLine()?.ToUpper() == "Y")
        {
            File.Delete(selectedFilePath);
            Console.WriteLine("File deleted successfully.");
        }
        else
        {
            Console.WriteLine("Deletion aborted.");
        }
    }

    static void CreateRandomDataFile(string filePath, int sizeInKB, string fileExtension)
    {
        // Print the path of the file to the console
        Console.WriteLine("File to be resized: " + filePath);

        // Create the specified file with random data
        using (FileStream fs = File.Create(filePath))
        {
            // The caller limits sizeInKB to 1 to 100000, so the buffer is at most 102,400,000
            // bytes, which fits in an int; for example, 4 KB is 4,096 bytes written in one call.
            byte[] randomData = new byte[sizeInKB * 1024]; // Multiply by 1024 to convert KB to bytes
            random.NextBytes(randomData);
            fs.Write(randomData, 0, randomData.Length);
        }

        Console.WriteLine("Resized file: " + filePath);
    }
}
