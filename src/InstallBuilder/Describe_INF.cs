/*
 * Dumps a loaded ProjectData to the debug output in four sections: directories, files, registry
 * keys and links. Entries that hold the id of another table are resolved through it: a file's
 * DirID to its directory, a key's HiveID to its hive, and a link's LinkTargetID to a file and then
 * that file's directory. Directory values are expanded with Data.Strings.ParseString and then
 * DirEntry.DecodeDirectory against Data.InstallDir.
 */
using System;
using System.Windows.Forms;

using System.IO;

namespace NorvaVia.InstallBuilder
{
	class Describe_INF: InstallProject
	{
		public Describe_INF()
		{
			Data = new ProjectData();
		}

		public Describe_INF(ProjectData value)
		{
			Data = value;
		}

		/// <summary>
		/// Writes only through System.Diagnostics.Debug and changes no data. Each lookup by id
		/// below expects the referenced entry to be present in its table, since the returned
		/// entry's fields are read straight away.
		/// </summary>
		public override void DebugClass()
		{
			//Debug
			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("-----  Debugging   -----");
			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("-----  Dir Section -----");

			System.Diagnostics.Debug.WriteLine(String.Format("InstallDir = {0}",Data.InstallDir));
			// Indexes are passed through Convert.ToInt16, which throws OverflowException once i
			// passes 32767; the same holds for the later loops.
			for (Int32 i = 0; i < Data.Dirs.Count; i++)
			{
				DirEntry de = Data.Dirs.Dir(Convert.ToInt16(i));
				string sParse = Data.Strings.ParseString(de.Value);
				System.Diagnostics.Debug.WriteLine(String.Format("{0} = {1}",de.DirID,DirEntry.DecodeDirectory(sParse,Data.InstallDir)));
			}


			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("----- File Section -----");
			for (Int32 i = 0; i < Data.Files.Count; i++)
			{
				FileEntry fe = Data.Files.File(Convert.ToInt16(i));
				DirEntry de = Data.Dirs.ID(fe.DirID);
				string sParse = Data.Strings.ParseString(de.Value);

				System.Diagnostics.Debug.Write(String.Format("{0} --> {1} ({2}) ",fe.Value,DirEntry.DecodeDirectory(sParse,Data.InstallDir),fe.Type));
				// Flag letters follow the line: A when IsSelfRegister and S when IsShared, so a
				// file with both prints "AS".
				if (fe.IsSelfRegister)
					System.Diagnostics.Debug.Write("A");
				if (fe.IsShared)
					System.Diagnostics.Debug.Write("S");

				System.Diagnostics.Debug.WriteLine("");
			}

			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("--- Registry Section ---");
			for (Int32 i = 0; i < Data.RegKeys.Count; i++)
			{
				RegKeyEntry rke = Data.RegKeys.RegKey(Convert.ToInt16(i));
				RegHiveEntry rhe = Data.RegHives.ID(rke.HiveID);
				// Convert.ToString on an enum gives its member name, or plain digits for a number
				// with no named member.
				string sHiveRoot = Convert.ToString(rhe.HiveRoot);
				string sParse = Data.Strings.ParseString(rhe.Value);
				string sKeyName = rke.KeyName;
				string sKeyValue = rke.DebugValue;
				string sKeyDataType = Convert.ToString((RegistryDataType)rke.KeyDataType);
				System.Diagnostics.Debug.WriteLine(String.Format("{0},{1},{2} = '{3}'({4})",sHiveRoot,sParse,sKeyName,sKeyValue,sKeyDataType));
			}

			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("----- Link Section -----");
			for (Int32 i = 0; i < Data.Links.Count; i++)
			{
				LinkEntry le = Data.Links.Link(Convert.ToInt16(i));
				FileEntry fe = Data.Files.ID(le.LinkTargetID);
				DirEntry de = Data.Dirs.ID(fe.DirID);

				string sBaseDir = Convert.ToString(le.LinkBaseDir);
				string sParsedLink = Data.Strings.ParseString(le.Value);
				// The target path joins the file's parsed directory and its name with a backslash
				// before decoding, e.g. directory "X" and file "a.dll" give "X\a.dll".
				string sParsedTarget = Data.Strings.ParseString(de.Value) + "\\" + fe.Value;
				string sTargetType = Convert.ToString(le.LinkTargetType);
				System.Diagnostics.Debug.WriteLine(String.Format("{0},{1} = '{2}'({3})",sBaseDir,sParsedLink,DirEntry.DecodeDirectory(sParsedTarget,Data.InstallDir),sTargetType));
			}

			System.Diagnostics.Debug.WriteLine("");
			System.Diagnostics.Debug.WriteLine("-----   End Debug  -----");
		}

	}
}
