/*
 * Converts between a line-based script with [Setup], [Files], [Icons] and [Registry] sections and
 * the shared ProjectData held in Data. Reading is a pipeline. ReadSections strips comments and
 * sorts raw lines into one list per section. Each Read*Section method then parses its list into
 * Data, and [Files] is parsed before [Icons] because shortcuts look up their targets among the
 * file entries already added. Writing walks Data and emits the same four sections in the same
 * order, quoting values so that ReadEntry can strip the quotes again.
 */
using System;
using System.IO;
using System.Collections;

namespace NorvaVia.InstallBuilder
{
	class InnoProject : InstallProject
	{
		/// <summary>
		/// Raw, comment-stripped lines of each section. ReadSections fills them and the matching
		/// Read*Section method consumes them; they stay filled after Read returns.
		/// </summary>
		ArrayList Setup = new ArrayList();
		ArrayList Files = new ArrayList();
		ArrayList Icons = new ArrayList();
		ArrayList Registry = new ArrayList();
		/// <summary>
		/// Lines before the first section header, or under a header that is not recognised, land
		/// here and are not parsed further.
		/// </summary>
		ArrayList Unknown = new ArrayList();

		/// <summary>
		/// Set from a SetupFile key in [Setup]; WriteSetupSection does not write it back.
		/// </summary>
		public SetupFileType SetupFile = SetupFileType.EncodedXml;

		public InnoProject()
		{
			Data = new ProjectData();
		}

		public InnoProject(ProjectData value)
		{
			Data = value;
		}

		/// <summary>
		/// A line counts as a header when it starts with '[' and has a ']' anywhere after it, so
		/// "[custom]" and "[a]b" both qualify. ReadSections passes trimmed text, so leading spaces
		/// never reach this check.
		/// </summary>
		public bool IsSection(string value)
		{
			if (value.IndexOf("[")==0)
				if (value.IndexOf("]")>-1) return true;
			return false;
		}

		/// <summary>
		/// A line whose first non-blank character is ';' becomes empty. Otherwise everything from
		/// the first "//" on is cut, even inside a quoted value, and the rest is trimmed. Example:
		/// "Source: a.txt // note" gives "Source: a.txt".
		/// </summary>
		public string RemoveComments(string input)
		{
			//remove comments

			if (input.Trim().StartsWith(";")) return "";
			else
			{
				int iterator = input.IndexOf("//");
				if (iterator != -1)
					return input.Substring(0,iterator).Trim();
				else 
					return input.Trim();
			}
		}

		/// <summary>
		/// Header lines are matched case-insensitively and are never stored. Every other line,
		/// including blank ones left by comment removal, is appended to the current section's list
		/// in its original case; only the lowered copy is used for matching.
		/// </summary>
		public void ReadSections(StreamReader reader)
		{
			// Lines that come before any header go to Unknown.
			ArrayList tmp=Unknown;

			// Clearing first lets the same object read a second script without mixing in lines
			// from the first.
			Setup.Clear();
			Files.Clear();
			Icons.Clear();
			Registry.Clear();
			Unknown.Clear();

			//tokenizer
			while (!reader.EndOfStream)
			{
				string line = RemoveComments(reader.ReadLine());
				string line2 = line.ToLower().Trim();
				
				if (line2=="[setup]") 
					tmp = Setup;
				else if (line2=="[files]") 
					tmp = Files;
				else if (line2=="[icons]") 
					tmp = Icons;
				else if (line2=="[registry]") 
					tmp = Registry;
				else if(IsSection(line2))
					tmp=Unknown;
				else 
					tmp.Add(line);
			}
		}
		
		//Reads [Setup]
		public void ReadSetupSection()
		{
			for (int i=0;i<Setup.Count;i++)
			{
				string Entry = ((String)Setup[i]);
				// Each entry is split at its first '=', so "AppName=A=B" gives key "AppName" and
				// value "A=B". Keys are compared case-insensitively but are not trimmed, so
				// "AppName = X" matches nothing. Lines without '=' and unknown keys are ignored,
				// and a repeated key overwrites the earlier value.
				if 	(Entry.IndexOf("=") != -1)
				{
					string Key = Entry.Substring(0,Entry.IndexOf("="));
					string Value = Entry.Substring(Key.Length+1,Entry.Length-Key.Length-1);
					
					if (Key.ToLower()=="appname")
					{
						Data.AppName.Value = Value;
					}
					else if (Key.ToLower()=="author")
					{
						Data.Provider.Value = Value;
					}
					else if (Key.ToLower()=="defaultdirname")
					{
						Data.InstallDir = Value;
					}
					else if (Key.ToLower()=="description")
					{
						Data.Description = Value;
					}
					else if (Key.ToLower()=="targetplatform")
					{
						Data.TargetArchitecture = Tools.Str2ProcessorType(Value);
					}
					else if (Key.ToLower()=="setupfile")
					{
						SetupFile = Tools.Str2SetupFileType(Value);
					}
				}
			}
		}

