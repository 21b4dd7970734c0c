/*
 * Builds particle effects from templates and runs them as one shared set. The Range types yield a
 * value between a start and an end through a lerp delegate fed with random t values.
 * ParticleSystem.Reset turns its template's min and max pairs into such ranges, and Initialize
 * draws each particle's count, motion, colour, size, rotation and depth from them. CreateSystem
 * takes a copy from the static factory, places it and registers it; UpdateSystems advances every
 * registered system and drops the ones whose death callback fired only after its loop ends.
 * ColorClass holds a colour as four mutable ints, and UIControlTypeAttribute tags classes or
 * properties with editor control details.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Firewood
{
	public class ColorClass
	{
		public int A { get; set; }
		public int R { get; set; }
		public int G { get; set; }
		public int B { get; set; }

		/// <summary>
		/// Defaults to opaque white.
		/// </summary>
		public ColorClass () 
		{
			A = 255;
			R = 255;
			G = 255;
			B = 255;
		}

		public ColorClass (ColorClass original)
		{
			A = original.A;
			R = original.R;
			G = original.G;
			B = original.B;
		}

		public static ColorClass FromColor (Color color)
		{
			return new ColorClass {
				A = color.A,
				R = color.R,
				G = color.G,
				B = color.B,
			};
		}

		public Color ToColor ()
		{
			// Components are not clamped, and in the default unchecked context the byte cast wraps
			// out-of-range values, so 300 becomes 44.
			return new Color((byte)R, (byte)G, (byte)B, (byte)A);
		}
	}

	/// <summary>
	/// Templated class containing different ranges we can pick from when creating particles
	/// </summary>
	public class Range<T> : ICloneable
	{
		/// <summary>
		/// Maps t to a value between start and end; the linear lerps used here give start at 0 and
		/// end at 1.
		/// </summary>
		public delegate T LerpDelegate (T start, T end, float t);

		public Range (LerpDelegate lerpFunction, T start, T end)
		{
			this.lerpFunction = lerpFunction;
			Start = start;
			End = end;
		}

		public T Start { get; set; }
		public T End { get; set; }

		public T Lerp(float t)
		{
			return lerpFunction (Start, End, t);
		}

		public T Lerp(double t)
		{
			return Lerp ((float)t);
		}

		protected LerpDelegate lerpFunction;

		/// <summary>
		/// A shallow copy that shares the lerp delegate with the original.
		/// </summary>
		public object Clone ()
		{
			return MemberwiseClone ();
		}
	}

	/// <summary>
	/// Represents a range of floats
	/// </summary>
	public class RangeFloat : Range<float>
	{
		public RangeFloat (float start, float end)
			: base(MathHelper.Lerp, start, end)
		{ }

		/// <summary>
		/// Maps a value back to its place in the range, clamped to 0..1: for the range 2 to 6, a
		/// value of 5 gives 0.75 and a value of 9 gives 1.
		/// </summary>
		public float GetTValue (float value)
		{
			float tVal = (value - Start) / (End - Start);
			tVal = MathHelper.Clamp (tVal, 0.0f, 1.0f);
			return tVal;
		}
	}

	/// <summary>
	/// Represents a range of ints
	/// </summary>
	public class RangeInt : Range<float>
	{
		/// <summary>
		/// The bounds are stored as floats, since the class derives from Range&lt;float&gt;.
		/// </summary>
		public RangeInt (int start, int end)
			: base(MathHelper.Lerp, start, end)
		{ }

		/// <summary>
		/// For t from 0 to 1 each whole number from Start to End is as likely, End included.
		/// </summary>
		public new int Lerp (float t)
		{
			// For Start 1 and End 3 the lerp spans 1 to 4: t below 1/3 truncates to 1 and t up to
			// 2/3 gives 2. Higher t gives 3, with t = 1 reaching 4 and being capped at 3. This
			// hides the base float Lerp, so a caller holding the object as Range<float> gets the
			// unrounded value.
			return (int)Math.Min (lerpFunction (Start, End + 1, t), End);
		}

		/// <summary>
		/// The float call binds to the integer Lerp above, not the base one.
		/// </summary>
		public int Lerp (double t)
		{
			return Lerp ((float)t);
		}

		public float GetTValue (int value)
		{
			float tVal = (value - Start) / (End - Start);
			tVal = MathHelper.Clamp (tVal, 0.0f, 1.0f);
			return tVal;
		}
	}

	/// <summary>
	/// Represents a range of colors
	/// </summary>
	public class RangeColor : Range<Color>
	{
		/// <summary>
		/// Blends the colours per channel, alpha included.
		/// </summary>
		public RangeColor (Color start, Color end)
			: base(Color.Lerp, start, end)
		{ }
	}

	public class RangeVector3 : Range<Vector3>
	{
		public RangeVector3 (Vector3 start, Vector3 end)
			: base(Vector3.Lerp, start, end)
		{ }
	}

	public class ParticleSystem : GameObject, ICloneable, ITemplated<ParticleSystem, ParticleSystemTemplate>
	{
		#region Static Functions

		/// <summary>
		/// Systems whose death callback fired during the current UpdateSystems pass; systems cannot
		/// be removed inside that pass's foreach, because changing a List while enumerating it
		/// throws.
		/// </summary>
		private static List<ParticleSystem> dead = new List<ParticleSystem> ();
		/// <summary>
		/// The live systems that UpdateSystems and RenderSystems step through each frame.
		/// </summary>
		private static List<ParticleSystem> systems = new List<ParticleSystem> ();

		public static PersistentPrototypeFactory<ParticleSystem, ParticleSystemTemplate> factory = 
			new PersistentPrototypeFactory<ParticleSystem, ParticleSystemTemplate> ();
			
		/// <summary>
		/// Position must be set before Reset, because Initialize creates the new particles at
		/// Position; the death callback makes the system queue itself for removal once all its
		/// particles have expired.
		/// </summary>
		public static void CreateSystem (string name, Vector3 pos)
		{
			var sys = factory.Create (name);
			sys.SetPos (pos);
			sys.SetDeathCallback (StaticDeathCallback);
			sys.Reset ();
			systems.Add (sys);
		}

		public static void UpdateSystems (GameTime time)
		{
			foreach (ParticleSystem sys in systems) {
				sys.Update (time);
			}
				
			foreach (ParticleSystem sys in dead) {
				systems.Remove (sys);
			}
				
			dead.Clear ();
		}

		public static void RenderSystems (GameTime time, GraphicsDevice device, 
			BasicEffect effect)
		{
			foreach (ParticleSystem sys in systems) {
				sys.Render (time, device, effect);
			}
		}

		#endregion
		
		public List<Particle> Particles { get; set; }

		public bool IsDead { get; set; }

		System.Action<ParticleSystem> DeathCallback;

		/// <summary>
		/// Snaps every existing particle to the new position, including any already in flight.
		/// </summary>
		public void SetPos (Vector3 pos)
		{
			Position = pos;
			foreach (Particle part in Particles) {
				part.Pos = Position;
			}
		}

		/// <summary>
		/// Called when the system has no living particles
		/// </summary>
		public void SetDeathCallback (System.Action<ParticleSystem> callback)
		{
			DeathCallback = callback;
		}

		static void StaticDeathCallback (ParticleSystem sys)
		{
			dead.Add (sys);
		}

		public ParticleSystem ()
		{
			Particles = new List<Particle> ();
		}

		/// <summary>
		/// Each attribute of each particle gets its own random t, so sampled values vary
		/// independently. Particles are rebuilt from scratch, and Sprite must be set, since it is
		/// cloned into every particle.
		/// </summary>
		public void Initialize (RangeInt numParticles, RangeInt age, 
		RangeFloat accelMag, RangeFloat accelAngle,
		RangeFloat velMag, RangeFloat velAngle,
		RangeColor startColor, RangeColor endColor,
		RangeVector3 startSize, RangeVector3 endSize,
		RangeFloat startRotation, RangeFloat endRotation,
		RangeFloat startDepth, RangeFloat endDepth)
		{
			Particles.Clear ();

			Random rand = RandManager.rand;

			int particleCount = numParticles.Lerp (rand.NextDouble ());
			for (int i = 0; i < particleCount; i++) {
				// A direction is made by rotating the unit X axis about Z by the sampled angle in
				// degrees, then scaled by the sampled magnitude; an angle of 90 and a magnitude of
				// 5 give (0, 5, 0).
				Matrix accelRot = Matrix.CreateRotationZ ((float)MathHelp.DegreeToRadian (accelAngle.Lerp (rand.NextDouble ())));
				Vector3 accel = new Vector3 (Vector2.Transform (Vector2.UnitX, accelRot) * accelMag.Lerp (rand.NextDouble ()), 0);
				Matrix velRot = Matrix.CreateRotationZ ((float)MathHelp.DegreeToRadian (velAngle.Lerp (rand.NextDouble ())));
				Vector3 velocity = new Vector3 (Vector2.Transform (Vector2.UnitX, velRot) * velMag.Lerp (rand.NextDouble ()), 0);
				Color sColor = startColor.Lerp (rand.NextDouble ());
				// With no end colour range each particle ends on its own start colour, so its
				// colour does not change.
				Particles.Add (new Particle (
					accel, velocity, Position,
					age.Lerp (rand.NextDouble ()),
					sColor, (endColor != null) ? endColor.Lerp (rand.NextDouble ()) : sColor,
					startRotation.Lerp (rand.NextDouble ()), endRotation.Lerp (rand.NextDouble ()),
					startDepth.Lerp(rand.NextDouble()), endDepth.Lerp(rand.NextDouble()),
					startSize.Lerp (rand.NextDouble ()), endSize.Lerp (rand.NextDouble ()),
					(TextureQuad)Sprite.Clone ()));
			}

			IsDead = false;
		}

		public override void Update (GameTime gameTime)
		{
			// Assumed dead until a particle still aging is found, so a system with no particles,
			// or only expired ones, counts as dead on its first Update.
			IsDead = true;

			foreach (Particle part in Particles) {
				if (!part.Age.IsDone) {
					part.Update (gameTime);
					IsDead = false;
				}
			}

			// The callback runs on every Update while the system stays dead, not only the first
			// time.
			if (IsDead && DeathCallback != null) {
				DeathCallback (this);
			}

			base.Update (gameTime);
		}

		public override void Render (GameTime time, GraphicsDevice device, BasicEffect effect)
		{
			foreach (Particle part in Particles) {
				if (!part.Age.IsDone) {
					part.Draw (device, effect);
				}
			}
		}

		public object Clone ()
		{
			// The copy shares the template and death callback with the original, while particles
			// and sprite are cloned so the two systems animate apart.
			ParticleSystem newSys = (ParticleSystem)MemberwiseClone ();
			newSys.Particles = new List<Particle> ();
			foreach (Particle p in Particles) {
				newSys.Particles.Add ((Particle)p.Clone ());
			}
			newSys.Sprite = (Sprite != null) ? (TextureQuad)Sprite.Clone () : null;
			return newSys;
		}

		public ParticleSystemTemplate ToTemplate (string key)
		{
			// Returns a copy under a new key and leaves this system's template unchanged.
			var template = (ParticleSystemTemplate)this.template.Clone ();
			template.Key = key;
			return template;
		}

		public ParticleSystem FromTemplate (Microsoft.Xna.Framework.Content.ContentManager content, ParticleSystemTemplate template)
		{
			// Builds a fresh system and ignores the state of the instance it is called on.
			var particleSys = new ParticleSystem ();
			particleSys.template = (ParticleSystemTemplate)template.Clone ();

			// A missing max colour falls back to the min, so that colour range collapses to one
			// value; if MinEndColor is also null the end colour stays null and Reset leaves out
			// the end colour range.
			if (particleSys.template.MaxStartColor == null) {
				particleSys.template.MaxStartColor = particleSys.template.MinStartColor;
			}
			if (particleSys.template.MaxEndColor == null) {
				particleSys.template.MaxEndColor = particleSys.template.MinEndColor;
			}
			// The texture is set before Reset because Initialize clones Sprite for each particle.
			particleSys.SetSpriteTexture (TextureRegion.factory.Create (template.TexRegion));
			particleSys.Reset ();
			return particleSys;
		}

		public ParticleSystemTemplate template;

		public string Key { get { return template.Key; } }

		public void Reset ()
		{
			// The end colour range is null when MinEndColor is missing.
			Initialize (new RangeInt (template.MinParticles, template.MaxParticles),
			            new RangeInt (template.MinAge, template.MaxAge),
			            new RangeFloat (template.MinAccelMag, template.MaxAccelMag),
			            new RangeFloat (template.MinAccelAngle, template.MaxAccelAngle),
			            new RangeFloat (template.MinVelMag, template.MaxVelMag),
			            new RangeFloat (template.MinVelAngle, template.MaxVelAngle),
			            new RangeColor (template.MinStartColor.ToColor (), template.MaxStartColor.ToColor ()),
			            (template.MinEndColor != null) ? 
			            new RangeColor (template.MinEndColor.ToColor (), template.MaxEndColor.ToColor ()) : null,
			            new RangeVector3 (template.MinStartSize.ToVector3 (), template.MaxStartSize.ToVector3 ()),
			            new RangeVector3 (template.MinEndSize.ToVector3 (), template.MaxEndSize.ToVector3 ()),
			            new RangeFloat (template.MinStartRotation, template.MaxStartRotation),
			            new RangeFloat (template.MinEndRotation, template.MaxEndRotation),
						new RangeFloat (template.MinStartDepth, template.MaxStartDepth),
						new RangeFloat (template.MinEndDepth, template.MaxEndDepth));
		}
	}

	/// <summary>
	/// Tags a class or property with the UI control to use for it, plus an optional combo-box
	/// source, notes and engine flag; each constructor sets only the members it takes, so the rest
	/// stay null or false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class UIControlTypeAttribute : Attribute
	{
		public UIControlTypeAttribute(UIControlType controlType)
		{
			ControlType = controlType;
		}

		public UIControlTypeAttribute(UIControlType controlType, String notes)
		{
			ControlType = controlType;
			Notes = notes;
		}

		public UIControlTypeAttribute(UIControlType controlType, string comboBoxSource, string notes)
		{
			ControlType = controlType;
			ComboBoxSource = comboBoxSource;
			Notes = notes;
		}

		public UIControlTypeAttribute(UIControlType controlType, string comboBoxSource, string notes, 
			bool isEngine)
		{
			ControlType = controlType;
			ComboBoxSource = comboBoxSource;
			Notes = notes;
			IsEngine = isEngine;
		}

		public UIControlTypeAttribute(UIControlType controlType, string notes, bool isEngine)
		{
			ControlType = controlType;
			Notes = notes;
			IsEngine = isEngine;
		}

		public UIControlType ControlType { get; private set; }
		public string ComboBoxSource { get; private set; }
		public string Notes { get; private set; }
		public bool IsEngine { get; private set; }
	}
}
