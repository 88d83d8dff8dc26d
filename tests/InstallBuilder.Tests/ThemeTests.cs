/*
 * Checks how themes are handled. A script's binary colour values under Software\Microsoft\Color
 * and its {win} picture are read into ThemeData, edited and written back. A theme is also
 * extracted from an encoded setup into a script. Finally, the preview bitmap must have the mode's
 * size and draw its navigation bar in the set colour.
 */
using System;
using System.Drawing;
using System.IO;
using NorvaVia.InstallBuilder.Reader;
using NorvaVia.ThemeBuilder;
using Xunit;

namespace NorvaVia.InstallBuilder.Tests
{
	public class ThemeTests
	{
		static string ThemeScript(Scratch s)
		{
			s.Write(Path.Combine("data", "tdywater.gif"), "picture");
			// Each colour is a binary value with a numeric name; this script sets 5, 8, 20 and 41.
			string color = "Root: HKLM; Subkey: \"Software\\Microsoft\\Color\"; ValueType: binary; ValueName: {0}; ValueData: \"{1}\"\r\n";
			return s.Write("theme.iss",
				"[Setup]\r\nAppName=Night\r\nAuthor=NorvaVia\r\nDefaultDirName={pf}\\Night\r\n" +
				"[Files]\r\nSource: \"" + Path.Combine(s.Dir, "data", "tdywater.gif") + "\"; DestDir: \"{win}\"\r\n" +
				"[Registry]\r\n" + string.Format(color, 5, "10203000") + string.Format(color, 8, "40506000") + string.Format(color, 20, "01010100") + string.Format(color, 41, "02020200"));
		}

		[Fact]
		public void ReadsEditsAndWritesThemeColoursAndPicture()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = new InnoReader(ThemeScript(s));
				reader.Read();
				ThemeData theme = reader.ThemeData();
				// Values 5 and 8 become the two navigation bar colours from their first three
				// bytes as red, green and blue: 10203000 gives 0x10, 0x20, 0x30.
				Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30), theme.navigationBar1);
				Assert.Equal(Color.FromArgb(0x40, 0x50, 0x60), theme.navigationBar2);
				// themeColors[20] stays the default colour even though a value named 20 is in the
				// script.
				Assert.Equal(default(Color), theme.themeColors[20]);
				Assert.Equal(Path.Combine(s.Dir, "data", "tdywater.gif"), theme.backGroundBitmap);
				// A colour array of 40 entries is rejected with a plain Exception.
				Assert.Throws<Exception>(() => theme.SetThemeColors(new Color[40]));

				theme.navigationBar1 = Color.FromArgb(1, 2, 3);
				theme.backGroundBitmap = s.Path2("water.gif");
				// The untouched values 20 and 41 are written back unchanged, and the new picture
				// path replaces the old source.
				reader.SetThemeData(theme);
				reader.WriteInno(s.Path2("edited.iss"));
				string edited = File.ReadAllText(s.Path2("edited.iss"));
				Assert.Contains("ValueName: 5; ValueData: \"01020300\"", edited);
				Assert.Contains("ValueName: 20; ValueData: \"01010100\"", edited);
				Assert.Contains("ValueName: 41; ValueData: \"02020200\"", edited);
				Assert.Contains("Source: \"" + s.Path2("water.gif") + "\"; DestDir: \"{win}\"", edited);
			}
		}

		[Fact]
		public void ExtractsThemeFromEncodedSetup()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = new InnoReader(ThemeScript(s));
				reader.Read();
				reader.Write(s.Path2("theme.000"));
				// This reader is never read: ThemeWriteInno works from the encoded file and writes
				// its script beside it with a .inno suffix.
				new InnoReader(s.Path2("theme.iss")).ThemeWriteInno(s.Path2("theme.000"));
				string extracted = File.ReadAllText(s.Path2("theme.000.inno"));
				Assert.Contains("AppName=Night", extracted);
				Assert.Contains("DestDir: \"{win}\"; DestFile:\"tdywater.gif\"", extracted);
				Assert.Contains("Subkey: \"Software\\Microsoft\\Color\"; ValueType: binary; ValueName: 8; ValueData: \"40506000\"", extracted);
			}
		}

		[Theory]
		[InlineData(DisplayMode.QVGA_Portrait, false, 240, 320)]
		[InlineData(DisplayMode.QVGA_Portrait, true, 240, 320)]
		[InlineData(DisplayMode.VGA_Landscape, true, 640, 480)]
		public void DrawsPreviewInTheNavigationBarColour(DisplayMode mode, bool startMenu, int width, int height)
		{
			ThemePreview preview = new ThemePreview();
			// Both bar colours are the same, so the sampled pixel must match whichever of them is
			// drawn there.
			preview.themeData.navigationBar1 = Color.FromArgb(10, 100, 200);
			preview.themeData.navigationBar2 = Color.FromArgb(10, 100, 200);
			preview.ChangeMode(mode);
			using (Bitmap bitmap = preview.previewBitmap(startMenu))
			{
				Assert.Equal(new Size(width, height), bitmap.Size);
				// Colours are compared as ARGB integers so that only the channel values count; the
				// sample is taken at the horizontal centre, half the bar's height down.
				Assert.Equal(Color.FromArgb(10, 100, 200).ToArgb(), bitmap.GetPixel(width / 2, preview.navigationBarRect().Height / 2).ToArgb());
			}
		}
	}
}
