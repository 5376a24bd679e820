/*
 * Records the current time for a script in scriptExecuteLog.csv, the file ReadExecutionLogTask
 * watches. It reads all lines, replaces or appends that script's row, and then rewrites the whole
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PC_Optimisation_Interface.Script_Execution
{
    public class ExecuterLog
    {
        public static void LogScriptExecution(string scriptName)
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scriptExecuteLog.csv");
            bool isFound = false;

            // Read existing logs if file exists
            List<string> lines = new List<string>();
            if (File.Exists(filePath))
            {
                lines = File.ReadAllLines(filePath).ToList();
            }

            // Ensure the header row exists
            if (lines.Count == 0 || !lines[0].StartsWith("ScriptName"))
            {
                lines.Add("ScriptName,Last Executed");
            }

            // Modify or create entry
            for (int i = 1; i < lines.Count; i++)
            {
                // Matching the name plus a comma means a row for "Scan Disk" never matches "Scan",
                // and only the first matching row is updated.
                if (lines[i].StartsWith(scriptName + ","))
                {
                    // DateTime.Now is written in the current culture's format, and the reader
                    // keeps it as text unchanged.
                    lines[i] = $"{scriptName},{DateTime.Now}";
                    isFound = true;
                    break;
                }
            }

            if (!isFound)
            {
                // Add new entry
                lines.Add($"{scriptName},{DateTime.Now}");
            }

            // Write the updated logs back to the file
            File.WriteAllLines(filePath, lines);
        }
    }
}
