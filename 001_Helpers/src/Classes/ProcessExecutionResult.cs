namespace Helpers.Classes
{
	/// <summary>
	/// Exit code and captured output of a ProcessExecutor run.
	/// </summary>
	public class ProcessExecutionResult
	{
		public ProcessExecutionResult(int exitCode, string stdOut, string stdError)
		{
			ExitCode = exitCode;
			StdOut = stdOut;
			StdError = stdError;
		}

		public int ExitCode { get; }
		public string StdOut { get; }
		public string StdError { get; }

		public bool WasExecutionSuccessful()
		{
			return ExitCode == 0;
		}
	}
}
