/*
 * Keeps a List<T> that can be written to and read back from XML, either as a file or as a string.
 * All instances for one T share a single XmlSerializer. Reads go through an XmlReader with DTD
 * processing prohibited and no resolver, so a document that has a DTD fails to load rather than
 * being expanded. Each load replaces List with the newly read list.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Firewood
{
	public class PersistentList<T>
	{
		/// <summary>
		/// Static fields exist once per closed generic type, so each T gets its own serializer.
		/// </summary>
		static XmlSerializer serializer = new XmlSerializer (typeof(List<T>));

		static XmlReaderSettings readerSettings = new XmlReaderSettings {
			DtdProcessing = DtdProcessing.Prohibit,
			XmlResolver = null,
		};

		public List<T> List { get; set; }

		public PersistentList ()
		{
			List = new List<T> ();
		}

		public PersistentList (IEnumerable<T> list)
		{
			List = new List<T> (list);
		}

		/// <summary>
		/// The file is closed on a deserialize error too.
		/// </summary>
		public void Load (string fileName)
		{
			using Stream stream = File.OpenRead (fileName);
			// A failed read throws and leaves the current List as it was.
			List = (List<T>)serializer.Deserialize (XmlReader.Create (stream, readerSettings));
		}

		public void Save (string fileName)
		{
			using Stream stream = File.Create (fileName);
			// File.Create replaces any existing file of that name.
			serializer.Serialize (stream, List);
		}
		
		public void LoadFromXml (string xml)
		{
			// Uses the same restricted reader settings as Load.
			List = (List<T>)serializer.Deserialize (XmlReader.Create (new StringReader (xml), readerSettings));
		}
		
		public string SaveToXml ()
		{
			StringBuilder sb = new StringBuilder ();
			// Because a StringWriter reports UTF-16, the XML declaration in the result names
			// utf-16.
			serializer.Serialize (new StringWriter (sb), List);
			return sb.ToString ();
		}
	}
}