		//Writes [Setup]
		public void WriteSetupSection(StreamWriter writer)
		{
			// Only name, author, platform and install directory are written; Description and
			// SetupFile, which ReadSetupSection reads, are not.
			writer.Write("[Setup]\r\n");
			writer.WriteLine(string.Format("AppName={0}",Data.AppName.Value));
			writer.WriteLine(string.Format("Author={0}",Data.Provider.Value));
			writer.WriteLine(string.Format("TargetPlatform={0}",Convert.ToString(Data.TargetArchitecture)));
			// String ID 1, when present, is decoded against InstallDir to give the directory.
			// Without it, the directory falls back to {pf}\ followed by the application name.
			StringEntry BaseDir = Data.Strings.ID(1);
			string AppDirectory;
			
			if (BaseDir!=null)
				AppDirectory = DirEntry.DecodeDirectory2(BaseDir.Value,Data.InstallDir);
			else 
				AppDirectory = @"{pf}\" + Data.AppName.Value;
			
			writer.WriteLine(string.Format("DefaultDirName={0}",AppDirectory));
			writer.WriteLine("");
		}

		//Read Entry
		public static Hashtable ReadEntry(string line)
		{
			// Parses "Key: value; Key: value" into a table with lower-cased keys. Each part is
			// split at its first ':' only, so "Source: C:\a.txt" keeps "C:\a.txt" whole, but a ';'
			// inside a value splits the entry. Parts without ':' are dropped, an empty line gives
			// an empty table, and a repeated key makes Hashtable.Add throw ArgumentException.
			Hashtable item = new Hashtable();
			string[] parts = line.Split(';');
			foreach(string part in parts)
			{
				string[] pair = part.Split(new char[]{':'},2);
				if (pair.Length>=2)
				{
					string key = pair[0].Trim().ToLower();
					string value = pair[1].Trim();
					// An empty value, such as "ValueName:", stays empty. A value starting with '"'
					// loses its first and last characters, so quotes must be balanced.
					if (value.Length>0 && value[0]=='"')
					{
						value = value.Substring(1,value.Length-2);
					}
					item.Add(key,value);
				}
			}
			return item;
		}

