/*
 * Round-trips an install script through the encoded setup format. The script is encoded, then read
 * back by InfReader while its description is captured from the debug output. Writing it again must
 * give the same bytes and a script that reads. A non-encoded file and a missing path must make
 * Read return false.
 */
using System.IO;
using NorvaVia.InstallBuilder.Reader;
using Xunit;

namespace NorvaVia.InstallBuilder.Tests
{
	public class EncodedSetupTests
	{
		/// <summary>
		/// Covers the four value types plus a default value with an empty name and empty data; the
		/// assertions show multiplestring read as TYPE_MULTI_SZ.
		/// </summary>
		const string RegistryScript =
			"[Setup]\r\nAppName=Demo\r\nAuthor=NorvaVia\r\nDefaultDirName={pf}\\Demo\r\nTargetPlatform=StrongArm\r\n" +
			"[Registry]\r\n" +
			"Root: HKCU; Subkey: \"Software\\Demo\"; ValueType: string; ValueName: Path; ValueData: \"{app}\\data\"\r\n" +
			"Root: HKCU; Subkey: \"Software\\Demo\"; ValueType: dword; ValueName: Count; ValueData: \"42\"\r\n" +
			"Root: HKLM; Subkey: \"Software\\Demo\"; ValueType: binary; ValueName: Blob; ValueData: \"0AFF10\"\r\n" +
			"Root: HKLM; Subkey: \"Software\\Demo\"; ValueType: multiplestring; ValueName: List; ValueData: \"one,two\"\r\n" +
			"Root: HKCU; Subkey: \"Software\\Demo\"; ValueType: string; ValueName: \"\"; ValueData: \"\"\r\n";

		[Fact]
		public void EncodedSetupReadsBackAndWritesTheSameBytes()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader script = new InnoReader(s.Write("demo.iss", RegistryScript));
				script.Read();
				script.Write(s.Path2("demo.000"));

				// Clears the output left by reading the script, so described holds only what
				// InfReader.Read wrote.
				s.TakeDebug();
				InfReader inf = new InfReader(s.Path2("demo.000"));
				Assert.True(inf.Read());
				string described = s.TakeDebug();
				inf.Write(s.Path2("again.000"));

				Assert.Equal(File.ReadAllBytes(s.Path2("demo.000")), File.ReadAllBytes(s.Path2("again.000")));
				// Read closed the file, so it can be written again in place.
				inf.Write(s.Path2("demo.000"));
				// {app} comes back as %InstallDir%, and the {pf} of DefaultDirName comes back as
				// %CE1%.
				Assert.Contains("HKCU,Software\\Demo,Path = '%InstallDir%\\data'(TYPE_SZ)", described);
				Assert.Contains("HKCU,Software\\Demo,Count = '42'(TYPE_DWORD)", described);
				Assert.Contains("HKLM,Software\\Demo,Blob = '0AFF10'(TYPE_BINARY)", described);
				Assert.Contains("HKLM,Software\\Demo,List = 'one,two'(TYPE_MULTI_SZ)", described);
				Assert.Contains("InstallDir = %CE1%\\Demo", described);
				Assert.Contains("HKCU,Software\\Demo, = ''(TYPE_SZ)", described);
				Assert.Contains("[Setup]\r\nAppName=Demo", File.ReadAllText(s.Path2("again.000.inno")));
				// The default value is written with an empty ValueName, and the script reads back.
				Assert.True(new InnoReader(s.Path2("again.000.inno")).Read());

				// A script is not an encoded setup, and a path with no file reads as nothing.
				Assert.False(new InfReader(s.Path2("demo.iss")).Read());
				// A missing file gives false rather than an exception.
				Assert.False(new InfReader(s.Path2("nothere.000")).Read());
			}
		}
	}
}
