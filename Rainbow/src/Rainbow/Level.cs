/*
 * Builds and runs a side-scrolling ground made of a chain of Hill sections that a cloud rides
 * along. FromTemplate makes a new Level from a template by choosing hills and copying the
 * pickup-spacing and background settings. Initialize must then run once, before Update or Render,
 * to join the hills end to end, add an entry ramp, scatter pickups and power-ups along the curves,
 * and place two background layers. Each Update finds the ground point under the cloud, decides
 * whether it is airborne, processes the pickups in view, and lets CheckCurve bounce the cloud or
 * hold it to the slope. Render draws the backdrop, both background layers, the hills and the
 * pickups, each culled against camera view bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Firewood;
using RainbowDataModel;

namespace Rainbow
{
    /// <summary>
    /// Clone copies the hill list and the mile marker so that a copy can be initialized without
    /// moving the source's hills.
    /// </summary>
    class Level : Firewood.ICloneable, ITemplated<Level, LevelTemplate>
    {
        public static PersistentPrototypeFactory<Level, LevelTemplate> factory = new PersistentPrototypeFactory<Level, LevelTemplate>();
        /// <summary>
        /// A one-curve ramp built in Initialize that leads into the first section; it is always
        /// rendered but is not in HillSections, so GetHillAt, pickup placement and Width ignore it.
        /// </summary>
        private Hill entryHill;
        public List<Hill> HillSections;
        public TextureQuad TexRegionNameGround { get; set; }
        /// <summary>
        /// Sum of the section widths, set in FromTemplate; Initialize uses it as the right limit of
        /// the background loops.
        /// </summary>
        public float Width { get; private set; }

        /// <summary>
        /// Last ground point found under the cloud; a failed lookup leaves the old value, so the
        /// air test and CheckCurve fall back to the last known ground.
        /// </summary>
        public PointTangent? currentPointAlongHill;
        public Rectangle viewBounds; // store a copy of the most recent view bounds

        // Background Graphics (just clouds for now)
        TextureQuad bgSprite;

        /// <summary>
        /// Both lists are filled left to right across curves and hills, and the culling loops in
        /// Update and Render rely on that order by breaking at the first item past the right edge.
        /// </summary>
        List<Rainbow.PickUp> pickUps;
        List<Rainbow.PickUp> powerUps;

        Cloud cloud;

        /// <summary>
        /// Bounds passed to RandManager.rand.Next to draw the length of a pickup run and of the gap
        /// after it.
        /// </summary>
        int minPickUpsBeforeGap;
        int maxPickUpsBeforeGap;
        int minPickUpGapSize;
        int maxPickUpGapSize;

        /// <summary>
        /// Run state for PlacePickups: the index counts slots in the current run, the count is that
        /// run's length, and the flag says whether slots get pickups; as fields they carry across
        /// curves and hills.
        /// </summary>
        int pickUpSpaceCount;
        int pickUpSpaceIndex;
        bool isPlacingPickups;

        string key;

        TinyWingsCamera camera;

        /// <summary>
        /// Supplies the tornado, stuck-to-ground and smash flags plus the pickup and smash
        /// callbacks used below.
        /// </summary>
        private StateMachines.LevelFlow gameState;

        /// <summary>
        /// World point where the last curve of the last hill ends, with X floored.
        /// </summary>
        public Vector3 lastPos;

        /// <summary>
        /// Set only when the template names a marker texture.
        /// </summary>
        public TextureQuad levelMileMarker;

        /// <summary>
        /// FromTemplate replaces this list with its own.
        /// </summary>
        public Level()
        {
            HillSections = new List<Hill>(4);
        }

        /// <summary>
        /// Expects a non-empty HillSections whose hills each have at least one curve, and the
        /// fields that FromTemplate sets.
        /// </summary>
        public void Initialize(Cloud cloud, TinyWingsCamera camera, StateMachines.LevelFlow gameState, Vector3 startPos)
        {
            this.cloud = cloud;
            this.camera = camera;
            this.gameState = gameState;

            // Set initial position and calc velocity.
            HillSections[0].Position = startPos - HillSections[0].curves[0].C0.Y * Vector3.Up;
            HillSections[0].Position.X -= 1.0f;
            // The first curve then starts at the hill's own origin, and the entry ramp copies that
            // point as its end.
            HillSections[0].curves[0].C0.X = 0;

            // The ramp starts 75 units left of and 120 units below the first hill's start and ends
            // at that start with the same tangent, so the two join without a kink.
            entryHill = new Hill();
            entryHill.Position = HillSections[0].Position;
            entryHill.curves = new Spline[1];
            entryHill.curves[0].C0 = new Vector2(HillSections[0].curves[0].C0.X - 75,
                                              HillSections[0].curves[0].C0.Y - 120);
            entryHill.curves[0].C1 = HillSections[0].curves[0].C0;
            entryHill.curves[0].T0 = Vector2.One;
            entryHill.curves[0].T1 = HillSections[0].curves[0].T0;

            entryHill.Initialize(TexRegionNameGround);

            // Each later hill is moved vertically so its start meets the previous end: previous Y
            // 100 ending at local 30, next starting at local 10, gives Y 120 and a start at 130.
            // Its X is floored and pulled back one unit, so neighbours overlap slightly.
            for (int a = 1; a < HillSections.Count; a++)
            {
                Hill previous = HillSections[a - 1];
                Hill next = HillSections[a];

                Vector2 previousEndPoint = previous.curves[previous.curves.Length - 1].Evaluate(1).P;
                Vector2 nextStartPoint = (next.curves[0].Evaluate(0)).P;

                next.Position = previous.Position + (Vector3.UnitY * (previousEndPoint.Y - nextStartPoint.Y));
                next.Position.X = (float)Math.Floor(previous.Position.X + previous.curves.Last().C1.X) - 1; // slide positions in place
            }

            // Store last position of this level
            lastPos = HillSections.Last().Position + HillSections.Last().curves.Last().C1.ToVector3();
            lastPos.X = (float)Math.Floor(lastPos.X);

            pickUps = new List<PickUp>();
            powerUps = new List<PickUp>();

            // The starting value is replaced for every hill below.
            float tInc = .25f;
            // Placement begins with a run of pickups of random length.
            pickUpSpaceCount = RandManager.rand.Next(minPickUpsBeforeGap, maxPickUpsBeforeGap);

            pickUpSpaceIndex = 0;
            isPlacingPickups = true;

            foreach (Hill hill in HillSections)
            {
                // Each hill gets the ground texture before its pickups are placed against it.
                hill.Initialize(TexRegionNameGround);

                // Pickups are sampled at fixed fractions of each curve's width: 4 per curve gives
                // a step of 0.25 and samples at 0, 0.25, 0.5 and 0.75. A count of zero places no
                // pickups on this hill, but its power-ups are still placed.
                if (hill.PickUpsPerCurve > 0)
                    tInc = 1.0f / hill.PickUpsPerCurve;
                else
                    tInc = 0;

                // Offset from the hill's X to the start of the current curve, reset for each hill.
                float widthOffset = 0;
                PlacePickups(ref pickUps, ref powerUps, tInc, hill, ref widthOffset, (float f) => { return CalculateTangent(f); });
            }

            // Load mountain background sprites (so far, just clouds)
            sprites = new List<TextureQuad>();

            // Far layer: tiles from twice the margin right of the first hill to the level width
            // minus the margin, spaced one background width apart. Each tile sits at ground height
            // at its X, or at the first hill's Y when the lookup gives null.
            if (!string.IsNullOrEmpty(texNameFarBg))
            {
                for (float x = HillSections[0].Position.X + GameParams.Active.BackgroundMargin * 2; x < HillSections[0].Position.X + Width - GameParams.Active.BackgroundMargin; x += GameParams.Active.BackgroundWidth)
                {
                    TextureQuad q = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(texNameFarBg));
                    q.Scale = new Vector2(GameParams.Active.BackgroundWidth, GameParams.Active.BackgroundHeight);
                    PointTangent? pt = GetPointAtX(x);
                    float y = HillSections[0].Position.Y;
                    if (pt != null)
                        y = pt.Value.P.Y;
                    q.Translation = new Vector3(x, y, GameParams.Active.BackgroundZ);
                    sprites.Add(q);
                }
            }

            //second layer backgrounds
            sprites2 = new List<TextureQuad>();

            // Near layer: same scheme with its own margin, width and Z, and each tile set 50 units
            // below the ground.
            if (!string.IsNullOrEmpty(texNameNearBg))
            {
                for (float x = HillSections[0].Position.X + GameParams.Active.BackgroundLayer2Margin * 2; x < HillSections[0].Position.X + Width - GameParams.Active.BackgroundLayer2Margin; x += GameParams.Active.BackgroundLayer2Width)
                {
                    TextureQuad q = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(texNameNearBg));
                    q.Scale = new Vector2(GameParams.Active.BackgroundLayer2Width, GameParams.Active.BackgroundLayer2Height);
                    PointTangent? pt = GetPointAtX(x);
                    float y = HillSections[0].Position.Y;
                    if (pt != null)
                        y = pt.Value.P.Y - 50.0f;
                    q.Translation = new Vector3(x, y, GameParams.Active.BackgroundLayer2Z);
                    sprites2.Add(q);
                }
            }
        }

        /// <summary>
        /// Walks one hill's curves left to right and places power-ups and regular pickups.
        /// isReversed starts true and flips after each curve, and hillID rises after every second
        /// curve. Power-up HillID 1 therefore matches curves 0 and 1, and HillID 2 matches curves 2
        /// and 3. Tornado matches only the first curve of the pair, Speed and Oil only the second,
        /// so each power-up entry is placed at most once.
        /// </summary>
        private void PlacePickups(ref List<Rainbow.PickUp> pickUps, ref List<Rainbow.PickUp> powerUps, float tInc, Hill hill, ref float widthOffset, Func<float,Vector3> calcTan)
        {
            int hillID = 0;
            bool isReversed = true;

            foreach (Spline curve in hill.curves)
            {
                // Horizontal span of the curve, used both to space the samples and to advance
                // widthOffset.
                float length = curve.C1.X - curve.C0.X;

                foreach (Hill.PowerUpInstance pu in hill.powerUps)
                {
                    if (pu.HillID - 1 == hillID)
                    {
                        bool keepGoing = true;
                        string key;
                        if (pu.Type == Hill.PowerUpType.Speed && !isReversed)
                        {
                            key = "SpeedBoostPowerUp";
                        }
                        else if (pu.Type == Hill.PowerUpType.Tornado && isReversed)
                        {
                            key = "TornadoPowerUp";
                        }
                        else if (pu.Type == Hill.PowerUpType.Oil && !isReversed)
                        {
                            key = "StickToGroundPowerUp";
                        }
                        else
                        {
                            // A type that does not match this curve of the pair creates nothing;
                            // key is assigned only to satisfy definite assignment.
                            keepGoing = false;
                            key = "StickToGroundPowerUp";
                        }

                        if (keepGoing)
                        {
                            Rainbow.PickUp temp_pu = PickUp.factory.Create(key);
                            // A power-up sits at the curve's start X and at the hill Y plus the
                            // curve's start Y, raised by its offsetFromGround, and keeps the Z
                            // from its factory prototype.
                            temp_pu.Position = new Vector3(hill.Position.X + widthOffset, hill.Position.Y + curve.C0.Y + temp_pu.offsetFromGround, temp_pu.Position.Z);
                            powerUps.Add(temp_pu);
                        }
                    }
                }

                if (tInc > 0)
                {
                    for (float i = 0; i < 1; i += tInc)
                    {
                        if (isPlacingPickups)
                        {
                            // Point at fraction i of the curve's width; a null ends sampling on
                            // this curve early.
                            PointTangent? temp = hill.GetPointAtX(hill.Position.X + widthOffset + (length * i));
                            if (temp == null)
                                break;

                            Vector3 p = temp.Value.P.ToVector3();
                            Rainbow.PickUp pu = Rainbow.PickUp.factory.Create("PickUp1");
                            // calcTan searches all sections and the first one with a point
                            // answers. The pickup is lifted along that normalized vector by
                            // offsetFromGround and faces along it.
                            Vector3 tan = calcTan(p.X);
                            tan.Normalize();
                            pu.Position = p + (tan * (float)pu.offsetFromGround);
                            pu.SetDir(tan);
                            pickUps.Add(pu);
                        }

                        // Slots are counted in both modes. When the count is reached, the mode
                        // flips and a new length is drawn. For example, a run of 5 places five
                        // pickups, a gap of 3 then skips three slots, and a new run starts. The
                        // run can end mid-curve or carry over into the next curve or hill.
                        pickUpSpaceIndex++;
                        if (pickUpSpaceIndex == pickUpSpaceCount)
                        {
                            if (isPlacingPickups)
                            {
                                isPlacingPickups = false;
                                pickUpSpaceIndex = 0;
                                pickUpSpaceCount = RandManager.rand.Next(minPickUpGapSize, maxPickUpGapSize);
                                continue;
                            }
                            else
                            {
                                isPlacingPickups = true;
                                pickUpSpaceIndex = 0;
                                pickUpSpaceCount = RandManager.rand.Next(minPickUpsBeforeGap, maxPickUpsBeforeGap);
                                continue;
                            }
                        }
                    }
                }

                // The next curve begins where this one ended.
                widthOffset += length;
                isReversed = !isReversed;
                if (isReversed)
                    hillID++;
            }
        }

        // Calculates the tangent (target velocity) for a given x (position) on the ground of the level
        public Vector3 CalculateTangent(float Xpos)
        {
            // Returns the negated GetRightNormal of the tangent from the first section that has a
            // point at this X, with Z set to 0. It returns Vector3.Zero when no section has one.
            foreach (Hill temp in HillSections)
            {
                PointTangent? p = temp.GetPointAtX(Xpos);
                if (p.HasValue)
                {
                    return new Vector3(-p.Value.T.GetRightNormal(), 0);
                }
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// The order of steps matters. The ground lookup and air state come first, then the hills.
        /// The scream volume is reset before the pickups accumulate into it. The smash flag is
        /// cleared after the pickups have read it, and CheckCurve runs last.
        /// </summary>
        public void Update(GameTime time, Rectangle viewbounds)
        {
            viewBounds = viewbounds;

            // GetHillAt falls back to the last hill, so the lookup never starts from null while
            // sections exist.
            PointTangent? p = GetHillAt(cloud.Position.X).GetPointAtX(cloud.Position.X);
            if (p.HasValue)
                currentPointAlongHill = p;

            // Check if the ship needs to fall in the air
            if (currentPointAlongHill.HasValue && Math.Abs(cloud.Position.Y - currentPointAlongHill.Value.P.Y) > GameParams.Active.GroundEpsilon)
            {
                cloud.IsInAir = true;
            }
            else if (!currentPointAlongHill.HasValue)
            {
                cloud.IsInAir = true;
            }
            else
            {
                cloud.IsInAir = false;
            }

            foreach (Hill hill in HillSections)
            {
                hill.Update(time);
            }

            // Scratch maximum filled by UpdatePickup in this update only. It is pushed to the
            // sound only when positive, so a frame with no nearby people leaves the last volume in
            // place.
            tempScreamVolume = 0f;

            UpdateNonPowerUps(time, viewBounds);

            // Power-ups are culled like regular pickups: skip those left of view and stop at the
            // first one past the right edge.
            foreach (Rainbow.PickUp pickup in powerUps)
            {
                if (pickup.Position.X + pickup.Sprite.Scale.X / 2 < viewBounds.Left)
                    continue;
                else if (pickup.Position.X - pickup.Sprite.Scale.X / 2 > viewBounds.Right)
                    break;

                pickup.Update(time);
                UpdatePickup(pickup);

                // spawn particle system for oil slick power-ups
                if (pickup.Key == "StickToGroundPowerUp")
                {
                    // Each time its timer finishes, an oil slick emits smoke 15 units right of and
                    // 10 units above itself, and the timer is restarted.
                    pickup.oilSlickSmokeTimer.Update(time);
                    if (pickup.oilSlickSmokeTimer.IsDone)
                    {
                        Vector3 position = new Vector3(pickup.Position.X + 15, pickup.Position.Y + 10, pickup.Position.Z);
                        ParticleSystem.CreateSystem("OilSlickSmoke", position);
                        pickup.oilSlickSmokeTimer.Reset();
                    }
                }
            }

            // Any smash flag raised during CheckCurve therefore survives into the next update's
            // pickup checks and is cleared only after them.
            gameState.isSmashingGround = false;

            //transition out current screamsong
            if (tempScreamVolume > 0)
                SoundManager.SetLoopingSoundInstanceVolume("Audio\\Screams", tempScreamVolume);

            CheckCurve();
        }

        /// <summary>
        /// Culls with the viewBounds argument, not the stored field. Picked-up items still get
        /// Update calls but no collision checks.
        /// </summary>
        public void UpdateNonPowerUps(GameTime time, Rectangle viewBounds)
        {
            foreach (Rainbow.PickUp pickup in pickUps)
            {
                if (pickup.Position.X + pickup.Sprite.Scale.X / 2 < viewBounds.Left)
                    continue;
                else if (pickup.Position.X - pickup.Sprite.Scale.X / 2 > viewBounds.Right)
                    break;

                pickup.Update(time);
                if (!pickup.isPickedUp)
                {
                    UpdatePickup(pickup);
                }
            }
        }

        /// <summary>
        /// An item already being collected keeps moving toward the cloud; the tornado flag passed
        /// to CollectPickUp is true only for regular pickups in tornado mode. In tornado mode a
        /// regular pickup is grabbed by horizontal distance alone; otherwise 3D distance within
        /// pickUpDistance hands it to gameState.OnPickUp.
        /// </summary>
        private void UpdatePickup(Rainbow.PickUp pu)
        {
            if (pu.isPickedUp) return;

            if (pu.isGettingCollected)
            {
                // Regular pickups are those whose key is not one of the three power-up keys.
                if (gameState.isTornadoTown &&
                    pu.Key != "StickToGroundPowerUp" &&
                    pu.Key != "SpeedBoostPowerUp" &&
                    pu.Key != "TornadoPowerUp")
                {
                    pu.CollectPickUp(cloud.Position, true, cloud.IsInAir);
                }
                else
                {
                    pu.CollectPickUp(cloud.Position, false, cloud.IsInAir);
                }
            }
            else if (gameState.isTornadoTown &&
                Math.Abs(cloud.Position.X - pu.Position.X) < pu.pickUpDistance &&
                pu.Key != "StickToGroundPowerUp" &&
                pu.Key != "SpeedBoostPowerUp" &&
                pu.Key != "TornadoPowerUp")
            {
                if (pu.Key != "StickToGroundPowerUp" &&
                    pu.Key != "SpeedBoostPowerUp" &&
                    pu.Key != "TornadoPowerUp")
                {
                    // A tornado grab adds the pickup's life to the cloud, advances both
                    // people-eaten challenges and adds one to the saved total.
                    pu.TriggerCollection(1000);

                    cloud.life += pu.life;

                    Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXTotalPeople, 1.0f);
                    Core.challengeManager.IncrimentChallenge(ChallengeTypes.EatXPeopleUsingTornado, 1.0f);
                    Core.userData.savegameData.totalPeopleEaten += 1;
                }
                else if (Vector3.Distance(cloud.Position, pu.Position) < pu.pickUpDistance)
                {
                    pu.TriggerCollection(100);

                    cloud.life += pu.life;
                }
            }
            else if (Vector3.Distance(cloud.Position, pu.Position) < pu.pickUpDistance)
            {
                gameState.OnPickUp(pu);
            }

            // A ground smash takes regular pickups within a fixed 50 units, whatever their
            // pickUpDistance, if they are not already being collected.
            if (!pu.isGettingCollected && gameState.isSmashingGround && Vector3.Distance(cloud.Position, pu.Position) < 50)
            {
                if (pu.Key != "StickToGroundPowerUp" &&
                    pu.Key != "SpeedBoostPowerUp" &&
                    pu.Key != "TornadoPowerUp")
                {
                    gameState.OnGroundSmashPickUp(pu);
                }
            }

            if (pu.Key != "StickToGroundPowerUp" &&
                    pu.Key != "SpeedBoostPowerUp" &&
                    pu.Key != "TornadoPowerUp")
            {
                gameState.UpdateNonPowerup(pu);
                // Loudness falls off linearly with distance, and the loudest person wins. With
                // screamFadeDistance 400 and a distance of 100, the volume is 0.5 × 0.75 = 0.375;
                // at 400 or farther it is 0 or less and has no effect.
                tempScreamVolume = Math.Max(tempScreamVolume, 0.5f * (1 - Vector3.Distance(cloud.Position, pu.Position) / gameState.screamFadeDistance));
            }
        }

        /// <summary>
        /// Runs only once a ground point is known. mag is the cloud's speed projected onto the
        /// ground tangent.
        /// </summary>
        private void CheckCurve()
        {
            if (!currentPointAlongHill.HasValue)
                return;
            if (IsInContactWithGround())
            {
                float mag = Vector2.Dot(currentPointAlongHill.Value.T, cloud.Velocity.ToVector2());

                // check for a ground smash
                if (!CheckGroundSmash(mag))
                {
                    // A steep, fast fall that is not a smash bounces. The added term sets vertical
                    // speed to −Bounciness times its old value, for example vy −20 with Bounciness
                    // 0.5 becomes +10. The return leaves the position unsnapped.
                    float angle = cloud.Velocity.GetAngleBetween(currentPointAlongHill.Value.T.ToVector3());
                    if (angle > MathHelper.PiOver4 && cloud.Velocity.Y < -5)
                    {
                        cloud.Velocity += (-1 - GameParams.Active.Bounciness) * cloud.Velocity.Y * Vector3.Up;
                        return;
                    }
                }

                // Restablish contact with ground
                float newY = currentPointAlongHill.Value.P.Y + 8;
                // Snaps the centre 8 units above the ground, which puts BottomOfCloud exactly on
                // it.
                cloud.Position = new Vector3(cloud.Position.X, newY, cloud.Position.Z);

                // Below the minimum ground speed, or while diving up, both gravity values return
                // to the normal setting.
                if (mag < GameParams.Active.GroundMinSpeed || InputManager.IsDivingUp())
                {
                    cloud.Gravity = GameParams.Active.Gravity;
                    cloud.GravityPressed = GameParams.Active.Gravity;
                }
                // Push the cloud along
                if (gameState.isStuckToGround)
                {
                    // The projected speed is raised to at least the minimum, which is a separate
                    // value while stuck to the ground, and then aimed along the tangent. Downhill
                    // motion, where v.Y is negative, is scaled by Friction.
                    mag = Math.Max(mag, GameParams.Active.PowerUpStickToGroundMinSpeed);
                }
                else
                {
                    mag = Math.Max(mag, GameParams.Active.GroundMinSpeed);
                }
                Vector2 v = currentPointAlongHill.Value.T * mag;
                if (v.Y < 0)
                    v *= GameParams.Active.Friction;

                cloud.Velocity = v.ToVector3();
            }
        }

        /// <summary>
        /// A smash is a landing that is fast overall but slow along the slope, so most of the speed
        /// points into the ground.
        /// </summary>
        private bool CheckGroundSmash(float mag)
        {
            if (mag < GameParams.Active.GroundMinSpeed && cloud.Velocity.Length() > GameParams.Active.SmashSpeed)
            {
                gameState.OnGroundSmash();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects currentPointAlongHill to have a value. The first case is a cloud whose velocity
        /// crosses the tangent with Z above 0.5 and whose bottom is at or under the ground. Falling
        /// straight down, (0,−1), onto flat ground with tangent (1,0) gives Z = 1, so it counts.
        /// The second case is a cloud that is stuck to the ground and at or above it.
        /// </summary>
        public bool IsInContactWithGround()
        {
            return (Vector3.Cross(cloud.Velocity, currentPointAlongHill.Value.T.ToVector3()).Z > .5f && BottomOfCloud() <= currentPointAlongHill.Value.P.Y)
                || (gameState.isStuckToGround && BottomOfCloud() >= currentPointAlongHill.Value.P.Y);
        }

        public float BottomOfCloud()
        {
            // The same 8-unit offset that CheckCurve adds when snapping.
            return cloud.Position.Y - 8.0f;
        }

        /// <summary>
        /// Draws back to front. Each background layer is culled with view bounds taken at its own
        /// Z, so parallax layers cull against the area they actually cover.
        /// </summary>
        public void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            bgSprite.Render(device, effect);
            Rectangle v = camera.getViewBounds(GameParams.Active.BackgroundZ);
            // Render Background
            foreach (var sprite in sprites)
            {
                if (sprite.Translation.X + sprite.Scale.X / 2 < v.Left)
                    continue;
                else if (sprite.Translation.X - sprite.Scale.X / 2 > v.Right)
                    break;

                TextureManager.QueueSprite(0, sprite);
            }

            v = camera.getViewBounds(GameParams.Active.BackgroundLayer2Z);
            foreach (var sprite in sprites2)
            {
                if (sprite.Translation.X + sprite.Scale.X / 2 < v.Left)
                    continue;
                else if (sprite.Translation.X - sprite.Scale.X / 2 > v.Right)
                    break;

                TextureManager.QueueSprite(1, sprite);
            }

            // Render the Hills
            v = camera.getViewBounds(0);
            // The entry ramp is drawn without culling.
            entryHill.Render(time, device, effect);

            foreach (Hill hill in HillSections)
            {
                // Hills are tested one by one with their width as margin on both sides, and none
                // stops the loop.
                if (hill.Position.X + hill.Width < v.Left)
                    continue;
                else if (hill.Position.X - hill.Width > v.Right)
                    continue;

                hill.Render(time, device, effect);
            }

            // Render non power up pickups
            foreach (Rainbow.PickUp pickup in pickUps)
            {
                if (pickup.Position.X + pickup.Sprite.Scale.X / 2 < v.Left)
                    continue;
                else if (pickup.Position.X - pickup.Sprite.Scale.X / 2 > v.Right)
                    break;

                // Once the cloud has no life left, pickups in mid-collection are hidden.
                if (cloud.life <= 0 && pickup.isGettingCollected)
                    continue;

                pickup.Render(time, device, effect);
            }

            // Render power up pickups
            foreach (Rainbow.PickUp pickup in powerUps)
            {
                if (pickup.Position.X + pickup.Sprite.Scale.X / 2 < v.Left)
                    continue;
                else if (pickup.Position.X - pickup.Sprite.Scale.X / 2 > v.Right)
                    break;

                pickup.Render(time, device, effect);
            }
        }

        /// <summary>
        /// Delegates to the hill chosen by GetHillAt; past the last hill, that hill's own lookup
        /// decides the answer.
        /// </summary>
        public PointTangent? GetPointAtX(float x)
        {
            Hill hill = GetHillAt(x);

            if (hill == null)
                return null;

            return hill.GetPointAtX(x);
        }

        public float? GetBottomAtX(float x)
        {
            Hill hill = GetHillAt(x);

            if (hill == null)
                return null;

            return hill.GetBottomAtX(x);
        }

        /// <summary>
        /// At the one-unit overlaps between neighbours, the earlier hill wins. Any X no hill
        /// contains, on either side, falls to the last hill. An empty list makes the final index
        /// −1, and the List indexer throws.
        /// </summary>
        public Hill GetHillAt(float x)
        {
            foreach (Hill hill in HillSections)
            {
                if (hill.Contains(x))
                    return hill;
            }

            return HillSections[HillSections.Count - 1];
        }

        /// <summary>
        /// Converting back to a template is not supported, so every call throws.
        /// </summary>
        public LevelTemplate ToTemplate(string key)
        {
            throw new NotSupportedException();
        }

        List<TextureQuad> sprites;
        List<TextureQuad> sprites2;

        #region template processing
        /// <summary>
        /// Texture names from the template; null or empty skips that background layer in
        /// Initialize.
        /// </summary>
        string texNameFarBg;
        string texNameNearBg;
        float tempScreamVolume;
        /// <summary>
        /// Builds and returns a new Level and leaves this instance unchanged. Hills named in the
        /// template come first, then randomly chosen hills by difficulty are appended.
        /// </summary>
        public Level FromTemplate(ContentManager content, LevelTemplate template)
        {
            Level newLevel = new Level();

            newLevel.Width = 0;
            newLevel.HillSections = new List<Hill>();
            newLevel.TexRegionNameGround = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.TexRegionNameGround));
            if (template.LevelMileMarker != null)
            {
                newLevel.levelMileMarker = TextureQuad.FromTextureRegion(TextureRegion.factory.Create(template.LevelMileMarker));
                newLevel.levelMileMarker.FixedScale = 75;
            }
            if (template.HillSections != null)
            {
                foreach (HillInstance inst in template.HillSections)
                {
                    Hill hill = Hill.factory.Create(inst.HillName);
                    newLevel.HillSections.Add(hill);
                }
            }

            int easy = 0;
            int medium = 0;
            int hard = 0;
            int rand;

            bool complete = false;
            // Completion is checked at the top of the loop, so the loop ends one pass after all
            // quotas are met, and that last pass adds nothing.
            while (!complete)
            {
                if (easy >= template.Easy && medium >= template.Medium && hard >= template.Hard)
                    complete = true;

                // The roll picks a difficulty: 0 easy, 1 medium, 2 hard. A roll for a full
                // difficulty goes to every unfilled one, so one pass can add several hills. With
                // Easy 1, Medium 1, Hard 0 and a roll of 0, easy fills, and its new count lets
                // medium take the same roll.
                rand = RandManager.rand.Next(3);
                
                if (easy < template.Easy)
                {
                    if (rand == 0 ||
                        (medium >= template.Medium && rand == 1) ||
                        (hard >= template.Hard && rand == 2))
                    {
                        // The counter rises even when no prototype of this difficulty exists, so
                        // the level can end up with fewer hills than the quotas.
                        easy++;
                        IEnumerable<string> hills = Hill.factory.Prototypes.Where(hill => hill.Difficulty == HillDifficulty.Easy).Select(hill => hill.Key);
                        if (hills.Count() > 0)
                        {
                            // The key is picked among the matching prototypes by
                            // RandManager.BalancedRand under the "hills" name.
                            Hill hill = Hill.factory.Create(hills.ElementAt<string>(RandManager.BalancedRand("hills", hills.Count())));
                            newLevel.HillSections.Add(hill);
                        }
                    }
                }
                if (medium < template.Medium)
                {
                    if (rand == 1 ||
                        (easy >= template.Easy && rand == 0) ||
                        (hard >= template.Hard && rand == 2))
                    {
                        medium++;
                        IEnumerable<string> hills = Hill.factory.Prototypes.Where(hill => hill.Difficulty == HillDifficulty.Medium).Select(hill => hill.Key);
                        if (hills.Count() > 0)
                        {
                            Hill hill = Hill.factory.Create(hills.ElementAt<string>(RandManager.BalancedRand("hills", hills.Count())));
                            newLevel.HillSections.Add(hill);
                        }
                    }
                }
                if (hard < template.Hard)
                {
                    if (rand == 2 ||
                        (easy >= template.Easy && rand == 0) ||
                        (medium >= template.Medium && rand == 1))
                    {
                        hard++;
                        IEnumerable<string> hills = Hill.factory.Prototypes.Where(hill => hill.Difficulty == HillDifficulty.Hard).Select(hill => hill.Key);
                        if (hills.Count() > 0)
                        {
                            Hill hill = Hill.factory.Create(hills.ElementAt<string>(RandManager.BalancedRand("hills", hills.Count())));
                            newLevel.HillSections.Add(hill);
                        }
                    }
                }
            }

            // Width covers every section, listed and random, but not the entry ramp built later.
            foreach (Hill hill in newLevel.HillSections)
                newLevel.Width += hill.Width;

            // Screen-space cloud backdrop, drawn first in Render.
            newLevel.bgSprite = TextureQuad.FromTextureRegion(TextureRegion.factory.Create("BackgroundClouds"));
            newLevel.bgSprite.Translation = new Vector3(0, 0, 1.0f);
            newLevel.bgSprite.Scale = new Vector2(2.05f, 2.05f);
            newLevel.bgSprite.IsScreenSpace = true;

            newLevel.texNameFarBg = template.TexRegionNameFarBG;
            newLevel.texNameNearBg = template.TexRegionNameNearBG;

            // Run and gap bounds for PlacePickups.
            newLevel.minPickUpsBeforeGap = template.minPickUpsBeforeGap;
            newLevel.maxPickUpsBeforeGap = template.maxPickUpsBeforeGap;
            newLevel.minPickUpGapSize = template.minPickUpGapSize;
            newLevel.maxPickUpGapSize = template.maxPickUpGapSize;

            newLevel.key = template.Key;

            return newLevel;
        }

        public string Key { get { return key; } }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone shares every other reference with the source, including cloud, camera
        /// and the pickup and sprite lists. Initialize replaces those lists and the entry ramp, so
        /// an initialized copy gets its own.
        /// </summary>
        public object Clone()
        {
            Level copy = (Level)this.MemberwiseClone();

            copy.HillSections = HillSections != null ? HillSections.Select(h => (Hill)h.Clone()).ToList() : null;
            copy.levelMileMarker = levelMileMarker != null ? (TextureQuad)levelMileMarker.Clone() : null;

            return copy;
        }

        #endregion
    }
}
