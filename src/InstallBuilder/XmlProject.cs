/*
 * Serialises the shared ProjectData as a wap-provisioningdoc XML document made of nested
 * characteristic and parm elements. Write opens the root element and calls three section writers
 * in turn. The first writes install settings and counts, the second writes one FileOperation block
 * with directories, their files and shortcuts, and the third writes one Registry block with hives
 * and their values. The nesting stays correct only if each caller closes every element it opens,
 * because WriteElement can leave its element open for children.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security;

namespace NorvaVia.InstallBuilder
{
	class XmlProject : InstallProject
	{
		public XmlProject()
		{
			Data = new ProjectData();
		}

		public XmlProject(ProjectData value)
		{
			Data = value;
		}

		/// <summary>
		/// Each overload writes one self-closed parm element; the longer overloads add one or two
		/// extra attribute pairs after name and value.
		/// </summary>
		public void WriteParam(XmlWriter writer, string ParamName)
		{
			writer.WriteStartElement("parm");
			writer.WriteAttributeString("name",ParamName);
			writer.WriteEndElement();
		}

		public void WriteParam(XmlWriter writer, string ParamName, string ParamValue)
		{
			writer.WriteStartElement("parm");
			writer.WriteAttributeString("name",ParamName);
			writer.WriteAttributeString("value",ParamValue);
			writer.WriteEndElement();
		}

		public void WriteParam(XmlWriter writer, string ParamName, string ParamValue, string SecondParamKey, string SecondParamValue)
		{
			writer.WriteStartElement("parm");
			writer.WriteAttributeString("name",ParamName);
			writer.WriteAttributeString("value",ParamValue);
			writer.WriteAttributeString(SecondParamKey,SecondParamValue);
			writer.WriteEndElement();
		}

		public void WriteParam(XmlWriter writer, string ParamName, string ParamValue, string SecondParamKey, string SecondParamValue, string ThirdParamKey, string ThirdParamValue)
		{
			writer.WriteStartElement("parm");
			writer.WriteAttributeString("name",ParamName);
			writer.WriteAttributeString("value",ParamValue);
			writer.WriteAttributeString(SecondParamKey,SecondParamValue);
			writer.WriteAttributeString(ThirdParamKey,ThirdParamValue);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Attributes are paired by position, so ParamValues needs at least as many items as
		/// ParamNames. With EndElement false, the element stays open and the caller must close it
		/// with WriteEndElement after writing its children.
		/// </summary>
		public void WriteElement(XmlWriter writer, string ElementName, string[] ParamNames, string[] ParamValues, bool EndElement)
		{
			writer.WriteStartElement(ElementName);	
			for (int i = 0; i < ParamNames.Length; i++) 
				writer.WriteAttributeString(ParamNames[i],ParamValues[i]);
			if (EndElement) writer.WriteEndElement();
		}

		public void WriteSetupSection(XmlWriter writer)
		{
			writer.WriteStartElement("characteristic");
			writer.WriteAttributeString("type","Install");
			WriteParam(writer,"InstallPhase","Install");
			// Versions are written as major.minor, e.g. 4 and 21 give "4.21".
			WriteParam(writer,"OSVersionMin", Data.MinMajorVersion.ToString() + "." + Data.MinMinorVersion.ToString());
			WriteParam(writer,"OSVersionMax", Data.MaxMajorVersion.ToString() + "." + Data.MaxMinorVersion.ToString());
			WriteParam(writer,"BuildNumberMin", Data.MinBuild.ToString());
			WriteParam(writer,"BuildNumberMax", Data.MaxBuild.ToString());
			// AppName joins the provider and the application name with a space.
			WriteParam(writer,"AppName", Data.Provider.Value + " " + Data.AppName.Value);
			WriteParam(writer,"InstallDir", Data.InstallDir,"translation","install");			
			WriteParam(writer,"NumDirs", Data.Dirs.Count.ToString());
			WriteParam(writer,"NumFiles", Data.Files.Count.ToString());
			// NumRegKeys counts hives and NumRegVals counts values, matching how
			// WriteRegistrySection groups them.
			WriteParam(writer,"NumRegKeys", Data.RegHives.Count.ToString());
			WriteParam(writer,"NumRegVals", Data.RegKeys.Count.ToString());
			WriteParam(writer,"NumShortcuts", Data.Links.Count.ToString());
			writer.WriteEndElement();
		}

		public void WriteFilesIconsSection(XmlWriter writer)
		{
			writer.WriteStartElement("characteristic");
			writer.WriteAttributeString("type","FileOperation");
			for (int i = 0; i < Data.Dirs.Count; i++)
			{
				DirEntry dir = Data.Dirs.Dir((Int16) i);
				// Paths under InstallDir are rewritten with the %InstallDir% placeholder;
				// String.Replace throws ArgumentException if InstallDir is empty.
				string PathName = Data.Strings.ParseString(dir.Value).Replace(Data.InstallDir,"%InstallDir%");
				//start directory
				WriteElement(writer,"characteristic",new string[]{"type","translation"},new string[]{PathName,"install"},false);
				// One MakeDir element for each directory.
				WriteElement(writer,"characteristic",new string[]{"type"},new string[]{"MakeDir"},true);

				// Every file is scanned once for each directory, so the work grows with
				// directories times files, and files whose DirID matches no directory are not
				// written.
				for (int j = 0; j < Data.Files.Count; j++)
				{
					FileEntry file = Data.Files.File((Int16) j);
					if (file.DirID==dir.DirID)
					{
						WriteElement(writer,"characteristic",new string[]{"type","translation"},new string[]{file.Value,"install"},false);
						WriteElement(writer,"characteristic",new string[]{"type"},new string[]{"Extract"},false);
						// Source is a short name built by Tools.GetDosFilename from the file name
						// and FileNumber.
						WriteParam(writer,"Source", Tools.GetDosFilename(file.Value,file.FileNumber));
						
						// extensions
						if (file.Type == FileEntry.FileEntryType.Normal) WriteParam(writer,"WarnIfSkip");
						// Shared and SelfRegister each add a parm without a value, and WarnIfSkip
						// is written only for files in Normal mode.
						if (file.IsShared) WriteParam(writer,"Shared");
						if (file.IsSelfRegister) WriteParam(writer,"SelfRegister");

						writer.WriteEndElement();	//end Extract
						// Closes the file's translation element.
						writer.WriteEndElement();
					}
				}
				// Closes the directory element opened before its MakeDir.
				writer.WriteEndElement();
			}

			//Add Folder Link -Short circuit, yuck!
			if (Data.Links.Count>0)
			{
				//start MakeDir
				WriteElement(writer,"characteristic",new string[]{"type","translation"},new string[]{"%CE11%","install"},false);
				// All shortcuts are nested under one %CE11% directory element, which is written
				// only when at least one link exists.
				WriteElement(writer,"characteristic",new string[]{"type"},new string[]{"MakeDir"},true);
				for (int i = 0; i < Data.Links.Count; i++)
				{
					LinkEntry link = Data.Links.Link((Int16) i);
					// Every link target is looked up as a file entry, and its directory supplies
					// the Source path.
					FileEntry file = Data.Files.ID(link.LinkTargetID);
					DirEntry dir = Data.Dirs.ID(file.DirID);
					WriteElement(writer,"characteristic",new string[]{"type","translation"},new string[]{Data.Strings.ParseString(link.Value),"install"},false);
					WriteElement(writer,"characteristic",new string[]{"type"},new string[]{"Shortcut"},false);
					// Source joins the target's directory, with InstallDir replaced by
					// %InstallDir%, and the file name, e.g. "%InstallDir%\app.exe".
					string path = string.Format(@"{1}\{2}", (int) link.LinkBaseDir, Data.Strings.ParseString(dir.Value).Replace(Data.InstallDir,"%InstallDir%"), file.Value);
					WriteParam(writer,"Source",path,"translation","install");
					writer.WriteEndElement();
					writer.WriteEndElement();	//end Shortcuts
				}
				writer.WriteEndElement();	//end MakeDir
			}
			writer.WriteEndElement();	//end FileOperation
		}

		public void WriteRegistrySection(XmlWriter writer)
		{
			writer.WriteStartElement("characteristic");
			writer.WriteAttributeString("type","Registry");
			for (int i = 0; i < Data.RegHives.Count; i++)
			{
				RegHiveEntry hive = Data.RegHives.RegHive((Int16) i);
				// Each hive becomes a characteristic whose type is its root name plus subkey, e.g.
				// HKCU\Software\App.
				string hivename = Convert.ToString(hive.HiveRoot) + @"\" + Data.Strings.ParseString(hive.Value);	//Name
				//process items
				WriteElement(writer,"characteristic",new string[]{"type"},new string[]{hivename},false);
				for (int j = 0; j < Data.RegKeys.Count; j++)
				{
					RegKeyEntry key = Data.RegKeys.RegKey((Int16) j);
					// Each key lists only its own values.
					if (key.HiveID != hive.HiveID) continue;
					// Types outside the four cases handled here write no parm.
					switch (key.KeyDataType)
					{
						case (int) KeyDataType._dword: 
							WriteParam(writer,key.KeyName,Convert.ToString(key.Value_DWORD),"datatype","integer");
							break;
						case (int) KeyDataType._string: 
							// Only a string exactly equal to %InstallDir%, ignoring case, gets the
							// install translation attribute.
							if (key.Value_String.ToLower()=="%installdir%")
								WriteParam(writer,key.KeyName,key.Value_String,"datatype","string","translation","install");
							else
								WriteParam(writer,key.KeyName,key.Value_String,"datatype","string");
							break;
						case (int) KeyDataType._multistring: 
							// Multi-strings are flattened by FileTools, and binary data is written
							// as Base64 text rather than the hex used by the script writer.
							string MultiString = FileTools.MultiString2String(key.Value_Multi_String);						
							WriteParam(writer,key.KeyName,MultiString,"datatype","multiplestring");
							break;
						case (int) KeyDataType._binary:
							string BinaryData = Convert.ToBase64String(key.Value_Binary);
							WriteParam(writer,key.KeyName,BinaryData,"datatype","binary");
							break;
					}
						
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();	
		}

		public void Write(XmlWriter writer)
		{
			// Sections are written inside the single root element in this order: setup, files and
			// shortcuts, registry.
			writer.WriteStartElement("wap-provisioningdoc");	// start wap-provisioningdoc
			WriteSetupSection(writer);
			WriteFilesIconsSection(writer);
			WriteRegistrySection(writer);
			writer.WriteEndElement();	//end wap-provisioningdoc
		}

		public void Read(XmlTextReader reader)
		{
		}
	}
}
