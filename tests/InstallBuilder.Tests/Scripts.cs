using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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
