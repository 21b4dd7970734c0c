/*
 * Simulates and draws the player cloud. Each Update applies gravity, optional lift and a
 * self-adjusting horizontal speed cap, then moves the cloud. It then lays evenly spaced tail
 * segments behind the cloud and rebuilds a triangle-strip vertex array for the rainbow trail.
 * Render queues the strip that the preceding Update filled, and turns the sprite toward the
 * velocity. FromTemplate builds instances through the shared prototype factory, loading the face
 * quads, rainbow texture bounds and particle system names; Initialize then places the cloud and
 * restarts its tail. The trigger methods spawn named particle systems, two of them with sounds, at
 * or near the cloud or at a given point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Firewood;
using RainbowDataModel;
using Microsoft.Xna.Framework.Content;

namespace Rainbow
{
    public class Cloud : GameObject, ITemplated<Cloud, CloudTemplate>, Firewood.ICloneable
    {
        //Used for creating Muliple Clouds so we
        //dont have too many instances stored in memory
        public static PersistentPrototypeFactory<Cloud, CloudTemplate> factory = new PersistentPrototypeFactory<Cloud, CloudTemplate>();

        /// <summary>
        /// Template key copied in FromTemplate and exposed read-only through Key.
        /// </summary>
        private string key;

        #region Misc Particles
        private String particleSystemName;
        /// <summary>
        /// Remaining life. FromTemplate sets it from the template's startLife, Update maps it onto
        /// MinLife–MaxLife to pick the tail length, and Render draws the rainbow only while it is
        /// above zero.
        /// </summary>
        public float life;
        /// <summary>
        /// Set from GroundMinSpeed in Initialize; nothing in this class reads it.
        /// </summary>
        public float minSpeed;

        private string particleSysNameSmash; //used for colliding with ground

        /// <summary>
        /// Position before this frame's move, saved in Update before lift and integration change
        /// anything.
        /// </summary>
        public Vector3 prevPos;
        /// <summary>
        /// World position of the newest tail point; Update emits new points forward from here, and
        /// Initialize resets it to the start position.
        /// </summary>
        private Vector3 lastRainbowPos;
        private float prevRotation; //store for lerping

        #endregion
        #region Drawing
        /// <summary>
        /// Tail vertices, rebuilt every Update with two per segment plus a closing pair at the
        /// cloud. The array only grows, so entries past tailPointCount are stale.
        /// </summary>
        private VertexPositionNormalTexture[] psPoses;
        /// <summary>
        /// Number of live entries in psPoses, counting the closing pair.
        /// </summary>
        private int tailPointCount;
        private TextureQuad rainbowTex;
        //Rainbow stuff
        private float xMin, xMax, yMin, yMax; // coordinates of the rainbow's texture
        #endregion

        #region ParticleStrings for Triggers (Need to be serialized)
        private String particleCloudLayer; // used for cloud/rainbow after enter 1st level 
        private String particleCloudGround; // used for cloud step over rainbow on grass
        private String particleCloudGroundBlack; // used for cloud step over rainbow on dry grass
        private String particleSpeedBoost; // used for speed boost trigger
        private String particleSpeedBoostExplosion; // used for speed boost trigger
        private String particleOilExplosion; // used for oil trigger
        private String particleBlimpExplosion; // used for blimp trigger
        private String particleExplosionLayer2; // used for layer2 to create explosion trigger
        #endregion

        #region Public Members
        //Parameters for cloud life
        public float GravityMultiplier { get; set; }

        /// <summary>
        /// Tail points ordered oldest first; Update appends at the back and trims from the front.
        /// </summary>
        private Queue<TailSegment> tailSegs = new Queue<TailSegment>();

        /// <summary>
        /// Fraction of CloudMaxSpeed allowed as horizontal speed; Update keeps it within 0.5–1.
        /// </summary>
        public float MaxSpeedMultiplier = 0.5f;

        public TextureQuad EatOpen { get; set; }
        public TextureQuad EatClose { get; set; }
        public TextureQuad DiveFace { get; set; }
        public TextureQuad FloatFace { get; set; }
        public TextureQuad BlackEatOpen { get; set; }
        public TextureQuad BlackEatClose { get; set; }
        public TextureQuad TornadoEat { get; set; }
        public TextureQuad DeadFace { get; set; }
        public TextureQuad RedFace { get; set; }

        //For particles purposes
        //If the cloud is in air then when it falls out of the sky there will be particles with audio
        public bool IsInAir { get; set; }
        #endregion

        #region Physics
        /// <summary>
        /// Rolling window of the last 50 velocities that sets how tall new tail segments aim to be.
        /// </summary>
        private Queue<Vector3> prevVels = new Queue<Vector3>();
        public float Gravity { get; set; }
        /// <summary>
        /// Gravity used while the dive-down input is held; Initialize starts it equal to Gravity.
        /// </summary>
        public float GravityPressed { get; set; }
        #endregion
        #region GameObject Overrides
        /// <summary>
        /// Starts the tail over at pos with a new queue, so no segments carried over from a
        /// prototype or an earlier run are drawn; both gravity values begin equal to grav.
        /// </summary>
        public void Initialize(Vector3 pos, Vector3 vel, float grav)
        {
            tailSegs = new Queue<TailSegment>();
            Position = pos;
            lastRainbowPos = pos;
            Velocity = vel;
            Gravity = grav;
            GravityPressed = grav;
            minSpeed = GameParams.Active.GroundMinSpeed;
        }

        public override void Update(GameTime gameTime)
        {
            // Frame time in seconds.
            float dT = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000.0f;

            //update velocity
            float grav = Gravity;
            if (InputManager.IsDivingDown())
                grav = GravityPressed;
            Velocity += grav * Vector3.Down * dT * dT;

            //integrate
            prevPos = Position;

            //lift while gliding, reduced at high speed
            if (IsInAir && InputManager.IsDivingUp())
            {
                // liftScale is 1 at rest and falls to 1 - LiftReductionBasedOnSpeed at
                // CloudMaxSpeed. The Hermite curve rises from 0 to 1 over the speed fraction,
                // which is clamped to at most 1 first.
                float liftScale = 1.0f - GameParams.Active.LiftReductionBasedOnSpeed * MathHelper.Hermite(0.0f, 0.6f, 1.0f, 0.3f,
                    Math.Min(Velocity.Length(), GameParams.Active.CloudMaxSpeed) / GameParams.Active.CloudMaxSpeed);
                float lift = GameParams.Active.Lift * dT * liftScale;
                float stall = GameParams.Active.Stall * dT;
                // Stall removes a share of horizontal speed, and stall plus lift add velocity
                // against gravity, both in proportion to Velocity.X, so gliding does nothing when
                // horizontal speed is zero.
                Velocity += new Vector3(Velocity.X * -stall, Velocity.X * (stall + lift), 0);
            }

            //cap the speed, raise the cap while at it and lower it when slow
            float maxSpeed = GameParams.Active.CloudMaxSpeed * MaxSpeedMultiplier;
            // Only X is capped. At the cap the multiplier rises 0.02 per frame, so from 0.5 it
            // reaches 1 after 25 capped frames; below a quarter of the cap it falls 0.01 per frame
            // toward 0.5. Example: CloudMaxSpeed 800 and multiplier 0.5 give a cap of 400, and the
            // multiplier starts dropping once Velocity.X is under 100.
            if (Velocity.X > maxSpeed)
            {
                Velocity.X = maxSpeed;
                MaxSpeedMultiplier += 0.02f;
                if (MaxSpeedMultiplier > 1.0f)
                    MaxSpeedMultiplier = 1.0f;
            }
            else if (Velocity.X < maxSpeed * 0.25)
            {
                MaxSpeedMultiplier -= 0.01f;
                if (MaxSpeedMultiplier < 0.5f)
                    MaxSpeedMultiplier = 0.5f;
            }

            //update position
            Position += Velocity * dT;

            #region Managing Point Trail Math
            float xCap = GameParams.Active.TailGeomSpacing;
            // incr is the share of the move since the last tail point that one spacing covers.
            // Example: last point at X 0, cloud at X 25 and spacing 10 give 0.4, so the loop
            // places points at 0.4 and 0.8 of d (X 10 and 20) and then stops, because 30 is past
            // 25. If X has not advanced, incr is unusable but the loop condition fails, so it is
            // never applied.
            float incr = xCap / (Position.X - lastRainbowPos.X);
            Vector3 d = Position - lastRainbowPos;

            prevVels.Enqueue(Velocity);
            int prevVelCap = 50;
            if (prevVels.Count > prevVelCap)
                prevVels.Dequeue();
            float avgVel = 0;
            foreach (Vector3 v2 in prevVels)
                avgVel += v2.Length();
            // Sum of speeds over three times the window size: the mean speed divided by 3 once 50
            // samples exist, clamped to 0–1. Example: a full window at speed 1.5 gives 75/150 =
            // 0.5. Before the window fills, the divisor is still 150, so the value starts low.
            avgVel = avgVel / (3.0f * prevVelCap);
            avgVel = MathHelper.Clamp(avgVel, 0, 1);

            // Cap of 200 spacings, applied before TailLengthMultiplierX scales the length.
            float tailLengthLimit = xCap * 200.0f;
            float reqHeightAtEnd = avgVel * GameParams.Active.TailEndHeight;

            float prog = incr;

            while (lastRainbowPos.X + xCap < Position.X)
            {
                TailSegment t = new TailSegment();
                t.height = GameParams.Active.TailStartHeight;
                // heightVel is a third of the gap between TailStartHeight and the speed-based end
                // height. reqHeightAtEnd is fixed for the frame, so every segment made this frame
                // gets the same value.
                t.heightVel = (reqHeightAtEnd - t.height) / 3.0f;
                // prog grows by incr on each pass and is measured from where the trail stood at the
                // start of the frame (Position - d), so the points are evenly spaced.
                lastRainbowPos = Position - d + prog * d;
                t.pos = lastRainbowPos;
                tailSegs.Enqueue(t);
                prog += incr;
            }

            RangeFloat lifeRange = new RangeFloat(GameParams.Active.MinLife, GameParams.Active.MaxLife);
            RangeFloat lengthTail = new RangeFloat(GameParams.Active.MinTailLength, GameParams.Active.MaxTailLength);

            // Where life sits within MinLife–MaxLife picks the tail length between MinTailLength
            // and MaxTailLength.
            float tVal = lifeRange.GetTValue(life);
            float tailLength = Math.Min(lengthTail.Lerp(tVal), tailLengthLimit);

            tailLength *= GameParams.Active.TailLengthMultiplierX;

            TailSegment oldestSegment;

            if (tailSegs.Count > 0)
            {
                oldestSegment = tailSegs.Peek();
                // Drops the oldest segments that are farther behind than tailLength, and stops
                // when none is left.
                while (Position.X - oldestSegment.pos.X > tailLength)
                {
                    tailSegs.Dequeue();
                    if (tailSegs.Count == 0)
                        break;
                    oldestSegment = tailSegs.Peek();
                }
            }

            //Using pointcount helps with optimization little bit so the queue doesnt get any bigger
            tailPointCount = tailSegs.Count * 2 + 2;
            // Grown to 1.25 times the need, with at least 1000 entries, so the array is not
            // reallocated every frame as the tail lengthens; it is never shrunk.
            if (psPoses == null || psPoses.Length < tailPointCount)
            {
                psPoses = new VertexPositionNormalTexture[
                    Math.Max((int)(tailPointCount * 1.25f), 1000)];
            }

            int i;
            // Dequeuing and re-enqueuing each segment once replaces it with its updated value and
            // keeps oldest-first order; the count stays fixed throughout the loop.
            for (i = 0; i < tailSegs.Count; i++)
            {
                TailSegment temp = tailSegs.Dequeue();
                tailSegs.Enqueue(temp.Update(dT));
            }
            #endregion


            #region Old Rainbow Verticies

            int cnt = 0;
            float percentEnd;
            float xv;
            float xMid;
            foreach (TailSegment t in tailSegs)
            {
                // The horizontal texture coordinate runs from xMin to the texture's middle across
                // the older half of the tail, then stays at the middle. Example: with 10 segments,
                // segments 0–4 get 0, 0.1 … 0.4 of the span and segments 5–9 get 0.5.
                percentEnd = Math.Min((float)cnt / (float)(tailSegs.Count), 0.5f);
                xv = MathHelper.Lerp(xMin, xMax, percentEnd);
                // Even indices hold the lower edge (Y minus height, v = yMax) and odd indices the
                // upper edge (Y plus height, v = yMin), so the strip extends height on each side
                // of the point.
                psPoses[cnt * 2] = new VertexPositionNormalTexture(
                    new Vector3(t.pos.X, t.pos.Y - t.height, t.pos.Z), Vector3.Backward, new Vector2(xv, yMax));
                psPoses[cnt * 2 + 1] = new VertexPositionNormalTexture(
                    new Vector3(t.pos.X, t.pos.Y + t.height, t.pos.Z), Vector3.Backward, new Vector2(xv, yMin));
                cnt++;
            }

            //Manages end of rainbow when it reaches the cloud
            xMid = MathHelper.Lerp(xMin, xMax, 0.5f);
            // Both closing vertices sit on the cloud, so the strip narrows to a point there; this
            // pair is why tailPointCount adds 2.
            psPoses[cnt * 2] = new VertexPositionNormalTexture(
                    new Vector3(Position.X, Position.Y, Position.Z), Vector3.Backward, new Vector2(xMid, yMax));
            psPoses[cnt * 2 + 1] = new VertexPositionNormalTexture(
                    new Vector3(Position.X, Position.Y, Position.Z), Vector3.Backward, new Vector2(xMid, yMin));

            #endregion
        }
        #endregion

        #region Particle Triggers
        //Particle Systems Names
        public void SmashGround()
        {
            ParticleSystem.CreateSystem(particleSysNameSmash, Position);
            SoundManager.PlaySound("Audio\\GroundSmash");
        }

        public void SmashedThroughCloudLayer()
        {
            ParticleSystem.CreateSystem(particleCloudLayer, Position);
            SoundManager.PlaySound("Audio\\CloudTouch");
        }

        //Eating Grass Particle Systems
        public void GroundParticle()
        {
            // Spawns near the sprite's lower edge: half the sprite's Y scale down, less 5, and 5
            // to the left.
            Vector3 GrassPosOffset = Position;
            GrassPosOffset.Y -= ((Sprite.Scale.Y / 2.0f) - 5.0f);
            GrassPosOffset.X -= 5.0f;
            ParticleSystem.CreateSystem(particleCloudGround, GrassPosOffset);
        }

        public void GroundBlackParticle()
        {
            Vector3 GrassPosOffset = Position;
            GrassPosOffset.Y -= (Sprite.Scale.Y) / 2.0f;
            ParticleSystem.CreateSystem(particleCloudGroundBlack, GrassPosOffset);
        }

        //Used for Speed Boost Pick Up
        public void SpeedBoostParticle()
        {
            Vector3 ParticlePos = Position;
            // Half the sprite's X scale behind its centre.
            ParticlePos.X -= (Sprite.Scale.X) / 2.0f;
            ParticleSystem.CreateSystem(particleSpeedBoost, ParticlePos);
        }

        /// <summary>
        /// Each explosion trigger spawns the shared layer-2 system first and then its own, both at
        /// pos rather than at the cloud.
        /// </summary>
        public void SpeedBoostExplosionParticle(Vector3 pos)
        {
            ParticleSystem.CreateSystem(particleExplosionLayer2, pos);
            ParticleSystem.CreateSystem(particleSpeedBoostExplosion, pos);
        }

        public void OilExplosionParticle(Vector3 pos)
        {
            ParticleSystem.CreateSystem(particleExplosionLayer2, pos);
            ParticleSystem.CreateSystem(particleOilExplosion, pos);
        }

        public void BlimpExplosionParticle(Vector3 pos)
        {
            ParticleSystem.CreateSystem(particleExplosionLayer2, pos);
            ParticleSystem.CreateSystem(particleBlimpExplosion, pos);
        }


        #endregion

        #region Render
        public override void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            device.DepthStencilState = TextureManager.depthEnabledState;
            // Needs at least one segment. tailPointCount - 2 is the triangle count, since a strip
            // of n vertices forms n - 2 triangles; the vertices come from the last Update.
            if (tailSegs.Count > 0 && tailPointCount > 2)
            {
                if (life > 0)
                    TextureManager.QueueTriStrip(3, Matrix.Identity, rainbowTex.Texture,
                        psPoses, tailPointCount - 2);
            }

            //Rainbow save
            prevRotation = Rotation;

            //cloud spins
            Sprite.Translation = Position;
            Vector3 direction = Velocity;
            direction.Normalize();
            // Averages the angle GetAngleBetween returns for Right and the velocity direction with
            // the previous rotation, closing half the gap each frame. Example: turning from 0
            // toward 0.8 gives 0.4, then 0.6, then 0.7.
            Rotation = (Vector3Extensions.GetAngleBetween(Vector3.Right, direction) + prevRotation) / 2f;
            Sprite.Rotation = Rotation;
            Sprite.Render(device, effect);
        }
        #endregion
        #region ICloneable Members
        public object Clone()
        {
            // MemberwiseClone shares reference fields, so each face quad is cloned to let the copy
            // change its quads without touching the source. The tail and velocity queues, vertex
            // array and rainbow quad stay shared.
            Cloud other = (Cloud)this.MemberwiseClone();
            other.Sprite = Sprite == null ? null : (TextureQuad)Sprite.Clone();
            other.EatClose = EatClose == null ? null : (TextureQuad)EatClose.Clone();
            other.EatOpen = EatOpen == null ? null : (TextureQuad)EatOpen.Clone();
            other.FloatFace = FloatFace == null ? null : (TextureQuad)FloatFace.Clone();
            other.DiveFace = DiveFace == null ? null : (TextureQuad)DiveFace.Clone();
            other.BlackEatClose = BlackEatClose == null ? null : (TextureQuad)BlackEatClose.Clone();
            other.BlackEatOpen = BlackEatOpen == null ? null : (TextureQuad)BlackEatOpen.Clone();
            other.TornadoEat = TornadoEat == null ? null : (TextureQuad)TornadoEat.Clone();
            other.DeadFace = DeadFace == null ? null : (TextureQuad)DeadFace.Clone();
            other.RedFace = RedFace == null ? null : (TextureQuad)RedFace.Clone();
            return other;
        }
        #endregion
        #region ITemplated Members

        //for factory
        public Cloud FromTemplate(ContentManager content, CloudTemplate template)
        {
            // Builds a new cloud rather than changing this one. Sprite gets its own quad from the
            // float-face region, separate from FloatFace.
            Cloud cloud = new Cloud();
            cloud.Sprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionFloatFace));
            cloud.FloatFace = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionFloatFace));
            cloud.DiveFace = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionDiveFace));
            cloud.EatOpen = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionEatOpen));
            cloud.EatClose = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionEatClose));
            cloud.BlackEatOpen = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionBlackEatOpen));
            cloud.BlackEatClose = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionBlackEatClose));
            cloud.TornadoEat = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionTornadoEat));
            cloud.DeadFace = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionDead));
            cloud.RedFace = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionRed));

            float cloudScale = GameParams.Active.CloudSize;

            // Dive and red faces shrink by CloudDiveShrink, the black faces by CloudOilShrink, and
            // the tornado face grows by CloudTornadoGrow; the rest use CloudSize.
            cloud.Sprite.FixedScale = cloudScale;
            cloud.FloatFace.FixedScale = cloudScale;
            cloud.DiveFace.FixedScale = cloudScale - GameParams.Active.CloudDiveShrink;
            cloud.EatOpen.FixedScale = cloudScale;
            cloud.EatClose.FixedScale = cloudScale;
            cloud.BlackEatOpen.FixedScale = cloudScale - GameParams.Active.CloudOilShrink;
            cloud.BlackEatClose.FixedScale = cloudScale - GameParams.Active.CloudOilShrink;
            cloud.TornadoEat.FixedScale = cloudScale + GameParams.Active.CloudTornadoGrow;
            cloud.DeadFace.FixedScale = cloudScale;
            cloud.RedFace.FixedScale = cloudScale - GameParams.Active.CloudDiveShrink;

            cloud.GravityMultiplier = template.GravityMultiplier;

            cloud.particleSystemName = template.ParticleSystemName;

            cloud.rainbowTex = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("RainbowStripeFuzz"));
            // Vertices 0 and 2 give the region's corner texture coordinates, the u and v bounds
            // that Update spreads along the tail.
            cloud.xMin = cloud.rainbowTex._Vertices[0].TextureCoordinate.X;
            cloud.yMin = cloud.rainbowTex._Vertices[0].TextureCoordinate.Y;
            cloud.xMax = cloud.rainbowTex._Vertices[2].TextureCoordinate.X;
            cloud.yMax = cloud.rainbowTex._Vertices[2].TextureCoordinate.Y;

            cloud.particleSysNameSmash = template.ParticleSystemNameSmash;

            cloud.particleCloudLayer = template.ParticleCloudLayerSmash;
            cloud.particleCloudGround = template.ParticleCloudGround;
            cloud.particleCloudGroundBlack = template.ParticleCloudGroundBlack;
            cloud.particleSpeedBoost = template.ParticleSpeedBoost;
            cloud.particleOilExplosion = template.ParticleOilExplosion;
            cloud.particleSpeedBoostExplosion = template.ParticleSpeedBoostExplosion;
            cloud.particleBlimpExplosion = template.ParticleBlimpExplosion;
            cloud.particleExplosionLayer2 = template.ParticleExplosionLayer2;
            // Initialize is not called here, so position, velocity and gravity are set later.
            cloud.life = template.startLife;
            cloud.key = template.Key;

            return cloud;
        }

        public CloudTemplate ToTemplate(string key)
        {
            // Conversion back to a template is not supported; every call throws.
            throw new NotSupportedException();
        }

        public string Key { get { return key; } }

        #endregion
    }
}
