using Azure.Storage.Blobs;
using PC_Optimisation_Interface.ReadExecutionLogTasks;
using PC_Optimisation_Interface.Script_Execution;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// The tests share scriptExecuteLog.csv in the output folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PC_Optimisation_Interface.Tests
{
    // Needs Azurite on 127.0.0.1:10000, as .ci/run starts it
    public class ScriptExecuterTests
    {
        private const string DevelopmentStorage = "UseDevelopmentStorage=true";
        private readonly BlobContainerClient _container = new BlobContainerClient(DevelopmentStorage, "opti-scripts");
        private readonly string _logPath = Path.Combine(AppContext.BaseDirectory, "scriptExecuteLog.csv");

        public ScriptExecuterTests()
        {
            _container.CreateIfNotExists();
        }

        // The views hold their connection strings in the form EncryptionHelper.Decrypt turns back
        private static string Encode(string plain)
        {
            return new string(plain.Select(c => (char)(c + 3)).ToArray());
        }

        private int LogRowCount(string scriptName)
        {
            return File.Exists(_logPath) ? File.ReadAllLines(_logPath).Count(line => line.StartsWith(scriptName + ",")) : 0;
        }

        [Fact]
        public async Task ObsSettings_PlacesProfileFilesUnderTheirObsNames_AndShowsLastExecuted()
        {
            string scriptName = "OBS Test " + Guid.NewGuid().ToString("N");
            string profilePath = Path.Combine(Path.GetTempPath(), "obs-profile-" + Guid.NewGuid().ToString("N"));
            byte[] ini = Encoding.UTF8.GetBytes("[Video]\nBaseCX=1920\n");
            byte[] json = Encoding.UTF8.GetBytes("{\"bitrate\":6000}");
            _container.GetBlobClient("basic_X.ini").Upload(new BinaryData(ini), true);
            _container.GetBlobClient("streamEncoder_X.json").Upload(new BinaryData(json), true);

            ScriptExecuter executer = new ScriptExecuter(Encode(DevelopmentStorage), "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "basic_X.ini", "streamEncoder_X.json" }, scriptName, profilePath, "", true, "OBSSettings");

            Assert.Equal(ini, File.ReadAllBytes(Path.Combine(profilePath, "basic.ini")));
            Assert.Equal(json, File.ReadAllBytes(Path.Combine(profilePath, "streamEncoder.json")));

            ReadExecutionLogTask logTask = new ReadExecutionLogTask();
            logTask.Start();
            try
            {
                string shown = await WaitUntilShown(logTask, scriptName);
                Assert.StartsWith("Last Executed:\n", shown);
                Assert.True(DateTime.TryParse(shown.Substring("Last Executed:\n".Length), out _), shown);
            }
            finally
            {
                logTask.Stop();
            }
        }

        [Fact]
        public async Task MissingBlob_ThrowsNothing_WritesNoFile_AndLogsNothing()
        {
            string scriptName = "Missing Test " + Guid.NewGuid().ToString("N");
            string profilePath = Path.Combine(Path.GetTempPath(), "obs-profile-" + Guid.NewGuid().ToString("N"));
            _container.GetBlobClient("basic_Y.ini").Upload(new BinaryData("[Video]"), true);

            ScriptExecuter executer = new ScriptExecuter(Encode(DevelopmentStorage), "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { "basic_Y.ini", "not-in-container_Y.json" }, scriptName, profilePath, "", true, "OBSSettings");

            Assert.False(File.Exists(Path.Combine(profilePath, "basic.ini")));
            Assert.Equal(0, LogRowCount(scriptName));
        }

        [Fact]
        public async Task WithoutDestination_DownloadsUnderOwnNameToWorkingFolder_AndRunsNothingForPowerPlanData()
        {
            string scriptName = "Pow Test " + Guid.NewGuid().ToString("N");
            string blobName = "plan_" + Guid.NewGuid().ToString("N") + ".pow";
            _container.GetBlobClient(blobName).Upload(new BinaryData("power plan"), true);

            ScriptExecuter executer = new ScriptExecuter(Encode(DevelopmentStorage), "opti-scripts");
            await executer.DownloadAndExecuteScript(new List<string> { blobName }, scriptName, "", "", true, "");

            Assert.Equal("power plan", File.ReadAllText(Path.Combine(Path.GetTempPath(), "opti-scripts", blobName)));
            Assert.Equal(1, LogRowCount(scriptName));
        }

        [Fact]
        public async Task ReadExecutionLogTask_PicksUpARunLoggedAfterItStarted()
        {
            string firstName = "Watch Test " + Guid.NewGuid().ToString("N");
            string laterName = "Watch Test " + Guid.NewGuid().ToString("N");
            ExecuterLog.LogScriptExecution(firstName);

            ReadExecutionLogTask logTask = new ReadExecutionLogTask();
            logTask.Start();
            try
            {
                await WaitUntilShown(logTask, firstName);
                ExecuterLog.LogScriptExecution(laterName);

                Assert.DoesNotContain("N/A", await WaitUntilShown(logTask, laterName));
            }
            finally
            {
                logTask.Stop();
            }
        }

        private static async Task<string> WaitUntilShown(ReadExecutionLogTask logTask, string scriptName)
        {
            string shown = logTask.GetLastExecutedTimeDetailedButton(scriptName);
            for (int i = 0; i < 100 && shown.EndsWith("N/A"); i++)
            {
                await Task.Delay(100);
                shown = logTask.GetLastExecutedTimeDetailedButton(scriptName);
            }
            return shown;
        }

        [Fact]
        public void LogScriptExecution_SameNameTwice_KeepsOneRow()
        {
            string scriptName = "Log Test " + Guid.NewGuid().ToString("N");

            ExecuterLog.LogScriptExecution(scriptName);
            ExecuterLog.LogScriptExecution(scriptName);

            Assert.Equal(1, LogRowCount(scriptName));
            Assert.Equal("ScriptName,Last Executed", File.ReadAllLines(_logPath)[0]);
        }
    }
}
