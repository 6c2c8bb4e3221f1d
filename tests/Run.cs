using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
	static class Run
	{
		// The output folder that the solution builds the programs and stand-ins into.
		internal static readonly string Bin = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../bin"));

		// Starts a program of the output folder under Mono as the README does, and returns what it printed.
		internal static string Mono(string mailbox, string workingFolder, string input, string program, params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = workingFolder, RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(Bin, program));
			foreach (string arg in args)
				start.ArgumentList.Add(arg);
			start.Environment["MONO_IOMAP"] = "all";
			start.Environment["LD_LIBRARY_PATH"] = Bin;
			start.Environment["OUTLOOK_MAILBOX"] = mailbox;
			using (Process process = Process.Start(start))
			{
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
