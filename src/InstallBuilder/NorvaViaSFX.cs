/*
 * Defines the numeric codes of an encoded setup description and the in-memory tables that build
 * it. The codes cover shortcut folders, registry roots and data types, processors and file
 * formats. The section classes share one ProjectData: adding a file registers its directory, and
 * directories, registry hives and link names split their text at backslashes into parts that the
 * string table stores once. Each table gives a new entry the ID one above its current highest.
 * Tools turns configuration text into these enums and long file names into numbered 8.3-style
 * names.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections;
using System.Security;
using System.Xml;
using QST = NorvaVia.InstallBuilder;

namespace NorvaVia.InstallBuilder
{
    /// <summary>
    /// Members bound to PPC30 take its numbers; each unbound member is one more than the member
    /// just before it.
    /// </summary>
    [Serializable]
    public enum Handheld_Shortcut
    {
        pf = (int)PPC30.pf,
        win = (int)PPC30.win,
        /// <summary>
        /// desktop follows win (2) and so is 3; accessories, communications and games follow mydocu
        /// (5) as 6 to 8, the same numbers PPC1020 gives them, then outlook is 9 and office 10.
        /// </summary>
        desktop,
        startup = (int)PPC30.startup,
        mydocu = (int)PPC30.mydocu,
        accessories,
        communications,
        games,
        outlook,
        office,
        group = (int)PPC30.group,
        /// <summary>
        /// After group (11) the three win entries run 12 to 14, matching PPC1020's grp_ values;
        /// after fonts (15), recent is 16 and favorites 17, the same number as PPC30.startmenu.
        /// </summary>
        winaccessories,
        wincommunications,
        wingames,
        fonts = (int)PPC30.fonts,
        recent,
        favorites,
    }

    /// <summary>
    /// group and fonts share their numbers with PPC1020, while app (0) has no Handheld_Shortcut
    /// counterpart.
    /// </summary>
    [Serializable]
    public enum PPC30
    {
        app = 0,
        pf = 1,
        win = 2,
        startup = 4,
        mydocu = 5,
        group = 11,
        fonts = 15,
        startmenu = 17
    }

    [Serializable]
    public enum PPC1020
    {
        pf = 1,
        win = 2,
        startup = 4,
        mydocu = 5,
        accessories = 6,
        communications = 7,
        games = 8,
        group = 11,
        grp_accessories = 12,
        grp_communications = 13,
        grp_games = 14,
        fonts = 15,
        startmenu = 17
    }


    /// <summary>
    /// TYPE_SZ is 0, so an unset integer data type reads as a string; NOCLOBBER has no case in
    /// RegKeysSection.AddRegKey, which throws for it.
    /// </summary>
    [Serializable]
    public enum RegistryDataType
    {
        TYPE_DWORD = 0x00010001,
        TYPE_SZ = 0x00000000,
        TYPE_MULTI_SZ = 0x00001000,
        TYPE_BINARY = 0x00000001,
        NOCLOBBER = 0x00000002,
    }

    [Serializable]
    public enum RegistryRoot
    {
        HKCR = 0x00000001,//HKEY_CLASSES_ROOT ;
        HKCU = 0x00000002,//HKEY_CURRENT_USER  ;
        HKLM = 0x00000003,//HKEY_LOCAL_MACHINE ;
        HKU = 0x00000004,//HKEY_USERS        ;
    }

    /// <summary>
    /// Same numbers as RegistryDataType, without NOCLOBBER.
    /// </summary>
    [Serializable]
    public enum KeyDataType
    {
        _dword = (int)RegistryDataType.TYPE_DWORD,
        _string = (int)RegistryDataType.TYPE_SZ,
        _multistring = (int)RegistryDataType.TYPE_MULTI_SZ,
        _binary = (int)RegistryDataType.TYPE_BINARY
    }

    [Serializable]
    public enum LinkType //0 : directory shortcut, 1: file shortcut
    {
        directory = 0,
        file = 1
    }

    /// <summary>
    /// Intel_Pentium and Intel_586 share 586, so the two names stand for one value.
    /// </summary>
    [Serializable]
    public enum Processor
    {
        Unknown = 0,

        SHx_SH3 = 103,
        SHx_SH4 = 104,

        Intel_386 = 386,
        Intel_486 = 486,
        Intel_586 = 586,
        Intel_Pentium = 586,
        Emulator = 686,

        PowerPC_601 = 601,
        PowerPC_603 = 603,
        PowerPC_604 = 604,
        PowerPC_620 = 620,

        Motorola_821 = 821,

        ARM_720 = 1824,
        ARM_820 = 2080,
        ARM_920 = 2336,
        StrongArm = 2577,

        MIPS_R2000 = 2000,
        MIPS_R3000 = 3000,
        MIPS_R4000 = 4000,

        Hitachi_SH3 = 10003,
        Hitachi_SH3E = 10004,
        Hitachi_SH4 = 10005,

        Alpha_21064 = 21064,

        ARM_7TDMI = 700001,
    }

    /// <summary>
    /// Str2SetupFileType falls back to EncodedXml for any text it does not match.
    /// </summary>
    [Serializable]
    public enum SetupFileType
    {
        Encoded =  0,
        Xml = 1,
        EncodedXml = 2,
    }

     //Need to be here because it is used by both Desktop and PPC application
    internal class StringSection : Section
    {
        /// <summary>
        /// Supplies InstallDir to DirEntry.EncodeDirectory; entries are reached by list position
        /// through String and by stored StringID through ID, and the two need not match.
        /// </summary>
        ProjectData Data;

        public StringSection(ProjectData pd)
        {
            this.Data = pd;
        }

        public StringEntry String(short Item)
        {
            return (StringEntry)Items[Item];
        }

        /// <summary>
        /// Linear search by StringID that returns null when absent, unlike the other tables' ID
        /// lookups, which return a new empty entry.
        /// </summary>
        public StringEntry ID(short Item)
        {
            for (int i = 0; i < Items.Count; i++)
                if (String((short)i).StringID == Item) return String((short)i);
            return null;
        }

        /// <summary>
        /// With no entries this yields 1, so the first added string gets ID 2 and ID 1 is left for
        /// the %CE0% case in AddString.
        /// </summary>
        public short MaxID
        {
            get
            {
                short a = 0x0001; //because 0x0000 means 'ENDOFLIST'
                for (int i = 0; i < Items.Count; i++)
                    if (String((short)i).StringID > a) a = String((short)i).StringID;
                return a;
            }
        }

        /// <summary>
        /// ID 0 and IDs missing from the table both give an empty string.
        /// </summary>
        public string KeyString(short item)
        {
            if (item == 0x0000) return "";
            StringEntry tmp = ID(item);
            if (tmp != null)
                return tmp.Value;
            else
                return "";
        }

        /// <summary>
        /// Zero IDs are skipped wherever they appear; for {2, 3, 0} with 2 = a and 3 = b the loop
        /// builds \a\b and Substring(1) drops the leading backslash to give a\b.
        /// </summary>
        public string ParseString(short[] value)
        {
            string output = "";
            for (int i = 0; i < value.Length; i++)
                if (value[i] != 0) output += "\\" + KeyString(value[i]);
            if (output != "")
                return output.Substring(1);
            else
                return "";
        }

        /// <summary>
        /// Returns the ID of a stored string equal to the encoded value, so each text is kept once.
        /// </summary>
        public short AddString(string value)
        {
            // Note! Do not Double Encode!!!!! (Some issues not encoded correctlywith setup.ini tbd)
            // This is a non issue because cabwiz strips out duplicated too (at the expense of 1-char space)
            string newvalue = DirEntry.EncodeDirectory(value, Data.InstallDir);

            //Try to Lookup existing Strings First, return ID if exist
            for (int i = 0; i < Items.Count; i++)
                if (String((short)i).Value == newvalue)
                    return String((short)i).StringID;

            //special case: the one at the front is reserved always pointing towards 0x00 (This was determined by Browsing an existing inf, at start it contains 2 E0 Characters, that can never be accessed)
            //Modified further because this is for InstallDir mapping
            if (value == "%CE0%")
                return 0x0001;

            //if new string, then create a new one
            StringEntry tmp = new StringEntry((short)(MaxID + 1), newvalue);
            // The new ID, MaxID + 1, is above every stored ID; the cast to short wraps past 32767.
            this.Add(tmp);
            EntriesCount++;

            // With the new entry in Items, MaxID rescans and finds that entry's ID.
            return MaxID;
        }

        /// <summary>
        /// Parts that are blank after trimming are skipped, but kept parts are stored untrimmed;
        /// a\\b drops its empty middle part and gives the IDs of a and b then 0, and an empty input
        /// gives just {0}.
        /// </summary>
        public short[] AddStrings(string value)
        {
            ArrayList tmp = new ArrayList();
            foreach (string item in value.Split('\\'))
                if (item.Trim() != "") tmp.Add(AddString(item));
            tmp.Add((short)0x0000); //add trailing ENDOFLIST character;
            return (short[])tmp.ToArray(typeof(short));
        }

    }
    /// <summary>
    /// Stores each directory as a zero-terminated array of string IDs. ID returns a new empty
    /// DirEntry rather than null when nothing matches, and an empty table's MaxID is 1, so the
    /// first directory ID is 2.
    /// </summary>
    internal class DirSection : Section
    {
        ProjectData Data;

        public DirSection(ProjectData pd)
        {
            this.Data = pd;
        }
        public DirEntry Dir(short Item)
        {
            return (DirEntry)Items[Item];
        }

        public DirEntry ID(short Item)
        {
            for (int i = 0; i < Count; i++)
            {
                DirEntry tmp = Dir((short)i);
                if (tmp.DirID == Item) return tmp;
            }
            return new DirEntry();
        }

        public short MaxID
        {
            get
            {
                short a = 0x0001;
                for (int i = 0; i < Items.Count; i++)
                    if (Dir((short)i).DirID > a) a = Dir((short)i).DirID;
                return a;
            }
        }

        public short AddDir(string value)
        {
            
            string newvalue = DirEntry.EncodeDirectory(value, Data.InstallDir);
            
            //Try to Lookup existing Directory First
            short[] output = Data.Strings.AddStrings(newvalue);

            // The parts are registered in the string table before this search, so a repeated
            // directory still adds no new strings; the search compares rebuilt text
            // case-sensitively, not the ID arrays.
            for (int i = 0; i < Items.Count; i++)
                if (Data.Strings.ParseString(Dir((short)i).Value) == Data.Strings.ParseString(output))
                    return Dir((short)i).DirID;

            DirEntry tmp = new DirEntry((short)(MaxID + 1), output);
            this.Add(tmp);
            EntriesCount++;

            return tmp.DirID;
        }
    }
    /// <summary>
    /// MaxID and MaxFileNumber both scan from 0, so the first file gets FileID 1 and FileNumber 1;
    /// each is a separate scan over the same entries.
    /// </summary>
    internal class FileSection : Section
    {
        ProjectData Data;

        public FileSection(ProjectData pd)
        {
            this.Data = pd;
        }

        public FileEntry File(short Item)
        {
            return (FileEntry)Items[Item];
        }

        public FileEntry ID(short Item)
        {
            for (int i = 0; i < Count; i++)
            {
                FileEntry tmp = File((short)i);
                if (tmp.FileID == Item) return tmp;
            }
            return new FileEntry();
        }

        /// <summary>
        /// Encodes the query, then for each entry rebuilds its directory text plus name, turns
        /// InstallDir back into the literal %CE0% and compares ignoring case; returns null when
        /// none match.
        /// </summary>
        public FileEntry File(string filename)
        {
            filename = DirEntry.EncodeDirectory(filename, Data.InstallDir);
            for (short i = 0; i < Items.Count; i++)
            {
                FileEntry t = File(i);
                DirEntry d = Data.Dirs.ID(t.DirID);
                string nf = Data.Strings.ParseString(d.Value) + "\\" + t.Value;
                nf = nf.Replace(Data.InstallDir, "%CE0%");
                if (nf.ToLower() == filename.ToLower()) return File(i);
            }
            return null;
        }

        /// <summary>
        /// Matches SourcePath ignoring case and returns null when no entry has it.
        /// </summary>
        public FileEntry Source(string sourcename)
        {
            for (short i = 0; i < Items.Count; i++)
                if (File(i).SourcePath.ToLower() == sourcename.ToLower()) return File(i);
            return null;
        }
        public short MaxID
        {
            get
            {
                short a = 0x0000;
                for (int i = 0; i < Items.Count; i++)
                    if (File((short)i).FileID > a) a = File((short)i).FileID;
                return a;
            }
        }

        public short MaxFileNumber
        {
            get
            {
                short a = 0x0000;
                for (int i = 0; i < Items.Count; i++)
                    if (File((short)i).FileNumber > a) a = File((short)i).FileNumber;
                return a;
            }
        }
        /// <summary>
        /// Registers the directory first and stores the entry under the caller's original name,
        /// then rewrites filename through ref to the numbered short form; readme.txt with
        /// FileNumber 3 becomes readme~1.003.
        /// </summary>
        public short AddFile(string directory, ref string filename)
        {
            short DirID = this.Data.Dirs.AddDir(directory);
            uint flags = 0x00;
            FileEntry tmp = new FileEntry((short)(MaxID + 1), DirID, (short)(MaxFileNumber + 1), flags, filename);
            this.Add(tmp);
            EntriesCount++;

            filename = Tools.GetDosFilename(filename, tmp.FileNumber);

            return tmp.FileID;
        }

        /// <summary>
        /// Same steps as the overload above, with flags from the caller instead of 0.
        /// </summary>
        public short AddFile(string directory, ref string filename, uint flags)
        {
            short DirID = this.Data.Dirs.AddDir(directory);
            FileEntry tmp = new FileEntry((short)(MaxID + 1), DirID, (short)(MaxFileNumber + 1), flags, filename);
            this.Add(tmp);
            EntriesCount++;

            filename = Tools.GetDosFilename(filename, tmp.FileNumber);

            return tmp.FileID;
        }

        /// <summary>
        /// Also records the source path, which Source later searches.
        /// </summary>
        public short AddFile(string directory, ref string filename, string source, uint flags)
        {
            short DirID = this.Data.Dirs.AddDir(directory);
            FileEntry tmp = new FileEntry((short)(MaxID + 1), DirID, (short)(MaxFileNumber + 1), flags, filename, source);
            this.Add(tmp);
            EntriesCount++;

            filename = Tools.GetDosFilename(filename, tmp.FileNumber);

            return tmp.FileID;
        }
    }
    /// <summary>
    /// Hive IDs start at 1 because MaxID scans from 0.
    /// </summary>
    internal class RegHivesSection : Section
    {
        ProjectData Data;

        public RegHivesSection(ProjectData pd)
        {
            this.Data = pd;
        }

        public RegHiveEntry RegHive(short Item)
        {
            return (RegHiveEntry)Items[Item];
        }

        public RegHiveEntry ID(short Item)
        {
            for (int i = 0; i < Count; i++)
            {
                RegHiveEntry tmp = RegHive((short)i);
                if (tmp.HiveID == Item) return tmp;
            }
            return new RegHiveEntry();
        }

        public short MaxID
        {
            get
            {
                short a = 0x0000;
                for (int i = 0; i < Items.Count; i++)
                    if (RegHive((short)i).HiveID > a) a = RegHive((short)i).HiveID;
                return a;
            }
        }

        public short AddRegHive(RegistryRoot root, string path)
        {
            short[] output = Data.Strings.AddStrings(path);

            //Try to Look for existing Hive First
            for (int i = 0; i < Items.Count; i++)
                if (Data.Strings.ParseString(this.RegHive((short)i).Value) == Data.Strings.ParseString(output))
                {
                    // A stored hive is reused only when both its path text and its root match, so
                    // the same path under another root gets a new hive.
                    if (this.RegHive((short)i).HiveRoot ==  root) return this.RegHive((short)i).HiveID;
                }
            RegHiveEntry tmp = new RegHiveEntry((short)(MaxID + 1), root, output);
            Add(tmp);
            EntriesCount++;

            return tmp.HiveID;
        }
    }
    internal class RegKeysSection : Section
	{
		ProjectData Data;
		
		public RegKeysSection (ProjectData pd)
		{
			this.Data = pd;
		}
		
		public RegKeyEntry RegKey(short Item) 
		{
			return (RegKeyEntry) Items[Item];
		}
		
		public RegKeyEntry ID(short Item) 
		{
			for(int i=0; i<Count; i++) 
			{
				RegKeyEntry tmp = RegKey((short)i);
				if (tmp.KeyID == Item) return tmp;
			}
			return new RegKeyEntry();
		}
		
		public short MaxID
		{
			get 
			{
				short a = 0x0000;
				for (int i=0; i<Items.Count; i++)
					if (RegKey((short)i).KeyID > a) a = RegKey((short)i).KeyID;
				return a;
			}
		}
		
		/// <summary>
		/// Every call adds a new key entry and none are merged. The hive is added first, so it
		/// stays even when the data type below is rejected.
		/// </summary>
		public short AddRegKey(RegistryRoot root, string path, string key, int datatype, int value_dword, string value_string, string[] value_multi_string, byte[] value_binary) 
		{
            //Set RegHive ID
			short RegHiveID = this.Data.RegHives.AddRegHive(root, path);


            // Runs for every data type, so value_string must be non-null even for DWORD,
            // multi-string or binary keys.
            value_string = value_string.Replace("{app}", "%InstallDir%");
			RegKeyEntry output;
			// Only the four exact type codes are accepted; NOCLOBBER, or any code combined with
			// it, reaches default and throws.
			switch (datatype) 
			{
				case (int)RegistryDataType.TYPE_DWORD:
					output = new RegKeyEntry((short)(MaxID+1), RegHiveID, key, value_dword);
					break;
				case (int)RegistryDataType.TYPE_SZ:
					output = new RegKeyEntry((short)(MaxID+1), RegHiveID, key, value_string);
					break;
				case (int)RegistryDataType.TYPE_MULTI_SZ:
					output = new RegKeyEntry((short)(MaxID+1), RegHiveID, key, value_multi_string);
					break;
				case (int)RegistryDataType.TYPE_BINARY:
					output = new RegKeyEntry((short)(MaxID+1), RegHiveID, key, value_binary);
					break;
				default:
					throw new FormatException("Unrecognized datatype in AddRegKey");
			}
			Add(output);
			EntriesCount++;
			return output.KeyID;
		}
	}
    /// <summary>
    /// Link names are split into string IDs the same way paths are, links are never merged, and
    /// target is stored as given without a check against any table.
    /// </summary>
    internal class LinksSection : Section
    {
        ProjectData Data;

        public LinksSection(ProjectData pd)
        {
            this.Data = pd;
        }

        public LinkEntry Link(short Item)
        {
            return (LinkEntry)Items[Item];
        }

        public LinkEntry ID(short Item)
        {
            for (int i = 0; i < Count; i++)
            {
                LinkEntry tmp = Link((short)i);
                if (tmp.LinkID == Item) return tmp;
            }
            return new LinkEntry();
        }

        public short MaxID
        {
            get
            {
                short a = 0x0000;
                for (int i = 0; i < Items.Count; i++)
                    if (Link((short)i).LinkID > a) a = Link((short)i).LinkID;
                return a;
            }
        }

        /// <summary>
        /// add Link
        /// </summary>
        public short AddLink(PPC30 BaseDir, LinkType linktype, short target, string linkname)
        {
            short[] LinkString = Data.Strings.AddStrings(linkname);
            LinkEntry tmp = new LinkEntry(
                (short)(MaxID + 1), //LinkID
                target,  //Target
                linktype, // 0 : directory shortcut, 1 : file shortcut, rwpush docs says 0 - link, 2 - application link, 3 - file link
                BaseDir,  // BaseDir (Canonical value see enum PPC30)
                LinkString);

            Add(tmp);
            EntriesCount++;
            return tmp.LinkID;

        }
    }

    /// <summary>
    /// Tools for classes
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Converts Value (string) to SetupFileType
        /// String is case insensitive
        /// </summary>
        public static SetupFileType Str2SetupFileType(string value)
        {
            // ToLower makes the match case-insensitive, and a null value throws here.
            string v = value.ToLower();
            if (v == "encodedxml") return SetupFileType.EncodedXml;
            if (v == "encoded") return SetupFileType.Encoded;
            if (v == "xml") return SetupFileType.Xml;
            return SetupFileType.EncodedXml;
        }

        /// <summary>
        /// Converts Value (string) to Processor
        /// String is case insensitive
        /// </summary>
        public static Processor Str2ProcessorType(string value)
        {
            string v = value.ToLower();
            if (v == "unknown") return Processor.Unknown;
            if (v == "strongarm") return Processor.StrongArm;
            if (v == "emulator") return Processor.Emulator;
            if (v == "intel_386") return Processor.Intel_386;
            if (v == "intel_486") return Processor.Intel_486;
            if (v == "intel_586") return Processor.Intel_586;
            if (v == "intel_pentium") return Processor.Intel_586;
            if (v == "intel_686") return Processor.Emulator;
            if (v == "hitachi_sh3") return Processor.Hitachi_SH3;
            if (v == "hitachi_sh4") return Processor.Hitachi_SH4;
            if (v == "mips_r2000") return Processor.MIPS_R2000;
            if (v == "mips_r3000") return Processor.MIPS_R3000;
            if (v == "mips_r4000") return Processor.MIPS_R4000;
            if (v == "arm_720") return Processor.ARM_720;
            if (v == "arm_820") return Processor.ARM_820;
            if (v == "arm_920") return Processor.ARM_920;
            if (v == "arm_7tdmi") return Processor.ARM_7TDMI;
            if (v == "hitachi_sh3") return Processor.Hitachi_SH3;
            if (v == "hitachi_sh3e") return Processor.Hitachi_SH3E;
            if (v == "hitachi_sh4") return Processor.Hitachi_SH4;
            if (v == "alpha_21064") return Processor.Alpha_21064;

            // Any unmatched text yields Unknown; intel_pentium and intel_586 both give Intel_586,
            // and intel_686 gives Emulator.
            return Processor.Unknown;
        }

        /// <summary>
        /// Converts Value (string) to RegistryRoot
        /// String is case insensitive
        /// </summary>
        public static RegistryRoot Str2RegistryRoot(string value)
        {
            // Matched in upper case; unmatched text falls back to HKCU instead of failing.
            string v = value.ToUpper();
            if (v == "HKCR") return RegistryRoot.HKCR;
            if (v == "HKCU") return RegistryRoot.HKCU;
            if (v == "HKLM") return RegistryRoot.HKLM;
            if (v == "HKU") return RegistryRoot.HKU;
            return RegistryRoot.HKCU;
        }

        /// <summary>
        /// Converts Value (string) to KeyDataType
        /// String is case insensitive
        /// </summary>
        public static int Str2KeyDataType(string value)
        {
            // Unlike the other converters, this one throws on an unknown name instead of returning
            // a default.
            string v = value.ToUpper();
            if (v == "DWORD") return (int)RegistryDataType.TYPE_DWORD;
            if (v == "STRING") return (int)RegistryDataType.TYPE_SZ;
            if (v == "MULTI_SZ" || v == "MULTIPLESTRING" || v == "MULTISTRING") return (int)RegistryDataType.TYPE_MULTI_SZ;
            if (v == "BINARY") return (int)RegistryDataType.TYPE_BINARY;
            throw new FormatException(value + " is not a valid data type. (dword, string, multiplestring and binary)");
        }

        /// <summary>
        /// Converts Long Filename (7 to 255 len) to DOS 8.3 Filename, 
        /// if FileNumber determines ambgious shortcut duplicates (eg ~1, ~2)
        /// </summary>
        public static string GetDosFilename(string filename, short FileNumber)
        {
            //Get First Part
            int dot = filename.IndexOf(".");
            // Without a dot the whole name is the stem, and only its first six characters are
            // kept.
            string a = dot >= 0 ? filename.Substring(0, dot) : filename;
            if (a.Length > 6) a = a.Substring(0, 6);

            //Tag / Number, Concatenated and returned
            return String.Format("{0,6:000000}~1.{1,3:000}", a, FileNumber).Replace(" ", "0");
        }

        // Local paths split at this machine's separator, script paths at the backslash.
        static readonly char[] PathSeparators = { '\\', Path.DirectorySeparatorChar };

        /// <summary>
        /// Extracts filename without preceeding slash
        /// </summary>
        public static string ExtractFileName(string filepath)
        {
            // Either separator counts: c:\app\setup.exe gives setup.exe, a bare name comes back
            // unchanged, and a path ending in a separator gives an empty name.
            int p = filepath.LastIndexOfAny(PathSeparators);
            if (p == -1 || p == filepath.Length) return filepath;
            return filepath.Substring(p + 1);
        }

        /// <summary>
        /// Extracts path without preceeding slash
        /// </summary>
        public static string ExtractFilePath(string filepath)
        {
            // Returns the part before the last separator, or an empty string when there is none.
            int p = filepath.LastIndexOfAny(PathSeparators);
            if (p == -1 || p == filepath.Length) return "";
            return filepath.Substring(0, p);
        }

        /// <summary>
        /// Appends slash if doesn't exist
        /// </summary>
        public static string Appendslash(string filepath)
        {
            // Empty input stays empty; otherwise the platform separator is added only when it is
            // not already the last character.
            if (filepath == "") return "";
            if (filepath[filepath.Length - 1] == Path.DirectorySeparatorChar) return filepath;
            return filepath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Folder of the running assembly, with the platform separator appended by Appendslash.
        /// </summary>
        public static string AppPath
        {
            get
            {
                // CodeBase is a file URI; its local path is a plain folder path on any system.
                string path = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                return Appendslash(path);
            }
        }

        /// <summary>
        /// Converts Window Color (stored in binary) to Default Color Class
        /// </summary>
        public static System.Drawing.Color Binary2Color(byte[] value)
        {
            // Only a four-byte array with a zero fourth byte is read as red, green and blue; any
            // other array yields Black.
            if (value.Length == 4 && value[3] == 0)
            {
                int R = value[0];
                int G = value[1];
                int B = value[2];

                return System.Drawing.Color.FromArgb(R, G, B);
            }

            return System.Drawing.Color.Black;
        }

        /// <summary>
        /// Converts Default Color Class to Window Color (stored in binary)
        /// </summary>
        public static byte[] Color2Binary(System.Drawing.Color value)
        {
            // Writes red, green and blue followed by a zero byte, the layout Binary2Color accepts,
            // so an opaque color survives the round trip while alpha is dropped.
            byte[] output = new byte[4];
            output[0] = value.R;
            output[1] = value.G;
            output[2] = value.B;
            output[3] = 0;

            return output;
        }

        /// <summary>
        /// Reads one fixed local file through Encoded_INF.Read and passes the decoded Data to
        /// Describe_INF.DebugClass before closing the reader.
        /// </summary>
        public static void Test()
        {
            BinaryReader br = new BinaryReader(
                new FileStream(@"C:\PPC\NightLake VGA\KMIPAQ~1.000", FileMode.Open));
            Encoded_INF einf = new Encoded_INF();
            einf.Read(br);

            Describe_INF dinf = new Describe_INF(einf.Data);
            dinf.DebugClass();
            br.Close();
        }
    }


}
