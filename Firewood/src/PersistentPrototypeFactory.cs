namespace Firewood
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Xml.Serialization;
	using System.IO;
	using Microsoft.Xna.Framework.Content;

	#endregion

	/// <summary>
	/// Persistent Prototype factories provide the same purpose as prototype factories,
	/// but they also have the ability to save and load themselves to an xml file for
	/// persistance between editing sessions.
	/// </summary>
	/// <typeparam name="Type">The type of the Product that the factory produces.</typeparam>
	/// <typeparam name="TemplateType">The type of template that the product prototypes are built from.
	/// This type should be serializable. Preferably to XML.</typeparam>
	public class PersistentPrototypeFactory<Type, TemplateType> : PrototypeFactory<Type>
		where Type : class, ICloneable, ITemplated<Type, TemplateType>, new()
		where TemplateType : BaseTemplate, ICloneable, new()
	{
		private XmlSerializer serializer = new XmlSerializer(typeof(List<TemplateType>));
		private List<TemplateType> templates;

		/// <summary>
		/// Updates the prototype currently at the key of the given new object with a copy of the new object.
		/// </summary>
		public void UpdatePrototype(Type newState)
		{
			// By cloning the new object, I preserve the user's ability to change the given object and then register it.
			prototypeRegistry[newState.Key] = (Type)newState.Clone();
		}

		/// <summary>
		/// Saves the products to the specified file.
		/// </summary>
		/// <param name="fileName">the filename to be saved to.</param>
		public void Save(string fileName, List<TemplateType> toFile)
		{
			// The file is closed on an exception while serializing too.
			using FileStream writer = File.Create(fileName);
			serializer.Serialize(writer, toFile);
		}
		public void Save(string fileName)
		{
			Save(fileName, ToList());
		}

		public List<TemplateType> Load(string fileName)
		{
			using FileStream reader = File.OpenRead(fileName);
			return (List<TemplateType>)serializer.Deserialize(reader);
		}

		public void Load(Microsoft.Xna.Framework.Content.ContentManager content, string fileName)
		{
			// The registry is emptied first, so a missing file leaves the factory empty instead of
			// keeping stale prototypes.
			this.prototypeRegistry.Clear();

			if (!File.Exists(fileName))
				return;

			this.templates = Load(fileName);
			foreach (TemplateType template in templates)
			{
				// Unlike LoadFromXml, this registers abstract templates too and does not mix in
				// inherited templates.
				this.Register(template.Key,
					new Type().FromTemplate(content, template));
			}
		}

		public List<TemplateType> LoadFromXmlString(string xml)
		{
			return (List<TemplateType>)serializer.Deserialize(new StringReader(xml));
		}
		public string SaveToXmlString()
		{
			return SaveToXmlString(ToList());
		}
		public string SaveToXmlString(List<TemplateType> data)
		{
			StringBuilder result = new StringBuilder();
			serializer.Serialize(new StringWriter(result), data);
			return result.ToString();
		}

		public void LoadFromXmlContent(ContentManager content, string xmlFilename)
		{
			string xml = content.Load<string>(xmlFilename);
			LoadFromXml(content, xml);
		}
		public void LoadFromXml(ContentManager content, string xml)
		{
			this.prototypeRegistry.Clear();

			if (String.IsNullOrEmpty(xml))
				return;

			this.templates = LoadFromXmlString(xml);
			foreach (TemplateType template in templates)
			{
				// Abstract templates only provide values for GetMixedTemplate and never become
				// prototypes.
				if (!template.IsAbstract)
				{
					this.Register(template.Key,
						new Type().FromTemplate(content, template.GetMixedTemplate(templates)));
				}
			}
		}

		private List<TemplateType> ToList()
		{
			List<KeyValuePair<string, Type>> data = new List<KeyValuePair<string, Type>>();
			data.AddRange(prototypeRegistry);
			
			var templates = new List<TemplateType>();

			foreach(var keypair in data)
			{
				// Uses the templates from the last load, which stays null if nothing has been
				// loaded.
				templates.Add(keypair.Value.ToTemplate(keypair.Key).GetPureTemplate(this.templates));
			}

			return templates;
		}

		public class Pair
		{
			public string Key { get; set; }
			public TemplateType Value { get; set; }
		}
	}
}
