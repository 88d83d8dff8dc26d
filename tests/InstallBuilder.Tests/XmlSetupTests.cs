/*
 * Loads the XML setup written for the demo script and checks how it is grouped. Files must sit
 * under one characteristic per destination folder, with four MakeDir entries and the shortcut
 * under its own folder. Registry values must sit under their hive and key.
 */
using System.Xml;
using NorvaVia.InstallBuilder.Reader;
using Xunit;

namespace NorvaVia.InstallBuilder.Tests
{
	public class XmlSetupTests
	{
		[Fact]
		public void EachFileAndValueStandsUnderItsOwnFolderAndKey()
		{
			using (Scratch s = new Scratch())
			{
				InnoReader reader = s.ReadDemo();
				reader.WriteXML(s.Path2("_setup.xml"));
				XmlDocument doc = new XmlDocument();
				doc.Load(s.Path2("_setup.xml"));

				XmlNode files = doc.SelectSingleNode("/wap-provisioningdoc/characteristic[@type='FileOperation']");
				// {app} appears as %InstallDir%, {win} as %CE2% and the start menu as %CE11%; only
				// characteristics with a translation attribute are counted as files.
				Assert.Equal("demo.exe a.dll b.dll", Names(files, "characteristic[@type='%InstallDir%']/characteristic[@translation]"));
				Assert.Equal("help.htm", Names(files, "characteristic[@type='%InstallDir%\\doc']/characteristic[@translation]"));
				Assert.Equal("tdywater.gif", Names(files, "characteristic[@type='%CE2%']/characteristic[@translation]"));
				Assert.Equal(4, files.SelectNodes("characteristic/characteristic[@type='MakeDir']").Count);
				Assert.Equal("%InstallDir%\\demo.exe", files.SelectSingleNode("characteristic[@type='%CE11%']/characteristic[@type='Demo.lnk']/characteristic[@type='Shortcut']/parm[@name='Source']/@value").Value);

				XmlNode registry = doc.SelectSingleNode("/wap-provisioningdoc/characteristic[@type='Registry']");
				// Values are parm elements named after the value, under HKCU\Software\Demo or
				// HKLM\Software\Demo.
				Assert.Equal("Path Count", Names(registry, "characteristic[@type='HKCU\\Software\\Demo']/parm", "name"));
				Assert.Equal("Blob List", Names(registry, "characteristic[@type='HKLM\\Software\\Demo']/parm", "name"));
			}
		}

		/// <summary>
		/// Joins the chosen attribute of each matched node with spaces; no match gives an empty
		/// string.
		/// </summary>
		static string Names(XmlNode node, string path, string attribute = "type")
		{
			string names = "";
			foreach (XmlNode n in node.SelectNodes(path))
				names += " " + n.Attributes[attribute].Value;
			return names.Trim();
		}
	}
}
