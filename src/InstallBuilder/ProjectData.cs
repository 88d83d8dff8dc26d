using System;

namespace NorvaVia.InstallBuilder
{
	/// <summary>
	/// The whole setup as one set of data: the header of the encoded setup file, its three header
	/// strings and its six sections. Every project class reads and writes through it.
	/// </summary>
	internal class ProjectData
	{
		public string Signature = "MSCE";
		public int Unknown_Offset_4;
		public int HeaderLength;
		public int Unknown_Offset_12;
		public int Unknown_Offset_16;
		public Processor TargetArchitecture;
		public int MinMajorVersion;
		public int MinMinorVersion;
		public int MaxMajorVersion;
		public int MaxMinorVersion;
		public int MinBuild;
		public int MaxBuild;
		public short Unknown_Offset_96;
		public short Unknown_Offset_98;

		public StringInfo AppName = new StringInfo();
		public StringInfo Provider = new StringInfo();
		public StringInfo MultiString = new StringInfo();

		public StringSection Strings;
		public DirSection Dirs;
		public FileSection Files;
		public RegHivesSection RegHives;
		public RegKeysSection RegKeys;
		public LinksSection Links;

		public string Description = "";

		public ProjectData()
		{
			Strings = new StringSection(this);
			Dirs = new DirSection(this);
			Files = new FileSection(this);
			RegHives = new RegHivesSection(this);
			RegKeys = new RegKeysSection(this);
			Links = new LinksSection(this);
		}

		/// <summary>
		/// Held by string entry ID 1 in encoded form, so a setup that is read back keeps it too.
		/// </summary>
		public string InstallDir
		{
			get
			{
				StringEntry entry = Strings.ID(1);
				if (entry == null) return "";
				return entry.Value;
			}
			set
			{
				StringEntry entry = Strings.ID(1);
				if (entry == null)
				{
					entry = new StringEntry(1, "");
					Strings.Add(entry);
					Strings.EntriesCount++;
				}
				entry.Value = DirEntry.EncodeDirectory(value);
			}
		}
	}
}
