/*
 * Loads an install project and writes its data out in several forms: an encoded binary setup
 * through Encoded_INF, an .inno text script and an XML project. It also drives cabinet packaging:
 * files are copied under short names into a temporary folder, Cabarc.exe is run, Setup.ini or a
 * batch file is written, and the temporary files are deleted. Read or ThemeWriteInno must run
 * first, since every other method works from InstallData. ThemeData and SetThemeData map a theme
 * object to a background bitmap file entry and to binary color values stored under one HKLM
 * registry path.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Diagnostics;

using NorvaVia.ThemeBuilder;

namespace NorvaVia.InstallBuilder.Reader
{
	/// <summary>
	/// Summary description for InnoReader.
	/// </summary>
	public class InnoReader
	{
		string pPath;
		/// <summary>
		/// Starts as an empty InnoProject. Read fills it from pPath, and ThemeWriteInno replaces
		/// its Data from an encoded file.
		/// </summary>
		InnoProject InstallData;
		public InnoReader(string path)
		{
			pPath = path;
			InstallData = new InnoProject();
		}

		public bool Read()
		{
			//Open File and assign reader
			using (FileStream procfile = new FileStream(pPath, FileMode.Open))
			{
				StreamReader reader = new StreamReader(procfile, Encoding.ASCII);
					// The using block closes the stream even if parsing throws. A missing file
					// throws from the FileStream constructor, so the true result means only that
					// no exception occurred.
					InstallData.Read(reader); //Read the file
					
				//for debug
					InstallData.DebugClass();
					
			}
			return true; //Return Sucess
		}

		/// <summary>
		/// For Extracting Theme Data
		/// </summary>
		public void ThemeWriteInno(string path)
		{
			BinaryReader reader;
			FileStream additionalfile;
			Encoded_INF inf = new Encoded_INF();
			additionalfile = new FileStream(path, FileMode.Open);
			reader = new BinaryReader(additionalfile, Encoding.ASCII);

			try
			{
				// A failed decode propagates after the finally block closes both streams, so no
				// .inno file is written in that case.
				inf.Read(reader);
				InstallData.Data = inf.Data;
				
				ThemeData();
			}
			finally
			{
				reader.Close();
				additionalfile.Close();	
			}
			
			// The script goes beside the encoded setup, with ".inno" added to its name.
			additionalfile = new FileStream(path + ".inno", FileMode.Create);
			// ASCII encoding turns any non-ASCII character in the script into '?'.
			StreamWriter writer = new StreamWriter(additionalfile, Encoding.ASCII);
			InstallData.Write(writer);
			writer.Flush();
			additionalfile.Close();
		}

		public void Write(string path)
		{
			//Create File
			FileStream procfile = new FileStream(path, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(procfile);
			// Encodes the current InstallData.Data as the binary setup file.
			Encoded_INF inf = new Encoded_INF(InstallData.Data);
			inf.Write(writer);
			
			writer.Flush();
			writer.Close();

			procfile.Close();
		}

		public void WriteInno(string path)
		{
			//Create File
			FileStream procfile = new FileStream(path, FileMode.Create);
			StreamWriter writer = new StreamWriter(procfile, Encoding.ASCII);
			InstallData.Write(writer);
			
			writer.Flush();

			procfile.Close();
		}


		public void WriteXML(string path)
		{
			FileStream writefile = new FileStream(path, FileMode.Create);
			// UTF8Encoding(false) leaves out the byte order mark.
			XmlTextWriter xtw = new XmlTextWriter(writefile, new UTF8Encoding(false));
			XmlProject writer = new XmlProject(InstallData.Data);
			

			writer.Write(xtw);
			xtw.Flush();
			xtw.Close();

			writefile.Close();
		}

		public void CopyTempFiles(string path)
		{
			// Copies each file's SourcePath into path under its ShortPath. A missing source throws
			// before that copy, leaving earlier copies in place. File.Delete goes first because
			// File.Copy without overwrite throws when the target exists, and it does nothing when
			// the target is absent.
			for (short i=0; i<InstallData.Data.Files.Count; i++)
			{
				FileEntry file = InstallData.Data.Files.File(i);
				string SourcePath = file.SourcePath;
				string filename = file.ShortPath;
				bool exist = File.Exists(SourcePath);
				if (!exist)
				{
					throw new FileNotFoundException(SourcePath + " Not Found!", SourcePath);
				}
				File.Delete(Tools.Appendslash(path)+filename);
				File.Copy(SourcePath, Tools.Appendslash(path)+filename);
			}
		}
		
		/// <summary>
		/// Removes the copies CopyTempFiles made, plus the two setup files, each only if present.
		/// </summary>
		public void DelTempFiles(string path, string setup, string XmlSetup)
		{
			for (short i=0; i<InstallData.Data.Files.Count; i++)
			{
				FileEntry file = InstallData.Data.Files.File(i);
				string name = file.ShortPath;
				if (File.Exists(Tools.Appendslash(path)+name))
					File.Delete(Tools.Appendslash(path)+name);
			}
			if (File.Exists(Tools.Appendslash(path)+setup))
				File.Delete(Tools.Appendslash(path)+setup);
			if (File.Exists(Tools.Appendslash(path)+XmlSetup))
				File.Delete(Tools.Appendslash(path)+XmlSetup);
		}

		public void CreateCab(string path, string setup, string setupXML, string cab)
		{
			//Create new Process
			Process extcab = new Process();
			//Execute
			string arg = "";
			// Includes the encoded setup unless SetupFile is Xml, and the XML setup unless it is
			// Encoded. Any other SetupFile value includes both.
			if (InstallData.SetupFile != SetupFileType.Xml) arg = " \"" +Tools.Appendslash(path)+setup+"\"";
			if (InstallData.SetupFile != SetupFileType.Encoded) arg = arg + " \"" +Tools.Appendslash(path)+setupXML+"\"";
			for (short i=0; i<InstallData.Data.Files.Count; i++)
			{
				FileEntry file = InstallData.Data.Files.File(i);
				arg = arg + " \"" +Tools.Appendslash(path)+file.ShortPath + "\"";
			}
			// Cabarc.exe is looked up only in Tools.AppPath.
			if (!File.Exists(Tools.AppPath+"Cabarc.exe"))
				throw new FileNotFoundException("Cabarc.exe Not Found!, please download it from web.");
			extcab.StartInfo.FileName = Tools.AppPath+"Cabarc.exe";
			extcab.StartInfo.Arguments = string.Format
				("-m NONE n \"{0}\" {1}", 
					cab, arg);
			extcab.Start();
			// Success is a zero exit code and the cabinet present afterwards, so a cabinet left
			// over from an earlier run doesn't pass when the archiver fails.
			extcab.WaitForExit();
			bool failed = extcab.ExitCode != 0;
			extcab.Close();

			if (failed || !File.Exists(cab))
				throw new FileNotFoundException("Cannot create cabinet properly!");
		}
		public void WriteIni(string path, string cab, string description)
		{
			// Joins path and "Setup.ini" directly, so path must already end with a separator.
			FileStream procfile = new FileStream(path+"Setup.ini", FileMode.Create);
			StreamWriter writer = new StreamWriter(procfile);
			writer.WriteLine("[CEAppManager]");
			writer.WriteLine("Version=1.0");
			writer.WriteLine(string.Format("Component={0}", InstallData.ProductName));
			writer.WriteLine(string.Format("[{0}]", InstallData.ProductName));
			writer.WriteLine(string.Format("Description={0}", description));
			writer.WriteLine(string.Format("Uninstall={0}", InstallData.ProductName));
			writer.WriteLine(";Because there are multiple .cab files specific to a CPU type,");
			writer.WriteLine(";these files are relative to the installation directory.");
			writer.WriteLine(";But Install builder do support only StrongARM PPC,");
			writer.WriteLine(";so there's only one cab here.");
			// Only the cabinet's file name is written, without its folder.
			writer.WriteLine(string.Format("Cabfiles={0}", Tools.ExtractFileName(cab)));
			writer.Flush();
			writer.Close();

			procfile.Close();
		}

		public void WriteBatch(string path, string setup, string cab)
		{
			FileStream procfile = new FileStream(path, FileMode.Create);
			StreamWriter writer = new StreamWriter(procfile);
			
			string arg = "";
			for (short i=0; i<InstallData.Data.Files.Count; i++)
			{
				FileEntry file = InstallData.Data.Files.File(i);
				
				// Renames each source file to its short name before the cabarc line packs those
				// names with the setup file.
				string tmpname = string.Format("Rename \"{0}\" \"{1}\"", file.SourcePath, file.ShortPath);
				writer.WriteLine(tmpname);
				
				arg = arg + " \"" + file.ShortPath + "\"";
			}
			writer.WriteLine("del \"" + cab + "\"");
			writer.WriteLine(string.Format("cabarc -m NONE n \"{0}\" \"{1}\" {2}", 
				cab, setup, arg));
			writer.WriteLine("pause");
			writer.Flush();
			writer.Close();

			procfile.Close();
		}


		public void Debug()
		{
			// Dumps the decoded setup data to the debug output.
			Describe_INF debug = new Describe_INF(this.InstallData.Data);
			debug.DebugClass();
		}


		public string ProductName
		{
			get
			{
				return InstallData.ProductName;
			}
		}

		public string Description
		{
			get
			{
				return InstallData.Description;
			}
		}





		public ThemeData ThemeData()
		{
			ThemeData dat = new ThemeData();

			// Has one slot per color index. Slots with no matching registry value keep the default
			// Color.
			Color[] themeColors = new Color[41];
			string tdy = NorvaVia.ThemeBuilder.ThemeData.tdywater;
			for (short i=0; i<InstallData.Data.Files.Count; i++)
			{
				string SourcePath = "";
				string FilePath = "";
				string DirPath = "";
				string FileName = "";
				InstallData.FileInfo(i, out SourcePath, out FilePath, out DirPath, out FileName);
				// Uses the first file whose lowercased name matches and whose directory token is
				// %CE2%. If no file matches, backGroundBitmap keeps its default.
				if ((FileName.ToLower() == tdy) && (DirPath == "%CE2%"))
				{
					dat.backGroundBitmap = SourcePath;
					break;
				}
			}

			for (short i=0; i<InstallData.Data.RegKeys.Count; i++)
			{
				RegKeyEntry CurKeys = InstallData.Data.RegKeys.RegKey(i);
				RegHiveEntry CurHive = InstallData.Data.RegHives.ID(CurKeys.HiveID);
				string HiveValue = InstallData.Data.Strings.ParseString(CurHive.Value);
				if ((CurHive.HiveRoot == RegistryRoot.HKLM) && (HiveValue.ToLower() == "software\\microsoft\\color"))
				{
					// KeyName must parse as an integer, or Convert.ToInt32 throws a
					// FormatException. ValidEntry screens the index before it touches the array.
					int index = Convert.ToInt32(CurKeys.KeyName);
					if (!NorvaVia.ThemeBuilder.ThemeData.ValidEntry(index)) 
					{
						// Rejected indexes are only printed to the console with their color.
						Console.WriteLine(CurKeys.KeyName + "-" + Convert.ToString(Tools.Binary2Color(CurKeys.Value_Binary)));
						continue;
					}
					themeColors[index] = Tools.Binary2Color(CurKeys.Value_Binary);
				}
			}

			dat.SetThemeColors(themeColors);

			return dat;
		}

		public void SetThemeData(ThemeData data)
		{
			string tdy = NorvaVia.ThemeBuilder.ThemeData.tdywater;
			// The entry in {win} (%CE2%) is updated, the one that ThemeData read.
			if (InstallData.Data.Files.File("{win}\\"+tdy) != null)
				InstallData.Data.Files.File("{win}\\"+tdy).SourcePath = data.backGroundBitmap;
			// Writes each valid index's color back as binary, so data.themeColors needs a value at
			// every valid index found under that path.
			for (short i=0; i<InstallData.Data.RegKeys.Count; i++)
			{
				RegKeyEntry CurKeys = InstallData.Data.RegKeys.RegKey(i);
				RegHiveEntry CurHive = InstallData.Data.RegHives.ID(CurKeys.HiveID);
				string HiveValue = InstallData.Data.Strings.ParseString(CurHive.Value);
				if ((CurHive.HiveRoot == RegistryRoot.HKLM) && (HiveValue.ToLower() == "software\\microsoft\\color"))
				{
					// Keys that ValidEntry rejects are skipped and keep their value, as ThemeData()
					// skips them.
					int index = Convert.ToInt32(CurKeys.KeyName);
					if (!NorvaVia.ThemeBuilder.ThemeData.ValidEntry(index))
						continue;
					InstallData.Data.RegKeys.RegKey(i).Value_Binary =
						Tools.Color2Binary(data.themeColors[index]);
				}
			}
		}
	}
}
