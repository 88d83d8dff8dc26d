/*
 * Checks how InnoReader reads scripts by comparing the text its Debug method writes. The tests
 * cover file entries with wildcards, flags and overwrite modes, as well as shortcuts and registry
 * values. They also check that a written script reads back to the same description, that the
 * default install folder is filled in, and that bad entries throw.
 */
using System;
using System.IO;
using NorvaVia.InstallBuilder.Reader;
using Xunit;

namespace NorvaVia.InstallBuilder.Tests
{
	public class ScriptTests
	{
		/// <summary>
		/// Clears what Read wrote to the debug output, so the result holds only the Debug listing.
		/// </summary>
		static string Describe(Scratch s, string script)
		{
			InnoReader reader = new InnoReader(script);
			reader.Read();
			s.TakeDebug();
			reader.Debug();
			return s.TakeDebug();
		}

		[Fact]
		public void ReadsFilesWildcardsFlagsShortcutAndValues()
		{
			using (Scratch s = new Scratch())
			{
				string described = Describe(s, s.DemoScript());
				// Carriage returns are dropped so each line ends in a bare newline; the space
				// before it shows that no flags follow.
				Assert.Contains("demo.exe --> {app} (0) \n", described.Replace("\r", ""));
				// The *.dll wildcard becomes one entry per matching file, each carrying the shared
				// and selfregister flags.
				Assert.Contains("a.dll --> {app} (0) AS", described);
				Assert.Contains("b.dll --> {app} (0) AS", described);
				// {app} with a subfolder is listed resolved through DefaultDirName, while a bare
				// {app} stays as written.
				Assert.Contains("help.htm --> {pf}\\Demo\\doc (NoOverwrite)", described);
				Assert.Contains("tdywater.gif --> {win} (0)", described);
				// The shortcut name gains .lnk, and its target {app} is resolved the same way.
				Assert.Contains("startmenu,Demo.lnk = '{pf}\\Demo\\demo.exe'(file)", described);
				Assert.Contains("HKLM,Software\\Demo,List = 'one,two'(TYPE_MULTI_SZ)", described);

				// An overwrite mode above the SelfRegister bit is neither SelfRegister nor NoOverwrite.
				string data = s.Path2("data") + "\\";
				described = Describe(s, s.Write("flags.iss", "[Setup]\r\nDefaultDirName={pf}\\Demo\r\n[Files]\r\n" +
					"Source: \"" + data + "demo.exe\"; DestDir: \"{app}\"; Flags: nodatecheck\r\n" +
					"Source: \"" + data + "help.htm\"; DestDir: \"{app}\"; Flags: nooverwriteifnewer\r\n")).Replace("\r", "");
				Assert.Contains("demo.exe --> {app} (NoDateCheck) \n", described);
				Assert.Contains("help.htm --> {app} (NoOverwriteIfNewer) \n", described);
			}
		}

		[Fact]
		public void WrittenScriptReadsBackToTheSameProject()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = s.ReadDemo();
				reader.WriteInno(s.Path2("written.iss"));
				string written = File.ReadAllText(s.Path2("written.iss"));
				// The written script names each matched file on its own line with its full path
				// instead of the wildcard.
				Assert.Contains("Source: \"" + Path.Combine(s.Dir, "data", "b.dll") + "\"; DestDir: \"{app}\"", written);
				Assert.Contains("DefaultDirName={pf}\\Demo", written);

				InnoReader again = new InnoReader(s.Path2("written.iss"));
				again.Read();
				again.WriteInno(s.Path2("again.iss"));
				// Writing, reading and writing again gives identical text, and the original and
				// written scripts describe alike.
				Assert.Equal(written, File.ReadAllText(s.Path2("again.iss")));
				Assert.Equal(Describe(s, s.DemoScript()), Describe(s, s.Path2("written.iss")));
			}
		}

		[Fact]
		public void WrittenScriptWithoutDefaultDirNameInstallsUnderAppName()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = new InnoReader(s.Write("plain.iss", "[Setup]\r\nAppName=Demo\r\n"));
				reader.Read();
				reader.WriteInno(s.Path2("written.iss"));
				// Without DefaultDirName, {pf} joined with AppName is written, ending with the
				// platform's newline.
				Assert.Contains("DefaultDirName={pf}\\Demo" + Environment.NewLine, File.ReadAllText(s.Path2("written.iss")));
			}
		}

		[Theory]
		[InlineData("Source: \"{0}nothing*.x\"; DestDir: \"{{app}}\"", typeof(FileNotFoundException))]
		[InlineData("[Icons]\r\nName: \"{{startmenu}}\\Other\"; Filename: \"{{app}}\\other.exe\"", typeof(FormatException))]
		[InlineData("[Registry]\r\nRoot: HKCU; Subkey: \"Software\\Demo\"; ValueType: qword; ValueName: Q; ValueData: \"1\"", typeof(FormatException))]
		public void ScriptChecksRejectBadEntries(string entry, Type expected)
		{
			using (Scratch s = new Scratch())
			{
				string script = s.DemoScript();
				// Each entry goes in before [Icons], so a bare Source line lands in the [Files]
				// section; {0} takes the data folder and doubled braces stay literal. A wildcard
				// matching nothing, a second [Icons] section with another shortcut and a qword
				// value each make Read throw.
				File.WriteAllText(script, File.ReadAllText(script).Replace("[Icons]", string.Format(entry, s.Path2("data") + "\\") + "\r\n[Icons]"));
				Assert.Throws(expected, () => new InnoReader(script).Read());
			}
		}
	}
}