		//Read [Files]
		public void ReadFilesSection()
		{
			// Entries without Source, or with Source but no DestDir, are skipped without error.
			// Source may hold a wildcard in its file name part: it is split into a directory and a
			// pattern, and one file entry is added for each match.
			for (int i=0;i<Files.Count;i++)
			{
				string Entry = ((String)Files[i]);
				string source = "";
				string destdir = "";
				string destfile = "";
				string flags = "";

				Hashtable map = ReadEntry(Entry);
				foreach(DictionaryEntry item in map)
				{
					if ((string)item.Key=="source") 
						source = (string)item.Value;
					else if ((string)item.Key=="destdir") 
						destdir = (string)item.Value;
					else if ((string)item.Key=="destfile") 
						destfile = (string)item.Value;
					else if ((string)item.Key=="flags") 
						flags = ((string)item.Value).ToLower();
				}

				if (source!="")
				{
					if (destdir!="")
					{
						DirectoryInfo dir = new DirectoryInfo(Tools.ExtractFilePath(source));
						FileInfo[] files = dir.GetFiles(Tools.ExtractFileName(source));

						uint fileflags=0;
						// Only one overwrite mode is kept, checked in this order. Substring
						// matching means "nooverwriteifnewer" also contains "nooverwrite", so it
						// is checked first.
						if (flags.IndexOf("noskip")>-1) fileflags = (uint)FileEntry.FileEntryType.NoSkip;
						else if (flags.IndexOf("nooverwriteifnewer")>-1) fileflags = (uint)FileEntry.FileEntryType.NoOverwriteIfNewer;
						else if (flags.IndexOf("nooverwrite")>-1) fileflags = (uint)FileEntry.FileEntryType.NoOverwrite;
						else if (flags.IndexOf("overwriteifexists")>-1) fileflags = (uint)FileEntry.FileEntryType.OverwriteIfExists;
						else if (flags.IndexOf("nodatecheck")>-1) fileflags = (uint)FileEntry.FileEntryType.NoDateCheck;
						// SelfRegister and Shared are added on top of the overwrite mode. Example:
						// flags "nooverwriteifnewer shared" give NoOverwriteIfNewer plus Shared.
						if (flags.IndexOf("selfregister")>-1) fileflags += (uint)FileEntry.FileEntryType.SelfRegister;
						if (flags.IndexOf("shared")>-1) fileflags += (uint)FileEntry.FileEntryType.Shared;

						// Both checks run before any entry is added, so a failing line adds none
						// of its matches, while entries from earlier lines stay in Data.
						if (files.Length==0) throw new FileNotFoundException(source + " Not Found!",source);
						if (destfile != "" && files.Length>1) throw new Exception("DestFile not supported for Source with Wildcards!");
						foreach (FileInfo fileinfo in files)
						{	
							string DestName = Tools.ExtractFileName(fileinfo.FullName);
							string DestNameOverride = "";
							
							// DestFile replaces the matched name only when the pattern matched a
							// single file, as checked above.
							if (destfile!="")
							{	
								DestNameOverride = destfile;
							}
							else
							{
								DestNameOverride = DestName;
							}
		
							//create File Entry
							Data.Files.AddFile(destdir,ref DestNameOverride,fileinfo.FullName,fileflags);	

							if (destfile!="")
							{	
								DestNameOverride = destfile;
							}
							else
							{	
								DestNameOverride = DestName;
							}
							DestName = destdir + "\\" + DestNameOverride;
							DestName = DirEntry.EncodeDirectory(DestName,Data.InstallDir);
						}

					}

				}
			}
		}

		//Writes [Files]
		public void WriteFilesSection(StreamWriter writer)
		{
			writer.WriteLine("[Files]");
			for (int i=0;i<Data.Files.Count;i++)
			{
				FileEntry item = Data.Files.File((short)i);
				DirEntry dir = Data.Dirs.ID(item.DirID);
				// The directory string is expanded by Data.Strings.ParseString and then decoded
				// against InstallDir to give the DestDir text.
				string PathName = DirEntry.DecodeDirectory(Data.Strings.ParseString(dir.Value),Data.InstallDir);
				string SourcePath = item.SourcePath;
				string Flags = "";

				// The flags text is the overwrite mode name (unless Normal), followed by Shared
				// and SelfRegister, e.g. "NoOverwrite Shared". When nothing remains, or only "0",
				// the Flags part is left out of the line.
				if (item.Type != FileEntry.FileEntryType.Normal) Flags = Convert.ToString(item.Type) + " ";
				if (item.IsShared) Flags += "Shared ";
				if (item.IsSelfRegister) Flags += "SelfRegister";
				Flags = Flags.Trim();
				if (Flags!="" && Flags != "0")
					writer.WriteLine(string.Format("Source: \"{0}\"; DestDir: \"{1}\"; DestFile:\"{2}\"; Flags: \"{3}\"",SourcePath,PathName,item.Value,Flags));
				else
					writer.WriteLine(string.Format("Source: \"{0}\"; DestDir: \"{1}\"; DestFile:\"{2}\"",SourcePath,PathName,item.Value));
			}
			writer.WriteLine("");
		}

