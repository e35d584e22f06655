/*
 * Runs an external program and blocks the caller until it exits, relaying its output to the Unity
 * console. Standard output lines become log entries and standard error lines become warnings, both
 * with the given prefix. Start and finish times are logged with the duration. A nonzero exit code
 * is logged as an error together with the command line.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace General
{
    public class ProcessExecutor
    {
        public static void exec(string fileName, string arguments, string prefix = "", string workingDirectory = null)
        {
            var si = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            if (workingDirectory != null)
            {
                si.WorkingDirectory = workingDirectory;
            }
            var process = new Process {StartInfo = si};
            // Redirecting the streams needs UseShellExecute set to false. If Start reports
            // failure, the method logs it and returns without waiting.
            if (!process.Start())
            {
                Debug.LogErrorFormat("unable to execute {0}", process.StartInfo.FileName);
                process.Dispose();
                return;
            }
            var start = DateTime.Now;
            Debug.LogFormat("Started {0} at {1} with args {2}", fileName, start, arguments);

            // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine so no
            // line is missed. They are raised on other threads while WaitForExit blocks.
            process.OutputDataReceived += (s, e) =>
            {
                // e.Data is null once the stream ends. Concatenating it with an empty string turns
                // that into an empty message, which is then skipped.
                var msg = (string.Empty + e.Data).Trim();
                if (msg.Length > 0)
                {
                    Debug.LogFormat("{0}{1}", prefix, msg);
                }
            };

            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Trim().Length > 0)
                {
                    // Unlike standard output, the logged error text keeps its surrounding
                    // whitespace. Only blank lines are dropped.
                    Debug.LogWarningFormat("{0}{1}", prefix, e.Data);
                }
            };

            if (!si.UseShellExecute)
            {
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
            }

            // The parameterless WaitForExit also waits for the redirected streams to drain, so all
            // output is logged before the finish line.
            process.WaitForExit();


            var end = DateTime.Now;
            Debug.LogFormat("Finished {0} at {1} (duration: {2})",
                fileName,
                end,
                (end - start)
            );

            if (process.ExitCode != 0)
            {
                Debug.LogErrorFormat("failed with exit code {0}", process.ExitCode);
                Debug.LogErrorFormat("{0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments);
            }
            process.Dispose();
        }
    }
}
