using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Firewood
{
    public abstract class Quad
    {
        protected short[] _Indices;
        /// <summary>
        /// Default Constructor for a vertex based quad
        /// Sets up the vertices and indices
        /// </summary>
        public Quad()
        {
            _Indices = new short[6];
            // Two triangles over vertices 0-1-3 and 3-1-2 share the edge from 1 to 3.
            _Indices[0] = 0; _Indices[1] = 1; _Indices[2] = 3; _Indices[3] = 3; _Indices[4] = 1; _Indices[5] = 2;
        }

        public short[] Indices { get { return _Indices; } } 
    }

    public class TextureQuad : Quad, ICloneable
    {
        /// <summary>
        /// unit-sized (1x1 squared) verticies of a normal quad
        /// </summary>
        public static VertexPositionNormalTexture[] UNIT;

        public Vector3 Translation { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale;
        /// <summary>
        /// Keeps the region's aspect: a value of 2 on a 64x32 region gives 4 by 2. Throws if Region
        /// is null.
        /// </summary>
        public float FixedScale
        {
            set
            {
                var ratio = (float)(Region.Value.Width) / (float)(Region.Value.Height);
                Scale = new Vector2(value * ratio, value);
            }
        }
        /// <summary>
        /// Multiplies the region's pixel size by the value: 0.5 on 64x32 gives 32 by 16. Throws if
        /// Region is null.
        /// </summary>
        public float FixedScaleDelta
        {
            set
            {
                Scale = new Vector2(value * Region.Value.Width, value * Region.Value.Height);
            }
        }

        public float Opacity { get; set; }
        public bool IsScreenSpace { get; set; }
        
        private Rectangle? _Region; //given texture's region
        private Vector3 _Tint;//The "colored tint" of the whole texture
        private bool _IsVisible;
        private Texture2D _Texture;
        /// <summary>
        /// Starts as a copy of UNIT, so setting texture coordinates here never changes the shared
        /// array.
        /// </summary>
        public VertexPositionNormalTexture[] _Vertices;


        /// <summary>
        /// When Unit is first created (for the class) this method gets called, 
        /// giving it a defined default size for the quad
        /// </summary>
        static TextureQuad()
        {
            //create a array of default unit quad size, defined straight forwardly
            UNIT = new VertexPositionNormalTexture[4];
            // A unit square centred on the origin, running clockwise from the top left, with the
            // image upright.
            UNIT[0].Position = new Vector3(-0.5f, +0.5f, 0f);
            UNIT[1].Position = new Vector3(+0.5f, +0.5f, 0f);
            UNIT[2].Position = new Vector3(+0.5f, -0.5f, 0f);
            UNIT[3].Position = new Vector3(-0.5f, -0.5f, 0f);

            // Every normal points toward +Z, the side that faces the viewer.
            UNIT[0].Normal = Vector3.Backward;
            UNIT[1].Normal = Vector3.Backward;
            UNIT[2].Normal = Vector3.Backward;
            UNIT[3].Normal = Vector3.Backward;

            UNIT[0].TextureCoordinate = new Vector2(0f, 0f);
            UNIT[1].TextureCoordinate = new Vector2(1f, 0f);
            UNIT[2].TextureCoordinate = new Vector2(1f, 1f);
            UNIT[3].TextureCoordinate = new Vector2(0f, 1f);
        }
        /// <summary>
        /// Constructor for the TextureQuad class, sets up the vertices over the given region
        /// in a Texture's space (along with proper setup of the strucutre used)
        /// </summary>
        /// <param name="texture">Receiving Texture</param>
        /// <param name="region">Section of the texture to grab</param>
        public TextureQuad(Texture2D texture, Rectangle? region)
        {
            this.Translation = Vector3.Zero;
            this.Rotation = 0f;
            // With a region the scale is its pixel size, so a 64x32 region gives 64 by 32;
            // otherwise 1 by 1.
            Scale = region.HasValue ? new Vector2(region.Value.Width, region.Value.Height) : new Vector2(1, 1);
            // Each quad must own its own vertex array, because its texture coordinates are written
            // per instance.
            _Vertices = (VertexPositionNormalTexture[])TextureQuad.UNIT.Clone();

            SetToTextureAndRegion(texture, region);

            this._Tint = Vector3.One;
            this.Opacity = 1.0f;
            this._IsVisible = true;
            this.IsScreenSpace = false;
        }

        public static TextureQuad FromTextureRegion(TextureRegion region)
        {
            return new TextureQuad(TextureManager.LoadTexture2D(region.TexName), region.Region.ToNullableRect()); 
        }

        public void Render(GraphicsDevice device, BasicEffect effect)
        {
            // Only queues the quad; device and effect are ignored and the drawing happens later.
            TextureManager.QueueSprite(this);
        }

        /// <summary>
        /// Sets the Quad to the texture and region of the given texture region
        /// </summary>
        public void SetToTextureRegion(TextureRegion region)
        {
            SetToTextureAndRegion(TextureManager.LoadTexture2D(region.TexName), region.Region.ToNullableRect());
        }

        /// <summary>
        /// texture must not be null when a region is given.
        /// </summary>
        private void SetToTextureAndRegion(Texture2D texture, Rectangle? region)
        {
            _Texture = texture;
            _Region = region;

            //sets the texturecoordinates for this texture
            float left = 0f;
            float right = 1f;
            float top = 0f;
            float bottom = 1f;

            if (region.HasValue)
            {
                // Pixel edges become 0 to 1 coordinates: region x 32 to 64 on a 128-wide texture
                // gives 0.25 to 0.5. Out-of-range parts are clamped.
                left = MathHelper.Clamp(region.Value.Left / (float)texture.Width, 0.0f, 1.0f);
                right = MathHelper.Clamp(region.Value.Right / (float)texture.Width, 0.0f, 1.0f);
                top = MathHelper.Clamp(region.Value.Top / (float)texture.Height, 0.0f, 1.0f);
                bottom = MathHelper.Clamp(region.Value.Bottom / (float)texture.Height, 0.0f, 1.0f);
            }

            _Vertices[0].TextureCoordinate = new Vector2(left, top);
            _Vertices[1].TextureCoordinate = new Vector2(right, top);
            _Vertices[2].TextureCoordinate = new Vector2(right, bottom);
            _Vertices[3].TextureCoordinate = new Vector2(left, bottom);
        }

        /// <summary>
        /// A member copy with its own vertex array, so editing one quad's coordinates leaves its
        /// clone as it was.
        /// </summary>
        public object Clone()
        {
            TextureQuad clone = (TextureQuad)this.MemberwiseClone();
            clone._Vertices = (VertexPositionNormalTexture[])_Vertices.Clone();
            return clone;
        }

        public Texture2D Texture { get { return _Texture; } }
        public Rectangle? Region { get { return _Region; } set { _Region = value; } }
        public Vector3 Tint { get { return _Tint; } set { _Tint = value; } }
        public bool IsVisible { get { return _IsVisible; } set { _IsVisible = value; } }
    }



}
