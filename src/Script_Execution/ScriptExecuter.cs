using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PC_Optimisation_Interface.Script_Execution
{
    public class ScriptExecuter
    {
        private readonly BlobContainerClient _containerClient;

        public ScriptExecuter(string connectionString, string containerName)
        {
            _containerClient = new BlobContainerClient(EncryptionHelper.Decrypt(connectionString), containerName);
        }

        // Downloads the files, then places them (mode "OBSSettings") or runs them in list order,
        // and logs the run under scriptName. Failures are written to the console and not logged.
        public async Task DownloadAndExecuteScript(List<string> fileNames, string scriptName, string destinationPath, string arguments, bool waitForExit, string mode)
        {
            try
            {
                string downloadPath = string.IsNullOrEmpty(destinationPath) ? Path.Combine(Path.GetTempPath(), "opti-scripts") : destinationPath;

                // Every file is fetched before any is written, so a missing one leaves the folder as it was
                List<BlobDownloadResult> downloads = new List<BlobDownloadResult>();
                foreach (string fileName in fileNames)
                {
                    downloads.Add((await _containerClient.GetBlobClient(fileName).DownloadContentAsync()).Value);
                }

                Directory.CreateDirectory(downloadPath);
                List<string> filePaths = new List<string>();
                for (int i = 0; i < fileNames.Count; i++)
                {
                    string fileName = fileNames[i];
                    if (mode == "OBSSettings")
                    {
                        // OBS reads basic.ini and streamEncoder.json, so the profile suffix is dropped
                        fileName = fileName.Split('_')[0] + Path.GetExtension(fileName);
                    }
                    string filePath = Path.Combine(downloadPath, fileName);
                    File.WriteAllBytes(filePath, downloads[i].Content.ToArray());
                    filePaths.Add(filePath);
                }

                if (mode != "OBSSettings")
                {
                    foreach (string filePath in filePaths)
                    {
                        await RunFile(filePath, filePaths, arguments, waitForExit, mode);
                    }
                }

                ExecuterLog.LogScriptExecution(scriptName);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to download and execute {scriptName}. Error: {ex.Message}");
            }
        }

        private static async Task RunFile(string filePath, List<string> filePaths, string arguments, bool waitForExit, string mode)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WorkingDirectory = Path.GetDirectoryName(filePath),
                UseShellExecute = false,
                CreateNoWindow = mode != "show-ps-window"
            };

            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".bat":
                case ".cmd":
                    startInfo.FileName = "cmd.exe";
                    startInfo.Arguments = $"/c \"\"{filePath}\" {arguments}\"";
                    break;
                case ".ps1":
                    startInfo.FileName = "powershell.exe";
                    startInfo.Arguments = $"-ExecutionPolicy Bypass -File \"{filePath}\" {arguments}";
                    break;
                case ".reg":
                    startInfo.FileName = "reg.exe";
                    startInfo.Arguments = $"import \"{filePath}\"";
                    break;
                case ".exe":
                    startInfo.FileName = filePath;
                    startInfo.Arguments = string.Join(" ", filePaths.Where(path => path != filePath).Select(path => $"\"{path}\""));
                    break;
                case ".png":
                    startInfo.FileName = filePath;
                    startInfo.UseShellExecute = true;
                    break;
                default:
                    // .pow and .nip files are only read by the script or program beside them
                    return;
            }

            using (Process process = Process.Start(startInfo))
            {
                if (waitForExit && process != null)
                {
                    await process.WaitForExitAsync();
                }
            }
        }
    }
}
