using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Firewood
{
    /// <summary>
    /// Game object is a object that represent something that exists in the world, all visuals
    /// comes from GameObject rendering, GameObject has position, rotation, and size, and it
    /// also represent the location of its lower left, centered origin
    /// </summary>
    public class GameObject
    {
        // animation displayed on object
        protected Animation animation;

        // object's texture
        protected TextureQuad _Sprite;

        // position of the lower left, with the range of 0 to 1
        public Vector3 Position;
        /// <summary>
        /// Not applied by Update; whatever moves the object has to add it to Position.
        /// </summary>
        public Vector3 Velocity;

        // the size of the sprite and the object
        protected Vector2 _Size;

        // the rotation of the whole game object CCW in radians,
        protected float _Rotation;

        // static manager instance
        public static ObjectManager<GameObject> manager;

        /// <summary>
        /// One shared manager for every GameObject, created before first use.
        /// </summary>
        static GameObject()
        {
            manager = new ObjectManager<GameObject>();
        }

        /// <summary>
        /// GETTER: get the current game object's animation
        /// SETTER: set a animation for the current game object to play
        /// </summary>
        public Animation Animation
        {
            get
            {
                return this.animation;
            }
            set
            {
                this.animation = value;
            }
        }
        /// <summary>
        /// GETTER: return the entire spritesheet
        /// SETTER: set the entire spritesheet
        /// </summary>
        public TextureQuad Sprite
        {
            get
            {
                return _Sprite;
            }
            set
            {
                _Sprite = value;
            }
        }

        public string TexName
        {
            get;
            set;
        }
        /// <summary>
        /// Getter and Setter for the size of the object
        /// </summary>
        public virtual Vector2 Size
        {
            get { return _Size; }
            set { _Size = value; }
        }

        /// <summary>
        /// Getter and Setter for the current rotation of the object
        /// </summary>
        public virtual float Rotation
        {
            get { return _Rotation; }
            set { _Rotation = value; }
        }

        // set the current game object's texture and its size
        public void SetSpriteTexture(string texName)
        {
            // A null region maps the whole texture, and the scale becomes 1 by 1.
            _Sprite = new TextureQuad(TextureManager.LoadTexture2D(texName), null);
        }

        public void SetSpriteTexture(TextureRegion texData)
        {
            _Sprite = TextureQuad.FromTextureRegion(texData);
        }

        /// <summary>
        /// Update method for the object, it calls the object's
        /// animation update updating, so the objects with animations, the method should be 
        /// called before the rendering computation
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (Animation != null)
            {
                Animation.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws nothing by default; subclasses that have visuals override this.
        /// </summary>
        public virtual void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {

        }

    }
}
