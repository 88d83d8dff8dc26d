/*
 * Loads an encoded INF file into an Encoded_INF object and writes it back out, together with a
 * text copy in the sectioned script format produced by InnoProject. Write serialises whatever
 * InstallData holds, so its output reflects a file only after Read has succeeded.
 */
using System.Text;
using System.IO;

namespace NorvaVia.InstallBuilder.Reader
{
	public class InfReader
	{
		private string pPath;
		private Encoded_INF InstallData;

		public InfReader(string path)
		{
			pPath = path;
			InstallData = new Encoded_INF();
		}

		public bool Read()
		{
			FileStream fs = null;
			try 
			{
				// The stream is closed in this method, whether the read succeeds or fails.
				fs = new FileStream(pPath,FileMode.Open);
				BinaryReader reader = new BinaryReader(fs, Encoding.ASCII);
				
				InstallData.Read(reader);
				InstallData.DebugClass();

				Describe_INF reprojectdata = new Describe_INF(InstallData.Data);
				reprojectdata.DebugClass();

				System.Diagnostics.Debug.WriteLine("fs.Position=" + fs.Position);
				System.Diagnostics.Debug.Flush();
				
				return true;

			} catch
			{
				return false;
			} finally
			{
				if (fs != null) fs.Close();
			}
		}

		public void Write(string path)
		{
			FileStream fs = new FileStream(path, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(fs, Encoding.ASCII);
			InstallData.Write(writer);
			writer.Flush();
			writer.Close();
			fs.Close();

			// The text copy goes next to the binary with ".inno" appended, e.g. "setup.inf" gives
			// "setup.inf.inno".
			fs = new FileStream(path + ".inno", FileMode.Create);
			StreamWriter tmpwriter = new StreamWriter(fs);
			InnoProject tmpdata = new InnoProject(InstallData.Data);
			tmpdata.Write(tmpwriter);
			tmpwriter.Flush();
			tmpwriter.Close();
			fs.Close();
		}
	}
}
