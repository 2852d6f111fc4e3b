/*
 * Dot is a single piece on the game grid, and it handles three jobs: moving itself, managing its
 * own life cycle, and building the line the player draws through matching pieces. On each fixed
 * step, _fixedUpdate first lets the dot drop into empty cells below through UpdateDrop. It then
 * moves localPosition toward the target slot, using either the spring in oldCalc or a straight
 * MoveTowards. After that, _lateUpdate copies the position to the transform, and _updater eases
 * the scale, turns the highlight on or off and handles rotation. OnDown registers a touch session
 * with MainManager. That session grows, checks and trims connectLine (dot to ConnectionLine), then
 * blasts the line or reports it as too short, and finally releases every linked dot. Many statics
 * (h, s, v, tvi, stepDir, tempPos, Z, maxMag, touchLocalPos) are scratch values shared by every
 * Dot instance. Save and Load depend on the same fixed positional order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

class Dot : Entity, ISnapShotData, IComparer<Dot>, IComparable<Dot>
{
    /// <summary>
    /// Orders dots by LocalID using subtraction, so LocalID 3 against 7 gives -4.
    /// </summary>
    public int CompareTo(Dot other)
    {
        return LocalID - other.LocalID;
    }

    /// <summary>
    /// Applies the same LocalID rule to two other dots and never reads this instance.
    /// </summary>
    public int Compare(Dot x, Dot y)
    {
        return x.LocalID - y.LocalID;
    }

    /// <summary>
    /// HUE recolours every sprite in this array. HUEGET reads only entry 0, so it needs at least
    /// one entry.
    /// </summary>
    public SpriteRenderer[] hueSprites = new SpriteRenderer[0];
    /// <summary>
    /// Static scratch for HSV conversion, shared by all dots and also overwritten by OnDown.
    /// </summary>
    private static float h, v, s;
    public SpriteRenderer Sr;
    public GameObject Glow;
    public SpriteAnimator Sa;
    public GameObject highlightedO;
    internal OnDotExtensionAbstract Extension;
    GameObject waterpartics;
    
    /// <summary>
    /// Stays 0 until SetForeverID runs. DestroyEntity and DestroyAndGetEntity remove this value
    /// from TargetGame.ForeverIDs.
    /// </summary>
    internal ulong ForeverID;
    /// <summary>
    /// Shared counter that is pre-incremented, so the first id handed out is 1.
    /// </summary>
    static ulong foreverids = 0;

    static Vector3 vel;
    static Vector3 touchLocalPos;
    static Vector3 perlinOffset;
    /// <summary>
    /// Depth of the connection lines, taken in OnDown from the grid origin at z offset -0.5.
    /// </summary>
    static float Z;

    /// <summary>
    /// Velocity of the spring motion in oldCalc. The IsAnimating setter zeroes it.
    /// </summary>
    private Vector3 Velocity = Vector3.zero;

    /// <summary>
    /// Grid slot position the dot settles toward. UpdateDrop, _updateForces and SetLocalPosition
    /// replace it when the dot changes cell.
    /// </summary>
    internal Vector3 _TargetLocapPosition = Vector3.zero;

    /// <summary>
    /// Grid cell. UpdateDrop only lowers y, and a dot in row 0 never drops.
    /// </summary>
    public int x, y;


    /// <summary>
    /// Raw push, multiplied by 1 - 5*dt on every fixed step. m_addForce follows it at a rate of
    /// 10*dt, and GetScreenPos adds m_addForce times 1.5 to the position.
    /// </summary>
    internal Vector3 AddForce;
    internal Vector3 m_addForce;
    /// <summary>
    /// Bit set of effects applied by SetEffects. Only E_ROT (bit 0) is defined.
    /// </summary>
    private int ApplyedEffects;
    static int E_ROT = 1 << 0;
    internal Map map;
    
    /// <summary>
    /// Reads hue and saturation from the first hue sprite only. The value component goes to the
    /// shared static v.
    /// </summary>
    internal void HUEGET(out float hue, out float saturate)
    {
        Color.RGBToHSV(hueSprites[0].color, out h, out s, out v);
        hue = h;
        saturate = s;
    }
    /// <summary>
    /// For each sprite, keeps its value (brightness), replaces the hue, and replaces saturation
    /// only when one is passed.
    /// </summary>
    internal void HUE(float hue, float? saturate)
    {
        for (int i = 0; i < hueSprites.Length; i++)
        {
            Color.RGBToHSV(hueSprites[i].color, out h, out s, out v);
            h = hue;
            if (saturate != null)
                s = saturate.Value;
            hueSprites[i].color = Color.HSVToRGB(h, s, v);
        }
    }

    internal void VelocityAdd(Vector3 v)
    {
        Velocity += v;
    }
    internal ulong SetForeverID()
    {
        return ForeverID = ++foreverids;
    }

    /// <summary>
    /// Type key that linked dots must share. It starts at -1, and every assignment runs the
    /// OnChangeType hook.
    /// </summary>
    int _CompareID = -1;
    internal int CompareID
    {
        get
        {
            return _CompareID;
        }
        set
        {
            _CompareID = value;
            OnChangeType();
        }
    }
    internal bool AB_TO_MULTY, AB_TO_BRICK;
    bool m_AB_TO_ITEM;
    internal virtual bool AB_TO_ITEM
    {
        get
        {
            return m_AB_TO_ITEM;
        }
    }
    /// <summary>
    /// Clears all motion state. The last line goes through the IsAnimating setter, which sets
    /// wasInitAnim back to true, so afterwards the getter reads m (now 0) and reports false.
    /// </summary>
    public void ResetValues()
    {
        Velocity = Vector3.zero;
        n = vN = velPos = estimPos = minVel = Vector3.zero;
        localPosition = Vector3.zero;
        localPosition2 = Vector2.zero;
        _TargetLocapPosition = Vector3.zero;
        updateForcesWas = false;
        vM = m = 0f;
        t = 0;
        _IsAnimating = false;
        _IsAnim_Cache = false;
        wasInitAnim = false;
        NEAR = false;
        timeDelay = 0f;
        wasTrap = false;
        overrideSpeed = 1f;
        IsAnimating = false;
    }

    internal Action OnDestroyEvent;
    internal bool wasTempGet;
    bool wasTrap = false;

    bool _IsAnimating;
    bool _IsAnim_Cache;
    float overrideSpeed = 1f;
    internal bool IsAnimating
    {
        get
        {
            // Reports motion until the setter has run once. After that it is true only while the
            // distance m to the goal is greater than cellHeigh/16; with cellHeigh 1, that means
            // more than 0.0625.
            return !wasInitAnim || m > TargetGame.cellHeigh / 16f;
        }
        set
        {
            // The stored flag does not feed the getter. Setting it zeroes velocity and fills
            // _IsAnim_Cache, which _fixedUpdate later uses to switch animation off.
            wasInitAnim = true;
            Velocity.Set(0, 0, 0);

            _IsAnim_Cache = value;
            _IsAnimating = value;

            if (value)
            {
                // A zero timeDelay makes oldCalc drive the dot by velocity instead of snapping it
                // onto its wobble position.
                timeDelay = 0;
            }
        }
    }

    bool wasInitAnim = false;
    public bool Used { get; set; }
    internal virtual bool BombEffect
    {
        get
        {
            return gameObject.activeInHierarchy && !WasDestroy;
        }   
    }
    internal virtual bool IsSelectable
    {
        get
        {
            return gameObject.activeInHierarchy && !WasDestroy;
        }
    }
    internal virtual bool EnableDestroy
    {
        get
        {
            return true;
        }
    }
    public bool IsFar
    {
        get
        {
            return TargetGame.gameTouchZone.ObjectIsFar(this);
        }
    }
    internal virtual int MaxBlastPower
    {
        get
        {
            return 1;
        }
    }

    /// <summary>
    /// Returns false for a dot that is already destroyed. Without a blast game event it returns
    /// true and notifies no cell. Otherwise it raises OnDestroy on its own cell and OnNearDestroy
    /// on the cells in CROSS_DIR_5, skipping entry 2.
    /// </summary>
    internal virtual bool OnBlast(object sender, BlastArgs args)
    {
        if (WasDestroy)
            return false;

        if(args == null || (args != null && args.eventBlastGame == null))
            return true;

        map.Cells[x, y].OnDestroy_Call(sender, DotEvent.GetArgs(this, args));
        for (int i = 0; i < VectorI.CROSS_DIR_5.Length; i++)
        {
            if (i == 2)
                continue;
            tvi.Set(x + VectorI.CROSS_DIR_5[i].x, y + VectorI.CROSS_DIR_5[i].y);
            // A neighbour that is itself part of the same blast is not told it is "near" one.
            if (!args.eventBlastGame.Coords.ContainsKey(tvi))
                if (TargetGame.ValidCoordiante_AllGrid(0, tvi))
                    map.Cells[tvi.x, tvi.y].OnNearDestroy_Call(sender, DotEvent.GetArgs(this, args));
        }
        return true;
    }

    protected virtual void OnChangeType() { }

    /// <summary>
    /// Positional record. Load reads the 13 entries back in exactly this order, so any change here
    /// must be mirrored there.
    /// </summary>
    public List<object> Save()
    {
        return new List<object>()
        {
            touchLocalPos.SerializeVector3(),
            vel.SerializeVector3(),
            timeDelay,
            _IsAnimating,
            _IsAnim_Cache,
            AddForce .SerializeVector3() ,
            m_addForce .SerializeVector3(),
            WasDestroy,
            Velocity.SerializeVector3(),
            _TargetLocapPosition.SerializeVector3(),
            localPosition.SerializeVector3(),
            transform.localRotation.SerializeQuaternion(),
            transform.localScale.SerializeVector3()
        };
    }
    /// <summary>
    /// Each cast expects the type Save wrote (float[] for vectors and quaternions). The saved
    /// position goes to both the transform and localPosition, so _lateUpdate does not jump it back.
    /// </summary>
    public void Load(List<object> loadLine)
    {
        int i = 0;
        touchLocalPos = ((float[])loadLine[i++]).DeSerializeVector3();
        vel = ((float[])loadLine[i++]).DeSerializeVector3();
        timeDelay = (float)loadLine[i++];
        _IsAnimating = (bool)loadLine[i++];
        _IsAnim_Cache = (bool)loadLine[i++];
        AddForce = ((float[])loadLine[i++]).DeSerializeVector3();
        m_addForce = ((float[])loadLine[i++]).DeSerializeVector3();
        WasDestroy = (bool)loadLine[i++];
        Velocity = ((float[])loadLine[i++]).DeSerializeVector3();
        _TargetLocapPosition = ((float[])loadLine[i++]).DeSerializeVector3();
        var localPos = ((float[])loadLine[i++]).DeSerializeVector3();
        transform.localPosition = localPos;
        localPosition = localPos;
        transform.localRotation = ((float[])loadLine[i++]).DeSerializeQuaternion();
        transform.localScale = ((float[])loadLine[i++]).DeSerializeVector3();
    }

    public void Refresh()
    {

    }

    /// <summary>
    /// Reads space-separated tokens and selects the effect by the first character; other letters
    /// are ignored. For example, "R45" stores 45 and gives a random starting angle, after which
    /// _updater spins the dot by 45 degrees per game-time unit. "R0" gives no spin, only a random
    /// turn of 0, 90 or 180 degrees.
    /// </summary>
    internal void SetEffects(string effects)
    {
        if (string.IsNullOrEmpty(effects))
            return;
        string[] _es = effects.Split(new char[1] { ' ' });
        for (int i = 0; i < _es.Length; i++)
        {
            switch (_es[i][0])
            {
                case 'R':
                    {
                        ApplyedEffectsVal[0] = byte.Parse(_es[i].Substring(1));
                        ApplyedEffects |= E_ROT;
                        if (ApplyedEffectsVal[0] != 0)
                            transform.Rotate(MyVector3.forward, UnityEngine.Random.Range(0f, 360f));
                        else
                            transform.Rotate(MyVector3.forward, UnityEngine.Random.Range(0, 3) * 90);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Sets AB_TO_BRICK if the text contains the TO_BRICK token. It then compares rand[_CompareID]
    /// with the mean of rand. For example, with rand {0.2, 0.5, 0.8} (mean 0.5), CompareID 1 sets
    /// both AB_TO_ITEM and AB_TO_MULTY, while CompareID 0 sets only AB_TO_ITEM. Empty text returns
    /// before rand is read.
    /// </summary>
    internal void SetAbilities(string effects, ref float[] rand)
    {
        if (string.IsNullOrEmpty(effects))
            return;
        string[] _es = effects.Split(new char[1] { ' ' });
        for (int i = 0; i < _es.Length; i++)
        {
            switch (_es[i].Trim())
            {
                case "TO_BRICK":
                    {
                        AB_TO_BRICK = true;
                    };break;
            }
        }
        m_AB_TO_ITEM = rand[_CompareID] <= rand.Average();
        AB_TO_MULTY = rand[_CompareID] >= rand.Average();
    }

    /// <summary>
    /// Parameters for the effects; index 0 holds the rotation speed set by 'R'.
    /// </summary>
    byte[] ApplyedEffectsVal = new byte[4];

    /// <summary>
    /// Builds the point the spring chases: the target plus a noise wobble and the smoothed push,
    /// all scaled by cellScale.
    /// </summary>
    Vector3 GetScreenPos()
    {
        if (!DisablePerlin)
        {
            // The y sample is shifted by XoffsetperlinFory so the two axes wobble differently, and
            // 0.5 is subtracted from each sample to centre it.
            perlinOffset.Set((FastFunctions.get.Perlin(TargetGame.GameTime * TargetGame.Speed + _TargetLocapPosition.x, _TargetLocapPosition.y / TargetGame.Ydivider) - .5f),
                (FastFunctions.get.Perlin(TargetGame.GameTime * TargetGame.Speed + TargetGame.XoffsetperlinFory + _TargetLocapPosition.x, _TargetLocapPosition.y / TargetGame.Ydivider) - .5f), 0f);
            // The amplitude factor is 1 + (1 - timeDelay), so the wobble is twice as large right
            // after a move (timeDelay 0) and normal once settled (timeDelay 1).
            return _TargetLocapPosition + (perlinOffset * (TargetGame.Amplitude * (1f + (1f - timeDelay))) + m_addForce * 1.5f) * TargetGame.cellScale;
        }
        else
            return _TargetLocapPosition + m_addForce * 1.5f * TargetGame.cellScale;
    }

    /// <summary>
    /// Static switches that affect every dot at once.
    /// </summary>
    internal static bool DisablePerlin = false;

    /// <summary>
    /// Ignored for a dot that is already destroyed or taken out. It fires OnDestroyEvent, hides the
    /// object, then clears the id, the grid slot and the touch-zone entry before the base
    /// destruction.
    /// </summary>
    public override void DestroyEntity()
    {
        if (WasDestroy || wasTempGet)
        {
            return;
        }
        OnDestroyEvent?.Invoke();
        gameObject.SetActive(false);

        TargetGame.ForeverIDs.Remove(ForeverID);

        TargetGame.ASSIGN_GRID(x, y, null);

        TargetGame.gameTouchZone.RemoveDot(this);
        base.DestroyEntity();
    }
    /// <summary>
    /// Does the same bookkeeping as DestroyEntity but leaves the object active. It sets both flags,
    /// so the update methods and any later destroy call skip the dot until DestroyGettedEntity
    /// finishes it.
    /// </summary>
    internal void DestroyAndGetEntity()
    {
        if (WasDestroy || wasTempGet)
            return;
        OnDestroyEvent?.Invoke();

        TargetGame.ForeverIDs.Remove(ForeverID);

        TargetGame.ASSIGN_GRID(x, y, null);

        TargetGame.gameTouchZone.RemoveDot(this);
        wasTempGet = WasDestroy = true;
    }
    internal void DestroyGettedEntity()
    {
        // Only a dot taken out by DestroyAndGetEntity may be finished here.
        if (!wasTempGet)
            throw new Exception(
                "Error destroy not getted dot");
        // WasDestroy is cleared before the base call that completes the destruction.
        WasDestroy = false;
        gameObject.SetActive(false);
        base.DestroyEntity();
    }

    /// <summary>
    /// With no offset (or a zero offset) the dot appears at its wobble position already settled
    /// (timeDelay 1). With an offset it starts from another cell and moves in. For example, X=2,
    /// Y=5 and offset (0,3) start it at cell (2,8), or at the target itself if that cell is off the
    /// grid.
    /// </summary>
    internal void SetLocalPosition(int X, int Y, VectorI? offset = null)
    {
        _TargetLocapPosition = TargetGame.worldGenerator.GetGridLocalPos(X, Y);
        if (offset == null || offset.Value.Equals(VectorI.zero))
        {
            timeDelay = 1;
            transform.localPosition = localPosition = GetScreenPos();
        }
        else
        {
            timeDelay = 0;
            var mixOffset = offset.Value;
            mixOffset.x += X;
            mixOffset.y += Y;
            if(TargetGame.ValidCoordiante_AllGrid(0, mixOffset))
                transform.localPosition = localPosition = TargetGame.worldGenerator.GetGridLocalPos(mixOffset.x, mixOffset.y);
            else
                transform.localPosition = localPosition = _TargetLocapPosition;
        }
    }

    /// <summary>
    /// Two scale targets. refScale is the normal one, and divScale is used while the dot sits on a
    /// cell whose force is 0 to 3. step is their difference on the x axis.
    /// </summary>
    Vector3 m_refScale, m_divScale;
    Vector3 currentScale;
    float step = 0;
    internal Vector3 refScale
    {
        get { return m_refScale; }
        set
        {
            currentScale = m_refScale = value;
            step = Math.Abs(m_refScale[0] - m_divScale[0]);
        }
    }
    internal Vector3 divScale
    {
        set
        {
            currentScale = m_divScale = value;
            step = Math.Abs(m_refScale[0] - m_divScale[0]);
            // Scale easing in _updater starts only after divScale has been assigned.
            scaleInit = true;
        }
    }
    bool scaleInit = false;
    internal override void _updater()
    {
        if (WasDestroy || wasTempGet)
            return;

        // Force values 0 to 3 select divScale as the scale target.
        bool backBoost = TargetGame.CellForces(x, y) > -1 && TargetGame.CellForces(x, y) < 4;


        if (scaleInit)
        {
            {
                // Each component moves by at most dt*step*4, so a full change between the two
                // scales takes about a quarter of a game-time unit. Only x and y are eased.
                var st = TargetGame.GameDeltaTime * step* 4;

                for (int i = 0; i < 2; i++)
                {

                    var destS = backBoost ? m_divScale[i] : m_refScale[i];
                    var delta = destS - currentScale[i];

                    if (Math.Abs(delta) <= st)
                    {
                        currentScale[i] = destS;
                    }
                    else
                        currentScale[i] += Mathf.Sign(delta) * st;
                }

                transform.localScale = currentScale;
            }
        }


        // The highlight shows when this type is currently selected, or when nothing is selected,
        // help is requested, and this is the type being hinted.
        if (TargetGame.selectedType.ContainsKey(CompareID) ? true : (TargetGame.selectedType.Count == 0) && (TargetGame.uimanager.NeedHelp && TargetGame.FindDotType == CompareID))
        {
            if (!highlightedO.activeInHierarchy)
                highlightedO.SetActive(true);
        }
        else if (highlightedO.activeInHierarchy)
            highlightedO.SetActive(false);

        // With the rotation effect the dot spins continuously; otherwise it copies the player
        // rotation. The extension always copies the player rotation.
        if (EnableRotationAllDots)
            if (EnableRotation)
            {
                if ((ApplyedEffects & E_ROT) != 0)
                    transform.Rotate(MyVector3.forward, TargetGame.GameDeltaTime * ApplyedEffectsVal[0]);
                else
                    transform.rotation = TargetGame.PlayerRotationQuaternion;
            }
        if (Extension != null)
            Extension.transform.rotation = TargetGame.PlayerRotationQuaternion;
    }
    
    internal static bool EnableRotationAllDots = true;
    internal bool EnableRotation = true;

    /// <summary>
    /// Force 15 locks in place only dots whose CompareID is below 100.
    /// </summary>
    private bool IsCellTrapLock(int x, int y)
    {
        return TargetGame.CellForces(x, y) == 15 && CompareID < 100;
    }

    bool updateForcesWas = false;
    /// <summary>
    /// Scans down from y while the cell below is empty and both cells accept dots. It stops at a
    /// trap cell, at a force-2 cell, or above a force-2 cell unless the current cell's force is -1.
    /// For example, a dot at y=5 with rows 4 and 3 empty and row 2 occupied gets targetY 3.
    /// </summary>
    internal void UpdateDrop()
    {
        if (WasDestroy)
            return;

        int targetY = y;
        // Re-allows one _updateForces move for this fixed step.
        updateForcesWas = false;
        if (targetY != 0)
        {
            for (; targetY != 0;
                targetY--)
            {
                if (TargetGame.GRID(x, targetY - 1) != null ||
                    !map.Cells[x, targetY - 1].AllowDots ||
                    !map.Cells[x, targetY].AllowDots ||
                    IsCellTrapLock(x, targetY))
                    break;
                if (TargetGame.CellForces(x, targetY) == 2)
                    break;
                if (TargetGame.CellForces(x, targetY - 1) == 2 && TargetGame.CellForces(x, targetY) != -1)
                    break;
            }
            // Subclasses may adjust the landing row through UpdateDropChildrens, but not on trap
            // or force-2 cells.
            if (!IsCellTrapLock(x, targetY) && TargetGame.CellForces(x, targetY) != 2)
                UpdateDropChildrens(ref targetY);
        }

        if (targetY != y)
        {
            overrideSpeed = 1;
            TargetGame.NoLife = false;
            // The old row is saved before the reassignment so that slot can be cleared afterwards.
            var backY = y;
            TargetGame.ASSIGN_GRID(x, targetY, this);
            TargetGame.ASSIGN_GRID(x, backY, null);
            _TargetLocapPosition = TargetGame.GetGridLocalPos(x, targetY);
            IsAnimating = true;
        }
    }

    protected virtual void UpdateDropChildrens(ref int targetY)
    {

    }

    /// <summary>
    /// Moves a settled dot one column on cells with force 1 (left) or 3 (right). updateForcesWas
    /// allows only one attempt per fixed step and is reset by UpdateDrop. It returns false while
    /// the dot is more than a cell from its goal.
    /// </summary>
    internal override bool _updateForces()
    {
        if (WasDestroy)
            return false;

        if (updateForcesWas || m > TargetGame.cellHeigh)
            return false;
        updateForcesWas = true;

        var targetX = x;


        if (!IsAnimating && m < TargetGame.cellHeigh / 8f && !IsCellTrapLock(x, y))
        {
            if (TargetGame.CellForces(x, y) != -1)
            {
                int dir = 0;
                if (TargetGame.CellForces(x, y) == 1)
                    dir = -1;
                else if (TargetGame.CellForces(x, y) == 3)
                    dir = +1;
                if (dir != 0)
                {
                    var waveMovX = targetX + dir;
                    if (waveMovX != -1 && waveMovX != map.CellsWidth)
                    {
                        // If the neighbour slot is occupied, the neighbour is asked to move first,
                        // and this dot follows only if it did; a row therefore shifts like a
                        // conveyor. The per-step guard stops the recursion from looping.
                        if (TargetGame.GRID(waveMovX, y) == null || TargetGame.GRID(waveMovX, y)._updateForces())
                        {
                            if (map.Cells[waveMovX, y].AllowDots && map.Cells[x, y].AllowDots)
                                targetX = waveMovX;
                        }
                    }
                }
            }

            if (targetX != x)
            {
                // Sideways moves use the map's water speed, which makes _fixedUpdate use
                // MoveTowards instead of the spring.
                overrideSpeed = map.WaterSpeed;

                int backX = x;
                TargetGame.ASSIGN_GRID(targetX, y, this);
                TargetGame.ASSIGN_GRID(backX, y, null);
                _TargetLocapPosition = TargetGame.GetGridLocalPos(targetX, y);

                IsAnimating = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Order each step: drop, end animation if needed, smooth the push, move, check for traps, and
    /// cool the animation cache.
    /// </summary>
    internal override void _fixedUpdate()
    {
        if (WasDestroy || wasTempGet || TargetGame.LOST)
            return;

        UpdateDrop();

        // Once the cache has been cleared, the setter runs on each step where the getter still
        // reports motion, which resets the cache and zeroes Velocity.
        if (!_IsAnim_Cache && IsAnimating)
        {
            IsAnimating = false;
        }
        // With dt 0.02, m_addForce closes 20% of its gap to AddForce, and AddForce keeps 90% of
        // its value.
        m_addForce.x = (AddForce.x - m_addForce.x) * TargetGame.GameFixedDeltaTime * 10f + m_addForce.x;
        m_addForce.y = (AddForce.y - m_addForce.y) * TargetGame.GameFixedDeltaTime * 10f + m_addForce.y;
        AddForce.x = AddForce.x * (1 - TargetGame.GameFixedDeltaTime * 5f);
        AddForce.y = AddForce.y * (1 - TargetGame.GameFixedDeltaTime * 5f);

        // Normal speed, or being more than a cell away, uses the spring. Otherwise the dot moves
        // linearly at overrideSpeed*20 units per game second, and n and m are refreshed so
        // IsAnimating can read the remaining distance.
        if (overrideSpeed == 1f || m > TargetGame.cellHeigh)
            localPosition = oldCalc();
        else
        {
            localPosition = Vector3.MoveTowards(localPosition, _TargetLocapPosition, TargetGame.GameFixedDeltaTime * overrideSpeed * 20);
            n = MathFix.Normalize_FIX(_TargetLocapPosition - localPosition, out m);
        }
        // Raises the cell's pass event once, when the dot comes to rest on a trap cell. wasTrap is
        // cleared only by ResetValues.
        if (!IsAnimating && IsCellTrapLock(x, y) && !wasTrap)
        {
            wasTrap = true;
            map.Cells[x, y].DotPassEvent.Invoke(this);
        }

        // Half a unit of settling while still animating clears the cache, so the next step can
        // switch animation off.
        if (IsAnimating && timeDelay > 0.5f)
        {
            _IsAnim_Cache = false;
        }
    }

    /// <summary>
    /// True while the dot is more than half a cell from the point it is chasing.
    /// </summary>
    internal bool falling
    {
        get { return m > TargetGame.cellHeigh / 2f; }
    }

    internal Vector2 localPosition2;

    internal Vector3 localPosition;

    internal bool NearToTarget = false;

    /// <summary>
    /// Applies the computed position and keeps a 2D copy for the distance checks. OnDotFalled fires
    /// once each time the dot enters the cellSqr4 radius of its target.
    /// </summary>
    internal override void _lateUpdate()
    {
        if (WasDestroy || wasTempGet)
            return;

        transform.localPosition = localPosition;
        localPosition2 = localPosition;
        if (MathFix.SqrDistanceTo64_FIX(localPosition, _TargetLocapPosition) < TargetGame.cellSqr4)
        {
            if (!NearToTarget)
                TargetGame.EVENTS.GameEvents.OnDotFalled.Invoke(null, EventDotFall.Args(this, true));
            NearToTarget = true;
        }
        else
            NearToTarget = false;
    }

    /// <summary>
    /// Tuning for oldCalc: MinSpeed is the velocity floor, speed the acceleration, and dump the
    /// closeness factor for damping.
    /// </summary>
    protected float MinSpeed = 0.05f;
    protected float speed = 0.3f;
    protected float dump = 4f;

    /// <summary>
    /// m and n are the distance to and direction of the chased point; vM and vN are the same for
    /// the velocity.
    /// </summary>
    float m, vM;
    Vector3 n, vN;
    Vector3 velPos, estimPos;
    Vector3 minVel;
    internal bool NEAR = false;
    /// <summary>
    /// Blend from 0 to 1: at 0 the dot moves purely by velocity, and at 1 it sits exactly on its
    /// wobble position.
    /// </summary>
    float timeDelay = 1;
    static Vector3 tempPos;
    float t;

    /// <summary>
    /// Spring step toward GetScreenPos, clamped to the board borders.
    /// </summary>
    Vector3 oldCalc()
    {
        NEAR = false;
        // The dot holds still while the dot below is within cellSqr4 and is either holding too or
        // lies in nearly the same direction as this dot's travel (cosine above 0.9, about 26
        // degrees). This keeps a falling column from running into itself.
        if (y != 0)
            if (TargetGame.GRID(x, y - 1) != null && MathFix.SqrDistanceTo64_FIX(localPosition, TargetGame.GRID(x, y - 1).localPosition) < TargetGame.cellSqr4)
            {
                if (TargetGame.GRID(x, y - 1).NEAR)
                    NEAR = true;
                else
                {
                    var v2 = TargetGame.GRID(x, y - 1)._TargetLocapPosition - _TargetLocapPosition;
                    var v1 = _TargetLocapPosition - localPosition;

                    if (Vector2.Dot(MathFix.Normalize_FIX(v2), MathFix.Normalize_FIX(v1)) > 0.9f)
                        NEAR = true;
                }
            }

        if (NEAR)
            return localPosition;
        tempPos = GetScreenPos();

        n = MathFix.Normalize_FIX(tempPos - localPosition, out m);
        if (Math.Abs(m) < 0.005f)
            n.Set(0, 0, 0);

        // overrideSpeed applies only within one cell of the goal.
        Velocity += n * TargetGame.GameFixedDeltaTime * speed * TargetGame.cellScale * (m < TargetGame.cellHeigh ? overrideSpeed : 1);

        vN = MathFix.Normalize_FIX(Velocity, out vM);

        if (Math.Abs(vM) < 0.005f)
            vN.Set(0, 0, 0);

        minVel = vN * MinSpeed * TargetGame.cellScale;
        // timeDelay rises by dt while within a cell and resets to 0 when farther away, so a dot
        // fully settles about one game second after arriving.
        if (m < TargetGame.cellHeigh)
        {
            timeDelay += TargetGame.GameFixedDeltaTime;
            if (timeDelay > 1)
                timeDelay = 1;
        }
        else
            timeDelay = 0;
        bool belowMinSpeed = MinSpeed > vM;


        // Near the goal, velocity is pulled toward minVel by t = m*dump. For example, m=0.1 gives
        // t=0.4, so Velocity becomes minVel + 0.4*(Velocity - minVel); from m=0.25 upward it is
        // unchanged.
        if (!belowMinSpeed)
        {
            t = m * dump;
            if (t > 1)
                t = 1;

            Velocity.x = (Velocity.x - minVel.x) * t + minVel.x;
            Velocity.y = (Velocity.y - minVel.y) * t + minVel.y;
        }

        // Velocity moves the dot scaled by (1 - timeDelay) and decays by the same factor, and the
        // result is then lerped toward the chased point by timeDelay.
        velPos = localPosition + Velocity * (1 - timeDelay);
        Velocity.x *= (1 - timeDelay);
        Velocity.y *= (1 - timeDelay);
        estimPos.x = (tempPos.x - velPos.x) * timeDelay + velPos.x;
        estimPos.y = (tempPos.y - velPos.y) * timeDelay + velPos.y;
        estimPos.z = velPos.z;

        // Far from the target, the estimate is pulled further toward the goal by (1 - cos)/4 of
        // the angle between velocity and goal direction: 0 when heading straight at it, 0.5 when
        // heading away.
        if (MathFix.SqrDistanceTo64_FIX(localPosition2, (Vector2)_TargetLocapPosition) > TargetGame.cellSqr4)
        {
            t = (1 - (vN.x * n.x + vN.y * n.y)) / 4;
            estimPos.x = (tempPos.x - estimPos.x) * t + estimPos.x;
            estimPos.y = (tempPos.y - estimPos.y) * t + estimPos.y;
        }

        if (estimPos.x < TargetGame.worldGenerator.borderMinClampLocalPos.x)
            estimPos.x = TargetGame.worldGenerator.borderMinClampLocalPos.x;
        else if (estimPos.x > TargetGame.worldGenerator.borderMaxClampLocalPos.x)
            estimPos.x = TargetGame.worldGenerator.borderMaxClampLocalPos.x;

        if (estimPos.y < TargetGame.worldGenerator.borderMinClampLocalPos.y)
            estimPos.y = TargetGame.worldGenerator.borderMinClampLocalPos.y;
        else if (estimPos.y > TargetGame.worldGenerator.borderMaxClampLocalPos.y)
            estimPos.y = TargetGame.worldGenerator.borderMaxClampLocalPos.y;

        return estimPos;
    }


    /// <summary>
    /// Ignored if this dot is already in a line or the game is lost. Otherwise it starts a line
    /// from this dot, with a preview segment limited to 0.4 of a cell, coloured as a brighter shade
    /// of the sprite.
    /// </summary>
    internal void OnDown(MyTouchModule.MyTouch touch)
    {
        if (Used || TargetGame.LOST)
        {
            return;
        }
        Used = true;
        Sa.Hover = true;

        var gameBox = TargetGame;
        Z = gameBox.GetGridLocalPos(0, 0, -0.5f).z;
        maxMag = TargetGame.cellScale * 0.4f;

        Color.RGBToHSV(Sr.color, out h, out s, out v);

        v = 1.2f;
        s *= 1.05f;

        TargetGame.AddSelectedType(CompareID);

        connectLine.Clear();
        connectLine.Add(this, CreateLine(Color.HSVToRGB(h, s, v)));

        bool error = false;
        var cam = StaticField<CameraManager>.get.GameCamera(touch.position);
        float backTimeOut = 0; bool complete = false;

        VectorI[] dirs = null;
        // The session ends when the touch ends, an error is flagged, or the line is complete. The
        // lambdas that follow are, in order: the line update, the blast-or-short result, and the
        // release of all linked dots.
        MainManager.get.AddPredAction(TargetGame, ActionType.INPUT_EVENT, () => { return touch.phase == TouchPhase.Ended || error || complete; },
            () =>
            {
                if (WasDestroy)
                {
                    error = true;
                    return;
                }
                // A destroyed or missing dot cuts the line from that dot onward.
                if (connectLine.listKeys.Any(d => !d || d.WasDestroy))
                {
                    RemoveFrom(connectLine.listKeys.FindIndex(d => !d || d.WasDestroy), ref connectLine);
                }

                if (connectLine.Count > 1)
                {
                    // Every step must fit the directions set by the first step. A step that fails
                    // once only increments breakVal; if it fails again on the next check, the line
                    // is cut there. A passing step resets the counter.
                    dirs = GetDIRS(ref connectLine);
                    for (int i = 0; i < connectLine.Count - 1; i++)
                    {
                        stepDir.Set(connectLine.listKeys[i + 1].x - connectLine.listKeys[i].x,
                            connectLine.listKeys[i + 1].y - connectLine.listKeys[i].y);
                        if (!dirs.Contains(stepDir))
                        {
                            ++connectLine[i + 1].Value.breakVal;
                            if (connectLine[i + 1].Value.breakVal == 2)
                                RemoveFrom(i + 1, ref connectLine);
                            break;
                        }
                        connectLine[i + 1].Value.breakVal = 0;
                    }
                }
                else
                    dirs = null;
                if (connectLine.Count == 0)
                {
                    error = true;
                    return;
                }

                // Lines sit 0.3 nearer the camera once two or more dots are linked.
                float _z = GetLocalLineZ(connectLine.Count);


                // Each link spans from its dot to the next dot; the last link instead follows the
                // finger through DrawLastline.
                for (int i = 0; i < connectLine.Count - 1; i++)
                {
                    Vector3 localPos = connectLine[i].Key.localPosition;
                    localPos.z = _z;
                    connectLine[i].Value.localP1 = localPos;
                    localPos = connectLine[i + 1].Key.localPosition;
                    localPos.z = _z;
                    connectLine[i].Value.localP2 = localPos;
                }


                var r = cam.ScreenPointToRay(MathFix.Put(StaticField<CameraManager>.get.GameCameraPixelRect(cam), touch.position));

                connectLine.Last().Key.DrawLastline(connectLine.Last().Value, r.origin, _z, dirs);

                // A nonzero backTimeOut means the finger is resting on a dot already in the line,
                // so no extension is tried this time.
                Dot nearDot = connectLine.Last().Key.CastNear(touch, ref connectLine, ref backTimeOut);
                if (backTimeOut == 0)
                {
                    if (nearDot)
                        connectLine.Last().Key.ConnectTo(nearDot, ref connectLine);
                    // The line completes on its own once it is long enough and no allowed
                    // neighbour of its last dot can extend it.
                    if (connectLine.Count >= gameBox.MIN_LINE_LENGTH)
                        if (!HaveNearAllow(connectLine.Last().Key.x, connectLine.Last().Key.y, ref connectLine))
                        {
                            complete = true;
                        }
                }

            },
            () =>
            {
                // The selection is cleared even on error. Otherwise, a long enough line blasts and
                // a shorter one raises LineIsShort.
                TargetGame.RemoveSelectedType(CompareID);
                if (error)
                    return;

                if (connectLine.Count >= gameBox.MIN_LINE_LENGTH)
                    BlastLine(ref connectLine);
                else
                    TargetGame.EVENTS.GameEvents.LineIsShort.Invoke(this, null);
            },
            () =>
            {
                // Frees every linked dot that still exists and returns each link's line to the
                // pool.
                foreach (var _l in connectLine)
                {
                    if (_l.Key)
                    {
                        _l.Key.Used = false;
                        _l.Key.Sa.Hover = false;
                    }
                    gameBox.PutLine(_l.Value);
                }
            }, CheckType.After);

    }

    float GetLocalLineZ(int count)
    {
        return count < 2 ? Z : Z - .3f;
    }

    /// <summary>
    /// The flow origin is the mean dot position; dots at (0,0), (1,0) and (2,0) give (1,0).
    /// </summary>
    private void BlastLine(ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        Vector3 lpos = MyVector3.zero;
        foreach (var l in connectLine)
            lpos += l.Key.localPosition;
        lpos /= connectLine.Count;

        TargetGame.BlastFlow(lpos, 2);
        TargetGame.uimanager.BlastLine(this, EventBlastGame.Args(connectLine));
    }

    /// <summary>
    /// The first step of the line fixes the allowed directions for the whole line. A line of one
    /// dot gets SeparateDirsKeys, and an unknown first step gets EmptyDirs.
    /// </summary>
    internal VectorI[] GetDIRS(ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        if (connectLine.Count < 2)
            return VectorI.SeparateDirsKeys;
        stepDir.Set(connectLine[1].Key.x - connectLine[0].Key.x, connectLine[1].Key.y - connectLine[0].Key.y);
        if (!VectorI.Dirs.ContainsKey(stepDir))
            return VectorI.EmptyDirs;
        return VectorI.Dirs[stepDir];
    }

    /// <summary>
    /// Looks for an unlinked, unused dot of the first dot's type in an allowed direction from (x,
    /// y). Moving dots count as well, so a dot still falling keeps the line open.
    /// </summary>
    bool HaveNearAllow(int x, int y, ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        tvi.x = x; tvi.y = y;
        var ordered = GetDIRS(ref connectLine);
        for (int i = 0; i < ordered.Length; i++)
        {
            if (TargetGame.ValidCoordiante_AllowDots(0, ordered[i] + tvi))
            {
                var coord = ordered[i] + tvi;
                var o = TargetGame.GRID(coord.x, coord.y);
                if (o == this || connectLine.ContainsKey(o))
                    continue;
                if (AllowAndAnimat(o, ref connectLine))
                    return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Static scratch coordinates shared by every dot and overwritten by several of these methods.
    /// </summary>
    static VectorI tvi = VectorI.zero, stepDir = VectorI.zero;

    /// <summary>
    /// Takes a pooled line whose ends both start at this dot, so it has zero length until updated.
    /// </summary>
    ConnectionLine CreateLine(Color color)
    {
        var l = TargetGame.GetLine();
        l.breakVal = 0;
        l.localP1 = localPosition;
        l.localP2 = localPosition;
        l.Color = color; 
        return l;
    }

    void RemoveFrom(int I, ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        if (I < 1)
            I = 1;

        for (; I < connectLine.listKeys.Count; )
        {
            var _l = connectLine[I];
            connectLine.Remove(_l.Key, _l.Value);
            _l.Key.Used =false;
            _l.Key.Sa.Hover = false;
            TargetGame.PutLine(_l.Value);
        }
    }


    /// <summary>
    /// Draws the open link from this dot toward the touch point, at most maxMag long.
    /// </summary>
    private void DrawLastline(ConnectionLine conn, Vector3 touchPos, float _z, VectorI[] dirs)
    {
        var localP1 = localPosition;
        localP1.z = _z;
        conn.localP1 = localP1;
        touchLocalPos = transform.parent.InverseTransformPoint(touchPos);
        touchLocalPos.z = _z;
        conn.localP2 = Vector3.ClampMagnitude(touchLocalPos - localP1, maxMag) + localP1;


        var lineDir = TargetGame.LINE_DIR;
        // Outside the eight-direction modes, the segment points at the nearest valid neighbour
        // cell in dirs, with length min(touch distance, maxMag).
        if (lineDir != MoveDirections.M8_HVD && lineDir != MoveDirections.M8_HVDzigzag)
        {
            Vector3 nearLocalPos = Vector3.zero;
            float minSqrd = float.MaxValue;
            tvi.Set(x, y);
            if (dirs == null)
                dirs = VectorI.SeparateDirsKeys;


            foreach (VectorI dir in dirs)
            {
                if (TargetGame.ValidCoordiante_AllGrid(0, tvi + dir))
                {
                    Vector2 v = TargetGame.GetGridLocalPos(x + dir.x, y + dir.y);
                    float sqrDist = MathFix.SqrDistanceTo32_FIX(v, (Vector2)touchLocalPos);
                    if (sqrDist < minSqrd)
                    {
                        minSqrd = sqrDist;
                        nearLocalPos = v;
                    }
                }
            }
            conn.localP2 = MathFix.Normalize_FIX(nearLocalPos - localP1) * Math.Min(MathFix.DistanceTo32_FIX(touchLocalPos, localP1), maxMag) + localP1;
        }
        else
            conn.localP2 = Vector3.ClampMagnitude(touchLocalPos - localP1, maxMag) + localP1;

    }

    static float maxMag;


    /// <summary>
    /// Extends the line toward the touched point and links dots through ConnectTo itself.
    /// </summary>
    private Dot CastNear(
        MyTouchModule.MyTouch touch, ref MyDoubleList<Dot, ConnectionLine> connectLine, ref float backTimeOut)
    {
        var dot = TargetGame.gameTouchZone.GetDotByTouch(touch);
        var last = connectLine.Last();

        if (last.Key == dot ||
            (dot != null && TargetGame.gameTouchZone.ObjectIsFar(dot, last.Key, touch)))
            return null;

        // Resting on a dot already in the line builds backTimeOut at 3*dt. Past 1 (about a third
        // of a game second) the line is cut back to just after that dot.
        if (dot != null && connectLine.ContainsKey(dot))
        {
            backTimeOut += TargetGame.GameDeltaTime * 3;
            if (backTimeOut > 1)
            {
                int cindex = connectLine.listKeys.FindIndex(c => c == dot);
                TargetGame.uimanager.PlayTouchDisabler(TargetGame.uimanager.WorldToUI(connectLine.listKeys[cindex].transform.position));
                backTimeOut = 0;
                RemoveFrom(cindex + 1, ref connectLine);
            }
            return null;
        }
        else if (dot == this)
            return null;
        else
            backTimeOut = 0;

        if (TargetGame.gameTouchZone.Contains(last.Key, touch))
            return null;
        // Each pass adds one neighbour of the current last dot, so a fast swipe fills any skipped
        // cells. The loop stops at the touched dot, at an invalid or disallowed direction, at the
        // board edge, or at an unsuitable dot.
        while (true)
        {
            last = connectLine.Last();
            if (last.Key == dot)
                return null;
            Vector2 vdist = last.Key.localPosition2;

            if (dot != null)
                vdist = dot.localPosition2 - vdist;
            else
            {
                var vec = TargetGame.gameCamera.ScreenToWorldPoint(touch.position);
                vdist = TargetGame.worldGenerator.WorldPointToLocalPos(vec) - vdist;
            }

            float angle = 0;
            // The angle runs clockwise from the map's up axis, which MapRotation rotates in steps
            // of 90 degrees.
            if (!TargetGame.worldGenerator.AnchorParentedToEnviroment)
            {
                angle = Vector2.Angle(MyVector2.up, vdist);
                if (vdist.x < 0)
                    angle = 360 - angle;
            }
            else
            {
                switch (TargetGame.map.MapRotation)
                {
                    case 0:
                        {
                            angle = Vector2.Angle(MyVector2.up, vdist);
                            if (vdist.x < 0)
                                angle = 360 - angle;

                        }
                        break;
                    case 1:
                        {
                            angle = Vector2.Angle(MyVector2.left, vdist);
                            if (vdist.y < 0)
                                angle = 360 - angle;
                        }
                        break;
                    case 2:
                        {
                            angle = Vector2.Angle(MyVector2.down, vdist);
                            if (vdist.x >= 0)
                                angle = 360 - angle;

                        }
                        break;
                    case 3:
                        {
                            angle = Vector2.Angle(MyVector2.right, vdist);
                            if (vdist.y >= 0)
                                angle = 360 - angle;
                        }
                        break;
                }
            }

            // The angle is split into eight 45-degree sectors; for example, 30 degrees gives (1,1)
            // and 270 gives (-1,0).
            if (angle < 22.5f || angle >= 337.5)
                tvi.Set(0, 1);
            else if (angle >= 22.5f && angle < 67.5f)
                tvi.Set(1, 1);
            else if (angle >= 67.5f && angle < 112.5f)
                tvi.Set(1, 0);
            else if (angle >= 112.5f && angle < 157.5f)
                tvi.Set(1, -1);
            else if (angle >= 157.5f && angle < 202.5f)
                tvi.Set(0, -1);
            else if (angle >= 202.5 && angle < 247.5)
                tvi.Set(-1, -1);
            else if (angle >= 247.5 && angle < 292.5)
                tvi.Set(-1, 0);
            else if (angle >= 292.5 && angle < 337.5)
                tvi.Set(-1, 1);
            if (!VectorI.Dirs.ContainsKey(tvi))
                return null;
            if (connectLine.Count > 1)
            {
                VectorI[] check = GetDIRS(ref connectLine);
                if (!check.Contains(tvi))
                    return null;
            }


            if (TargetGame.ValidCoordiante_AllGrid(0, last.Key.x + tvi.x, last.Key.y + tvi.y))
            {
                if (AllowNotAnimat(TargetGame.GRID(last.Key.x + tvi.x, last.Key.y + tvi.y), ref connectLine))
                    connectLine.Last().Key.ConnectTo(TargetGame.GRID(last.Key.x + tvi.x, last.Key.y + tvi.y), ref connectLine);
                else
                    return null;
            }
            else
                return null;
        }
    }


    /// <summary>
    /// A candidate must share the first dot's type, must not be moving or used, and must not
    /// already be linked.
    /// </summary>
    bool AllowNotAnimat(Dot o, ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        return o && o.CompareID == connectLine[0].Key.CompareID && !o.IsAnimating && !o.Used
            && !connectLine.ContainsKey(o);
    }
    bool AllowAndAnimat(Dot o, ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        return o && o.CompareID == connectLine[0].Key.CompareID && !o.Used && !connectLine.ContainsKey(o);
    }

    /// <summary>
    /// The new link copies the colour of the previous one, so the whole line keeps the first dot's
    /// colour.
    /// </summary>
    void ConnectTo(Dot dot,ref MyDoubleList<Dot, ConnectionLine> connectLine)
    {
        dot.Used = true;
        dot.Sa.Hover = true;
        connectLine.Add(dot, dot.CreateLine(connectLine.Last().Value.Color));
    }


    /// <summary>
    /// Every dot has this field, but a session uses the list of the dot that received OnDown and
    /// passes it to the others by reference.
    /// </summary>
    MyDoubleList<Dot, ConnectionLine> connectLine = new MyDoubleList<Dot, ConnectionLine>();
}
