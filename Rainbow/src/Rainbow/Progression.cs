using System;
using System.Collections.Generic;
using System.Linq;
using Firewood;
using RainbowDataModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using StateMachines;


namespace Rainbow
{
  /// <summary>
  /// An ordered run of levels laid end to end; built only from a template, never written back to
  /// one.
  /// </summary>
  class Progression : Firewood.ICloneable, ITemplated<Progression, ProgressionTemplate>
  {
    /// <summary>
    /// A variable to store the last x position in the level, allowing us to check when we are near the end
    /// </summary>
    public float lastXPos;

    /// <summary>
    /// List of levels in this progression
    /// </summary>
    public List<Level> levels;

    /// <summary>
    /// Stores the cloud start position for this progression
    /// </summary>
    public Vector3 CloudStartPosition { get; set; }

    /// <summary>
    /// Stores the cloud start velocity for this progression
    /// </summary>
    public Vector3 CloudStartVelocity {get;set;}

    /// <summary>
    /// Constructor for a progression, makes a new list of levels
    /// </summary>
    public Progression()
    {
      levels = new List<Level>(); 
    }

    /// <summary>
    /// Initializes a progression
    /// </summary>
    /// <param name="cloud">The cloud</param>
    /// <param name="tinyWingsCamera">The game camera</param>
    /// <param name="gameState">The game state machine</param>
    public void Initialize(Cloud cloud, TinyWingsCamera tinyWingsCamera, LevelFlow gameState)
    {
      // Each level starts where the previous one ended, so list order decides world layout.
      Vector3 pos = Vector3.Zero;

      foreach (var level in levels)
      {
        level.Initialize(cloud, tinyWingsCamera, gameState, pos);
        pos = level.lastPos;
      }

      // Kept so callers can tell when the cloud nears the end of the whole progression; stays 0
      // when there are no levels.
      lastXPos = pos.X;
    }

    /// <summary>
    /// Serializing a progression to a template is not supported
    /// </summary>
    /// <param name="key">The key</param>
    /// <returns>A progression template</returns>
    public ProgressionTemplate ToTemplate(string key)
    {
      // Progressions are authored as templates only, so there is no reverse conversion.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Instantiate a progression from a template
    /// </summary>
    /// <param name="content">The content manager</param>
    /// <param name="template">The level progression template</param>
    /// <returns>A Progression</returns>
    public Progression FromTemplate(ContentManager content, ProgressionTemplate template)
    {

      Progression prog = new Progression();

      foreach (var level in template.Levels)
      {
        // Levels are created by name here but not initialized; positions need the camera, so they
        // are set later in Initialize.
        prog.levels.Add(Level.factory.Create(level.Name));
      }

      // A missing start position or velocity in the template falls back to the origin or zero
      // rather than failing.
      prog.CloudStartPosition = (template.CloudStartPosition != null) ? template.CloudStartPosition.ToVector3() : Vector3.Zero;
      prog.CloudStartVelocity = (template.CloudStartVelocity != null) ? template.CloudStartVelocity.ToVector3() : Vector3.Zero;


      prog.key = template.Key;

      //All of the path gen calls have to occur in the sMachine initialize because they're depenedent on the camera

      return prog;
    }
    public static PersistentPrototypeFactory<Progression, ProgressionTemplate> factory = new
    PersistentPrototypeFactory<Progression, ProgressionTemplate>();


    #region ITemplated

    string key;

    public string Key { get { return key; } }

    #endregion ITemplated

    #region Cloneable

    public object Clone()
    {
      // Shallow copy: the clone shares the same levels list and Level objects with the original.
      return this.MemberwiseClone();
    }

    #endregion Cloneable

  }
}