		//Read [Icons]
		public void ReadIconsSection()
		{
			for (int i=0;i<Icons.Count;i++)
			{
				string Entry = ((String)Icons[i]);
				string Name = "";
				string Filename = "";

				Hashtable map = ReadEntry(Entry);
				foreach (DictionaryEntry item in map)
				{
					if ((string)item.Key=="name")
					{
						//update name for shortcut behavior
						Name = (string)item.Value;
						// The suffix test ignores case, so "App.LNK" is kept as it is and "App"
						// becomes "App.lnk".
						if (!Name.ToLower().EndsWith(".lnk")) Name += ".lnk";
					}
					else if ((string)item.Key == "filename")
					{
						Filename = (string)item.Value;
					}
				}

				// Entries need both Name and Filename; any others are skipped.
				if (Name != "")
				{
					if (Filename != "")
					{
						string dirname;
						PPC30 path_id;
						
						dirname = DirEntry.EncodeDirectory(Filename,Data.InstallDir);
						dirname = DirEntry.EncodeDirectory(dirname,Data.InstallDir);
						// Filename is looked up among the file entries already added, so [Files]
						// must be parsed first. A missing entry or FileID 0 raises
						// FormatException.
						FileEntry target = Data.Files.File(dirname);
						short fileid = (target != null) ? target.FileID : (short)0;
						if (fileid!=0)
						{
							string linkname = DirEntry.DecodeDirectory(Name,"!@#$",out path_id);	//return base dir!
							// Shortcuts made here always point at a file, never at a directory.
							Data.Links.AddLink(path_id,LinkType.file,fileid,linkname);	
							
						} else
						{
							throw new FormatException(Filename + " Not found in file section.");
						}
					}
				}
			}
		}

		//Writes [Icons]
		public void WriteIconsSection(StreamWriter writer)
		{
			writer.WriteLine("[Icons]");
			string TargetName;
			for (int i=0;i<Data.Links.Count;i++)
			{
				LinkEntry item = Data.Links.Link((short)i);
				DirEntry dir;
				FileEntry file;
				// Directory links use the directory path. File links join the directory path and
				// the file name with '\'.
				if (item.LinkTargetType == LinkType.directory)
				{
					dir = Data.Dirs.ID(item.LinkTargetID);
					TargetName = Data.Strings.ParseString(dir.Value);
				}
				else
				{
					file = Data.Files.ID(item.LinkTargetID);
					dir = Data.Dirs.ID(file.DirID);
					TargetName = Data.Strings.ParseString(dir.Value) + @"\" + file.Value;
				}

				// The base directory's enum name is wrapped in braces ahead of the link name, e.g.
				// base X and name "App.lnk" give "{X}\App.lnk". Both paths are then decoded
				// against InstallDir.
				string ShortcutName = "{" + Convert.ToString(item.LinkBaseDir) + @"}\" + Data.Strings.ParseString(item.Value);
				TargetName = DirEntry.DecodeDirectory(TargetName,Data.InstallDir);
				ShortcutName = DirEntry.DecodeDirectory(ShortcutName,Data.InstallDir);
				
			  writer.WriteLine(string.Format("Name: \"{0}\"; Filename: \"{1}\"",ShortcutName,TargetName));
			}
			writer.WriteLine("");
		}
		
		//Read [Registry]
		public void ReadRegistrySection()
		{
			for (int i=0;i<Registry.Count;i++)
			{
				string Entry = ((String)Registry[i]);

				// Defaults are root HKCU when Root is missing, type 0 when ValueType is missing,
				// and empty name and data.
				RegistryRoot HiveRoot = RegistryRoot.HKCU;
				string Subkey = "";
				int ValueType = 0;
				string ValueName = "";
				string ValueData = "";
				Hashtable map = ReadEntry(Entry);
				foreach (DictionaryEntry item in map)
				{
					if ((string)item.Key=="root") 
						HiveRoot = Tools.Str2RegistryRoot((string)item.Value);
					else if ((string)item.Key=="subkey") 
						Subkey = (string)item.Value;
					else if ((string)item.Key=="valuetype") 
						ValueType = Tools.Str2KeyDataType((string)item.Value);
					else if ((string)item.Key=="valuename") 
						ValueName = (string)item.Value;
					else if ((string)item.Key=="valuedata") 
						ValueData = (string)item.Value;
				}

				// Entries without Subkey are skipped.
				if (Subkey!="")
				{
				  	// {app} is stored as %InstallDir% before the value is converted, so the
				  	// install path stays a placeholder in Data.
				  	ValueData = ValueData.Replace(@"{app}",@"%InstallDir%");

				 	//create different values
					int Value_DWORD = 0;
					// Every type passes all three value forms to AddRegKey; forms the type does
					// not use keep these one-element defaults.
					string[] Value_Multi_String = new string[1];
					byte[] Value_Binary = new byte[1];
					switch (ValueType)
					{
						case (int) KeyDataType._dword: //DWORD
						// Convert.ToInt32 throws FormatException for non-numeric data such as
						// "0x10", and OverflowException above Int32.MaxValue.
						Value_DWORD = Convert.ToInt32(ValueData);
							break;
						// String data is carried by ValueData itself.
						case (int) KeyDataType._string: //String
							break;
						case (int) KeyDataType._multistring: //Multi_String
							Value_Multi_String = FileTools.String2MultiString(ValueData);
							break;
						case (int) KeyDataType._binary: //Binary
							Value_Binary = FileTools.String2ByteArray(ValueData);
							break;
					}			

					Data.RegKeys.AddRegKey(HiveRoot,Subkey,ValueName,ValueType,Value_DWORD,ValueData,Value_Multi_String,Value_Binary);
				}
			}
		}

