/*
 * Represents one stretch of ground built from splines with endpoint tangents. FromTemplate
 * generates a random run of hills, each made of two curves, peak to valley and valley to next
 * peak, and reads power-up placements from the template. Initialize must then be called with the
 * ground texture; it turns the curves into a triangle-strip vertex array filled down to a ground
 * line, which Render draws translated by Position. The query methods take a world X, check it
 * against the hill's extent, find the curve whose X span holds it and answer in world coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Firewood;
using Microsoft.Xna.Framework.Content;
using RainbowDataModel;
using Microsoft.Xna.Framework;

namespace Rainbow
{
    public class Hill : GameObject, ITemplated<Hill, HillTemplate>, Firewood.ICloneable
    {
        #region Hill Items Pick Ups

        //Hill Pick Ups
        public enum PowerUpType
        {
            Speed,
            Tornado,
            Oil
        }

        public struct PowerUpInstance
        {
            public int HillID;
            public PowerUpType Type;
        }

        /// <summary>
        /// Filled by FromTemplate from the template's placements; Clone gives each copy its own
        /// list.
        /// </summary>
        public List<PowerUpInstance> powerUps;
        
        #endregion

        public static PersistentPrototypeFactory<Hill, HillTemplate> factory = new PersistentPrototypeFactory<Hill, HillTemplate>();

        /// <summary>
        /// Ground-line Y at each curve endpoint in local coordinates (endpoint Y minus
        /// GroundHeight), with one more entry than there are curves.
        /// </summary>
        public float[] bottoms;
        /// <summary>
        /// Consecutive curves in local X order; FromTemplate makes each one end where the next
        /// begins.
        /// </summary>
        public Spline[] curves { get; set; }

        VertexPositionNormalTexture[] pointList;
        TextureQuad groundTex;
        float xMin, xMax, yMin, yMax;//Verticy coordinates of the texture

        public HillDifficulty Difficulty { get; set; }

        /// <summary>
        /// Local X extent, the end X of the last curve.
        /// </summary>
        public float Width { get; private set; }

        public int PickUpsPerCurve;

        public bool Contains(float x)
        {
            // Both ends are inclusive.
            if (x < Position.X) return false;
            if (x > Position.X + Width) return false;
            return true;
        }

        /// <summary>
        /// Requires curves to be set, as FromTemplate does, and must run before Render or
        /// GetBottomAtX, which read pointList and bottoms.
        /// </summary>
        public void Initialize(TextureQuad groundTex)
        {
            this.groundTex = groundTex;
            xMin = groundTex._Vertices[0].TextureCoordinate.X;
            yMin = groundTex._Vertices[0].TextureCoordinate.Y;
            xMax = groundTex._Vertices[2].TextureCoordinate.X;
            yMax = groundTex._Vertices[2].TextureCoordinate.Y;

            int nSamples = GameParams.Active.NumHillSamples;
            // Each curve gets nSamples samples plus its end point, with two vertices each.
            // Example: 4 curves with 8 samples give 4 × 2 × 9 = 72 vertices.
            pointList = new VertexPositionNormalTexture[curves.Length * 2 * (nSamples + 1)];
            bottoms = new float[curves.Length + 1];

            float groundHeight = GameParams.Active.GroundHeight;

            for (int iCurve = 0; iCurve < curves.Length; iCurve++)
            {
                bottoms[iCurve] = curves[iCurve].C0.Y - groundHeight;
                // Written again as the next curve's start; for curves from FromTemplate both
                // writes match because the curves join.
                bottoms[iCurve + 1] = curves[iCurve].C1.Y - groundHeight;
                for (int iSample = 0; iSample < nSamples; iSample++)
                {
                    // The sample parameter doubles as the texture fraction, so the u range spans
                    // each curve once. The lower vertex lies on the straight line between the two
                    // endpoint bottoms.
                    float percent = (float)iSample / nSamples;
                    float x = MathHelper.Lerp(xMin, xMax, percent);
                    PointTangent pt = curves[iCurve].Evaluate(percent);

                    // Curve i's pairs start at index i × (nSamples + 1) × 2; even entries are the
                    // ground edge (v = yMax) and odd entries lie on the curve (v = yMin).
                    pointList[(iCurve * (nSamples + 1) * 2) + (iSample * 2)] = new VertexPositionNormalTexture(
                        new Vector3(pt.P.X, MathHelper.Lerp(bottoms[iCurve], bottoms[iCurve + 1], percent), 0), Vector3.Backward, new Vector2(x, yMax));
                    pointList[(iCurve * (nSamples + 1) * 2) + (iSample * 2) + 1] = new VertexPositionNormalTexture(
                        new Vector3(pt.P, 0), Vector3.Backward, new Vector2(x, yMin));
                }
                // The end point is placed separately at t = 1 so each curve ends exactly at C1. On
                // joined curves this pair matches the next curve's first pair, so the triangles
                // between curves have no area.
                PointTangent endPt = curves[iCurve].Evaluate(1.0f);
                pointList[(iCurve * (nSamples + 1) * 2) + (nSamples * 2)] = new VertexPositionNormalTexture(
                    new Vector3(endPt.P.X, bottoms[iCurve + 1], 0), Vector3.Backward, new Vector2(xMax, yMax));
                pointList[(iCurve * (nSamples + 1) * 2) + (nSamples * 2) + 1] = new VertexPositionNormalTexture(
                    new Vector3(endPt.P, 0), Vector3.Backward, new Vector2(xMax, yMin));
            }
        }

        public PointTangent? GetPointAtX(float x)
        {
            if (Contains(x))
            {
                // Returns the first match. Spans are half-open, so a shared endpoint belongs to
                // the later curve, and an X exactly at the far end yields null.
                for (int i = 0; i < curves.Length; ++i)
                {
                    PointTangent? ret = GetPointAtX(x, ref curves[i]);
                    if (ret != null)
                        return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the world Y of C1 for the curve holding x: for even-indexed curves that is the
        /// valley, for odd ones the next peak.
        /// </summary>
        public float GetTopOfNextHillYPos(float x)
        {
            //Default up is going to be down on the screen so 10000f (== very bottom of the screen)
            if (Contains(x))
            {
                //For Each Curve in spline
                for (int i = 0; i < curves.Length; ++i)
                {
                    //value returned up will be the C1.Y after we set it.
                    float up = GetTopOfNextHillYPosAtX(x, ref curves[i]);
                    // A real end Y at or above 10000 is treated the same as no match.
                    if (up < 10000.0f)
                    {
                        return up;
                    }
                }
            }
            return 10000.0f;
        }



        public PointTangent? GetPointAtX(float x, ref Spline s)
        {
            float x0 = Position.X + s.C0.X;
            float x1 = Position.X + s.C1.X;
            if (x >= x0 && x < x1)
            {
                // t is x's fraction of the curve's X span, used as the spline parameter; the
                // evaluated point is local, so Position is added. Example: a span of 100 to 300
                // and x = 150 give t = 0.25.
                float t = (x - x0) / (x1 - x0);
                PointTangent pt = s.Evaluate(t);
                pt.P = pt.P + new Vector2(Position.X, Position.Y);

                return pt;
            }
            return null;

        }

        public float GetTopOfNextHillYPosAtX(float x, ref Spline s)
        {
            float hillState = 10000.0f;
            float x0 = Position.X + s.C0.X;
            float x1 = Position.X + s.C1.X;
            if (x >= x0 && x < x1)
            {
                hillState = Position.Y + s.C1.Y;
            }
            return hillState;
        }


        public float? GetBottomAtX(float x)
        {
            if (Contains(x))
            {
                // Returns the ground line at the start of the matching curve, not interpolated
                // along it.
                for (int i = 0; i < curves.Length; ++i)
                {
                    PointTangent? ret = GetPointAtX(x, ref curves[i]);
                    if (ret != null)
                        return Position.Y + bottoms[i];
                }
            }
            return null;
        }

        public float GetHeightAlongHillSectionSlope(float x)
        {
            return Position.Y;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Render(GameTime time, GraphicsDevice device, BasicEffect effect)
        {
            device.DepthStencilState = TextureManager.depthEnabledState;
            // Vertices are local, so the translation places them; pointList.Length - 2 triangles
            // cover every curve in one strip.
            TextureManager.QueueTriStrip(2, Matrix.CreateTranslation(Position), groundTex.Texture, pointList, pointList.Length - 2);
        }

        #region ICloneable Members
        public object Clone()
        {
            // After MemberwiseClone, the curves, bottoms and pointList arrays stay shared with the
            // source; only the texture quad and power-up list are copied.
            Hill other = (Hill)this.MemberwiseClone();
            other.groundTex = groundTex == null ? null : (TextureQuad)groundTex.Clone();
            other.powerUps = powerUps == null ? null : new List<PowerUpInstance>(powerUps);
            return other;
        }
        #endregion
        #region ITemplated Members

        public Hill FromTemplate(ContentManager content, HillTemplate template)
        {
            Hill hill = new Hill();
            hill.Difficulty = template.Difficulty;

            hill.powerUps = new List<PowerUpInstance>();

            if (template.PowerUps != null)
                foreach (var placement in template.PowerUps)
                {
                    var instance = new PowerUpInstance()
                    {
                        HillID = placement.HillID,
                    };

                    // Flags are checked in the order Speed, Tornado, Oil; with none set, Type
                    // keeps its default, Speed.
                    if (placement.SpeedPower)
                        instance.Type = PowerUpType.Speed;
                    else if (placement.TornadoPower)
                        instance.Type = PowerUpType.Tornado;
                    else if (placement.OilPower)
                        instance.Type = PowerUpType.Oil;

                    hill.powerUps.Add(instance);
                }

            int nCurves = template.NumHills;
            // Two curves per hill. NumHills must be at least 1, because Width is read with Last(),
            // which throws on an empty array.
            hill.curves = new Spline[nCurves * 2];

            Vector2 pos = new Vector2(0, 0);

            RangeFloat hillDiff = new RangeFloat(template.DistanceBetweenHillsMin, template.DistanceBetweenHillsMax);
            RangeFloat hillHeightRange = new RangeFloat(template.HillHeightMin, template.HillHeightMax);
            RangeFloat valleyRange = new RangeFloat(template.HillValleyMin, template.HillValleyMax);
            RangeFloat tanRange = new RangeFloat(template.HillTangentMin, template.HillTangentMax);

            // Height of the first peak; the loop draws each later peak.
            float prevHeight = hillHeightRange.Lerp(RandManager.rand.NextDouble());
            tanRange.Lerp(RandManager.rand.NextDouble());
            float tan = tanRange.Lerp(RandManager.rand.NextDouble());
            float valley = hillDiff.Lerp(RandManager.rand.NextDouble());

            //sets second hill for first curve
            //Randomizes how close next hill will be
            float secondHill = hillDiff.Lerp(RandManager.rand.NextDouble());

            for (int i = 0; i < nCurves; i++)
            {
                // secondHill carries the next hill's width from one iteration to the next.
                float valley01 = secondHill;
                secondHill = hillDiff.Lerp(RandManager.rand.NextDouble());
                Vector2 P0 = new Vector2(0, prevHeight); // start hill
                // The valley sits at half the hill width. Heights add HillHeightTrend once per
                // hill (i times for this valley, i + 1 for the next peak), so the terrain drifts
                // steadily.
                Vector2 P1 = new Vector2(valley01 / 2, valleyRange.Lerp(RandManager.rand.NextDouble()) + i * template.HillHeightTrend); //valley height
                float newHeight = hillHeightRange.Lerp(RandManager.rand.NextDouble()) + (i + 1) * template.HillHeightTrend;//2nd hill
                Vector2 P2 = new Vector2(valley01, newHeight);
                prevHeight = newHeight;
                Vector2 dT = Vector2.UnitX;
                // Every endpoint tangent is horizontal, with a length of tan percent of the hill
                // width. Example: tan 50 and width 400 give length 200.
                float dT_Scale = (tan / 100.0f) * valley01;
                tan = tanRange.Lerp(RandManager.rand.NextDouble());//randomizes (for following)
                // Offsetting by pos and then advancing pos.X by the width makes each hill start
                // where the last ended, since the next P0 reuses this P2's height.
                hill.curves[i * 2] = new Spline(P0 + pos, P1 + pos, dT * dT_Scale, dT * dT_Scale);
                hill.curves[i * 2 + 1] = new Spline(P1 + pos, P2 + pos, dT * dT_Scale, dT * dT_Scale);
                pos.X += valley01;
            }

            // Width is the sum of all hill widths, since the first curve starts at X 0.
            hill.Width = hill.curves.Last().C1.X;
            hill.PickUpsPerCurve = template.PickUpsPerCurve;

            hill.key = template.Key;
            return hill;
        }

        private string key;
        public string Key { get { return key; } }

        public HillTemplate ToTemplate(string key)
        {
            // Conversion back to a template is not supported; every call throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
