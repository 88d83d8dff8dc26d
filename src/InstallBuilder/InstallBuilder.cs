/*
 * Holds in-memory records for an installer's tables (strings, directories, files, registry hive
 * paths, registry values and shortcuts). Each record reports its byte size through MinLength, and
 * most also refresh their stored ValueLength while doing so. Section keeps a list of such records
 * and totals their sizes, while StringInfo sizes a single optional string. DirEntry's static
 * helpers convert between %CEn% tokens and {name} directory macros built from the PPC30 enum.
 * FileTools provides hex and list conversions plus thin BinaryReader/BinaryWriter wrappers for
 * reading and writing fields.
 */
using System;
using System.IO;
using System.Text;

using System.Collections;

namespace NorvaVia.InstallBuilder
{
	internal abstract class Entry
	{
		
		/// <summary>
		/// Returns the bytes this entry occupies, and Section.MinLength sums these. StringEntry,
		/// DirEntry, FileEntry and RegKeyEntry also recompute ValueLength here, so after changing
		/// Value, call MinLength before reading ValueLength.
		/// </summary>
		public abstract short MinLength();

		public abstract void DebugClass();
	}

	internal class StringEntry : Entry
	{
		public short StringID;
		
		public short ValueLength;
		public string Value;

		public StringEntry() : base()
		{

		}

		public StringEntry(short ID, string s) : base()
		{
			StringID = ID;
			Value = s;
			// ValueLength counts one extra character for a terminating NUL. For example, "abc"
			// gives 4, and MinLength then returns 4 + 4 = 8. The short cast wraps for strings of
			// 32767 characters or more.
			ValueLength = (short)(s.Length + 1);
		}

