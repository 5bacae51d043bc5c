using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Helpers.Classes
{
	/// <summary>
	/// Runs an executable (ffmpeg for VideoUtility) without a window and captures its output.
	/// </summary>
	public class ProcessExecutor
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly string _fileName;
		private readonly string _arguments;
		private readonly int? _timeoutInMilliseconds;
		private readonly bool _captureStdOut;
		private readonly string _workingDirectory;

		/// <summary>
		/// A null timeout waits for the process to end. With captureStdOut false the standard output
		/// is not read (StdOut stays empty). An empty working directory keeps the current one.
		/// </summary>
		public ProcessExecutor(string fileName, string arguments, int? timeoutInMilliseconds = null,
			bool captureStdOut = true, string workingDirectory = null)
		{
			_fileName = fileName;
			_arguments = arguments;
			_timeoutInMilliseconds = timeoutInMilliseconds;
			_captureStdOut = captureStdOut;
			_workingDirectory = workingDirectory;
		}

		/// <summary>
		/// Runs the process to its end. A process still running at the timeout is killed and gives
		/// the exit code -1. logFailure logs a failed run with its standard error.
		/// </summary>
		public ProcessExecutionResult Execute(bool logFailure = true)
		{
			var stdOut = new StringBuilder();
			var stdError = new StringBuilder();

			var startInfo = new ProcessStartInfo(_fileName, _arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardError = true,
				RedirectStandardOutput = _captureStdOut
			};
			if (!string.IsNullOrEmpty(_workingDirectory))
			{
				startInfo.WorkingDirectory = _workingDirectory;
			}

			using (var process = new Process { StartInfo = startInfo })
			{
				process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (stdOut) stdOut.AppendLine(e.Data); };
				process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (stdError) stdError.AppendLine(e.Data); };

				process.Start();
				if (_captureStdOut)
				{
					process.BeginOutputReadLine();
				}
				process.BeginErrorReadLine();

				int exitCode;
				if (process.WaitForExit(_timeoutInMilliseconds ?? Timeout.Infinite))
				{
					// The parameterless wait also waits for the redirected output to be read.
					process.WaitForExit();
					exitCode = process.ExitCode;
				}
				else
				{
					process.Kill(true);
					process.WaitForExit();
					exitCode = -1;
					lock (stdError) stdError.AppendLine($"Process timed out after {_timeoutInMilliseconds} ms and was killed.");
				}

				var result = new ProcessExecutionResult(exitCode, stdOut.ToString(), stdError.ToString());
				if (logFailure && !result.WasExecutionSuccessful())
				{
					Log.Warn($"{_fileName} {_arguments} exited with code {exitCode}");
				}

				return result;
			}
		}
	}
}
