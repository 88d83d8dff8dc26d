/*
 * Builds a cabinet from the demo script through the same staging steps as the cab job, then lists
 * it with gcab to check its members and their order. It also checks that cleanup empties the
 * staging folder. A second test checks the text of Setup.ini and the batch file.
 */
using System;
using System.Diagnostics;
using System.IO;
using NorvaVia.InstallBuilder.Reader;
using Xunit;

namespace NorvaVia.InstallBuilder.Tests
{
	public class CabinetTests
	{
		[Fact]
		public void BuildsTheCabinetFromStagedFilesAndCleansUp()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = s.ReadDemo();
				string staging = s.Path2("staging");
				Directory.CreateDirectory(staging);
				reader.CopyTempFiles(staging);
				reader.Write(Path.Combine(staging, "demo.000"));
				reader.WriteXML(Path.Combine(staging, "_setup.xml"));
				reader.CreateCab(staging, "demo.000", "_setup.xml", s.Path2("demo.cab"));

				// gcab -t prints one member name per line, and dropping empty entries keeps the
				// trailing newline from adding one.
				Process gcab = Process.Start(new ProcessStartInfo("gcab", "-t \"" + s.Path2("demo.cab") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
				string[] listed = gcab.StandardOutput.ReadToEnd().Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);
				gcab.WaitForExit();
				// The two named files come first, then the data files under new names whose
				// extensions count up from .001 in script order: demo.exe, a.dll, b.dll, help.htm,
				// tdywater.gif.
				Assert.Equal(new string[] {"demo.000", "_setup.xml", "00demo~1.001", "00000a~1.002", "00000b~1.003", "00help~1.004", "tdywat~1.005"}, listed);

				reader.DelTempFiles(staging, "demo.000", "_setup.xml");
				Assert.Empty(Directory.GetFileSystemEntries(staging));
			}
		}

		[Fact]
		public void WritesSetupIniAndBatch()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = s.ReadDemo();
				// A full cabinet path is passed here, yet Cabfiles holds only demo.cab; Component
				// and the section name put Author before AppName.
				reader.WriteIni(s.Dir + Path.DirectorySeparatorChar, s.Path2("demo.cab"), reader.Description);
				string ini = File.ReadAllText(s.Path2("Setup.ini"));
				Assert.Contains("Component=NorvaVia Demo", ini);
				Assert.Contains("[NorvaVia Demo]", ini);
				Assert.Contains("Description=A demo", ini);
				Assert.Contains("Uninstall=NorvaVia Demo", ini);
				Assert.Contains("Cabfiles=demo.cab", ini);

				reader.WriteBatch(s.Path2("make.bat"), "demo.000", "demo.cab");
				string batch = File.ReadAllText(s.Path2("make.bat"));
				Assert.Contains("Rename \"" + Path.Combine(s.Dir, "data", "a.dll") + "\" \"00000a~1.002\"", batch);
				// Each data file is renamed from its source path to its cabinet name before the
				// cabarc line packs the setup file and the renamed files.
				Assert.Contains("cabarc -m NONE n \"demo.cab\" \"demo.000\"  \"00demo~1.001\" \"00000a~1.002\" \"00000b~1.003\" \"00help~1.004\" \"tdywat~1.005\"", batch);
			}
		}
	}
}
