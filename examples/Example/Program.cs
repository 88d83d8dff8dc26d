/*
 * Dispatches on the first argument to one of three jobs and returns 1 for a usage error or an
 * unreadable setup, otherwise 0. The cab job reads an install script and stages an encoded setup
 * file, an XML setup and copies of the data files in one folder. It packs them into a cabinet and
 * then writes the side files. The describe job reads an encoded setup back and rewrites it, and
 * the preview job renders a script's theme into a PNG.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using NorvaVia.InstallBuilder.Reader;
using NorvaVia.ThemeBuilder;

namespace NorvaVia.Example
{
	/// <summary>
	/// Runs the library's jobs: builds a cabinet from a script, describes and converts an encoded
	/// setup file, and saves a theme's preview.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Each job needs an exact argument count, so a wrong count for a known job also falls
			// through to the usage text; an unknown mode name makes Enum.Parse throw.
			if (args.Length == 3 && args[0] == "cab")
				BuildCabinet(args[1], args[2]);
			else if (args.Length == 3 && args[0] == "describe")
				return Describe(args[1], args[2]);
			else if (args.Length == 4 && args[0] == "preview")
				Preview(args[1], (DisplayMode)Enum.Parse(typeof(DisplayMode), args[2]), args[3]);
			else
			{
				Console.WriteLine("Example cab <script> <output folder>");
				Console.WriteLine("Example describe <setup.000> <new.000>");
				Console.WriteLine("Example preview <theme script> <VGA|QVGA|VGA_Portrait|VGA_Landscape|QVGA_Portrait|QVGA_Landscape> <preview.png>");
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// For script demo.iss and output folder out, this writes out/demo.cab, out/demo.000,
		/// out/Setup.ini, out/demo.bat and out/demo.inno, using out/staging as the working folder.
		/// </summary>
		static void BuildCabinet(string script, string output)
		{
			string name = Path.GetFileNameWithoutExtension(script);
			string setup = name + ".000";
			string cab = name + ".cab";
			string staging = Path.Combine(output, "staging");
			Directory.CreateDirectory(staging);

			InnoReader reader = new InnoReader(script);
			reader.Read();
			reader.Write(Path.Combine(staging, setup));
			reader.WriteXML(Path.Combine(staging, "_setup.xml"));
			reader.CopyTempFiles(staging);
			reader.CreateCab(staging, setup, "_setup.xml", Path.Combine(output, cab));
			// The encoded setup file is kept beside the cabinet, for the describe use.
			File.Copy(Path.Combine(staging, setup), Path.Combine(output, setup), true);
			reader.DelTempFiles(staging, setup, "_setup.xml");
			// Directory.Delete without recursion throws unless the folder is empty, so
			// DelTempFiles must already have removed every staged file, including the copied data
			// files.
			Directory.Delete(staging);

			// The folder is passed with a trailing separator, and WriteIni supplies the Setup.ini
			// file name.
			reader.WriteIni(output + Path.DirectorySeparatorChar, cab, reader.Description);
			reader.WriteBatch(Path.Combine(output, name + ".bat"), setup, cab);
			reader.WriteInno(Path.Combine(output, name + ".inno"));
			Console.WriteLine("Wrote " + cab + ", " + setup + ", Setup.ini, " + name + ".bat and " + name + ".inno into " + output);
		}

		static int Describe(string setup, string converted)
		{
			// Reading writes its description to the trace listeners, so this console listener is
			// what shows it.
			Trace.Listeners.Add(new ConsoleTraceListener());
			InfReader reader = new InfReader(setup);
			if (!reader.Read())
			{
				Console.WriteLine(setup + " could not be read as an encoded setup");
				return 1;
			}
			reader.Write(converted);
			Console.WriteLine("Wrote " + converted + " and " + converted + ".inno");
			return 0;
		}

		static void Preview(string script, DisplayMode mode, string png)
		{
			InnoReader reader = new InnoReader(script);
			reader.Read();
			ThemePreview preview = new ThemePreview();
			preview.themeData = reader.ThemeData();
			// The mode sets the bitmap size, for example 640 by 480 for VGA_Landscape; false draws
			// the preview without the start menu.
			preview.ChangeMode(mode);
			using (System.Drawing.Bitmap bitmap = preview.previewBitmap(false))
				bitmap.Save(png, ImageFormat.Png);
			Console.WriteLine("Wrote " + png);
		}
	}
}
