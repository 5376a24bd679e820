/*
 * Keeps an in-memory map from script name to last-executed text, loaded from scriptExecuteLog.csv
 * in the application folder. Start launches a pool task that polls every 500 ms until the file
 * exists, then attaches a file watcher and loads the file once. Each later change event reloads
 * the file. Lookups read whichever dictionary was swapped in last. Stop cancels the shared token,
 * which ends both the polling loop and the idle background loop, and disposes the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PC_Optimisation_Interface.ReadExecutionLogTasks
{
    public class ReadExecutionLogTask
    {
        /// <summary>
        /// Shared by the polling loop and the background loop and never replaced, so after Stop a
        /// later Start sees cancellation at once and never watches the file.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Replaced whole by each successful read, so a failed read leaves the previous contents in
        /// place.
        /// </summary>
        private Dictionary<string, string> _dataDictionary;
        private FileSystemWatcher _fileWatcher;
        private string _filePath;

        public ReadExecutionLogTask()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _dataDictionary = new Dictionary<string, string>();
        }

        // Starts the background task
        public void Start()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scriptExecuteLog.csv");
            Task.Run(() => TrySetupFileWatcher());
        }

        // Stops the background task
        public void Stop()
        {
            // If the file was never found, _fileWatcher is still null here and the polling loop
            // exits at its next check.
            _cancellationTokenSource.Cancel();
            _fileWatcher?.Dispose();
        }

        // Provides the value associated with a given string
        public string GetLastExecutedTimeDetailedButton(string scriptName)
        {
            // Replace newlines with spaces
            string sanitizedScriptName = scriptName.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

            // Stored keys are trimmed CSV fields, so a name passed as Clean\nTemp is looked up as
            // Clean Temp.
            if (_dataDictionary.TryGetValue(sanitizedScriptName, out string value))
            {
                return $"Last Executed:\n{value}";
            }
            return "Last Executed:\nN/A";
        }

        public string GetLastExecutedTime(string scriptName)
        {
            // Replace newlines with spaces
            string sanitizedScriptName = scriptName.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

            if (_dataDictionary.TryGetValue(sanitizedScriptName, out string value))
            {
                return $"Last Executed: {value}";
            }
            return "Last Executed: N/A";
        }

        // Try setting up the file watcher, retry if file is not available
        private async Task TrySetupFileWatcher()
        {
            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                if (File.Exists(_filePath))
                {
                    SetupFileWatcher();
                    // The initial load happens here, after the watcher is attached, so no change
                    // is missed in between; awaiting keeps this task alive until cancellation.
                    await Task.Run(() => RunBackgroundTask(_cancellationTokenSource.Token));
                    break;
                }
                else
                {
                    Console.WriteLine($"File not found: {_filePath}. Retrying in 500ms...");
                    // The delay is not tied to the token, so Stop can take up to 500 ms to end
                    // this loop.
                    await Task.Delay(500); // Retry every 0.5s
                }
            }
        }

        private void SetupFileWatcher()
        {
            string directoryPath = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = Path.GetFileName(_filePath);

            _fileWatcher = new FileSystemWatcher(directoryPath)
            {
                Filter = fileName,
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };

            // Only Changed is handled, so renaming or deleting the file triggers no reload.
            _fileWatcher.Changed += OnFileChanged;
            _fileWatcher.EnableRaisingEvents = true;
            Console.WriteLine($"File found. Watching directory: {directoryPath} for changes to file: {fileName}");
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine("File changed, updating dictionary...");
            // Runs on a watcher thread, and one write can raise several Changed events, each
            // causing a full reread.
            ReadCsvToDictionary(_filePath);
        }

        private async Task RunBackgroundTask(CancellationToken cancellationToken)
        {
            try
            {
                ReadCsvToDictionary(_filePath);
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Cancelling the token makes Delay throw TaskCanceledException, which is the
                    // normal way out of this loop.
                    await Task.Delay(100, cancellationToken); // Adjust the interval as needed
                }
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("Background task was cancelled.");
            }
        }

        private void ReadCsvToDictionary(string filePath)
        {
            int retryCount = 0;
            bool success = false;

            // Up to five attempts, 500 ms apart, while another process holds the file; any other
            // error ends the attempts at once.
            while (retryCount < 5 && !success)
            {
                try
                {
                    // Read into a new dictionary and swap it in whole, so readers never see it half filled
                    var dataDictionary = new Dictionary<string, string>();
                    // FileShare.ReadWrite lets the read go ahead while the writer still has the
                    // file open.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(fs))
                    {
                        // On an empty file this returns null and EndOfStream is true, so an empty
                        // dictionary is swapped in.
                        reader.ReadLine(); // Skip the header row
                        while (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();
                            var values = line.Split(',');

                            // Only lines with exactly two comma fields count: "a,b" gives key a
                            // and value b, while "a,b,c" or a blank line is skipped.
                            if (values.Length == 2)
                            {
                                string key = values[0].Trim();
                                string value = values[1].Trim();

                                // The first occurrence of a key wins, and later duplicates are
                                // logged and dropped.
                                if (!dataDictionary.ContainsKey(key))
                                {
                                    dataDictionary[key] = value;
                                }
                                else
                                {
                                    Console.WriteLine($"Duplicate key found: {key}. Skipping entry.");
                                }
                            }
                            else
                            {
                                Console.WriteLine($"Invalid line format: {line}. Skipping line.");
                            }
                        }
                    }
                    _dataDictionary = dataDictionary;
                    success = true;
                }
                catch (IOException ex) when (ex.Message.Contains("being used by another process"))
                {
                    Console.WriteLine("File is in use, retrying in 500ms...");
                    retryCount++;
                    Thread.Sleep(500); // Wait before retrying
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error reading CSV file: {ex.Message}");
                    break;
                }
            }
        }
    }
}
