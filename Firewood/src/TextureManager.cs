/*
 * Batches textured quads and triangle strips queued during a frame and draws them in End. Begin
 * empties the queues without dropping their keys or slots, so it must run each frame before
 * queueing. End draws three groups in a fixed order: screen-space sprites with identity view and
 * projection, then the numbered ordered slots from lowest to highest, then world-space sprites one
 * texture at a time. SetSpriteData fills shared vertex and index buffers, so each batch is built
 * just before it is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Firewood
{
	public static class TextureManager
	{
		/// <summary>
		/// Scratch buffers shared by every batch; SetSpriteData grows them and each draw reads only
		/// their first vtxCount and idxCount entries.
		/// </summary>
		private static Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture[] verts = new VertexPositionNormalTexture[100];
		/// <summary>
		/// Indices are 16-bit, so vertex numbers stay in range for batches of up to 8192 quads
		/// (last vertex 32767).
		/// </summary>
		private static short[] idxs = new short[100];
	
		/// <summary>
		/// Created by Initialize, which must run before End or LoadTexture2D use this state and the
		/// content manager.
		/// </summary>
		public static DepthStencilState depthEnabledState;
		
		/// <summary>
		/// World-space sprites grouped by texture reference, one draw batch per texture.
		/// </summary>
		private static Dictionary<Texture2D, List<TextureQuad>> sprites = new Dictionary<Texture2D, List<TextureQuad>> ();

		private static Dictionary<Texture2D, List<TextureQuad>> screenSprites = new Dictionary<Texture2D, List<TextureQuad>> ();

		/// <summary>
		/// Indexed by draw order, with null for unused orders. End decides from a slot's first
		/// entry how to draw the whole slot, and draws all of a slot's quads with the first quad's
		/// texture.
		/// </summary>
		private static List<List<object>> orderedDraws = new List<List<object>>();

		public class TriStripDrawInfo
		{
			public Matrix world;
			public Texture2D tex;
			public VertexPositionNormalTexture[] points;
			public int count;
		}

		/// <summary>
		/// Set by SetSpriteData and read by the draw call that follows it.
		/// </summary>
		private static int vtxCount;
		private static int idxCount;
		
		static ContentManager ContentManager;

		public static void Initialize (ContentManager content)
		{
			ContentManager = content;
			
			depthEnabledState = new DepthStencilState {
				DepthBufferEnable = true,
				DepthBufferFunction = CompareFunction.LessEqual,
				DepthBufferWriteEnable = true,
			};
		}		
		
		/// <summary>
		/// Stamps the asset name onto the loaded texture's Name.
		/// </summary>
		public static Texture2D LoadTexture2D(string name)
		{
			Texture2D tex = ContentManager.Load<Texture2D>(name);
			tex.Name = name;
			return tex;
		}
		
		/// <summary>
		/// End does not clear the queues, so skipping Begin would draw the previous frame's items
		/// again.
		/// </summary>
		public static void Begin()
		{
			foreach (var key in sprites.Keys) {
				sprites [key].Clear ();
			}
			
			foreach (var key in screenSprites.Keys) {
				screenSprites [key].Clear ();
			}

			foreach (var list in orderedDraws) {
				if (list != null)
					list.Clear ();
			}
		}
		
		public static void End (GameTime time, GraphicsDevice device, BasicEffect effect)
		{
			// Depth testing uses LessEqual, so a quad at the same depth as an earlier one still
			// draws.
			device.DepthStencilState = depthEnabledState;

			foreach (Texture2D tex in screenSprites.Keys) {
				if (screenSprites [tex].Count == 0) {
					continue;
				}
				SetSpriteData (screenSprites [tex]);

				// bind identity matrices
				Matrix oldProjection = effect.Projection;
				// With identity world, view and projection, screen sprite positions are used
				// directly as clip-space coordinates from -1 to 1; View and Projection are
				// restored after each texture.
				Matrix oldView = effect.View;
				effect.World = Matrix.Identity;
				effect.Projection = Matrix.Identity;
				effect.View = Matrix.Identity;

				effect.Texture = tex;

				foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
					pass.Apply ();
					
					// Two triangles per quad: 5 quads give 30 indices and 10 triangles.
					device.DrawUserIndexedPrimitives<VertexPositionNormalTexture>
						(PrimitiveType.TriangleList,
						 verts, 0, vtxCount,
						 idxs, 0, idxCount / 3);
				}

				effect.Projection = oldProjection;
				effect.View = oldView;
			}

			foreach (var list in orderedDraws) {
				if (list == null || list.Count == 0)
					continue;
				if (list[0] is TextureQuad)
				{
					var sList = list.Select (sprite => {
						return (TextureQuad)sprite;
					}).ToList ();

					SetSpriteData (sList);

					// bind identity matrices
					effect.World = Matrix.Identity;

					effect.Texture = sList [0].Texture;

					foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
						pass.Apply ();
						
						device.DrawUserIndexedPrimitives<VertexPositionNormalTexture>
							(PrimitiveType.TriangleList,
							 verts, 0, vtxCount,
							 idxs, 0, idxCount / 3);
					}
				}
				if (list[0] is TriStripDrawInfo)
				{
					foreach (TriStripDrawInfo i in list)
					{
						// Each strip keeps its own world matrix, which stays set until the
						// world-sprite pass resets it.
						effect.World = i.world;
						effect.Texture = i.tex;
						foreach (var pass in effect.CurrentTechnique.Passes)
						{
							pass.Apply();
							
							// The count is passed as the number of triangles, so a strip of n
							// points needs a count of n − 2.
							device.DrawUserPrimitives<VertexPositionNormalTexture> 
								(PrimitiveType.TriangleStrip, i.points, 0, i.count);
						}
					}
				}
			}
			
			foreach (Texture2D tex in sprites.Keys) {
				if (sprites [tex].Count == 0) {
					continue;
				}
				SetSpriteData (sprites [tex]);
				
				// bind identity matrices
				effect.World = Matrix.Identity;

				effect.Texture = tex;

				foreach (EffectPass pass in effect.CurrentTechnique.Passes) {
					pass.Apply ();
					
					device.DrawUserIndexedPrimitives<VertexPositionNormalTexture>
						(PrimitiveType.TriangleList,
						 verts, 0, vtxCount,
						 idxs, 0, idxCount / 3);
				}
			}
		}

	    /// <summary>
	    /// Sorts by Z ascending, keeping queue order between equal depths, then writes four
	    /// vertices and six indices per sprite. Buffers grow with 25 percent headroom: 30 sprites
	    /// need 120 vertices and 180 indices, so the 100-entry buffers grow to 150 and 225.
	    /// </summary>
	    private static void SetSpriteData (List<TextureQuad> spriteList)
		{
			var orderedList = spriteList.OrderBy (sprite => {
				return sprite.Translation.Z;
			});
			spriteList = orderedList.ToList ();
			vtxCount = spriteList.Count * 4;
			idxCount = spriteList.Count * 6;
			
			if (verts.Length < vtxCount) {
				verts = new VertexPositionNormalTexture[(int)(vtxCount * 1.25f)];
			}
			if (idxs.Length < idxCount) {
				idxs = new short[(int)(idxCount * 1.25f)];
			}
			
			int i = 0;
			foreach (TextureQuad sprite in spriteList) {

				// Row-vector order: scale first, then rotation about the Z axis, then CreateWorld,
				// which with Forward and Up adds only the translation.
				Matrix mat = Matrix.CreateScale (sprite.Scale.X, sprite.Scale.Y, 1.0f) * 
					Matrix.CreateFromAxisAngle (Vector3.Backward, sprite.Rotation) * 
					Matrix.CreateWorld (sprite.Translation, Vector3.Forward, Vector3.Up);

				for (int j = 0; j < 4; j++) {
					verts [i * 4 + j] = TextureQuad.UNIT [j];
					// Positions come from the shared unit quad, while texture coordinates come
					// from the sprite's own vertices.
					verts [i * 4 + j].TextureCoordinate = sprite._Vertices [j].TextureCoordinate;
					verts [i * 4 + j].Position = Vector3.Transform (verts [i * 4 + j].Position, mat);
				}

				// Two triangles share the diagonal from corner 1 to corner 3; the third sprite (i
				// = 2) uses 8, 9, 11 and 9, 10, 11.
				idxs [i * 6] = (short)(i * 4);
				idxs [i * 6 + 1] = (short)(i * 4 + 1);
				idxs [i * 6 + 2] = (short)(i * 4 + 3);

                idxs[i * 6 + 3] = (short)(i * 4 + 1);
                idxs[i * 6 + 4] = (short)(i * 4 + 2);
                idxs[i * 6 + 5] = (short)(i * 4 + 3);

				i++;
			}
		}
		
		public static void QueueSprite (TextureQuad sprite)
		{
			// A list is created the first time a texture appears and then kept across frames.
			if (sprite.IsScreenSpace) {
				if (!screenSprites.ContainsKey (sprite.Texture)) {
					screenSprites.Add (sprite.Texture, new List<TextureQuad> ());
				}
				screenSprites [sprite.Texture].Add (sprite);
			}
			else {
				if (!sprites.ContainsKey (sprite.Texture)) {
					sprites.Add (sprite.Texture, new List<TextureQuad> ());
				}
				sprites [sprite.Texture].Add (sprite);
			}
		}

		public static void QueueSprite (int order, TextureQuad sprite)
		{
			// Pads with null up to the requested slot; order 3 on an empty list adds four slots, 0
			// to 3.
			while (orderedDraws.Count <= order) {
				orderedDraws.Add (null);
			}
			if (orderedDraws [order] == null) {
				orderedDraws [order] = new List<object>();
			}
			orderedDraws [order].Add(sprite);
		}

		public static void QueueTriStrip (int order, Matrix world, Texture2D tex, VertexPositionNormalTexture[] points, 
		                                  int count)
		{
			var tri = new TextureManager.TriStripDrawInfo ();
			tri.world = world;
			tri.tex = tex;
			// The array is kept by reference and read only in End, so its contents must stay as
			// they are until then.
			tri.points = points;
			tri.count = count;

			while (orderedDraws.Count <= order) {
				orderedDraws.Add (null);
			}
			if (orderedDraws [order] == null) {
				orderedDraws [order] = new List<object> ();
			}
			orderedDraws [order].Add(tri);
		}
	}
}
