using System;

namespace NorvaVia.InstallBuilder
{
	/// <summary>
	/// Base of the project classes: each reads or writes the same ProjectData in its own form.
	/// </summary>
	class InstallProject
	{
		public ProjectData Data;

		/// <summary>
		/// Writes the header, the three header strings and the six sections to the debug output.
		/// </summary>
		public virtual void DebugClass()
		{
			System.Diagnostics.Debug.WriteLine(
				string.Format("Signature({0}), HeaderLength({1}), Target({2}), OS({3}.{4}-{5}.{6}), Build({7}-{8})",
					Data.Signature, Data.HeaderLength, Data.TargetArchitecture, Data.MinMajorVersion, Data.MinMinorVersion,
					Data.MaxMajorVersion, Data.MaxMinorVersion, Data.MinBuild, Data.MaxBuild)
				);
			Data.AppName.DebugClass("AppName");
			Data.Provider.DebugClass("Provider");
			Data.MultiString.DebugClass("MultiString");
			Data.Strings.DebugClass("Strings");
			Data.Dirs.DebugClass("Dirs");
			Data.Files.DebugClass("Files");
			Data.RegHives.DebugClass("RegHives");
			Data.RegKeys.DebugClass("RegKeys");
			Data.Links.DebugClass("Links");
		}

		/// <summary>
		/// Lays the file out from byte 100 in the order Encoded_INF.Write writes it, sets each
		/// offset and returns the total length.
		/// </summary>
		public int RecalculateOffset()
		{
			int offset = 100;
			foreach (StringInfo s in new StringInfo[] {Data.AppName, Data.Provider, Data.MultiString})
			{
				s.Offset = (short)offset;
				offset += s.MinLength();
			}
			foreach (Section s in new Section[] {Data.Strings, Data.Dirs, Data.Files, Data.RegHives, Data.RegKeys, Data.Links})
			{
				s.Offset = offset;
				offset += s.MinLength();
			}
			return offset;
		}

		public string ProductName
		{
			get { return Data.Provider.Value + " " + Data.AppName.Value; }
		}

		public string Description
		{
			get { return Data.Description; }
		}
	}
}