		public override short MinLength()
		{
			ValueLength = (short)(Value.Length + 1);
			return (short)(4 + ValueLength);
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = Value({1}), Length({2}/{3})", 
					StringID, Value, ValueLength, MinLength())
				);
		}
	}

	internal class DirEntry : Entry
	{
		public short DirID;
		public short ValueLength;
		public short[] Value;

		public DirEntry() : base()
		{

		}

		public DirEntry(short ID, short[] v) : base()
		{
			DirID = ID;
			Value = v;
			// Each short takes two bytes. For example, a Value of {3, 7} gives ValueLength 4 and a
			// MinLength of 8.
			ValueLength = (short)(Value.Length*2);
		}

		public override short MinLength()
		{
			ValueLength = (short)(Value.Length*2);
			return (short)(4 + ValueLength);
		}

		/// <summary>
		/// An input equal to defaultdir becomes "{app}" with no token substitution. Otherwise each
		/// %CE0%..%CE17% token is replaced by "{" plus the PPC30 name for that number plus "}".
		/// Each token ends in '%', so %CE1% never matches inside %CE10%, and the 0-to-17 order is
		/// harmless.
		/// </summary>
		public static string DecodeDirectory(string input, string defaultdir)
		{
			string result = input;
			if (input == defaultdir) return "{app}";
			for (int i=0; i<=17; i++)
			{
				PPC30 ce = (PPC30)i;
				string cez = string.Format("%CE{0}%", i);
				string cep = "{"+Convert.ToString(ce)+"}";
				result = result.Replace(cez, cep);
			}
			return result;
		}
		
		/// <summary>
		/// Same token substitution as DecodeDirectory, but without the exact-match "{app}"
		/// shortcut, so every input is always substituted.
		/// </summary>
		public static string DecodeDirectory2(string input, string defaultdir)
		{
			string result = input;
			for (int i=0; i<=17; i++)
			{
				PPC30 ce = (PPC30)i;
				string cez = string.Format("%CE{0}%", i);
				string cep = "{"+Convert.ToString(ce)+"}";
				result = result.Replace(cez, cep);
			}
			return result;
		}

		/// <summary>
		/// Splits the decoded path at backslashes. The first segment picks basedir and is always
		/// dropped from the result. For example, "%CE2%\Fonts\a.ttf" gives basedir (PPC30)2 and
		/// returns "Fonts\a.ttf". A single-segment input, including one equal to defaultdir,
		/// returns "" with basedir left as app.
		/// </summary>
		public static string DecodeDirectory(string input, string defaultdir, out PPC30 basedir)
		{
			string result = DecodeDirectory(input, defaultdir);
			string[] dirs = result.Split('\\');
			basedir = PPC30.app;
			if (dirs.Length > 1)
			{
				// The first segment is lowercased before it is compared with each "{name}" macro.
				// When nothing matches, basedir stays app, but the segment is still dropped.
				string ss = dirs[0].ToLower();
				for (int i=0; i<=17; i++)
				{
					string cep = "{"+Convert.ToString((PPC30)i)+"}";
					if (cep == ss)
						basedir = (PPC30)i;
				}
			}

			string realpath = "";
			for (int i=1; i<dirs.Length; i++)
			{
				if (realpath == "")
					realpath = dirs[i];
				else realpath = realpath + '\\' + dirs[i];
			}

			return realpath;
		}

		/// <summary>
		/// Runs the reverse of DecodeDirectory. A non-empty defaultdir is replaced by %CE0% first,
		/// then both "{name}" and numeric "{n}" macros become %CEn%. For example, "{5}\x" and "{" +
		/// (PPC30)5 + "}\x" both encode to "%CE5%\x". String.Replace is ordinal, so a macro's case
		/// must match exactly.
		/// </summary>
		public static string EncodeDirectory (string input, string defaultdir)
		{
			string result = input;

			if (defaultdir != "")
				result = input.Replace(defaultdir, "%CE0%");
				
			for (int i=0; i<=17; i++)
			{
				PPC30 ce = (PPC30)i;
				string cez = string.Format("%CE{0}%", i);
				string cep = "{"+Convert.ToString(ce)+"}";
				result = result.Replace(cep, cez);
				cep = "{"+Convert.ToString(i)+"}";
				result = result.Replace(cep, cez);
			}
			return result;
		}

		public static string EncodeDirectory (string input)
		{
			// An empty defaultdir skips the default-folder substitution, leaving only macro
			// encoding.
			return EncodeDirectory(input, "");
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = Value({1}), Length({2})", 
					DirID, FileTools.Int16Array2String(Value), ValueLength)
				);
		}


	}

	internal class FileEntry : Entry
	{
		public short FileID;
		public short DirID;
		public short FileNumber;
		/// <summary>
		/// Flag bits stored in Flags. The four high bits (0x10000000 to 0x80000000) sit above the
		/// low overwrite and skip modes.
		/// </summary>
		public enum FileEntryType : ulong
		{
			Normal = 1,
			NoSkip = 2,
			NoOverwrite = 16,
			OverwriteIfExists = 1024,
			NoOverwriteIfNewer = 536870912, //0x20000000
			NoDateCheck = 1073741824, //0x40000000
			SelfRegister = 268435456, //0x10000000,
			Shared = 2147483648, //0x80000000
		}

		/// <summary>
		/// Exposes Flags without the Shared and SelfRegister bits, which the setter carries back
		/// over. For example, Flags 0x90000002 reads as NoSkip (2). Setting NoOverwrite (16) on
		/// that entry gives Flags 0x90000010.
		/// </summary>
		public FileEntryType Type
		{
			get {
				//default type
				uint result = Flags;
				if (IsShared) result = result - (uint)FileEntryType.Shared;
				if (IsSelfRegister) result = result - (uint)FileEntryType.SelfRegister;
				return (FileEntryType)result;
			}
			set {
				//default type
				uint result = (uint)value;
				if (IsShared) 
				{
					result = result + (uint)FileEntryType.Shared;
				}
				if (IsSelfRegister) 
				{
					result = result + (uint)FileEntryType.SelfRegister; 
				}
				Flags = result;
			}
		}

		public bool IsShared 
		{
			get {
				// Shared is the top bit of a uint, so Flags is at least 0x80000000 exactly when
				// that bit is set.
				if (Flags >= (uint)FileEntryType.Shared) return true;
				return false;
			}
			set {
				// Adds or subtracts only when the state changes, so setting the same value twice
				// doesn't add the bit again or borrow from other bits.
				if (value && !IsShared) Flags = Flags + (uint)FileEntryType.Shared;
				else if (!value && IsShared) Flags = Flags - (uint)FileEntryType.Shared;
			}
		}

		public bool IsSelfRegister
		{
			get {
				// The 0x10000000 bit alone is tested, so Shared and the overwrite modes above it
				// don't count.
				if ((Flags & (uint)FileEntryType.SelfRegister) != 0) return true;
				return false;
			}
			set {
				if (value) 
				{
					if (!IsSelfRegister) Flags = Flags + (uint)FileEntryType.SelfRegister;
				}
				else if (IsSelfRegister) Flags = Flags - (uint)FileEntryType.SelfRegister;
			}
		}

		public uint Flags;
		public short ValueLength;
		public string Path;
		public string SourcePath;

		public string ShortPath
		{
			get {
				// Builds a short name from the file name and FileID. CopyTempFiles, CreateCab and
				// WriteBatch use it as the file's name in the temporary folder and the cabinet.
				return Tools.GetDosFilename(Value, FileID);
			}
		}

		public string Value //Read and Write //Path
		{
			get {
				// The getter passes Path through Tools.ExtractFileName, while the setter stores
				// the whole string, so a set followed by a get need not return the same text.
				return Tools.ExtractFileName(Path);
			}
			set {
				Path = value;
			}
		}

		public FileEntry():base()
		{
		}
		public FileEntry(short ID, short DID, short number, uint flags, string filename):base()
		{
			FileID = ID;
			DirID = DID;
			FileNumber = number;
			Flags = flags;
			Value = filename;
			// Sized from the extracted name (Value), not from the full Path, with one extra
			// character for the NUL.
			ValueLength = (short)(Value.Length + 1);
		}

		public FileEntry(short ID, short DID, short number, uint flags, string filename, string sourcefilename):base()
		{
			FileID = ID;
			DirID = DID;
			FileNumber = number;
			Flags = flags;
			Value = filename;
			SourcePath = sourcefilename;
			ValueLength = (short)(Value.Length + 1);
		}

		public override short MinLength()
		{
			ValueLength = (short)(Value.Length + 1);
			// Adds a fixed 12 to the name length, which already includes its NUL.
			return (short)(12 + ValueLength);
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = Value({1}), Number({2,3:000}), DirID({3}), Length({4}/{6}), Flags({5})", 
					FileID, Value, FileNumber, DirID, ValueLength, Flags, MinLength())
				);
		}
	}

	internal class RegHiveEntry : Entry
	{
		public short HiveID;
		public RegistryRoot HiveRoot;
		public short HiveUnknown;
		public short ValueLength;
		public short[] Value;

		public RegHiveEntry() : base()
		{

		}

		public RegHiveEntry(short ID, RegistryRoot root, short[] v) : base()
		{
			HiveID = ID;
			HiveRoot = root;
			Value = v;
			ValueLength = (short)(v.Length*2);
			HiveUnknown = 0;
		}

		public override short MinLength()
		{
			// Computed straight from Value, so ValueLength keeps whatever the constructor set.
			return (short)(8 + Value.Length*2);
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = Root({1}), Value({2}), Unknown(0?)({3}), Length({4}/{5})", 
					HiveID, HiveRoot, FileTools.Int16Array2String(Value), HiveUnknown, ValueLength, MinLength())
				);
		}
		


	}

	internal class RegKeyEntry : Entry
	{
		public short KeyID;
		public short HiveID;
		public int KeyDataType;
		/// <summary>
		/// Starts at 1 for every new key, and no constructor changes it.
		/// </summary>
		public short KeyUnknown = 1; 
		public short ValueLength;
		public string KeyName;
		public int Value_DWORD;
		public string Value_String;
		public string[] Value_Multi_String;
		public byte[] Value_Binary;
		
		public RegKeyEntry() : base()
		{

		}

		public RegKeyEntry(short ID, short HID, string keyname, int value) : base()
		{
			KeyID = ID;
			HiveID = HID;
			KeyName = keyname;
			Value_DWORD = value;
			KeyDataType = (int)RegistryDataType.TYPE_DWORD;
		}

		public RegKeyEntry(short ID, short HID, string keyname, string value) : base()
		{
			KeyID = ID;
			HiveID = HID;
			KeyName = keyname;
			Value_String = value;
			KeyDataType = (int)RegistryDataType.TYPE_SZ;
		}

		public RegKeyEntry(short ID, short HID, string keyname, string[] value) : base()
		{
			KeyID = ID;
			HiveID = HID;
			KeyName = keyname;
			Value_Multi_String = value;
			KeyDataType = (int)RegistryDataType.TYPE_MULTI_SZ;
		}

		public RegKeyEntry(short ID, short HID, string keyname, byte[] value) : base()
		{
			KeyID = ID;
			HiveID = HID;
			KeyName = keyname;
			Value_Binary = value;
			KeyDataType = (int)RegistryDataType.TYPE_BINARY;
		}

		/// <summary>
		/// Sizes the name plus NUL, then the value for KeyDataType. For example, name "Color" (6)
		/// plus a DWORD (4) gives 10, so MinLength returns 22. For MULTI_SZ {"a","bc"}, it's 6 + 2
		/// + 3 + 1 = 12, giving 24. An unrecognised type counts only the name. The field matching
		/// KeyDataType must be non-null, since each constructor sets only that one.
		/// </summary>
		public override short MinLength()
		{
			ValueLength = (short)(KeyName.Length+1);
			switch (KeyDataType)
			{
				case (int)RegistryDataType.TYPE_DWORD:
					ValueLength = (short)(ValueLength + 4);
					break;
				case (int)RegistryDataType.TYPE_SZ:
					ValueLength = (short)(ValueLength + Value_String.Length + 1);
					break;
				case (int)RegistryDataType.TYPE_MULTI_SZ:
					for (short i=0; i<Value_Multi_String.Length; i++)
					{
						// Each string counts its own NUL, and one more NUL ends the list.
						ValueLength = (short)(ValueLength + Value_Multi_String[i].Length+1);
					}
					ValueLength = (short)(ValueLength + 1);
					break;
				case (int)RegistryDataType.TYPE_BINARY:
					ValueLength = (short)(ValueLength + Value_Binary.Length);
					break;
			}
			return (short)(12 + ValueLength);
		}

		public string DebugValue
		{
			get
			{
				switch (KeyDataType)
				{
					case (int)RegistryDataType.TYPE_DWORD:
						return Convert.ToString(Value_DWORD);
					case (int)RegistryDataType.TYPE_SZ:
						return Value_String;
					case (int)RegistryDataType.TYPE_MULTI_SZ:
						return FileTools.StringArray2String(Value_Multi_String);
					case (int)RegistryDataType.TYPE_BINARY:
						return FileTools.ByteArray2String(Value_Binary);
				}
				// Returns "" for a KeyDataType outside the four handled types.
				return "";
			}
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = HiveID({1}), Key({2}), DataType({3}), Value({4}), Unknown(1?)({5}), Length({6}/{7})", 
					KeyID, HiveID, KeyName, (RegistryDataType)KeyDataType, DebugValue, KeyUnknown, ValueLength, MinLength())
				);
		}

		
	}

	internal class LinkEntry : Entry
	{
		public short LinkID;
		public PPC30 LinkBaseDir;
		public short LinkTargetID;
		public LinkType LinkTargetType;
		public short LinkUnknown = 0;
		public short ValueLength;
		public short[] Value;

		public LinkEntry() : base()
		{

		}

		public LinkEntry(short ID, short TID, LinkType linktargettype, PPC30 linkbasedir, short[] v) : base()
		{
			LinkID = ID;
			LinkTargetID = TID;
			LinkTargetType = linktargettype;
			LinkBaseDir = linkbasedir;
			Value = v;
			ValueLength = (short)(v.Length*2);
		}

		public override short MinLength()
		{
			// Computed straight from Value, so ValueLength is set only by the constructor.
			return (short)(12 + Value.Length*2);
		}

		public override void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("  >{0,-10} = BaseDir({1}), Target({2}), LinkType({3}), Specification({4}), Unknown(0?)({5}), Length({6}/{7})", 
					LinkID, LinkBaseDir, LinkTargetID, LinkTargetType, FileTools.Int16Array2String(Value), LinkUnknown, ValueLength, MinLength())
				);
		}
	}

	internal class StringInfo
	{
		public short Offset;
		public short ValueLength;
		public string Value = "";
        
		/// <summary>
		/// Returns 0 for an empty or null string, so an absent string takes no space. This matches
		/// WriteString(writer, value), which writes nothing for "". Otherwise the length includes
		/// one NUL.
		/// </summary>
		public short MinLength()
		{
			if (Value == "") ValueLength = 0; else
				if (Value == null) ValueLength = 0; else ValueLength = (short)(Value.Length + 1);
			return ValueLength;
		}
		public void DebugClass(string name)
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("{0,-13} = Value({3}), Offset({1}), Length({2}/{4})", 
					name, Offset, ValueLength, Value, MinLength())
				);
		}
	}

	//******************** UTILITY CLASSES

	internal class FileTools
	{
		/// <summary>
		/// Parses pairs of hex digits, and integer division drops an odd trailing character. For
		/// example, "0AFF" gives {0x0A, 0xFF}. A non-hex pair makes Convert.ToByte throw a
		/// FormatException.
		/// </summary>
		public static byte[] String2ByteArray(string value)
		{
			byte[] result = new byte[value.Length / 2];
			for (int i = 0; i < result.Length; i++)
				result[i] = Convert.ToByte(value.Substring(i*2, 2), 16);
			return result;
		}

		/// <summary>
		/// Joins the values with backslashes. Each value is prefixed by a separator and the leading
		/// one is cut off, so {3, 7} gives "3\7" and an empty array gives "".
		/// </summary>
		public static string Int16Array2String (short[] value)
		{
			string result = "";
			for (int i=0; i<value.Length; i++)
				result = result + "\\" + Convert.ToString(value[i]);
			if (result != "") return result.Substring(1);
			return "";
		}

		/// <summary>
		/// Writes two upper-case hex digits per byte, padding values below 16 with a zero, with no
		/// separator. For example, {0x0A, 0xFF} gives "0AFF", which String2ByteArray parses back.
		/// </summary>
		public static string ByteArray2String(byte[] value)
		{
			string result = "";
			for (int i=0; i<value.Length; i++)
			{
				if (value[i] < 16)
					result = result + "0" + Convert.ToString(value[i], 16).ToUpper();
				else result = result + Convert.ToString(value[i], 16).ToUpper();
			}
			if (result != "") return result.Substring(0);
			return "";
		}
		

		/// <summary>
		/// Same padding, with the separator between bytes only. With '-', for example, {0x0A, 0xFF}
		/// gives "0A-FF".
		/// </summary>
		public static string ByteArray2String(byte[] value, char seperator)
		{
			string result = "";
			for (int i=0; i<value.Length; i++)
			{
				if (value[i] < 16)
					result = result + seperator + "0" + Convert.ToString(value[i], 16).ToUpper();
				else result = result + seperator + Convert.ToString(value[i], 16).ToUpper();
			}
			if (result != "") return result.Substring(1);
			return "";
		}

		/// <summary>
		/// Follows each string with one NUL and appends no extra list terminator.
		/// </summary>
		public static string MultiString2String (string[] value)
		{
			string result = "";
			foreach (string s in value)
			{
				result = result + s + '\0';
			}
			return result;
		}
		
		/// <summary>
		/// String2MultiString and StringArray2String round-trip only when no element contains a
		/// comma.
		/// </summary>
		public static string[] String2MultiString(string value)
		{
			return value.Split(',');
		}

		public static string StringArray2String (string[] value)
		{
			string result = "";
			for (int i=0; i<value.Length; i++)
				result = result + "," + value[i];
			if (result != "") return result.Substring(1);
			return "";
		}

		/// <summary>
		/// Returns "" when length is 0 or less, or when the reader supplies fewer characters than
		/// asked. Every NUL is removed, including ones inside the text, so padded fixed-width
		/// fields come back trimmed.
		/// </summary>
		public static string ReadString(BinaryReader reader, int length)
		{
			if (length <= 0) return "";
			char[] tmp = new char[length];
			int Plength = reader.Read(tmp, 0, length);
			if (Plength == length) {
				System.Text.StringBuilder tmpstring = new System.Text.StringBuilder();
				tmpstring.Append(tmp);
				return tmpstring.ToString().Replace("\0","");
			}
			return "";
		}

		/// <summary>
		/// Reads characters up to a NUL, which is consumed but not returned. Reaching the end of
		/// the stream first makes ReadChar throw an EndOfStreamException.
		/// </summary>
		public static string ReadString(BinaryReader reader)
		{
			string result = "";
			char tmp = reader.ReadChar();
			while (tmp != '\0')
			{
				result = result + tmp;
				tmp = reader.ReadChar();
			}
			return result;
		}

		public static byte[] ReadBytes(BinaryReader reader, int Length)
		{
			return reader.ReadBytes( Length);
		}

		public static int ReadInt32(BinaryReader reader)
		{
			return reader.ReadInt32();
		}

		public static UInt32 ReadUInt32(BinaryReader reader)
		{
			return reader.ReadUInt32();
		}

		public static Int16 ReadInt16(BinaryReader reader)
		{
			return reader.ReadInt16();
		}

		/// <summary>
		/// Writes the first Length characters one at a time through the writer's encoding. An empty
		/// value writes nothing. A Length beyond value.Length makes Substring throw an
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static void WriteString(BinaryWriter writer, string value, int Length)
		{
			if (value != "") 
			{
				string s = value.Substring(0, Length);
				for (int i=0; i<s.Length; i++)
				{
					writer.Write(s[i]);
				}
			}
		}
		
		public static void WriteString(BinaryWriter writer, string value)
		{
			// Appends the terminating NUL. An empty string writes no bytes at all, not even the
			// NUL.
			if (value != "") WriteString(writer, value + "\0", value.Length+1);
		}

		/// <summary>
		/// BinaryWriter writes these integers little-endian.
		/// </summary>
		public static void WriteInt16(BinaryWriter writer, short value)
		{
			writer.Write(value);
		}

		public static void WriteInt32(BinaryWriter writer, int value)
		{
			writer.Write(value);
		}

		public static void WriteUInt32(BinaryWriter writer, uint value)
		{
			writer.Write(value);
		}
		
		public static void WriteBytes(BinaryWriter writer, byte[] value)
		{
			writer.Write(value);
		}
	}

	//******************** Section ********************

	internal class Section
	{
		/// <summary>
		/// EntriesCount and Offset are plain fields, separate from the item list. DebugClass prints
		/// EntriesCount, while Count reads the live list.
		/// </summary>
		public short EntriesCount;
		public int Offset;
		protected ArrayList Items;
     
		public Section()
		{
			Items = new ArrayList();
		}

		public int Count
		{
			get { return Items.Count; }
		}

		public virtual void Clear()
		{
			Items.Clear();
		}

		/// <summary>
		/// Accepts any object, but MinLength and DebugClass cast every item to Entry, so a
		/// non-Entry item makes them throw an InvalidCastException.
		/// </summary>
		public void Add(object item)
		{
			Items.Add(item);
		}

		public int MinLength()
		{
			int value = 0;
			for (int i=0; i<Items.Count; i++)
				value += ((Entry)Items[i]).MinLength();
			return value;
		}

		public void DebugClass(string name)
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("{0,-13} = Entries({1}), Offset({2})", name, EntriesCount, Offset)
				);
			for (int i=0; i<Items.Count; i++)
				((Entry)Items[i]).DebugClass();
		}

	}
}
