using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NorvaVia.InstallBuilder.Reader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaVia.InstallBuilder.Tests
{
	/// <summary>
	/// A scratch folder with an install script in it, and the debug output of what runs meanwhile.
	/// </summary>
	public class Scratch : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "ib-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter debug = new StringWriter();
		readonly TextWriterTraceListener listener;

		public Scratch()
		{
			Directory.CreateDirectory(Dir);
			listener = new TextWriterTraceListener(debug);
			Trace.Listeners.Add(listener);
		}

		public string Path2(string name) { return Path.Combine(Dir, name); }

		/// <summary>Writes a file of the given text and returns its path.</summary>
		public string Write(string name, string text)
		{
			string path = Path2(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text, Encoding.ASCII);
			return path;
		}

		/// <summary>
		/// Writes the data files and an install script that names them, its sources written with
		/// a backslash as a script has them, and returns the script's path.
		/// </summary>
		public string DemoScript(string extra = "")
		{
			foreach (string name in new string[] {"demo.exe", "a.dll", "b.dll", "help.htm", "tdywater.gif"})
				Write(Path.Combine("data", name), name);
			string data = Path2("data") + "\\";
			return Write("demo.iss",
				"; demo script\r\n[Setup]\r\nAppName=Demo\r\nAuthor=NorvaVia\r\nDescription=A demo\r\nDefaultDirName={pf}\\Demo\r\n" +
				"[Files]\r\n" +
				"Source: \"" + data + "demo.exe\"; DestDir: \"{app}\"\r\n" +
				"Source: \"" + data + "*.dll\"; DestDir: \"{app}\"; Flags: \"shared selfregister\"\r\n" +
				"Source: \"" + data + "help.htm\"; DestDir: \"{app}\\doc\"; Flags: nooverwrite\r\n" +
				"Source: \"" + data + "tdywater.gif\"; DestDir: \"{win}\"\r\n" +
				"[Icons]\r\nName: \"{startmenu}\\Demo\"; Filename: \"{app}\\demo.exe\"\r\n" +
				"[Registry]\r\n" +
				"Root: HKCU; Subkey: \"Software\\Demo\"; ValueType: string; ValueName: Path; ValueData: \"{app}\\data\"\r\n" +
				"Root: HKCU; Subkey: \"Software\\Demo\"; ValueType: dword; ValueName: Count; ValueData: \"42\"\r\n" +
				"Root: HKLM; Subkey: \"Software\\Demo\"; ValueType: binary; ValueName: Blob; ValueData: \"0AFF10\"\r\n" +
				"Root: HKLM; Subkey: \"Software\\Demo\"; ValueType: multistring; ValueName: List; ValueData: \"one,two\"\r\n" +
				extra);
		}

		/// <summary>A reader that has read the demo script.</summary>
		public InnoReader ReadDemo()
		{
			InnoReader reader = new InnoReader(DemoScript());
			reader.Read();
			return reader;
		}

		/// <summary>The debug output so far, then clears it.</summary>
		public string TakeDebug()
		{
			listener.Flush();
			string s = debug.ToString();
			debug.GetStringBuilder().Clear();
			return s;
		}

		public void Dispose()
		{
			Trace.Listeners.Remove(listener);
			Directory.Delete(Dir, true);
		}
	}
}
