/// <summary>
/// Simulates a forest on one hex, storing its age, damage, state and clearing flag per hex in item
/// data. The 10-second planet tick moves the state through a growth and seasonal cycle driven by
/// the life-condition check. Young forests age while conditions are OK. Grown forests heal and
/// return to summer when conditions are OK, and gather damage that pushes them through fall and
/// winter to death when they are not. Healthy grown forests also seed new forests through short
/// random walks over neighbor hexes. The stored state picks the model set to spawn, and in dev mode
/// debug keys can force a state on a selected hex and its forest neighbors.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentForest : CItem_Content
{
    /// <summary>
    /// _8_None means no debug key was pressed in Update_IfSelected, and IsAliveAndVisible treats it
    /// as not alive.
    /// </summary>
    public enum State : int
    {
        _0_Baby = 0,
        _1_YoungSummer = 1,
        _2_YoungWinter = 2,
        _3_Summer = 3,
        _4_Fall = 4,
        _5_Winter = 5,
        _6_Spring = 6,
        _7_Dead = 7,
        _8_None = 8
    }
    
    public CItem_ContentForest()
      : base()
    {
        isDestructibleAuto = true;
    }
    
    public CAssetModels modelsYoungSummer;
    
    public CAssetModels modelsYoungWinter;
    
    public CAssetModels modelsFall;
    
    public CAssetModels modelsWinter;
    
    public CAssetModels modelsSpring;
    
    public CAssetModels modelsDead;
    
    /// <summary>
    /// Healing clamps damage to at most this value, and Fall turns to Winter only once damage goes
    /// above it.
    /// </summary>
    public const int damagesFallToWinter = 6;
    
    /// <summary>
    /// Damage at or above this marks the forest Dead; a dead young forest is removed at this value,
    /// while a grown one stays until damage reaches dataDamages.valueMax.
    /// </summary>
    public const int damagesToDeath = 25;
    
    /// <summary>
    /// Age a baby needs to reach YoungSummer; Build writes this age directly, so placed forests
    /// skip the baby stage.
    /// </summary>
    public const int ageBaby = 10;
    
    public CItemData dataAge = new CItemData(5, 31);
    
    public CItemData dataDamages = new CItemData(5, 31);
    
    public CItemData dataState = new CItemData(4, 8);
    
    public CItemData dataIsClearing = new CItemData(1, 1);
    
    public float density = 0.7f;
    
    public CLifeConditions lifeConditions = new CLifeConditions();
    
    /// <summary>
    /// Split over dataAge.valueMax aging steps, so one step is due every durationToGrowAdult /
    /// valueMax seconds of tick period.
    /// </summary>
    public float durationToGrowAdult = 300f;
    
    /// <summary>
    /// Split over dataDamages.valueMax steps, so one damage or healing step is due every
    /// durationToDisapear / valueMax seconds.
    /// </summary>
    public float durationToDisapear = 900f;
    
    /// <summary>
    /// Multiplies the damage steps when the condition result is a failure other than Dormant or
    /// Dead.
    /// </summary>
    public int badConditionSpeedMult = 5;
    
    /// <summary>
    /// Average seconds between spread attempts for a healthy grown forest.
    /// </summary>
    public float durationToSpread = 15f;
    
    public bool spawnGrass = true;
    
    public float nbTreeO2 = 1f;
    
    /// <summary>
    /// Reused neighbor buffer, filled by GetNeighborsCoords in both the spread walk and the debug
    /// state copy.
    /// </summary>
    private int2[] _neis = new int2[7];
    
    /// <summary>
    /// Holds the viability text so it is rebuilt only when the viability value changes.
    /// </summary>
    private CStringFast strViability = new CStringFast(32);
    
    public string GetForestCaracs()
    {
        // Each flag is true when the allowed range [waterMin, waterMax] reaches across one
        // threshold step (0, 1e-05, 0.0001, 0.001, 0.01). With waterMin 0 and waterMax 0.005,
        // None, Arid and Damp are true but Saturated is false.
        bool needsNoWater = this.lifeConditions.waterMin <= 0f && this.lifeConditions.waterMax >= 1e-05f;
        bool needsAridGround = this.lifeConditions.waterMin <= 1e-05f && this.lifeConditions.waterMax >= 0.0001f;
        bool needsDampGround = this.lifeConditions.waterMin <= 0.0001f && this.lifeConditions.waterMax >= 0.001f;
        bool needsSaturatedGround = this.lifeConditions.waterMin <= 0.001f && this.lifeConditions.waterMax >= 0.01f;
        // Null parts concatenate as empty. A comma goes between Arid and whichever wetter label
        // follows, and before Saturated when Arid or Damp is present; the None label gets no
        // separator.
        string groundsList =
        (needsNoWater ? SLoc.Get("GroundWater_None") : null) +
        (needsAridGround ? SLoc.Get("GroundWater_Arid") : null) +
        (needsAridGround && (needsDampGround || needsSaturatedGround) ? ", " : null) +
        (needsDampGround ? SLoc.Get("GroundWater_Damp") : null) +
        ((needsAridGround || needsDampGround) && needsSaturatedGround ? ", " : null) +
        (needsSaturatedGround ? SLoc.Get("GroundWater_Saturated") : null);
        // Shore notes are added only when a proximity limit is actually set: a minimum above 0 or
        // a maximum below 3.
        return SLoc.Get("UI_Tooltip_Item_Forest", lifeConditions.temperatureMin, lifeConditions.temperatureGrow, lifeConditions.temperatureMax, groundsList) +
            (lifeConditions.waterProximityMin > 0 ? SLoc.Get("UI_Tooltip_Item_Forest_TooFarFromShore") : null) +
            (lifeConditions.waterProximityMax < 3 ? SLoc.Get("UI_Tooltip_Item_Forest_NotOnShore") : null);
    }
    
    public override void RefreshTexts()
    {
        // The base call rebuilds localizedDesc first, so the forest traits are appended to a fresh
        // description on every refresh.
        base.RefreshTexts();
        { localizedDesc += GetForestCaracs(); }
    }
    
    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        CItem_ContentForest.State state = (CItem_ContentForest.State)dataState.GetValue(coords);
        CLifeConditions.Result cond = lifeConditions.Check(this, coords, false, state);
        // With an OK result, YoungSummer reads as growing and every other state as healthy. For a
        // failing result, a key named after the result is tried first, with a generic
        // bad-condition text as the fallback.
        string text = cond == CLifeConditions.Result.OK ? SLoc.Get(state == CItem_ContentForest.State._1_YoungSummer ? "UI_Selection_Forest_ConditionOK_Growing" : "UI_Selection_Forest_ConditionOK_Healthy") : ((SLoc.GetOrNull("UI_Selection_Forest_Condition_" + cond.ToString(), new object[]{})) ?? SLoc.Get("UI_Selection_Forest_ConditionBadOthers"));
        text = SLoc.Get("UI_Selection_Forest_Condition", text);
        if ((GGame.debugDevMode))
        {
            text = (text +
            "\n\n(Debug) Forest AGE=" + dataAge.GetValue(coords).ToString() + "/" + dataAge.valueMax.ToString() +
            "\n(Debug) Damages  =" + dataDamages.GetValue(coords).ToString() + "/" + dataDamages.valueMax.ToString() +
            "\n(Debug) State=" + dataState.GetValue(coords).ToString() + "/" + dataState.valueMax.ToString() + " (" + ((CItem_ContentForest.State)dataState.GetValue(coords)).ToString() + ")" +
            "\n(Debug) Clearing=" + dataIsClearing.GetValue(coords).ToString() +
            "\n(Debug) Condition=" + cond.ToString());
        }
        uiSelection.textAdditional.Set(text);
    }
    
    /// <summary>
    /// Turns a tick length into a whole number of actions, using the fractional part as a
    /// probability. With callPeriod 10 and actionPeriod 4 the ratio is 2.5, so the result is 2, or
    /// 3 half the time, and the average equals the ratio.
    /// </summary>
    public int GetRandomNbActions(float callPeriod, float actionPeriod)
    {
        float nbPeriodsPerAction = callPeriod / actionPeriod;
        return ((int)nbPeriodsPerAction) + ((UnityEngine.Random.value < nbPeriodsPerAction % 1f) ? 1 : 0);
    }
    
    public override void Update_IfVisible(int2 coords, System.Collections.Generic.List<UnityEngine.Transform> modelsTrs, bool updateAtBuild = false)
    {
        sound?.PlayLooped(coords);
        base.Update_IfVisible(coords, modelsTrs, updateAtBuild);
    }
    
    public override void Update10s_Planet(int2 coords, float period)
    {
        // stateSource keeps the starting state so the new state is written, and visuals refreshed,
        // only when it changed.
        CItem_ContentForest.State stateCurrent = (CItem_ContentForest.State)dataState.GetValue(coords);
        CItem_ContentForest.State stateSource = stateCurrent;
        // Baby counts as young here, so babies age but never spread.
        bool isYoung = stateCurrent == CItem_ContentForest.State._1_YoungSummer || stateCurrent == CItem_ContentForest.State._2_YoungWinter || stateCurrent == CItem_ContentForest.State._0_Baby;
        CLifeConditions.Result cond = lifeConditions.Check(this, coords, false, stateCurrent);
        if (isYoung && cond == CLifeConditions.Result.OK)
        {
            int nbActions = GetRandomNbActions(period, durationToGrowAdult / dataAge.valueMax);
            // A baby counts age up to ageBaby; an older young forest keeps aging until
            // IncrementIFP returns true.
            if (stateCurrent == CItem_ContentForest.State._0_Baby)
            {
                dataAge.IncrementIFP(coords, nbActions);
                if (dataAge.GetValue(coords) >= CItem_ContentForest.ageBaby)
                {
                    stateCurrent = CItem_ContentForest.State._1_YoungSummer;
                }
            }
            else if (dataAge.IncrementIFP(coords, nbActions))
            {
                // Clearing isYoung lets the forest spread in this same tick and changes the
                // removal threshold used below.
                stateCurrent = CItem_ContentForest.State._6_Spring;
                isYoung = false;
            }
        }
        int damages = dataDamages.GetValue(coords);
        int dmgs = damages;
        // Damage and healing share one random step count per tick, and each branch applies at most
        // one state transition.
        int nbActionsDmg = GetRandomNbActions(period, durationToDisapear / dataDamages.valueMax);
        if (nbActionsDmg > 0)
        {
            if (cond == CLifeConditions.Result.OK)
            {
                // Healing pulls damage into 0..damagesFallToWinter, so 20 damage with 2 steps
                // drops straight to 6. Spring becomes Summer only once damage reaches 0.
                damages = UnityEngine.Mathf.Clamp(damages - nbActionsDmg, 0, CItem_ContentForest.damagesFallToWinter);
                if (stateCurrent == CItem_ContentForest.State._2_YoungWinter)
                {
                    stateCurrent = CItem_ContentForest.State._1_YoungSummer;
                }
                else if (stateCurrent == CItem_ContentForest.State._4_Fall || stateCurrent == CItem_ContentForest.State._5_Winter)
                {
                    stateCurrent = CItem_ContentForest.State._6_Spring;
                }
                else if (stateCurrent == CItem_ContentForest.State._6_Spring && damages == 0)
                {
                    stateCurrent = CItem_ContentForest.State._3_Summer;
                }
            }
            else
            {
                // Dormant and Dead results add damage at the base rate; any other failure adds it
                // badConditionSpeedMult times faster.
                if (cond != CLifeConditions.Result.Dormant && cond != CLifeConditions.Result.Dead)
                {
                    nbActionsDmg *= badConditionSpeedMult;
                }
                // With the default multiplier of 5, one step takes a Summer forest from 5 to 10
                // damage and it becomes Fall. On a later tick Fall becomes Winter, because the
                // damage is then above 6.
                damages = UnityEngine.Mathf.Min(damages + nbActionsDmg, dataDamages.valueMax);
                if (damages >= CItem_ContentForest.damagesToDeath)
                {
                    stateCurrent = CItem_ContentForest.State._7_Dead;
                }
                else
                {
                    if (stateCurrent == CItem_ContentForest.State._1_YoungSummer)
                    {
                        stateCurrent = CItem_ContentForest.State._2_YoungWinter;
                    }
                    else if (stateCurrent == CItem_ContentForest.State._6_Spring || stateCurrent == CItem_ContentForest.State._3_Summer)
                    {
                        stateCurrent = CItem_ContentForest.State._4_Fall;
                    }
                    else if (stateCurrent == CItem_ContentForest.State._4_Fall && damages > CItem_ContentForest.damagesFallToWinter)
                    {
                        stateCurrent = CItem_ContentForest.State._5_Winter;
                    }
                }
            }
        }
        // Only grown forests in good conditions spread, using the isYoung value updated above.
        if (!isYoung && cond == CLifeConditions.Result.OK)
        {
            int nbActionsSpread = GetRandomNbActions(period, durationToSpread);
            if (nbActionsSpread > 0)
            {
                // The walk length is ceil(r^5 * 8), which favors short walks. A draw of 0.5 gives
                // 1 step, 0.9 gives ceil(4.72) = 5 steps, and a draw of 0 gives no walk at all.
                int neiStep = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Pow(SMisc.Random(coords.x, coords.y, UnityEngine.Time.frameCount), 5f) * 8f);
                for (int i = 0; i < nbActionsSpread; i++)
                {
                    // Every spread action starts its walk from this forest's own hex.
                    int2 currentCoords = coords;
                    for (int j = 0; j < neiStep; j++)
                    {
                        // Each step's neighbor pick is seeded by position, frame, step and action
                        // index, so separate walks in one frame can diverge.
                        int neiIndex = SMisc.RandomInt(currentCoords.x, currentCoords.y, UnityEngine.Time.frameCount, j + i * 37);
                        int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(currentCoords, _neis, true);
                        if (nbNeis == 0)
                        {
                            break;
                        }
                        currentCoords = _neis[neiIndex % nbNeis];
                        // Only the last hex of the walk is tested, against the conditions a new
                        // baby would need, and a forest is created there only if it passes.
                        if (j + 1 == neiStep && lifeConditions.Check(this, currentCoords, true, CItem_ContentForest.State._0_Baby) == 0)
                        {
                            CreateForest(currentCoords);
                        }
                    }
                }
            }
        }
        // Removal replaces the per-field writes below, because CreateForest clears the hex's
        // content and data.
        if (stateCurrent == CItem_ContentForest.State._7_Dead && damages >= (isYoung ? CItem_ContentForest.damagesToDeath : dataDamages.valueMax))
        {
            CreateForest(coords, false);
        }
        else
        {
            if (damages != dmgs)
            {
                dataDamages.SetValue(coords, damages);
            }
            if (stateCurrent != stateSource)
            {
                dataState.SetValue(coords, (int)stateCurrent);
                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Visuals | SViewArea.FlagsUpdate.Color);
            }
        }
        // Living forests turn a dirt ground under them into grass on each tick.
        if (spawnGrass && stateCurrent != CItem_ContentForest.State._7_Dead && SSingleton<SWorld>.Inst.GetGround(coords) == GItems.itemDirt)
        {
            GItems.itemGrass.Create(coords);
        }
        // IsClearing depends only on coords, so this rare check (a frame-seeded draw under 0.01)
        // can only set the flag, and only on hexes whose fixed draw exceeds density.
        if (SMisc.Random(coords.x, coords.y, UnityEngine.Time.frameCount) < 0.01f && dataIsClearing.GetValue(coords) == 0 && this.IsClearing(coords))
        {
            dataIsClearing.SetValue(coords, 1);
            SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Visuals | SViewArea.FlagsUpdate.Content);
        }
    }
    
    /// <summary>
    /// If several debug keys are down, the last one tested, which is the highest state, wins. The
    /// state is applied only in dev mode and is copied to adjacent hexes that hold this same forest
    /// item.
    /// </summary>
    public override bool Update_IfSelected(int2 coords, int index)
    {
        CItem_ContentForest.State stateDbg = CItem_ContentForest.State._8_None;
        if (GInputs.forestState0.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._0_Baby;
        }
        if (GInputs.forestState1.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._1_YoungSummer;
        }
        if (GInputs.forestState2.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._2_YoungWinter;
        }
        if (GInputs.forestState3.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._3_Summer;
        }
        if (GInputs.forestState4.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._4_Fall;
        }
        if (GInputs.forestState5.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._5_Winter;
        }
        if (GInputs.forestState6.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._6_Spring;
        }
        if (GInputs.forestState7.IsKeyDown())
        {
            stateDbg = CItem_ContentForest.State._7_Dead;
        }
        if (stateDbg != CItem_ContentForest.State._8_None && (GGame.debugDevMode))
        {
            dataState.SetValue(coords, (int)stateDbg);
            SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Visuals | SViewArea.FlagsUpdate.Content);
            int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
            for (int i = 0; i < nbNeis; i++)
            {
                if ((object)SSingleton<SWorld>.Inst.GetContent(_neis[i]) == (object)this)
                {
                    dataState.SetValue(_neis[i], (int)stateDbg);
                    SSingleton<SViewArea>.Inst.OnChangeHex(_neis[i], SViewArea.FlagsUpdate.Visuals | SViewArea.FlagsUpdate.Content);
                }
            }
        }
        return base.Update_IfSelected(coords, index);
    }
    
    public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int index)
    {
        // Shows viability as a percentage (0.5 reads as 50) tinted from reddish at 0 to green at
        // 1.
        float viability = lifeConditions.GetViability(this, coords);
        if (strViability.IsModified(viability))
        {
            strViability.Set(SLoc.Get("UI_MouseInfo_Trees", UnityEngine.Mathf.RoundToInt(viability * 100f)));
        }
        UnityEngine.Color col = UnityEngine.Color.Lerp(new UnityEngine.Color(1, 0.3f, 0.3f), UnityEngine.Color.green, viability);
        SSceneSingleton<SSceneUIOverlay>.Inst.ShowMouseInfo(strViability.ToString(), col);
        return base.Update_TryToBuild(coords, coordsLastFrame, index);
    }
    
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);
        // A placed forest starts at YoungSummer (state 1) with baby age already reached.
        dataAge.SetValue(coords, CItem_ContentForest.ageBaby);
        dataState.SetValue(coords, 1);
        SSingleton<SItems>.Inst.OnChangeContent(this, coords, EModification.replaced);
    }
    
    public override void SpawnContentModels(UnityEngine.Transform parentTr, System.Collections.Generic.List<UnityEngine.Transform> hexModelsTrs, int2 coords)
    {
        CAssetModels modelsAlt = null;
        CItem_ContentForest.State state = (CItem_ContentForest.State)dataState.GetValue(coords);
        // Babies and clearings spawn no model at all.
        if (state == CItem_ContentForest.State._0_Baby || dataIsClearing.GetValue(coords) == 1)
        {
            return;
        }
        // Order matters. Each call matches the current state, and if that state has no models it
        // rewrites the state to a fallback that a later call can match. For example, Fall with
        // neither fall nor winter models passes through Winter to Summer and uses the base models.
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._7_Dead, modelsDead, CItem_ContentForest.State._3_Summer);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._2_YoungWinter, modelsYoungWinter, CItem_ContentForest.State._1_YoungSummer);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._1_YoungSummer, modelsYoungSummer, CItem_ContentForest.State._3_Summer);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._4_Fall, modelsFall, CItem_ContentForest.State._5_Winter);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._5_Winter, modelsWinter, CItem_ContentForest.State._3_Summer);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._6_Spring, modelsSpring, CItem_ContentForest.State._3_Summer);
        this.GetModelIFP(ref state, ref modelsAlt, CItem_ContentForest.State._3_Summer, this.models, CItem_ContentForest.State._3_Summer);
        CTransform tr = SSingleton<SWorld>.Inst.GetHexTransform(coords, false);
        if (this.models != null)
        {
            // Variation and rotation are seeded by coords, so a hex shows the same model each time
            // it respawns, unless forcedOrientation is 0 or more.
            int variation = SMisc.RandomInt(coords.x, coords.y);
            UnityEngine.Transform modelTr = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(modelsAlt.GetAt(variation), tr.pos, tr.rot, parentTr).transform;
            modelTr.Rotate(0f, (this.forcedOrientation < 0f) ? SMisc.Random(coords.x, coords.y) * 360f : this.forcedOrientation, 0f, UnityEngine.Space.Self);
            hexModelsTrs.Add(modelTr);
        }
    }
    
    /// <summary>
    /// Sets modelsToSpawn only when the state matches and models exist; when they are missing it
    /// redirects the state instead.
    /// </summary>
    private void GetModelIFP(ref CItem_ContentForest.State stateCurrent, ref CAssetModels modelsToSpawn, CItem_ContentForest.State stateToCheck, CAssetModels modelsOfState, CItem_ContentForest.State alternativeState)
    {
        if (stateCurrent == stateToCheck)
        {
            if (modelsOfState == null)
            {
                stateCurrent = alternativeState;
                return;
            }
            modelsToSpawn = modelsOfState;
        }
    }
    
    /// <summary>
    /// Passing add = false removes the forest by writing content id 0. Either way the hex's data
    /// word is zeroed before the clearing flag is written, so the flag survives the reset.
    /// </summary>
    private void CreateForest(int2 coords, bool add = true)
    {
        GHexes.contentId[coords.x, coords.y] = add ? this.id : (byte)0;
        GHexes.contentData[coords.x, coords.y] = 0u;
        dataIsClearing.SetValue(coords, this.IsClearing(coords) ? 1 : 0);
        SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Visuals | SViewArea.FlagsUpdate.Content);
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
        if (add)
        {
            GAchievements.achFirstTree.SetAchievement();
        }
    }
    
    private bool IsClearing(int2 coords)
    {
        // The result is fixed per hex; a higher density leaves fewer clearings.
        return SMisc.Random(coords.x, coords.y) > this.density;
    }
    
    public override UnityEngine.Color GetColorWorld(int2 coords)
    {
        UnityEngine.Color col = GetColorGroundMesh(coords);
        if (dataIsClearing.GetValue(coords) == 0)
        {
            col = UnityEngine.Color.Lerp(col, colorItem, colorWorld_itemRate);
        }
        // Ice is blended in at up to half weight: an ice value of 1 or more gives a 50% mix toward
        // the ice color.
        return UnityEngine.Color.Lerp(col, GView.colorIce.ColorGamma, UnityEngine.Mathf.Clamp01(SSingleton<SWorld>.Inst.GetIceValue(coords) * 0.5f));
    }
    
    public override bool IsSelectable(int2 coords)
    {
        // Clearings and babies have no model and cannot be selected.
        return base.IsSelectable(coords) && dataIsClearing.GetValue(coords) == 0 && dataState.GetValue(coords) != (int)CItem_ContentForest.State._0_Baby;
    }
    
    public bool IsAliveAndVisible(int2 coords)
    {
        // Only Baby, Dead and None count as not alive and visible.
        CItem_ContentForest.State state = (CItem_ContentForest.State)dataState.GetValue(coords);
        switch (state)
        {
            case State._0_Baby:
            case State._7_Dead:
            {
                return false;
            }
        }
        return state != CItem_ContentForest.State._8_None;
    }
}