		//Writes [Registry]
		public void WriteRegistrySection(StreamWriter writer)
		{
			writer.WriteLine("[Registry]");
			for (int i=0;i<Data.RegKeys.Count;i++)
			{
				RegKeyEntry Item = Data.RegKeys.RegKey((Int16) i);
				RegHiveEntry ItemHive = Data.RegHives.ID(Item.HiveID);
				string HiveRoot = Convert.ToString(ItemHive.HiveRoot);
				// The type name drops its first character, so _dword is written as dword.
				string DataType = Convert.ToString((KeyDataType)Item.KeyDataType).Substring(1);
				string KeyName = Item.KeyName;
				string SubKey = Data.Strings.ParseString(ItemHive.Value);
				string ValueData;
				switch (Item.KeyDataType)
				{
					case (int) KeyDataType._dword:
						ValueData = Convert.ToString(Item.Value_DWORD);
						break;
					case (int) KeyDataType._string:
						ValueData = Item.Value_String;
						break;
					case (int) KeyDataType._multistring:
						ValueData = FileTools.StringArray2String(Item.Value_Multi_String);
						break;
					case (int) KeyDataType._binary:
						ValueData = "";
						foreach(byte bytevalue in Item.Value_Binary)
						{
							// Binary data becomes two upper-case hex digits per byte, e.g. {0x0A,
							// 0xFF} gives "0AFF".
							ValueData += bytevalue.ToString("X2");
						}
						break;
					// Unknown types write empty data.
					default:
						ValueData = "";
						break;
				}

				// All data, whatever its type, is passed through DecodeDirectory against
				// InstallDir before writing.
				ValueData = DirEntry.DecodeDirectory(ValueData,Data.InstallDir);
				// ValueName is written without quotes, unlike Subkey and ValueData.
				writer.WriteLine(string.Format("Root: {0}; Subkey: \"{1}\"; ValueType: {2}; ValueName: {3}; ValueData: \"{4}\"",HiveRoot,SubKey,DataType,KeyName,ValueData));
			}
			writer.WriteLine("");
		}
		/// <summary>
		/// The order matters. Sections must be split before parsing, and files must exist in Data
		/// before icons look them up. HeaderLength is recomputed only after every entry has been
		/// added.
		/// </summary>
		public void Read(StreamReader reader)
		{
			ReadSections(reader);
			ReadSetupSection();
			ReadFilesSection();
			ReadIconsSection();
			ReadRegistrySection();
			Data.HeaderLength = RecalculateOffset();
		}

		/// <summary>
		/// Sections go out in the order Read expects. The writer is not flushed here, so the caller
		/// must flush or close it.
		/// </summary>
		public void Write(StreamWriter writer)
		{
			WriteSetupSection(writer);
			WriteFilesSection(writer);
			WriteIconsSection(writer);
			WriteRegistrySection(writer);
		}

		/// <summary>
		/// The index is the position in the file list, as in WriteFilesSection, not a FileID.
		/// DestDir is the expanded directory string, not decoded against InstallDir.
		/// </summary>
		public void FileInfo(short index,out string SourceFileName, out string RenameFileName, out string DestDir, out string DestFileName)
		{
			SourceFileName = Data.Files.File(index).SourcePath;
			RenameFileName = Data.Files.File(index).ShortPath;
			FileEntry file = Data.Files.File(index);
			DirEntry dir = Data.Dirs.ID(file.DirID);
			DestDir = Data.Strings.ParseString(dir.Value);
			DestFileName = file.Value;
		}

	}
}
