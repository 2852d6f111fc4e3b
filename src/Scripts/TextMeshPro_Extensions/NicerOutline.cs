/*
 * Adds outline and shadow layers to a UI graphic by copying its quads and drawing the copies
 * shifted and recoloured. EffectStr stores one layer's type, colour, clamped distance and extra
 * offset. ModifyMesh runs one or more passes per effect over a shared vertex list. Each pass moves
 * the vertices it visits and keeps unshifted copies after them. The result replaces the whole
 * mesh. Text, when present, tells which quads are spaces or newlines.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
struct EffectStr {
	public EffectType
		type;

	[SerializeField]
	private Color m_EffectColor;

	[SerializeField]
	private Vector2 m_EffectDistance;

	[SerializeField]
	public Vector2 m_Offset;

	internal EffectStr (bool init)
	{
		m_EffectColor = new Color (0f, 0f, 0f, 1f);
		m_EffectDistance = new Vector2 (1f, -1f);
		m_Offset = new Vector2 (0f, 0f);
		type = EffectType.Outline;
	}

	public Color effectColor {
		get { return m_EffectColor; }
		set { m_EffectColor = value; }
	}

	public Vector2 effectDistance {
		get { return m_EffectDistance; }
		// Each axis is clamped to ±600, e.g. (700, -900) becomes (600, -600).
		set {
			if (value.x > 600)
				value.x = 600;
			if (value.x < -600)
				value.x = -600;
			if (value.y > 600)
				value.y = 600;
			if (value.y < -600)
				value.y = -600;

			if (m_EffectDistance == value)
				return;

			m_EffectDistance = value;
		}
	}
}

[AddComponentMenu ("UI/Effects/NicerOutline", 15)]
public class NicerOutline : BaseMeshEffect
{
	/// <summary>
	/// Static scratch list shared by all instances and cleared at the start of each ModifyMesh.
	/// </summary>
	private static List<UIVertex> vertsAdd = new List<UIVertex> ();

	private Text textG;

	[SerializeField]
	private List<EffectStr> m_effects;

	[SerializeField]
	private bool m_UseGraphicAlpha;

	internal int count{ get { return m_effects.Count; } }

	public NicerOutline ()
	{
		m_UseGraphicAlpha = true;
		m_effects = new List<EffectStr> ();
	}

	public void Awake ()
	{
		
		textG = GetComponent<Text> ();
		base.Awake ();
	}

	internal void SetEffects (List<EffectStr> list)
	{
		m_effects = list;
	}

	public bool useGraphicAlpha {
		get {
			return this.m_UseGraphicAlpha;
		}
		set {
			this.m_UseGraphicAlpha = value;
			if (this.graphic != null) {
				this.graphic.SetVerticesDirty ();
			}
		}
	}

	internal Color GetColor (int ind)
	{
		return m_effects [ind].effectColor;
	}

	internal void SetColor (int ind, Color c)
	{
		// The list indexer returns a copy of the struct, so the copy is changed and written back,
		// then the vertices are marked dirty to rebuild the mesh.
		EffectStr newstr = m_effects [ind];
		newstr.effectColor = c;
		m_effects [ind] = newstr;
		if (graphic != null) {
			graphic.SetVerticesDirty ();
		}
	}

	public override void ModifyMesh (VertexHelper inval)
	{
		if (!this.IsActive ()) {
			return;
		}
		vertsAdd.Clear ();
		inval.GetUIVertexStream (vertsAdd);
		float scale = 1;
		int verts = vertsAdd.Count;
		int vertsCounted = 0;
		
		int verticesAdded = 0;
		// Without a Text component the text is "-", which never matches a space or newline, so
		// every quad gets the full effect.
		string text = textG == null ? "-" : textG.text;	
		foreach (EffectStr effect in m_effects) {
			float x = effect.effectDistance.x * scale;
			float y = effect.effectDistance.y * scale;
            
			bool outline = (effect.type == EffectType.Outline);
			// OutlineX4 runs five passes with offsets (dx, dy), (0, 2dy), (-2dx, 0), (0, -3dy) and
			// again (0, -3dy). Each pass starts from the vertices the previous pass moved.
			int smoothness = effect.type == EffectType.OutlineX4 ? 4 : 0;

			vertsCounted = 0;
			if (outline) {
				x = effect.effectDistance.x * scale * 1.5f;
				y = effect.effectDistance.y * scale * 1.5f;
			}
			while (true) {
				verticesAdded = vertsCounted;
				// For each vertex in the current block, an unchanged copy goes verts places
				// further on and the original slot is overwritten with the shifted, recoloured
				// vertex. The first effect therefore ends up drawn before the original glyphs.
				for (verticesAdded = vertsCounted; verticesAdded < verts + vertsCounted; verticesAdded += 6) {
					// Quad n maps to character n modulo the text length; space and newline quads
					// are copied and recoloured but not moved.
					if (text [verticesAdded / 6 % text.Length] == ' ' || text [verticesAdded / 6 % text.Length] == '\n') {
						for (int j = 0; j < 6; j++) {
							UIVertex v = vertsAdd [verticesAdded + j];
							if (verts + verticesAdded + j >= vertsAdd.Count)
								vertsAdd.Add (v);
							else
								vertsAdd.Insert (verts + verticesAdded + j, v);
							
							Vector3 position = v.position;
							
							Color32 color =  (Color32)effect.effectColor;
							
							v.position = position;
							if (m_UseGraphicAlpha) {
								byte a = color.a;
								UIVertex v0 = vertsAdd [verticesAdded + j];
								// Scales the effect alpha by the vertex alpha with integer
								// division, e.g. 200 * 128 / 255 = 100.
								color.a = (byte)(a * v0.color.a / 255);

							}
							v.color = color;
							vertsAdd [verticesAdded + j] = v;
	
						}
						continue;
					}
					for (int i = 0; i < 6; i++) {
						UIVertex v = vertsAdd [verticesAdded + i];
						if (verts + verticesAdded + i >= vertsAdd.Count)
							vertsAdd.Add (v);
						else
							vertsAdd.Insert (verts + verticesAdded + i, v);
				
						Vector3 position = v.position;
						Vector3 offset = (Vector3)effect.m_Offset;
						Color32 color = (Color32)effect.effectColor;
						switch (effect.type) {
						// Corners 0 and 5 move by (-x, +y), 1 by (+x, +y), 2 and 3 by (+x, -y),
						// and 4 by (-x, -y).
						case EffectType.Outline:
							switch (i) {
							case 0:
						
							case 5:
								position.x -= x;
								position.y += y;
								break;
							
							case 1:
								position.x += x;
								position.y += y;
								break;
							
							case 2:
						
							case 3:
								position.x += x;
								position.y -= y;
								break;
							
							case 4:
								position.x -= x;
								position.y -= y;
								break;
							}
							break;

						case EffectType.OutlineX4:
						case EffectType.Shadow:
							position.x += x;
							position.y += y;
							break;								

						}
				
						v.position = position + offset;
						if (m_UseGraphicAlpha) {
							byte a = color.a;
							UIVertex v0 = vertsAdd [verticesAdded + i];
							color.a = (byte)(a * v0.color.a / 255);

						}
						v.color = color;
						vertsAdd [verticesAdded + i] = v;
					} 					
			
				}
				if (outline || smoothness > 0) {

					if (smoothness > 0) {
						smoothness--;
						switch (smoothness) {
						case 1:
							x = 0;
							y = -effect.effectDistance.y * scale * 3;
							break;
						case 2:
							x = -effect.effectDistance.x * scale * 2;
							y = 0;
							break;
						case 3:
							x = 0;
							y = effect.effectDistance.y * scale * 2;
							break;
						}
					}

					// Outline gets a second pass over the next block with x scaled by -1.5 and y
					// zeroed; distance (1, -1) gives 1.5 and -1.5 first, then -2.25 and 0.
					if (effect.type == EffectType.Outline) {
						vertsCounted += verts;
						outline = false;
						x *= -1.5f;
						y *= 0;
					}
				} else
					break;

			}
		}
		// Replaces the original mesh with the expanded list as a triangle stream.
		inval.Clear ();
		inval.AddUIVertexTriangleStream (vertsAdd);
	}
}
