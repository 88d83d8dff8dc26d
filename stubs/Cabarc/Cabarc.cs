// Stand-in for Cabarc.exe, the outside cabinet program that InnoReader.CreateCab runs from the
// application's folder and that this machine lacks. It takes the arguments CreateCab passes
// (-m NONE n "<cab>" "<file>"...: a new cabinet, files stored uncompressed, without folders)
// and hands the work on to Debian's gcab, returning gcab's exit code.
using System;
using System.Diagnostics;
using System.Text;

class Cabarc
{
	static int Main(string[] args)
	{
		int i = 0;
		// Options come first; -m names the compression, and NONE is what gcab does by default.
		while (i < args.Length && args[i].StartsWith("-"))
			i += (args[i] == "-m") ? 2 : 1;
		if (i + 2 >= args.Length || args[i] != "n")
		{
			Console.Error.WriteLine("usage: Cabarc [-m NONE] n <cabinet> <file>...");
			return 1;
		}
		StringBuilder arguments = new StringBuilder("-c -n");
		for (int j = i + 1; j < args.Length; j++)
			arguments.Append(" \"").Append(args[j]).Append('"');
		ProcessStartInfo start = new ProcessStartInfo("gcab", arguments.ToString());
		start.UseShellExecute = false;
		using (Process gcab = Process.Start(start))
		{
			gcab.WaitForExit();
			return gcab.ExitCode;
		}
	}
}
