using System.IO;
using System.Xml.Serialization;
using KansokuMailSnd1;

namespace KansokuMail.Tests.Helpers
{
	/// <summary>
	/// The settings files beside the program: reset to the shipped ones, or written the way
	/// the program writes them.
	/// </summary>
	public static class ProgramFiles
	{
		public static readonly string[] Names = { "start.xml", "sendset.xml", "mailset.xml", "dataset.xml" };

		public static void Reset()
		{
			new CommonClass();
			foreach (string name in Names)
				File.Copy(Path.Combine(CommonClass.AppPath, "Shipped", name), CommonClass.AppPath + name, true);
		}

		public static void Write<T>(T settings, string file)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (FileStream fs = new FileStream(file, FileMode.Create))
				serializer.Serialize(fs, settings);
		}

		public static T Read<T>(string file)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (FileStream fs = new FileStream(file, FileMode.Open))
				return (T)serializer.Deserialize(fs);
		}
	}
}
