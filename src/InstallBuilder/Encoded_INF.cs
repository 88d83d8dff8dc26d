/*
 * Reads and writes the binary form of a ProjectData. That form is a 100-byte header of versions,
 * counts and offsets, three header strings, then six tables: strings, directories, files, registry
 * hives, registry keys and links. Reading is driven by the header: Read fills in the counts and
 * offsets first, then each Read* method seeks to its table's offset and reads EntriesCount
 * entries, so the tables can sit anywhere in the stream. Writing is strictly sequential: Write
 * emits the header and then the tables in a fixed order. Each Write* method throws FormatException
 * unless the stream has reached exactly the offset stored for its table.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using System.IO;

namespace NorvaVia.InstallBuilder
{
	class Encoded_INF:InstallProject
	{
		public Encoded_INF()
		{
			Data = new ProjectData();
		}

		public Encoded_INF(ProjectData value)
		{
			Data = value;
		}

		/// <summary>
		/// Must run after Read has set Offset and EntriesCount from the header. Each entry is
		/// StringID, ValueLength, then ValueLength characters, and entries are appended in stream
		/// order.
		/// </summary>
		public void ReadStrings(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.Strings.Offset;
			for (Int32 i = 0; i < Data.Strings.EntriesCount;i++)
			{
				StringEntry se = new StringEntry();
				se.StringID = FileTools.ReadInt16(reader);
				se.ValueLength = FileTools.ReadInt16(reader);
				se.Value = FileTools.ReadString(reader,se.ValueLength);
				Data.Strings.Add(se);
			}
		}

		/// <summary>
		/// Loops over Count, the entries actually held, while Write puts EntriesCount in the
		/// header. The two have to agree for Read to get the same table back.
		/// </summary>
		public void WriteStrings(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.Strings.Offset)
				throw new FormatException("Strings.Offset dont match Writer's position!");

			for (Int32 i = 0; i < Data.Strings.Count;i ++)
			{
				StringEntry se = Data.Strings.String(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,se.StringID);
				FileTools.WriteInt16(writer,se.ValueLength);
				FileTools.WriteString(writer,se.Value);
			}
		}

		/// <summary>
		/// ValueLength is a byte count and Value holds 16-bit words, so ValueLength 6 gives three
		/// words. An odd length is rounded down by the integer division.
		/// </summary>
		public void ReadDirs(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.Dirs.Offset;
			for (Int32 i = 0; i < Data.Dirs.EntriesCount;i++)
			{
				DirEntry de = new DirEntry();
				de.DirID = FileTools.ReadInt16(reader);
				de.ValueLength = FileTools.ReadInt16(reader);
				de.Value = new Int16[de.ValueLength/2];

				for (Int32 j = 0;j < de.ValueLength/2;j++)
					de.Value[j] = FileTools.ReadInt16(reader);

				Data.Dirs.Add(de);
			}
		}

		public void WriteDirs(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.Dirs.Offset)
				throw new FormatException("Dirs.Offset dont match Writer's position!");
			for (Int32 i = 0; i < Data.Dirs.Count;i++)
			{
				DirEntry de = Data.Dirs.Dir(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,de.DirID);
				FileTools.WriteInt16(writer,de.ValueLength);
				// ValueLength, not Value.Length, decides how many words are written, so the array
				// must hold at least ValueLength/2 words or indexing throws.
				for (Int32 j = 0;j < de.ValueLength/2;j++)
					FileTools.WriteInt16(writer,de.Value[j]);
			}
		}

		/// <summary>
		/// Each entry is FileID, DirID (the DirID of an entry in the Dirs table), FileNumber,
		/// 32-bit Flags, ValueLength and then the file name of that length.
		/// </summary>
		public void ReadFiles(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.Files.Offset;
			for (Int32 i = 0; i < Data.Files.EntriesCount; i++)
			{
				FileEntry fe = new FileEntry();
				fe.FileID = FileTools.ReadInt16(reader);
				fe.DirID = FileTools.ReadInt16(reader);
				fe.FileNumber = FileTools.ReadInt16(reader);
				fe.Flags = FileTools.ReadUInt32(reader);
				fe.ValueLength = reader.ReadInt16();
				fe.Value = FileTools.ReadString(reader,fe.ValueLength);
				Data.Files.Add(fe);
			}
		}

		public void WriteFiles(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.Files.Offset)
				throw new FormatException("Files.Offset dont match Writer's position!");
			for (Int32 i = 0; i < Data.Files.Count; i++)
			{
				FileEntry fe = Data.Files.File(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,fe.FileID);
				FileTools.WriteInt16(writer,fe.DirID);
				FileTools.WriteInt16(writer,fe.FileNumber);
				FileTools.WriteUInt32(writer,fe.Flags);
				FileTools.WriteInt16(writer,fe.ValueLength);
				FileTools.WriteString(writer,fe.Value);
			}
		}

		/// <summary>
		/// HiveID is what RegKeyEntry.HiveID refers to. HiveRoot is cast to RegistryRoot, which
		/// keeps numbers that have no named member. Value follows the same byte-length, word-array
		/// rule as the directory table.
		/// </summary>
		public void ReadRegHives(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.RegHives.Offset;
			for (Int32 i = 0; i < Data.RegHives.EntriesCount;i++)
			{
				RegHiveEntry rhe = new RegHiveEntry();
				rhe.HiveID = FileTools.ReadInt16(reader);
				rhe.HiveRoot = (RegistryRoot)FileTools.ReadInt16(reader);
				rhe.HiveUnknown = FileTools.ReadInt16(reader);
				rhe.ValueLength = FileTools.ReadInt16(reader);
				rhe.Value = new Int16[rhe.ValueLength/2];

				for (Int32 j = 0; j < rhe.ValueLength/2;j++)
					rhe.Value[j] = FileTools.ReadInt16(reader);

				Data.RegHives.Add(rhe);
			}
		}

		public void WriteRegHives(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.RegHives.Offset)
				throw new FormatException("RegHives.Offset dont match Writer's position!");
			for (Int32 i = 0; i < Data.RegHives.Count; i++)
			{
				RegHiveEntry rhe = Data.RegHives.RegHive(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,rhe.HiveID);
				FileTools.WriteInt16(writer,(Int16)rhe.HiveRoot);
				FileTools.WriteInt16(writer,rhe.HiveUnknown);
				FileTools.WriteInt16(writer,rhe.ValueLength);
				for (Int32 j = 0; j < rhe.ValueLength/2;j++)
					FileTools.WriteInt16(writer,rhe.Value[j]);
			}
		}

		/// <summary>
		/// ValueLength counts the key name, its terminator and the data together. That is why SZ
		/// and BINARY data take ValueLength - KeyName.Length - 1: with ValueLength 12 and KeyName
		/// "Path" that is 12 - 4 - 1 = 7.
		/// </summary>
		public void ReadRegKeys(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.RegKeys.Offset;
			for (Int32 i = 0; i < Data.RegKeys.EntriesCount;i++)
			{
				RegKeyEntry rke = new RegKeyEntry();
				rke.KeyID = FileTools.ReadInt16(reader);
				rke.HiveID = FileTools.ReadInt16(reader);
				rke.KeyUnknown = FileTools.ReadInt16(reader);
				rke.KeyDataType = FileTools.ReadInt32(reader);
				rke.ValueLength = FileTools.ReadInt16(reader);
				// Read with no length, up to its terminator, which fixes the start of the data for
				// the length arithmetic below.
				rke.KeyName = FileTools.ReadString(reader);
				switch (rke.KeyDataType)
				{
					// DWORD data is a single ReadInt32, whatever ValueLength says. A data type
					// outside these four cases reads no data, so the next entry starts right after
					// the name.
					case (int)RegistryDataType.TYPE_DWORD:
						rke.Value_DWORD = FileTools.ReadInt32(reader);
						break;
					case (int)RegistryDataType.TYPE_SZ:
						rke.Value_String = FileTools.ReadString(reader,rke.ValueLength-rke.KeyName.Length-1);
						break;
					case (int)RegistryDataType.TYPE_MULTI_SZ:
					{
						// Strings are gathered until an empty one, and that empty terminator is
						// not kept, so "a", "b", "" yields a two-element array.
						ArrayList al = new ArrayList();
						string s = FileTools.ReadString(reader);
						while (s != "")
						{
							al.Add(s);
							s = FileTools.ReadString(reader);
						}
						rke.Value_Multi_String = (string[])al.ToArray(typeof(string));
						break;
					}
					case (int)RegistryDataType.TYPE_BINARY:
					{
						rke.Value_Binary = FileTools.ReadBytes(reader,rke.ValueLength-rke.KeyName.Length-1);
						break;
					}
				}
		
		
				Data.RegKeys.Add(rke);
			}
		}

		/// <summary>
		/// Mirrors ReadRegKeys field for field. ValueLength is written as stored, not derived from
		/// the name and data, so it has to match them for the reader's length arithmetic to hold.
		/// </summary>
		public void WriteRegKeys(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.RegKeys.Offset)
				throw new FormatException("RegKeys.Offset dont match Writer's position!");
			for (Int32 i = 0; i < Data.RegKeys.Count;i++)
			{
				RegKeyEntry rke = Data.RegKeys.RegKey(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,rke.KeyID);
				FileTools.WriteInt16(writer,rke.HiveID);
				FileTools.WriteInt16(writer,rke.KeyUnknown);
				FileTools.WriteInt32(writer,rke.KeyDataType);
				FileTools.WriteInt16(writer,rke.ValueLength);
				// Written with its NUL even when empty (the default value), as MinLength counts it.
				FileTools.WriteString(writer,rke.KeyName+"\0",rke.KeyName.Length+1);
				switch (rke.KeyDataType)
				{
					case (int)RegistryDataType.TYPE_DWORD:
						FileTools.WriteInt32(writer,rke.Value_DWORD);
						break;
					case (int)RegistryDataType.TYPE_SZ:
						// A value "abc" is written as four characters including its NUL.
						FileTools.WriteString(writer,rke.Value_String+"\0",rke.Value_String.Length+1);
						break;
					case (int)RegistryDataType.TYPE_MULTI_SZ:
					{
						for (Int32 j = 0; j < rke.Value_Multi_String.Length;j++)
							FileTools.WriteString(writer,rke.Value_Multi_String[j]);
						// The empty string that ends the list, as ReadRegKeys expects.
						writer.Write('\0');
						break;
					}
					case (int)RegistryDataType.TYPE_BINARY:
					{
						FileTools.WriteBytes(writer,rke.Value_Binary);
						break;
					}
				}
			}
		}

		/// <summary>
		/// LinkTargetID names a FileID in the Files table. LinkBaseDir and LinkTargetType are cast
		/// to their enums, which keeps unnamed numbers, and Value follows the byte-length,
		/// word-array rule of the directory table.
		/// </summary>
		public void ReadLinks(BinaryReader reader)
		{
			reader.BaseStream.Position = Data.Links.Offset;
			for (Int32 i = 0; i < Data.Links.EntriesCount;i++)
			{
				LinkEntry le = new LinkEntry();
				le.LinkID = FileTools.ReadInt16(reader);
				le.LinkUnknown = FileTools.ReadInt16(reader);
				le.LinkBaseDir = (PPC30)FileTools.ReadInt16(reader);
				le.LinkTargetID = FileTools.ReadInt16(reader);
				le.LinkTargetType = (LinkType)FileTools.ReadInt16(reader);
				le.ValueLength = FileTools.ReadInt16(reader);
				le.Value = new Int16[le.ValueLength/2];

				for (Int32 j = 0;j < le.ValueLength/2;j++)
					le.Value[j] = FileTools.ReadInt16(reader);

				Data.Links.Add(le);
			}
		}

		public void WriteLinks(BinaryWriter writer)
		{
			if (writer.BaseStream.Position != Data.Links.Offset)
				throw new FormatException("Links.Offset dont match Writer's position!");
			for (Int32 i = 0; i < Data.Links.Count; i++)
			{
				LinkEntry le = Data.Links.Link(Convert.ToInt16(i));
				FileTools.WriteInt16(writer,le.LinkID);
				FileTools.WriteInt16(writer,le.LinkUnknown);
				FileTools.WriteInt16(writer,(Int16)le.LinkBaseDir);
				FileTools.WriteInt16(writer,le.LinkTargetID);
				FileTools.WriteInt16(writer,(Int16)le.LinkTargetType);
				FileTools.WriteInt16(writer,le.ValueLength);

				for (Int32 j = 0;j < le.ValueLength/2;j++)
					FileTools.WriteInt16(writer,le.Value[j]);
			}
		}

		/// <summary>
		/// Seeks to the offset given in the header and reads ValueLength - 1 characters, so a
		/// ValueLength of 6 gives a 5-character Value. The stream is left where this read stops,
		/// and each later reader seeks first.
		/// </summary>
		public void ReadStringInfo(StringInfo s, BinaryReader reader)
		{
			reader.BaseStream.Position = s.Offset;
			s.Value = FileTools.ReadString(reader,s.ValueLength-1);
		}

		/// <summary>
		/// The header fields add up to 4 + 11×4 + 6×2 + 6×4 + 8×2 = 100 bytes, the position Write
		/// checks for. Counts and offsets must be in Data before any table is read, so the three
		/// strings and six tables are read only after the whole header.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			Data.Signature = FileTools.ReadString(reader,4);
			Data.Unknown_Offset_4 = FileTools.ReadInt32(reader);
			Data.HeaderLength = FileTools.ReadInt32(reader);
			Data.Unknown_Offset_12 = FileTools.ReadInt32(reader);
			Data.Unknown_Offset_16 = FileTools.ReadInt32(reader);
			Data.TargetArchitecture = (Processor)FileTools.ReadInt32(reader);
			Data.MinMajorVersion = FileTools.ReadInt32(reader);
			Data.MinMinorVersion = FileTools.ReadInt32(reader);
			Data.MaxMajorVersion = FileTools.ReadInt32(reader);
			Data.MaxMinorVersion = FileTools.ReadInt32(reader);
			Data.MinBuild = FileTools.ReadInt32(reader);
			Data.MaxBuild = FileTools.ReadInt32(reader);
			// Six 16-bit entry counts, then six 32-bit table offsets, both in the table order
			// Strings, Dirs, Files, RegHives, RegKeys, Links.
			Data.Strings.EntriesCount = FileTools.ReadInt16(reader);
			Data.Dirs.EntriesCount = FileTools.ReadInt16(reader);
			Data.Files.EntriesCount = FileTools.ReadInt16(reader);
			Data.RegHives.EntriesCount = FileTools.ReadInt16(reader);	
			Data.RegKeys.EntriesCount = FileTools.ReadInt16(reader);
			Data.Links.EntriesCount = FileTools.ReadInt16(reader);
			Data.Strings.Offset = FileTools.ReadInt32(reader);
			Data.Dirs.Offset = FileTools.ReadInt32(reader);
			Data.Files.Offset = FileTools.ReadInt32(reader);
			Data.RegHives.Offset = FileTools.ReadInt32(reader);
			Data.RegKeys.Offset = FileTools.ReadInt32(reader);
			Data.Links.Offset = FileTools.ReadInt32(reader);
			Data.AppName.Offset = FileTools.ReadInt16(reader);
			Data.AppName.ValueLength = FileTools.ReadInt16(reader);
			Data.Provider.Offset = FileTools.ReadInt16(reader);
			Data.Provider.ValueLength = FileTools.ReadInt16(reader);
			Data.MultiString.Offset = FileTools.ReadInt16(reader);
			Data.MultiString.ValueLength = FileTools.ReadInt16(reader);
			Data.Unknown_Offset_96 = FileTools.ReadInt16(reader);
			Data.Unknown_Offset_98 = FileTools.ReadInt16(reader);
			ReadStringInfo(Data.AppName,reader);
			ReadStringInfo(Data.Provider,reader);
			ReadStringInfo(Data.MultiString,reader);
			ReadStrings(reader);
			ReadDirs(reader);
			ReadFiles(reader);
			ReadRegHives(reader);
			ReadRegKeys(reader);
			ReadLinks(reader);
		}

		/// <summary>
		/// The header is written first and carries the counts and offsets, which the Write* methods
		/// then check against the stream position. Data must therefore be complete before this
		/// call.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			FileTools.WriteString(writer,Data.Signature,4);
			FileTools.WriteInt32(writer,Data.Unknown_Offset_4);
			// The third field, where Read takes HeaderLength, gets RecalculateOffset's return. The
			// offsets written further down are read from Data after this call.
			FileTools.WriteInt32(writer,RecalculateOffset());

			FileTools.WriteInt32(writer,Data.Unknown_Offset_12);
			FileTools.WriteInt32(writer,Data.Unknown_Offset_16);
			FileTools.WriteInt32(writer,(Int32)Data.TargetArchitecture);
			FileTools.WriteInt32(writer,Data.MinMajorVersion);
			FileTools.WriteInt32(writer,Data.MinMinorVersion);
			FileTools.WriteInt32(writer,Data.MaxMajorVersion);
			FileTools.WriteInt32(writer,Data.MaxMinorVersion);
			FileTools.WriteInt32(writer,Data.MinBuild);
			FileTools.WriteInt32(writer,Data.MaxBuild);
			FileTools.WriteInt16(writer,Data.Strings.EntriesCount);
			FileTools.WriteInt16(writer,Data.Dirs.EntriesCount);
			FileTools.WriteInt16(writer,Data.Files.EntriesCount);
			FileTools.WriteInt16(writer,Data.RegHives.EntriesCount);	
			FileTools.WriteInt16(writer,Data.RegKeys.EntriesCount);
			FileTools.WriteInt16(writer,Data.Links.EntriesCount);
			FileTools.WriteInt32(writer,Data.Strings.Offset);
			FileTools.WriteInt32(writer,Data.Dirs.Offset);
			FileTools.WriteInt32(writer,Data.Files.Offset);
			FileTools.WriteInt32(writer,Data.RegHives.Offset);
			FileTools.WriteInt32(writer,Data.RegKeys.Offset);
			FileTools.WriteInt32(writer,Data.Links.Offset);
			FileTools.WriteInt16(writer,Data.AppName.Offset);
			FileTools.WriteInt16(writer,Data.AppName.ValueLength);
			FileTools.WriteInt16(writer,Data.Provider.Offset);
			FileTools.WriteInt16(writer,Data.Provider.ValueLength);
			FileTools.WriteInt16(writer,Data.MultiString.Offset);
			FileTools.WriteInt16(writer,Data.MultiString.ValueLength);
			FileTools.WriteInt16(writer,Data.Unknown_Offset_96);
			FileTools.WriteInt16(writer,Data.Unknown_Offset_98);
			// Confirms the fixed 100-byte header before the variable parts start.
			if (writer.BaseStream.Position != 100)
				throw new FormatException("Something goes wrong, Position != 100!");
			// The three header strings go directly after the header, so the Strings table offset
			// has to land exactly where the last of them ends.
			FileTools.WriteString(writer,Data.AppName.Value);
			FileTools.WriteString(writer,Data.Provider.Value);
			FileTools.WriteString(writer,Data.MultiString.Value);
			// This order must follow increasing offsets, since each method compares its own table
			// offset with the current position.
			WriteStrings(writer);
			WriteDirs(writer);
			WriteFiles(writer);
			WriteRegHives(writer);
			WriteRegKeys(writer);
			WriteLinks(writer);
		}
	}
}
