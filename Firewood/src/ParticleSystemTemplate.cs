/*
 * Holds the settings for a particle system as public properties, most of them Min/Max pairs, plus
 * the name of a texture region. Through ICloneable it can be copied. Attributes on the texture
 * region and the four colors mark which UI control type each should use.
 */
namespace Firewood
{
	using System;

	#region Template
	/// <summary>
	/// Each Min/Max pair gives the range for one randomized particle property.
	/// </summary>
	public class ParticleSystemTemplate : BaseTemplate, ICloneable
	{
		#region interface
		/// <summary>
		/// The property itself only stores a string; the attribute carries the ComboBox setting.
		/// </summary>
		[UIControlType(UIControlType.ComboBox, "TextureRegionTemplate", "Texture Region")]
		public string TexRegion { get; set; }
		/// <summary>
		/// Nothing in this class checks that a Min is at most its Max; every value is stored as
		/// set.
		/// </summary>
		public int MinParticles { get; set; }
		public int MaxParticles { get; set; }
		public int MinAge { get; set; }
		public int MaxAge { get; set; }
		public float MinAccelMag { get; set; }
		public float MaxAccelMag { get; set; }
		public float MinAccelAngle { get; set; }
		public float MaxAccelAngle { get; set; }
		public float MinVelMag { get; set; }
		public float MaxVelMag { get; set; }
		public float MinVelAngle { get; set; }
		public float MaxVelAngle { get; set; }
		[UIControlType(UIControlType.ColorClass)]
		public ColorClass MinStartColor { get; set; }
		[UIControlType(UIControlType.ColorClass)]
		public ColorClass MaxStartColor { get; set; }
		[UIControlType(UIControlType.ColorClass)]
		public ColorClass MinEndColor { get; set; }
		[UIControlType(UIControlType.ColorClass)]
		public ColorClass MaxEndColor { get; set; }
		public Vector3Class MinStartSize { get; set; }
		public Vector3Class MaxStartSize { get; set; }
		public Vector3Class MinEndSize { get; set; }
		public Vector3Class MaxEndSize { get; set; }
		public float MinStartRotation { get; set; }
		public float MaxStartRotation { get; set; }
		public float MinEndRotation { get; set; }
		public float MaxEndRotation { get; set; }
		public float MinStartDepth { get; set; }
		public float MaxStartDepth { get; set; }
		public float MinEndDepth { get; set; }
		public float MaxEndDepth { get; set; }
		#endregion

		#region cloning
		/// <summary>
		/// Returns object to meet ICloneable, so callers cast the result back to
		/// ParticleSystemTemplate. TexRegion and the numeric values come across through
		/// MemberwiseClone alone.
		/// </summary>
		public object Clone()
		{
			// The colors and the Vector3Class sizes are deep-copied.
			ParticleSystemTemplate c = (ParticleSystemTemplate)this.MemberwiseClone();

			// MemberwiseClone copies references, so without these lines the clone would share the
			// color and size objects with this template. A null stays null rather than being
			// copied.
			c.MinStartColor = this.MinStartColor != null ? new ColorClass(MinStartColor) : null;
			c.MaxStartColor = this.MaxStartColor != null ? new ColorClass(MaxStartColor) : null;
			c.MinEndColor = this.MinEndColor != null ? new ColorClass(MinEndColor) : null;
			c.MaxEndColor = this.MaxEndColor != null ? new ColorClass(MaxEndColor) : null;
			c.MinStartSize = this.MinStartSize != null ? new Vector3Class(MinStartSize) : null;
			c.MaxStartSize = this.MaxStartSize != null ? new Vector3Class(MaxStartSize) : null;
			c.MinEndSize = this.MinEndSize != null ? new Vector3Class(MinEndSize) : null;
			c.MaxEndSize = this.MaxEndSize != null ? new Vector3Class(MaxEndSize) : null;

			return c;
		}
		#endregion
	}
	#endregion
}
