/*
 * Builds and maintains the visual world for a dot-matching map: it lays out a grid of cell
 * positions between two border objects, spawns pooled tile objects for every cell sprite, mission
 * marker and drop arrow, and sets up water flow, trap and cleaning behaviour through delegates
 * stored on map cells. GenerateWorld drives the whole build and must run before the position,
 * coordinate and conversion helpers, because those read gridPoses, width, height, map and
 * AnchorParentedToEnviroment, which it fills. Grid coordinates exist in two frames, the map frame
 * and a rotated local frame; the WorldToLocal and LocalToWorld pairs convert between them using
 * map.MapRotation. Update scrolls the shared water materials every frame, UpdateDropLine recolours
 * drop arrows from the game's upcoming dots, and DestructWorld releases spawned objects before a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal partial class MapWorldGenerator : MonoBehaviour
{
	internal Vector3 borderMaxLocalPos
	{
		get
		{
			return this._borderMaxLocalPos;
		}
		set
		{
			this._borderMaxLocalPos = value;
		}
	}

	internal Vector3 borderMinLocalPos
	{
		get
		{
			return this._borderMinLocalPos;
		}
		set
		{
			this._borderMinLocalPos = value;
		}
	}

	/// <summary>
	/// Returns the max border pulled inward when the map is narrower than the reference width
	/// (NOSCALE when useNoScale, else NOTSCALE_SIZE), so narrow maps stay centred. With NOSCALE 8,
	/// CellsWidth 6 and max.x 8, extraCells is 2 and x becomes 8 - 1*8/8 = 7. The result is written
	/// into the shared static clampPos and then returned as a copy.
	/// </summary>
	internal Vector3 borderMaxClampLocalPos
	{
		get
		{
			MapWorldGenerator.clampPos = this._borderMaxLocalPos;
			if (this.useNoScale)
			{
				if (MapWorldGenerator.NOSCALE > this.map.CellsWidth)
				{
					float extraCells = MapWorldGenerator.NOSCALE - (float)this.map.CellsWidth;
					MapWorldGenerator.clampPos.x = MapWorldGenerator.clampPos.x - extraCells / 2f * this._borderMaxLocalPos.x / MapWorldGenerator.NOSCALE;
					MapWorldGenerator.clampPos.y = MapWorldGenerator.clampPos.y - extraCells / 2f * this._borderMaxLocalPos.y / MapWorldGenerator.NOSCALE;
				}
			}
			else if (this.NOTSCALE_SIZE > (float)this.map.CellsWidth)
			{
				float extraCells = this.NOTSCALE_SIZE - (float)this.map.CellsWidth;
				MapWorldGenerator.clampPos.x = MapWorldGenerator.clampPos.x - extraCells / 2f * this._borderMaxLocalPos.x / this.NOTSCALE_SIZE;
				MapWorldGenerator.clampPos.y = MapWorldGenerator.clampPos.y - extraCells / 2f * this._borderMaxLocalPos.y / this.NOTSCALE_SIZE;
			}
			return MapWorldGenerator.clampPos;
		}
	}

	/// <summary>
	/// Mirror of borderMaxClampLocalPos: the min border is pushed outward by the same amount, which
	/// is computed from the max border. Continuing the example (min.x 0, max.x 8, 6 cells of 8), x
	/// becomes 0 + 1 = 1, so the clamped span 1..7 is 6 units for 6 cells.
	/// </summary>
	internal Vector3 borderMinClampLocalPos
	{
		get
		{
			MapWorldGenerator.clampPos = this._borderMinLocalPos;
			if (this.useNoScale)
			{
				if (MapWorldGenerator.NOSCALE > this.map.CellsWidth)
				{
					float extraCells = MapWorldGenerator.NOSCALE - (float)this.map.CellsWidth;
					MapWorldGenerator.clampPos.x = MapWorldGenerator.clampPos.x + extraCells / 2f * this._borderMaxLocalPos.x / MapWorldGenerator.NOSCALE;
					MapWorldGenerator.clampPos.y = MapWorldGenerator.clampPos.y + extraCells / 2f * this._borderMaxLocalPos.y / MapWorldGenerator.NOSCALE;
				}
			}
			else if (this.NOTSCALE_SIZE > (float)this.map.CellsWidth)
			{
				float extraCells = this.NOTSCALE_SIZE - (float)this.map.CellsWidth;
				MapWorldGenerator.clampPos.x = MapWorldGenerator.clampPos.x + extraCells / 2f * this._borderMaxLocalPos.x / this.NOTSCALE_SIZE;
				MapWorldGenerator.clampPos.y = MapWorldGenerator.clampPos.y + extraCells / 2f * this._borderMaxLocalPos.y / this.NOTSCALE_SIZE;
			}
			return MapWorldGenerator.clampPos;
		}
	}

	/// <summary>
	/// Spawns selectionCount pooled copies of the selection prefab, each parented under BorderMin
	/// with its local transform kept, so they share the grid's local space. The caller owns the
	/// returned array.
	/// </summary>
	internal GameObject[] GetSelectionArray(int selectionCount)
	{
		GameObject[] selections = new GameObject[selectionCount];
		for (int i = 0; i < selectionCount; i++)
		{
			selections[i] = this.prefab_Selection.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
			selections[i].transform.SetParent(this.BorderMin.transform, false);
		}
		return selections;
	}

	/// <summary>
	/// Converts a map-frame cell to a world point by taking its rotated local grid position and
	/// transforming it through BorderMin.
	/// </summary>
	internal Vector3 GetGridWorldPos(VectorI gridPos)
	{
		return this.BorderMin.transform.TransformPoint(this.GetGridLocalPos(gridPos.x, gridPos.y));
	}

	internal Vector3 GetGridWorldPos(int x, int y, float ZoffsetPercent)
	{
		return this.BorderMin.transform.TransformPoint(this.GetGridLocalPos(x, y, ZoffsetPercent));
	}

	/// <summary>
	/// Picks the depth fraction by sprite alignment: types 0 and 3 sit above dots, 1 is background,
	/// 2 and 4 are foreground. Any other type throws.
	/// </summary>
	internal Vector3 GetGridLocalPosByType(int x, int y, int type)
	{
		float zoffsetPercent = 0f;
		switch (type)
		{
		case 0:
			zoffsetPercent = this.f_AboveDOT;
			break;
		case 1:
			zoffsetPercent = this.f_BG;
			break;
		case 2:
			zoffsetPercent = this.f_FG;
			break;
		case 3:
			zoffsetPercent = this.f_AboveDOT;
			break;
		case 4:
			zoffsetPercent = this.f_FG;
			break;
		default:
			throw new IndexOutOfRangeException("type is out of range");
		}
		return this.GetGridLocalPos(x, y, zoffsetPercent);
	}

	/// <summary>
	/// Adds a depth offset proportional to the border depth. With borderMaxLocalPos.z of -10, a
	/// fraction of 0.9 (f_BG) gives -10 + 9 = -1, and -0.8 (f_FG) gives -18.
	/// </summary>
	internal Vector3 GetGridLocalPos(int x, int y, float ZoffsetPercent)
	{
		this.localPos = this.GetGridLocalPos(x, y);
		this.localPos.z += Mathf.Abs(this.borderMaxLocalPos.z) * ZoffsetPercent;
		return this.localPos;
	}

	/// <summary>
	/// When the anchor is parented to the environment, the lookup index is rotated by
	/// map.MapRotation, so callers always pass map-frame coordinates. A rotation outside 0..3
	/// leaves localPos at its previous value. The z is always reset to the border depth.
	/// </summary>
	internal Vector3 GetGridLocalPos(int x, int y)
	{
		if (!this.AnchorParentedToEnviroment)
		{
			this.localPos = this.gridPoses[x, y];
		}
		else
		{
			switch (this.map.MapRotation)
			{
			case 0:
				this.localPos = this.gridPoses[x, y];
				break;
			case 1:
				this.localPos = this.gridPoses[this.height - 1 - y, x];
				break;
			case 2:
				this.localPos = this.gridPoses[this.width - x - 1, this.height - 1 - y];
				break;
			case 3:
				this.localPos = this.gridPoses[y, this.width - x - 1];
				break;
			}
		}
		this.localPos.z = this.borderMaxLocalPos.z;
		return this.localPos;
	}

	/// <summary>
	/// Uses the static xout/yout as scratch, so it is not re-entrant with other users of those
	/// fields.
	/// </summary>
	internal VectorI WorldToLocalCoord(VectorI coord, int rotation)
	{
		this.WorldToLocalCoord(coord.x, coord.y, out MapWorldGenerator.xout, out MapWorldGenerator.yout, rotation);
		coord.x = MapWorldGenerator.xout;
		coord.y = MapWorldGenerator.yout;
		return coord;
	}

	/// <summary>
	/// When the anchor is not parented to the environment, no rotation applies and coordinates pass
	/// through unchanged.
	/// </summary>
	internal void WorldToLocalCoord(int x, int y, out int xout, out int yout, int rotation)
	{
		if (!this.AnchorParentedToEnviroment)
		{
			xout = x;
			yout = y;
			return;
		}
		this.__DirtyWorldToLocal(x, y, out xout, out yout, rotation);
	}

	/// <summary>
	/// Rotates coordinates into the local frame without checking the anchor flag. Example with
	/// width 6 and height 8: rotation 2 maps (1,2) to (4,5). Rotation 1 gives (height-1-y, x). An
	/// unknown rotation yields (-1,-1).
	/// </summary>
	internal void __DirtyWorldToLocal(int x, int y, out int xout, out int yout, int rotation)
	{
		switch (rotation)
		{
		case 0:
			xout = x;
			yout = y;
			return;
		case 1:
			xout = this.height - 1 - y;
			yout = x;
			return;
		case 2:
			xout = this.width - x - 1;
			yout = this.height - 1 - y;
			return;
		case 3:
			xout = y;
			yout = this.width - x - 1;
			return;
		default:
			xout = -1;
			yout = -1;
			return;
		}
	}

	internal VectorI LocalToWorldCoord(VectorI coord, int rotation)
	{
		this.LocalToWorldCoord(coord.x, coord.y, out MapWorldGenerator.xout, out MapWorldGenerator.yout, rotation);
		coord.x = MapWorldGenerator.xout;
		coord.y = MapWorldGenerator.yout;
		return coord;
	}

	internal void LocalToWorldCoord(int x, int y, out int xout, out int yout, int rotation)
	{
		if (!this.AnchorParentedToEnviroment)
		{
			xout = x;
			yout = y;
			return;
		}
		this.__DirtyLocalToWorld(x, y, out xout, out yout, rotation);
	}

	/// <summary>
	/// Inverse of __DirtyWorldToLocal: case 1 here uses the formula of case 3 there and vice versa,
	/// while case 2 is its own inverse. Example with width 6 and height 8: rotation 2 maps (4,5)
	/// back to (1,2).
	/// </summary>
	internal void __DirtyLocalToWorld(int x, int y, out int xout, out int yout, int rotation)
	{
		switch (rotation)
		{
		case 0:
			xout = x;
			yout = y;
			return;
		case 1:
			xout = y;
			yout = this.width - x - 1;
			return;
		case 2:
			xout = this.width - x - 1;
			yout = this.height - 1 - y;
			return;
		case 3:
			xout = this.height - 1 - y;
			yout = x;
			return;
		default:
			xout = -1;
			yout = -1;
			return;
		}
	}

	internal Vector2 WorldPointToLocalPos(Vector2 WorldPosition)
	{
		return this.BorderMin.transform.InverseTransformPoint(WorldPosition);
	}

	/// <summary>
	/// Converts a world point into the border's local space, then into a map-frame cell. The result
	/// is (-1,-1) when the point is outside the grid.
	/// </summary>
	internal void WorldPointToCoord(Vector2 WorldPosition, out VectorI coord)
	{
		this.LocalPointToCoord(this.BorderMin.transform.InverseTransformPoint(WorldPosition), out coord);
	}

	/// <summary>
	/// Divides the clamped border rectangle into equal cells and floors the offset. With a rect
	/// starting at x 1 that is 6 wide over 6 cells, a position x of 3.4 gives floor(2.4) = 2.
	/// In-range cells are then rotated back to the map frame using map.MapRotation.
	/// </summary>
	internal void LocalPointToCoord(Vector2 position, out VectorI coord)
	{
		Rect rect = ScriptExtensions.BuildRect(this.borderMinClampLocalPos, this.borderMaxClampLocalPos);
		float cellWidth = rect.width / (float)this.map.CellsWidth;
		float cellHeight = rect.height / (float)this.map.CellsHeight;
		float localX = position.x - rect.x;
		float localY = position.y - rect.y;
		coord.x = Mathf.FloorToInt(localX / cellWidth);
		coord.y = Mathf.FloorToInt(localY / cellHeight);
		if (coord.x < 0 || coord.x >= this.map.CellsWidth || coord.y < 0 || coord.y >= this.map.CellsHeight)
		{
			coord.x = -1;
			coord.y = -1;
			return;
		}
		this.LocalToWorldCoord(coord.x, coord.y, out MapWorldGenerator.xout, out MapWorldGenerator.yout, this.map.MapRotation);
		coord.x = MapWorldGenerator.xout;
		coord.y = MapWorldGenerator.yout;
	}

	/// <summary>
	/// Hides every template prefab so pooled instances start from inactive templates. AwakeManual
	/// runs here only when MainManager is already initialised; otherwise it must be called later by
	/// other code.
	/// </summary>
	internal void Awake()
	{
		this.prefab_Selection.SetActive(false);
		this.Tile_prefab.gameObject.SetActive(false);
		this.Tile_Text_prefab.gameObject.SetActive(false);
		this.Tile_enabler.gameObject.SetActive(false);
		this.Tile_water.gameObject.SetActive(false);
		if (MainManager.wasInit)
		{
			this.AwakeManual();
		}
	}

	/// <summary>
	/// The wasAwake guard makes repeated calls harmless. The raw border positions are captured
	/// here, with min at the origin and max from BorderMax, and everything else derives from these.
	/// </summary>
	internal void AwakeManual()
	{
		if (this.wasAwake)
		{
			return;
		}
		this.wasAwake = true;
		foreach (GameSkinLink decoration in this.ADV_Decorations)
		{
			decoration.gameObject.SetActive(false);
		}
		foreach (GameSkinLink decoration in this.DM_Decorations)
		{
			decoration.gameObject.SetActive(false);
		}
		this.borderMinLocalPos = MyVector3.zero;
		this.borderMaxLocalPos = this.BorderMax.transform.localPosition;
	}

	/// <summary>
	/// Returns early when no world is built. For each column it takes the colours of the next two
	/// queued dots at depths 0 and 1, raises brightness to 1.5, and passes them to every drop-arrow
	/// callback registered for that column in any of the 4 directions.
	/// </summary>
	internal void UpdateDropLine()
	{
		if (this.GenerateCellsArray == null)
		{
			return;
		}
		for (int i = 0; i < this.width; i++)
		{
			Color.RGBToHSV(this.TargetGame.GetDotPrefab(this.TargetGame.PeekCacheLine_Deepth(i, 0)).Sr.color, out this.h, out this.s, out this.v);
			this.v = 1.5f;
			Color firstColor = Color.HSVToRGB(this.h, this.s, this.v);
			Color.RGBToHSV(this.TargetGame.GetDotPrefab(this.TargetGame.PeekCacheLine_Deepth(i, 1)).Sr.color, out this.h, out this.s, out this.v);
			this.v = 1.5f;
			Color secondColor = Color.HSVToRGB(this.h, this.s, this.v);
			for (int j = 0; j < 4; j++)
			{
				if (this.GenerateCellsArray[j, i] != null)
				{
					this.GenerateCellsArray[j, i](firstColor, secondColor);
				}
			}
		}
	}

	/// <summary>
	/// Tears down what GenerateWorld spawned: every temp sprite and every water tile object.
	/// Nulling GenerateCellsArray makes UpdateDropLine a no-op until the next build. Returns early
	/// if no map was ever set.
	/// </summary>
	internal void DestructWorld()
	{
		if (this.map == null)
		{
			return;
		}
		for (int i = 0; i < this.map.CellsHeight; i++)
		{
			for (int j = 0; j < this.map.CellsWidth; j++)
			{
				if (this.TempSprite[j, i] != null)
				{
					for (int k = 0; k < this.TempSprite[j, i].Length; k++)
					{
						if (this.TempSprite[j, i][k] != null)
						{
							UnityEngine.Object.Destroy(this.TempSprite[j, i][k].gameObject);
						}
					}
				}
			}
		}
		using (Dictionary<VectorI, MapTile>.Enumerator enumerator = this.waterTiles.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<VectorI, MapTile> waterTile = enumerator.Current;
				// Unity's bool conversion skips tiles that were already destroyed elsewhere.
				if (waterTile.Value)
				{
					UnityEngine.Object.Destroy(waterTile.Value.gameObject);
				}
			}
		}
		this.waterTiles.Clear();
		this.waterMaterials.Clear();
		this.gridPoses = null;
		this.GenerateCellsArray = null;
	}

	/// <summary>
	/// Scrolls each shared water material's flow texture every frame. key % 10 picks the direction,
	/// so plain (0..3) and four-way (10..13) keys behave alike: 0 scrolls y up, 1 scrolls x down, 2
	/// scrolls y down and 3 scrolls x up. The offset wraps modulo 8 to stay small. The game's delta
	/// time is used in-game and unscaled time in the editor.
	/// </summary>
	private void Update()
	{
		foreach (KeyValuePair<int, Material> water in this.waterMaterials)
		{
			this.offsetV = water.Value.GetTextureOffset("_FlowTex");
			switch (water.Key % 10)
			{
			case 0:
				this.offsetV.y = (this.offsetV.y + ((!this.generateInGame) ? Time.unscaledDeltaTime : this.TargetGame.GameDeltaTime) * this.map.WaterSpeed * 4f) % 8f;
				break;
			case 1:
				this.offsetV.x = (this.offsetV.x - ((!this.generateInGame) ? Time.unscaledDeltaTime : this.TargetGame.GameDeltaTime) * this.map.WaterSpeed * 4f) % 8f;
				break;
			case 2:
				this.offsetV.y = (this.offsetV.y - ((!this.generateInGame) ? Time.unscaledDeltaTime : this.TargetGame.GameDeltaTime) * this.map.WaterSpeed * 4f) % 8f;
				break;
			case 3:
				this.offsetV.x = (this.offsetV.x + ((!this.generateInGame) ? Time.unscaledDeltaTime : this.TargetGame.GameDeltaTime) * this.map.WaterSpeed * 4f) % 8f;
				break;
			}
			water.Value.SetTextureOffset("_FlowTex", this.offsetV);
		}
	}

	/// <summary>
	/// Records the tile and assigns a material shared by every water tile with the same flow
	/// direction, so they all scroll together. Example: rotationInd 0 and Forces 2 give (8 - 0 - 2)
	/// % 4 = 2; rotationInd 1 and Forces 2 give (8 - 3 - 2) % 4 = 3. Four-way tiles add 10 and get
	/// glow 0. The material is cloned from the first tile seen for a key.
	/// </summary>
	private void RegistrateWater(int x, int y, MapTile tile, bool dirs4)
	{
		this.waterTiles.Add(new VectorI(x, y), tile);
		int forces = this.map.Cells[x, y].Forces;
		int key = (8 - (4 - tile.rotationInd) % 4 - forces) % 4 + (dirs4 ? 10 : 0);
		if (!this.waterMaterials.ContainsKey(key))
		{
			this.waterMaterials.Add(key, new Material(tile.sprites[0].sharedMaterial));
			this.waterMaterials[key].SetFloat("_GlowMulty", (float)((!dirs4) ? 1 : 0));
			// Even keys flow vertically, so the texture stretches on x. Odd keys flow
			// horizontally, so it stretches on y. The half offset applies along the other axis.
			if (key % 2 == 0)
			{
				this.offsetV.Set(2f, 1f);
				this.waterMaterials[key].SetTextureScale("_FlowTex", this.offsetV);
				this.offsetV.Set(0.5f, 0f);
				this.waterMaterials[key].SetTextureOffset("_FlowTex", this.offsetV);
			}
			else
			{
				this.offsetV.Set(1f, 2f);
				this.waterMaterials[key].SetTextureScale("_FlowTex", this.offsetV);
				this.offsetV.Set(0f, 0.5f);
				this.waterMaterials[key].SetTextureOffset("_FlowTex", this.offsetV);
			}
		}
		tile.sprites[0].sharedMaterial = this.waterMaterials[key];
	}

	/// <summary>
	/// Builds the full world for a map. In order, it resets state and computes the grid, resolves
	/// the skin and anchor mode, sizes the game touch zone, expands cleaning counts, then per cell
	/// spawns sprites, fallback background and wall, mission markers and drop arrows, and finally
	/// decorations. When in_adapter is null, TargetGame serves as the pooling adapter.
	/// </summary>
	internal void GenerateWorld(Map _map, bool GenerateInGame = true, IRegistrateAdapter in_adapter = null, SessionData session = null)
	{
		this.generateInGame = GenerateInGame;
		if (in_adapter == null)
		{
			this.m_adapter = this.TargetGame;
		}
		else
		{
			this.m_adapter = in_adapter;
		}
		// A missing session or a single player uses the fixed 8-wide reference area, and
		// multiplayer uses NOTSCALE_SIZE.
		this.useNoScale = (session == null || session.PlayersCount == 1);
		this.map = _map;
		this.width = this.map.CellsWidth;
		this.height = this.map.CellsHeight;
		this.gridPoses = new Vector2[this.width, this.height];
		this.GenerateCellsArray = new Action<Color, Color>[4, this.width];
		this.TempSprite = new MapTile[this.width, this.height][];
		// Cell scale shrinks for tall maps. With useNoScale and 10 rows, min(1.25, 1.0) = 1.0.
		// With 6 rows the cap of 1.25 applies. Without useNoScale, the 6-wide reference caps it at
		// about 1.667.
		if (this.useNoScale)
		{
			this.TargetGame.cellScale = Math.Min(1.25f, 10f / (float)this.map.CellsHeight);
		}
		else
		{
			this.TargetGame.cellScale = Math.Min(10f / this.NOTSCALE_SIZE, 10f / (float)this.map.CellsHeight);
		}
		// Cell centres are placed at span*index/count from the clamped min, plus half a cell
		// height on both axes. Forces is reset to -1 here, and water and traps overwrite it later.
		float halfCell = (this.borderMaxClampLocalPos.y - this.borderMinClampLocalPos.y) / (float)this.map.CellsHeight / 2f;
		for (int i = 0; i < this.height; i++)
		{
			for (int j = 0; j < this.width; j++)
			{
				float x = (this.borderMaxClampLocalPos.x - this.borderMinClampLocalPos.x) * (float)j / (float)this.width + this.borderMinClampLocalPos.x + halfCell;
				float y = (this.borderMaxClampLocalPos.y - this.borderMinClampLocalPos.y) * (float)i / (float)this.height + this.borderMinClampLocalPos.y + halfCell;
				this.gridPoses[j, i].Set(x, y);
				this.map.Cells[j, i].Forces = -1;
			}
		}
		this.skin = StaticField<MapDataManager>.get.GetSkin(this.map.Skin);
		// The electric environment keeps the anchor unparented, which disables all coordinate
		// rotation. This must be set before the cell height below reads rotated positions.
		this.AnchorParentedToEnviroment = (this.skin.SkinEnveroment != SkinEnveromentType.TIME_electric);
		// Cell height is measured from the grid positions of cells (0,0) and (1,1). cellSqr4 is
		// the square of a quarter of it, for example 0.0625 for a height of 1.
		this.TargetGame.cellHeigh = this.GetGridLocalPos(1, 1).y - this.GetGridLocalPos(0, 0).y;
		this.TargetGame.cellSqr4 = this.TargetGame.cellHeigh / 4f * (this.TargetGame.cellHeigh / 4f);
		if (in_adapter != null)
		{
			in_adapter.cellScale = this.TargetGame.cellScale;
		}
		this.TargetGame.gameTouchZone.boxCollider2D.size = this.TargetGame.worldGenerator.BorderMax.transform.localPosition + Vector3.one;
		this.TargetGame.gameTouchZone.boxCollider2D.offset = this.TargetGame.gameTouchZone.boxCollider2D.size / 2f;
		if (this.AnchorParentedToEnviroment)
		{
			this.TargetGame.DotRoot.transform.SetParent(this.BorderMin.transform);
		}
		else
		{
			this.TargetGame.DotRoot.transform.SetParent(base.transform);
		}
		// In the electric environment the local GenerateInGame is forced false, so the rest of the
		// build uses the editor-style branches while generateInGame keeps the caller's value.
		if (this.skin.SkinEnveroment != SkinEnveromentType.TIME_electric)
		{
			this.TargetGame.Amplitude = this.TargetGame.AmplitudeDefault;
		}
		else
		{
			GenerateInGame = false;
			this.TargetGame.Amplitude = this.TargetGame.AmplitudeElectric;
		}
		GoalType goalType = this.map.MapParamsStruct.goal[0];
		// Every cleaning source spreads to nearby cells using the goal's expansion vectors. Each
		// target cell that is on the grid and allows dots gets max(current, source + multiplier -
		// 1); for example, a source of 2 with multiplier 0 gives at least 1. Sources are collected
		// first so expanded values do not spread further.
		if (GenerateInGame && goalType == GoalType.Cleaning)
		{
			Dictionary<VectorI, int> cleaningCells = new Dictionary<VectorI, int>();
			for (int k = 0; k < this.map.CellsHeight; k++)
			{
				for (int l = 0; l < this.map.CellsWidth; l++)
				{
					if (this.map.Cells[l, k].MissionaCleaningCount != 0)
					{
						cleaningCells.Add(new VectorI(l, k), this.map.Cells[l, k].MissionaCleaningCount);
					}
				}
			}
			// The goal value is looked up in the cleaning goal list, falling back to index 1 when
			// it is not found.
			int goalIndex = ArrayUtility.IndexOf<int>(StaticField<GoalManager>.get.GetGoalValues(GoalType.Cleaning)[0], this.map.MapParamsStruct.goalValue[0]);
			if (goalIndex < 0)
			{
				goalIndex = 1;
			}
			GoalCleaningArray goalCleaningArray = StaticField<GoalManager>.get.goalCleaning.list[MathFix.Clamp(goalIndex, 0, StaticField<GoalManager>.get.goalCleaning.list.Length)];
			foreach (KeyValuePair<VectorI, int> cleaningCell in cleaningCells)
			{
				for (int m = 0; m < goalCleaningArray.CleaningExpansionVectors.Length; m++)
				{
					this.expandedCell = goalCleaningArray.CleaningExpansionVectors[m] + cleaningCell.Key;
					if (this.TargetGame.ValidCoordiante_AllGrid(0, this.expandedCell) && this.map.Cells[this.expandedCell.x, this.expandedCell.y].AllowDots)
					{
						this.map.Cells[this.expandedCell.x, this.expandedCell.y].MissionaCleaningCount = Math.Max(this.map.Cells[this.expandedCell.x, this.expandedCell.y].MissionaCleaningCount, cleaningCell.Value + goalCleaningArray.CleaningExpansionMulty[m] - 1);
					}
				}
			}
		}
		for (int cellY = 0; cellY < this.map.CellsHeight; cellY++)
		{
			for (int cellX = 0; cellX < this.map.CellsWidth; cellX++)
			{
				bool needBackground = true;
				bool needWall = !this.map.Cells[cellX, cellY].AllowDots;
				for (int spriteIndex = 0; spriteIndex < this.map.Cells[cellX, cellY].SP.Length; spriteIndex++)
				{
					MapSprite mapSprite = this.map.Cells[cellX, cellY].SP[spriteIndex];
					string spriteName = mapSprite.ApproxyIDToName(this.map);
					// In-game, MOVE sprites with alignment 3 are not spawned. Instead, the
					// session's precache grid (created on first need and filled with -1) marks the
					// cell with 121 or 122 from the name's final digit.
					if (GenerateInGame && mapSprite.SpriteAllign == 3)
					{
						if (spriteName.StartsWith("MOVE"))
						{
							if (session.precacheGrid == null)
							{
								session.precacheGrid = new int[this.map.CellsWidth, this.map.CellsHeight];
								for (int py = 0; py < this.map.CellsHeight; py++)
								{
									for (int px = 0; px < this.map.CellsWidth; px++)
									{
										session.precacheGrid[px, py] = -1;
									}
								}
							}
							if (spriteName.EndsWith("1"))
							{
								session.precacheGrid[cellX, cellY] = 121;
							}
							if (spriteName.EndsWith("2"))
							{
								session.precacheGrid[cellX, cellY] = 122;
							}
						}
					}
					else
					{
						mapSprite.targetToWorldObject = this.GenerateSprite(cellX, cellY, this.map.Cells[cellX, cellY].SP[spriteIndex]);
						// In the editor, a water tile shows only the arrow child matching its
						// Direction and counter-rotates it against the tile's own rotation.
						if (!GenerateInGame)
						{
							if (spriteName.StartsWith("WATER"))
							{
								for (int k = 1; k < 5; k++)
								{
									mapSprite.targetToWorldObject.sprites[k].gameObject.SetActive(false);
								}
								mapSprite.targetToWorldObject.sprites[this.map.Cells[cellX, cellY].SP[spriteIndex].Direction + 1].gameObject.SetActive(true);
								Vector3 eulerAngles = mapSprite.targetToWorldObject.sprites[this.map.Cells[cellX, cellY].SP[spriteIndex].Direction + 1].transform.localRotation.eulerAngles;
								eulerAngles.z = -mapSprite.targetToWorldObject.transform.localRotation.eulerAngles.z;
								mapSprite.targetToWorldObject.sprites[this.map.Cells[cellX, cellY].SP[spriteIndex].Direction + 1].transform.rotation = Quaternion.Euler(eulerAngles);
							}
						}
						else if (mapSprite.SpriteAllign == 1 && spriteName.StartsWith("TRAP") && mapSprite.targetToWorldObject.sprites.Length > 1)
						{
							this.map.Cells[cellX, cellY].Forces = 15;
							int lastFrame = 0;
							Action onrestart = delegate()
							{
								mapSprite.targetToWorldObject.sprites[1].gameObject.SetActive(false);
							};
							this.map.Cells[cellX, cellY].OnSureBlast = delegate(object sender, DotEvent @event)
							{
								onrestart();
							};
							this.map.Cells[cellX, cellY].OnRestart += onrestart;
							this.map.Cells[cellX, cellY].DotPassEvent = delegate(Dot dot)
							{
								if (dot && !dot.WasDestroy && !dot.wasTempGet)
								{
									lastFrame = Time.frameCount;
									mapSprite.targetToWorldObject.sprites[1].gameObject.SetActive(true);
									// Destruction hides the sprite again, unless the dot is
									// destroyed in the same frame that last showed it.
									dot.OnDestroyEvent += delegate()
									{
										if (lastFrame == Time.frameCount)
										{
											return;
										}
										if (mapSprite.targetToWorldObject)
										{
											mapSprite.targetToWorldObject.sprites[1].gameObject.SetActive(false);
										}
									};
								}
							};
							this.map.Cells[cellX, cellY].HaveOnRestart = true;
						}
						// Water cells store their flow direction in Forces, and tiles with dirs 0
						// count as four-way for material sharing.
						if (spriteName.StartsWith("WATER"))
						{
							this.map.Cells[cellX, cellY].Forces = mapSprite.Direction;
							this.RegistrateWater(cellX, cellY, mapSprite.targetToWorldObject, mapSprite.targetToWorldObject.dirs == 0);
						}
						// A sprite with alignment 1 already serves as background and one with
						// alignment 0 serves as a wall, so the fallbacks below are skipped.
						if (mapSprite.SpriteAllign == 1)
						{
							needBackground = false;
						}
						if (mapSprite.SpriteAllign == 0)
						{
							needWall = false;
						}
					}
				}
				// The fallback sprite is added to the cell's data and then linked to the spawned
				// tile through the newly appended last entry.
				if (needBackground)
				{
					MapTile backgroundTile = this.GenerateSprite(cellX, cellY, this.map.Cells[cellX, cellY].AddSprite(this.map, cellX, cellY, 1, "BG1", false, Color.white));
					this.map.Cells[cellX, cellY].SP.Last<MapSprite>().targetToWorldObject = backgroundTile;
				}
				if (needWall)
				{
					MapTile wallTile = this.GenerateSprite(cellX, cellY, this.map.Cells[cellX, cellY].AddSprite(this.map, cellX, cellY, 0, "W1", false, Color.white));
					this.map.Cells[cellX, cellY].SP.Last<MapSprite>().targetToWorldObject = wallTile;
				}
				// Cleaning cells get a layered marker named after their remaining count. In-game,
				// blast handlers are attached to peel layers off.
				if (goalType == GoalType.Cleaning && this.map.Cells[cellX, cellY].MissionaCleaningCount != 0)
				{
					this.GenerateWithText = false;
					string cleanName = "CLEAN" + this.map.Cells[cellX, cellY].MissionaCleaningCount;
					MapTile cleanTile = this.Instance(cleanName, skin[4, cleanName].sprite, Color.white);
					cleanTile.transform.localPosition = this.GetGridLocalPos(cellX, cellY, this.GetCleanZ(this.map.Cells[cellX, cellY].MissionaCleaningCount));
					this.AddToTempSprite(cellX, cellY, cleanTile);
					if (GenerateInGame)
					{
						this.GAME_Cleaning(null, cleanTile, cellX, cellY);
					}
				}
				// Supply goals draw a pull arrow rotated by 90 degrees per direction step.
				// Transfer objects are drawn only outside the game.
				if (goalType == GoalType.Supply)
				{
					if (this.map.Cells[cellX, cellY].MissionTransferPullHave)
					{
						this.GenerateWithArrow = true;
						MapTile pullTile = this.Instance("TRANS-P", skin[4, "TRANS-P"].sprite, Color.white);
						pullTile.transform.localPosition = this.GetGridLocalPos(cellX, cellY, this.f_AboveDOT - 0.1f);
						pullTile.transform.localRotation = Quaternion.Euler(0f, 0f, (float)(this.map.Cells[cellX, cellY].MissionTransferPullDirection * 90));
						this.AddToTempSprite(cellX, cellY, pullTile);
					}
					if (!GenerateInGame && this.map.Cells[cellX, cellY].MissionTransferObjectHave)
					{
						MapTile transferTile = this.Instance("TRANS1", skin[4, "TRANS1"].sprite, Color.white);
						transferTile.transform.localPosition = this.GetGridLocalPos(cellX, cellY, this.f_BehaindDOT);
						this.AddToTempSprite(cellX, cellY, transferTile);
					}
				}
				// Destroy-goal markers are drawn only outside the game with a counter text. Type
				// 15 uses the DEST-R sprite; other types use DEST-C tinted with the target dot's
				// colour.
				if (!GenerateInGame && goalType == GoalType.Destroy && this.map.Cells[cellX, cellY].MissionDestroyCount != 0)
				{
					this.GenerateWithText = true;
					string spName = (this.map.Cells[cellX, cellY].MissionDestroyType != 15) ? "DEST-C" : "DEST-R";
					MapTile destroyTile = this.Instance(spName, skin[4, spName].sprite, Color.white);
					destroyTile.transform.localPosition = this.GetGridLocalPos(cellX, cellY, this.f_BehaindDOT);
					TextMeshIntOvveride counter = destroyTile.GetComponent<TextMeshIntOvveride>();
					this.AddToTempSprite(cellX, cellY, destroyTile);
					counter.text = this.map.Cells[cellX, cellY].MissionDestroyCount;
					counter.___textObject.gameObject.SetActive(true);
					counter.___textObject.transform.localPosition = new Vector3(0f, 0.01f, -0.15f);
					counter.___textObject.GetComponent<SpriteRenderer>().enabled = false;
					if (this.map.Cells[cellX, cellY].MissionDestroyType != 15)
					{
						List<string> dotTypesList = this.map.MapParamsStruct.CurrentDifficult.DotTypesList;
						int targetTypeIndexInDifficult = this.map.Cells[cellX, cellY].MissionDestroyType;
						// If the stored type index is beyond the difficulty's dot list, the type
						// with the lowest spawn chance is used instead.
						if (dotTypesList.Count <= targetTypeIndexInDifficult)
						{
							float minChance = this.map.MapParamsStruct.CurrentDifficult.DotChance.Min();
							targetTypeIndexInDifficult = ArrayUtility.IndexOf<float>(this.map.MapParamsStruct.CurrentDifficult.DotChance, (float D) => D == minChance);
						}
						int dotIndex = ArrayUtility.IndexOf<DotInfoStruct>(StaticField<GameManager>.get.DotInfo, (DotInfoStruct D) => D.Name == dotTypesList[targetTypeIndexInDifficult]);
						destroyTile.sprites[0].color = StaticField<GameManager>.get.DotInfo[dotIndex].Prefab[0].Prefab.Sr.color;
					}
				}
				// Drop arrows are added for every direction in which the cell generates dots. A
				// direction is skipped when the neighbouring cell on that side blocks dots, while
				// edge cells always get the arrow.
				if (GenerateInGame && this.map.Cells[cellX, cellY].Generate(goalType))
				{
					for (int direction = 0; direction < 4; direction++)
					{
						if (this.map.Cells[cellX, cellY].Generate(direction, goalType))
						{
							switch (direction)
							{
							case 0:
								if (cellY != 0 && !this.map.Cells[cellX, cellY - 1].AllowDots)
								{
									continue;
								}
								break;
							case 1:
								if (cellX != 0 && !this.map.Cells[cellX - 1, cellY].AllowDots)
								{
									continue;
								}
								break;
							case 2:
								if (cellY != this.map.CellsHeight - 1 && !this.map.Cells[cellX, cellY + 1].AllowDots)
								{
									continue;
								}
								break;
							case 3:
								if (cellX != this.map.CellsWidth - 1 && !this.map.Cells[cellX + 1, cellY].AllowDots)
								{
									continue;
								}
								break;
							}
							MapTile dropTile = this.GenerateSprite(cellX, cellY, this.map.Cells[cellX, cellY].AddSprite(this.map, cellX, cellY, 4, "DROP-A", false, Color.white));
							this.map.Cells[cellX, cellY].SP.Last<MapSprite>().targetToWorldObject = dropTile;
							MapTile second = this.GenerateSprite(cellX, cellY, this.map.Cells[cellX, cellY].AddSprite(this.map, cellX, cellY, 4, "DRSEC-A", false, Color.white));
							this.map.Cells[cellX, cellY].SP.Last<MapSprite>().targetToWorldObject = second;
							Quaternion localRotation = Quaternion.Euler(0f, 0f, (float)(-direction * 90));
							dropTile.transform.localRotation = localRotation;
							second.transform.localRotation = localRotation;
							// The callback slot is keyed by direction and by the column after
							// rotating with that direction as the rotation. This is the column
							// UpdateDropLine passes for its queued colours.
							this.WorldToLocalCoord(cellX, cellY, out MapWorldGenerator.xout, out MapWorldGenerator.yout, direction);
							this.GenerateCellsArray[direction, MapWorldGenerator.xout] = delegate(Color color1, Color color2)
							{
								// Saturation above 0.1 is clamped to 0.8 and brightness is raised
								// to 1.5, while near-grey colours stay unsaturated.
								Color.RGBToHSV(color1, out this.h, out this.s, out this.v);
								if (this.s > 0.1)
								{
									this.s = 0.8f;
								}
								this.v = 1.5f;
								dropTile.sprites[0].color = Color.HSVToRGB(this.h, this.s, this.v);
								Color.RGBToHSV(color2, out this.h, out this.s, out this.v);
								if (this.s > 0.1)
								{
									this.s = 0.8f;
								}
								this.v = 1.5f;
								second.sprites[0].color = Color.HSVToRGB(this.h, this.s, this.v);
							};
						}
					}
				}
			}
		}
		this.GenerateDesorations(GenerateInGame);
	}

	/// <summary>
	/// Converts each cell's destroy type into a DotInfo index whose name appears in the
	/// difficulty's dot list. If the current type is not in that list, it is replaced by the list
	/// entry with the lowest spawn chance. Type 15 is left untouched.
	/// </summary>
	internal void EDITOR_CheckDestrTypes(Map inmap)
	{
		for (int i = 0; i < inmap.CellsHeight; i++)
		{
			for (int j = 0; j < inmap.CellsWidth; j++)
			{
				if (inmap.Cells[j, i].MissionDestroyType != 15)
				{
					string target = StaticField<GameManager>.get.DotInfo[inmap.Cells[j, i].MissionDestroyType].Name;
					if (!inmap.MapParamsStruct.CurrentDifficult.DotTypesList.Contains(target))
					{
						float minChance = inmap.MapParamsStruct.CurrentDifficult.DotChance.Min();
						int chanceIndex = ArrayUtility.IndexOf<float>(inmap.MapParamsStruct.CurrentDifficult.DotChance, (float D) => D == minChance);
						target = inmap.MapParamsStruct.CurrentDifficult.DotTypesList[chanceIndex];
					}
					inmap.Cells[j, i].MissionDestroyType = ArrayUtility.IndexOf<DotInfoStruct>(StaticField<GameManager>.get.DotInfo, (DotInfoStruct D) => D.Name == target);
				}
			}
		}
	}

	/// <summary>
	/// Counts one more cleaning target in the UI and attaches blast handlers. A direct blast peels
	/// a layer while the count is above 0; a near blast peels only while it is above 1, so near
	/// blasts never clear the last layer. The handlers convert the cell through map.MapRotation
	/// into xout/yout, which DestroyCleaning then reads.
	/// </summary>
	private void GAME_Cleaning(TextMeshIntOvveride text, MapTile cleanTile, int x, int y)
	{
		this.TargetGame.uimanager.ClearAmmount[0].Set((int)this.TargetGame.uimanager.ClearAmmount[0] + 1);
		this.map.Cells[x, y].OnSureBlast = delegate(object sender, DotEvent @event)
		{
			this.LocalToWorldCoord(x, y, out MapWorldGenerator.xout, out MapWorldGenerator.yout, this.map.MapRotation);
			if (this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount <= 0)
			{
				return;
			}
			// cleanTile is passed by ref to the captured variable, so the replacement marker
			// becomes the one the next blast removes.
			this.DestroyCleaning(ref cleanTile);
		};
		this.map.Cells[x, y].OnSureNearBlast = delegate(object sender, DotEvent @event)
		{
			this.LocalToWorldCoord(x, y, out MapWorldGenerator.xout, out MapWorldGenerator.yout, this.map.MapRotation);
			if (this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount <= 1)
			{
				return;
			}
			this.DestroyCleaning(ref cleanTile);
		};
	}

	/// <summary>
	/// Every cleaning layer is placed just in front of the foreground depth, whatever the count.
	/// </summary>
	private float GetCleanZ(int cleanIndex)
	{
		return this.f_FG + 0.2f;
	}

	/// <summary>
	/// Reads the cell from the static xout/yout set by the calling handler just before. It plays
	/// the effect, decrements the count and removes the current marker. At zero it raises the
	/// clean-target event; otherwise it spawns the marker for the new count.
	/// </summary>
	private void DestroyCleaning(ref MapTile cleanTile)
	{
		this.TargetGame.uimanager.PlayParticInCell(GoalParts.ClearingDest, MapWorldGenerator.xout, MapWorldGenerator.yout);
		this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount--;
		this.DestroyTempSprite(MapWorldGenerator.xout, MapWorldGenerator.yout, cleanTile);
		if (this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount == 0)
		{
			this.TargetGame.EVENTS.GoalEvents.OnCleanTargetBG.Invoke(null, EventCoordArgs.Args(MapWorldGenerator.xout, MapWorldGenerator.yout, BG_TYPE.GOALCLEAR, 1));
			return;
		}
		string cleanName = "CLEAN" + this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount;
		cleanTile = this.Instance(cleanName, this.skin[4, cleanName].sprite, Color.white);
		cleanTile.transform.localPosition = this.GetGridLocalPos(MapWorldGenerator.xout, MapWorldGenerator.yout, this.GetCleanZ(this.map.Cells[MapWorldGenerator.xout, MapWorldGenerator.yout].MissionaCleaningCount));
		this.AddToTempSprite(MapWorldGenerator.xout, MapWorldGenerator.yout, cleanTile);
	}

	/// <summary>
	/// Chooses the pooled template by name and flags: water uses the flow tile in-game or the arrow
	/// tile in the editor, traps use the enabler tile, and otherwise the text, arrow or plain tile
	/// is used. The text and arrow flags are cleared after every call, so callers must set them
	/// immediately before each call.
	/// </summary>
	private MapTile Instance(string spName, Sprite sprite, Color color)
	{
		MapTile mapTile = null;
		if (spName.StartsWith("WATER"))
		{
			if (this.generateInGame)
			{
				mapTile = this.Tile_water.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
			}
			else
			{
				mapTile = this.Tile_WithDirestionArrow.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
				for (int i = 1; i < 5; i++)
				{
					mapTile.sprites[i].gameObject.SetActive(false);
				}
			}
		}
		else if (spName.StartsWith("TRAP"))
		{
			mapTile = this.Tile_enabler.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
			// In the editor, a trap shows its sprites[1] and hides sprites[2]. In-game it only
			// enables sprites[2], and sprites[1] is later toggled by dot events.
			if (!this.generateInGame)
			{
				mapTile.sprites[1].gameObject.SetActive(true);
				mapTile.sprites[2].gameObject.SetActive(false);
			}
			else
			{
				mapTile.sprites[2].gameObject.SetActive(true);
			}
		}
		else if (this.GenerateWithText)
		{
			mapTile = this.Tile_Text_prefab.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
		}
		else if (this.GenerateWithArrow)
		{
			mapTile = this.Tile_Arrow.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
		}
		else
		{
			mapTile = this.Tile_prefab.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
		}
		mapTile.gameObject.SetActive(true);
		this.GenerateWithArrow = (this.GenerateWithText = false);
		mapTile.transform.SetParent(this.BorderMin.transform, false);
		mapTile.sprites[0].sprite = sprite;
		mapTile.sprites[0].color = color;
		return mapTile;
	}

	/// <summary>
	/// Resolves the skin sprite, spawns a tile at the depth for its alignment, and for autotiling
	/// sprites whose name ends in B4 picks a variant and rotation from the 4 neighbour-connection
	/// bits. The tile is rotated by -90 degrees per step, and rotationInd is only set when the
	/// rotation is non-zero.
	/// </summary>
	private MapTile GenerateSprite(int x, int y, MapSprite SpriteData)
	{
		MapSkinGlobalSprite skinSprite = this.skin.GetSpriteByID(SpriteData, ref this.map.IDToSkinSpriteName);
		int dirs = 0;
		int rotation = 0;
		int activeCount = 0;
		if (SpriteData.SpriteAllign < 3 && skinSprite.ApplroxyName.EndsWith("B4"))
		{
			for (int i = 0; i < 4; i++)
			{
				MapWorldGenerator.d4[i] = (((int)this.map.Cells[x, y].GetDirs(SpriteData.SpriteAllign) & (int)MapCell.Dirs4[i]) != 0);
				if (MapWorldGenerator.d4[i])
				{
					activeCount++;
				}
			}
			// Variant by active count: 0 gives 5, 1 gives 4, 2 gives 2 for straight or 3 for
			// corner, 3 gives 1, and 4 gives 0. For one active side at index 2, the rotation is
			// (2+1) % 4 = 3.
			if (activeCount == 0)
			{
				dirs = 5;
			}
			else if (activeCount == 1)
			{
				int firstActive = ArrayUtility.IndexOf<bool>(MapWorldGenerator.d4, (bool d) => d);
				rotation = (firstActive + 1) % 4;
				dirs = 4;
			}
			else if (activeCount == 2)
			{
				int firstInactive = ArrayUtility.IndexOf<bool>(MapWorldGenerator.d4, (bool d) => d == false);
				if (firstInactive + 2 < MapWorldGenerator.d4.Length && MapWorldGenerator.d4[firstInactive + 2] == false)
				{
					dirs = 2;
					rotation = firstInactive;
				}
				else
				{
					dirs = 3;
					if (MapWorldGenerator.d4[firstInactive + 1])
					{
						rotation = 3;
					}
					else
					{
						rotation = firstInactive;
					}
				}
			}
			else if (activeCount == 3)
			{
				int inactive = ArrayUtility.IndexOf<bool>(MapWorldGenerator.d4, (bool d) => d == false);
				rotation = inactive;
				dirs = 1;
			}
			skinSprite = skinSprite.GetOffset(dirs);
		}
		MapTile mapTile = this.Instance(skinSprite.ApplroxyName, skinSprite.sprite, skinSprite.color);
		mapTile.dirs = dirs;
		if (SpriteData.SpriteAllign == 1 && skinSprite.ApplroxyName.StartsWith("TRAP"))
		{
			mapTile.sprites[1].sprite = skinSprite.GetOffset(1).sprite;
		}
		mapTile.transform.localPosition = this.GetGridLocalPosByType(x, y, SpriteData.SpriteAllign);
		if (rotation != 0)
		{
			mapTile.transform.localRotation = Quaternion.Euler(0f, 0f, (float)(-90 * rotation));
			mapTile.rotationInd = rotation;
		}
		return mapTile;
	}

	/// <summary>
	/// Hides all decoration sets, then enables the one for the skin environment; an unknown
	/// environment throws. The electric environment also shows the decoration grid and places one
	/// lighting bar per column at half the border height, rotated 180 degrees. Borders 0 and 2 take
	/// the y of the clamped max and min corners, and borders 1 and 3 take the x, converted into the
	/// decoration's space.
	/// </summary>
	private void GenerateDesorations(bool GenerateInGame)
	{
		foreach (GameSkinLink decoration in this.ADV_Decorations)
		{
			decoration.gameObject.SetActive(false);
		}
		foreach (GameSkinLink decoration in this.DM_Decorations)
		{
			decoration.gameObject.SetActive(false);
		}
		this.TargetGame.uimanager.DecorationGrid.SetActive(false);
		GameSkinLink activeDecoration = null;
		switch (this.skin.SkinEnveroment)
		{
		case SkinEnveromentType.TIME_electric:
			this.TargetGame.uimanager.DecorationGrid.SetActive(true);
			activeDecoration = this.DM_Decorations[0];
			for (int j = 0; j < this.width; j++)
			{
				GameObject lightingBar = this.LightingBars.GamePoolInstantiate(this.m_adapter, default(Vector3), default(Quaternion), null, -1f);
				lightingBar.transform.SetParent(this.BorderMin.transform, false);
				Vector3 gridLocalPos = this.GetGridLocalPos(j, 0, -0.5f);
				gridLocalPos.y = this.borderMaxLocalPos.y / 2f;
				lightingBar.transform.localPosition = gridLocalPos;
				lightingBar.transform.localRotation = Quaternion.Euler(0f, 0f, -180f);
			}
			break;
		case SkinEnveromentType.DM_Mramor:
			activeDecoration = this.DM_Decorations[1];
			break;
		case SkinEnveromentType.DM_Tech:
			activeDecoration = this.DM_Decorations[2];
			break;
		case SkinEnveromentType.DM_Stone:
			activeDecoration = this.DM_Decorations[3];
			break;
		case SkinEnveromentType.ADV_egypet:
			activeDecoration = this.ADV_Decorations[0];
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		activeDecoration.EnableOnStart.gameObject.SetActive(GenerateInGame);
		activeDecoration.gameObject.SetActive(true);
		Vector3 minCorner = activeDecoration.transform.InverseTransformPoint(this.BorderMax.transform.parent.TransformPoint(this.borderMinClampLocalPos));
		Vector3 maxCorner = activeDecoration.transform.InverseTransformPoint(this.BorderMax.transform.parent.TransformPoint(this.borderMaxClampLocalPos));
		activeDecoration.Borders[0].transform.SetLocalPosition(null, new float?(maxCorner.y), null);
		activeDecoration.Borders[1].transform.SetLocalPosition(new float?(maxCorner.x), null, null);
		activeDecoration.Borders[2].transform.SetLocalPosition(null, new float?(minCorner.y), null);
		activeDecoration.Borders[3].transform.SetLocalPosition(new float?(minCorner.x), null, null);
	}

	/// <summary>
	/// Template cloned by GetSelectionArray; Awake deactivates it.
	/// </summary>
	public GameObject prefab_Selection;

	public GameDotsBox TargetGame;

	/// <summary>
	/// Raw border corners captured in AwakeManual; the clamp getters derive narrowed versions from
	/// them.
	/// </summary>
	private Vector3 _borderMaxLocalPos = default(Vector3);

	private Vector3 _borderMinLocalPos = default(Vector3);

	/// <summary>
	/// Reference grid width used for single-player layouts; maps narrower than this are centred
	/// inside it.
	/// </summary>
	internal const float NOSCALE = 8f;

	/// <summary>
	/// Pool owner for every spawned tile, either the adapter given to GenerateWorld or TargetGame.
	/// </summary>
	private IRegistrateAdapter m_adapter;

	public MapTile Tile_prefab;

	public MapTile Tile_WithDirestionArrow;

	public MapTile Tile_Text_prefab;

	public MapTile Tile_water;

	public MapTile Tile_enabler;

	public MapTile Tile_Arrow;

	public GameObject BorderMin;

	public GameObject BorderMax;

	public GameObject LightingBars;

	public Material[] LightBarsMats;

	public GameSkinLink[] DM_Decorations;

	public GameSkinLink[] ADV_Decorations;

	/// <summary>
	/// When true, grid lookups and coordinate conversions apply map rotation and dots are parented
	/// under BorderMin.
	/// </summary>
	internal bool AnchorParentedToEnviroment = true;

	/// <summary>
	/// Drop-arrow recolour callbacks indexed [direction, rotated column]; null until GenerateWorld
	/// and after DestructWorld.
	/// </summary>
	private Action<Color, Color>[,] GenerateCellsArray;

	/// <summary>
	/// Extra marker tiles per cell, indexed [x, y]; DestructWorld destroys every non-null entry.
	/// </summary>
	private MapTile[,][] TempSprite;

	/// <summary>
	/// Unrotated local centre of each cell, indexed [x, y], filled by GenerateWorld.
	/// </summary>
	internal Vector2[,] gridPoses;

	internal MapSkin skin;

	private Map map;

	private int width;

	private int height;

	/// <summary>
	/// Static scratch outputs shared by the conversion wrappers and the cleaning handlers, so all
	/// instances share them.
	/// </summary>
	private static int xout;

	private static int yout;

	private Vector3 localPos;

	/// <summary>
	/// Depth fractions of the border depth: positive values move toward the background and negative
	/// values toward the viewer, as used by GetGridLocalPos.
	/// </summary>
	private float f_BG = 0.9f;

	private float f_FG = -0.8f;

	private float f_BehaindDOT = 0.4f;

	private float f_AboveDOT = -0.4f;

	/// <summary>
	/// Scratch HSV components reused by the colour adjustments.
	/// </summary>
	private float h;

	private float s;

	private float v;

	/// <summary>
	/// Static scratch written by both clamp getters; each getter returns its own copy.
	/// </summary>
	private static Vector3 clampPos;

	private Vector2 offsetV;

	/// <summary>
	/// Spawned water tiles by cell, destroyed and cleared in DestructWorld.
	/// </summary>
	internal Dictionary<VectorI, MapTile> waterTiles = new Dictionary<VectorI, MapTile>();

	/// <summary>
	/// One shared water material per flow key, as computed in RegistrateWater.
	/// </summary>
	private Dictionary<int, Material> waterMaterials = new Dictionary<int, Material>();

	private bool useNoScale;

	private bool wasAwake;

	private VectorI expandedCell;

	/// <summary>
	/// Reference grid width for multiplayer layouts, used when useNoScale is false.
	/// </summary>
	private float NOTSCALE_SIZE = 6f;

	private bool generateInGame;

	/// <summary>
	/// One-shot flags read by Instance and reset after each call.
	/// </summary>
	private bool GenerateWithText;

	private bool GenerateWithArrow;

	/// <summary>
	/// Static scratch holding the four neighbour-connection bits of the sprite being generated.
	/// </summary>
	private static bool[] d4 = new bool[4];
}
