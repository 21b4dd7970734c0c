/*
 * Template holding a texture name and a rectangle, from which TextureRegion.FromTemplate builds
 * regions. UIControlType attributes mark both the class and TexName.
 */
namespace Firewood
{
	using System;

	#region Template
	[UIControlType(UIControlType.Texture)]
	public class TextureRegionTemplate : BaseTemplate, ICloneable
	{
		#region Interface
		[UIControlType(UIControlType.ComboBox, "Texture", "Texture")]
		public string TexName { get; set; }
		public RectangleClass Region { get; set; }
		#endregion

		#region Cloning
		public object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion
	}
	#endregion
}
