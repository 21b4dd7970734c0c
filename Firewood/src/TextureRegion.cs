/*
 * Pairs a texture name with a rectangle. Instances are built from a TextureRegionTemplate and
 * copied with Clone, and a static factory holds prototypes.
 */
namespace Firewood
{
	using System;
	using Microsoft.Xna.Framework.Content;

	public class TextureRegion : ICloneable, ITemplated<TextureRegion, TextureRegionTemplate>
	{
		#region Interface
		public string TexName { get; set; }
		public RectangleClass Region { get; set; }
		#endregion
	
		public TextureRegion()
		{
		}

		public object Clone()
		{
			TextureRegion data = (TextureRegion)this.MemberwiseClone();
			// Gives the copy the result of Region.Clone instead of the shared reference. A null
			// Region throws here.
			data.Region = (RectangleClass)this.Region.Clone();
			return data;
		}

		TextureRegionTemplate ITemplated<TextureRegion, TextureRegionTemplate>.ToTemplate(string key)
		{
			throw new NotImplementedException();
		}

		public TextureRegion FromTemplate(ContentManager content, TextureRegionTemplate template)
		{
			// Takes the template's Region reference as it is and never reads content.
			return new TextureRegion()
			{
				Region = template.Region,
				TexName = template.TexName,
			};
		}

		public string Key { get { throw new NotImplementedException(); } }

		public static PersistentPrototypeFactory<TextureRegion, TextureRegionTemplate> factory = new PersistentPrototypeFactory<TextureRegion, TextureRegionTemplate>();

	}
}
