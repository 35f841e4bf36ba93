/*
 * Runs one depot drone that carries containers between stacks on hexes in the depot's range and
 * stacks on vehicles at way stops. Update drives a state machine (AtHome, Taking, Giving,
 * GoBackHome). TryStartTaking calls Search, which scores every matching stack as a source (lowest
 * wins) and a destination (highest wins), then reserves containers on both stacks through
 * nbToBeTaken and nbToBeGiven. Update releases those reservations as containers move or when a
 * stack stops being usable. Moves are timed in simulation units by SetupMove, and Draw
 * interpolates a transform along an eased, arched path. Only id, depot index and depot coordinates
 * are saved, so a loaded drone starts in the default AtHome state.
 */
using System.Collections.Generic;
using UnityEngine;

public class CDrone : IPoolTarget{

    /// <summary>
    /// Next id handed out by the building constructor through post-increment. The load constructor
    /// reads its id without touching this counter.
    /// </summary>
    public static int idMax;
    /// <summary>
    /// Shared by all drones; its Check() gates how often the invalid-model error in
    /// UpdateCurrentTransform is logged.
    /// </summary>
    private static CDelayCheck errorTimer;
    public int PoolModelId{ get; set; }
    public int id;
    public int2 depotCoords;
    /// <summary>
    /// Slot of this drone in its depot; it must stay below depot.nbDrones for CheckIsValid. Slot 0
    /// alone shows drowning warnings and refreshes depot priority, and each slot adds 0.01 to
    /// travel time in SetupMove.
    /// </summary>
    private int droneDepotIndex;
    private CTransform homeTransform;
    private CItem_ContentDepot depot;
    private float priorityRefreshWait; // -: score done / +: not done yet
    /// <summary>
    /// Null unless ComputeNeigbors stored a list; GetNeisDelta then falls back on the shared
    /// tables.
    /// </summary>
    private List<int2> _neisDelta;
    /// <summary>
    /// Neighbor index where a destination was last found; Search and TryToGetRidOfContainers start
    /// scanning just after it, so the starting neighbor rotates.
    /// </summary>
    private int _iNei_LastGivenTo;
    /// <summary>
    /// Simulation-time countdown; TryStartTaking resets it, and AtHome or GoBackHome drones only
    /// search once it is at or below zero.
    /// </summary>
    private float searchCooldown;
    public State state;
    public TransportStep takeFrom;
    public TransportStep giveTo;
    /// <summary>
    /// startTime and endTime bound the current move; Update treats simulation time passing endTime
    /// as arrival.
    /// </summary>
    private double startTime;
    private double endTime;
    /// <summary>
    /// Item of the reserved source stack, captured when a job starts; both stacks must keep holding
    /// this item or the job is cancelled.
    /// </summary>
    public CItem containerItem;
    /// <summary>
    /// A zero startTransform, set by SetupMove, tells UpdateCurrentTransform to begin the move from
    /// the current drawn position.
    /// </summary>
    private CTransform startTransform;
    private CTransform endTransform;
    private CTransform endTransformSmoothed;
    private CTransform currentTransform;
    /// <summary>
    /// Frame of the last Draw; drawing on consecutive frames lets motion continue smoothly instead
    /// of being rebuilt from the step positions.
    /// </summary>
    private int lastFrameDrawn;
    private Vector3 objectiveDelta;
    public int nbContainersTotal = 1; // how many collected for this order
    public int nbContainersCurrently = 1; // current number of containers.  0 means he's empty (besides the one at his feet)
    /// <summary>
    /// Points at one stack as a stacks container plus an index, with its hex and the vehicle that
    /// owns it, if any. Stack returns a ref, so writes through it change the array element itself.
    /// </summary>
    public struct TransportStep{
        public int2 coords;
        public CVehicle vehicle; // can be null
        public CStacks stacks;
        public int stackId;
        public ref CStack Stack => ref stacks.stacks[stackId];
        /// <summary>
        /// A vehicle step is only valid while a way stop still stands at coords, and a hex step
        /// only while a stock content is there.
        /// </summary>
        public bool CheckIfValid(){
            CItem_Content depotOrVehicle = SSingleton<SWorld>.Inst.GetContent(coords);
            return (vehicle != null && depotOrVehicle is CItem_WayStop) || (vehicle == null && depotOrVehicle is CItem_ContentStock);
        }
    }
    public enum State{
        AtHome,
        Taking, // going to a source to take a container
        Giving, // going to a depot to give the container
        GoBackHome,
    }

    /// <summary>
    /// True while the depot reference still matches the content id at depotCoords and this slot
    /// still exists.
    /// </summary>
    public bool CheckIsValid(){
        return depot != null && GHexes.ContentId(depotCoords) == depot.id && this.droneDepotIndex < depot.nbDrones;
    }
    /// <summary>
    /// Releases this drone's reservations. While Taking, the source loses the containers not yet
    /// picked up and the destination loses the whole order. While Giving, the carried containers
    /// are dropped straight into the destination stack.
    /// </summary>
    public void OnDroneRemoved(){
        if(state == State.Taking){
            takeFrom.Stack.nbToBeTaken -= (nbContainersTotal - nbContainersCurrently);
            giveTo.Stack.nbToBeGiven -= nbContainersTotal;
        }
        if(state == State.Giving){
            giveTo.Stack.nbToBeGiven -= nbContainersCurrently;
            giveTo.Stack.Add(nbContainersCurrently);
            SSingleton<SViewArea>.Inst.OnChangeHex(giveTo.coords, SViewArea.FlagsUpdate.Containers);
        }
    }
    /// <summary>
    /// Adds to the _DroneCheck counters the same amounts that OnDroneRemoved would release, so
    /// summing over all drones gives the reservations drones should hold.
    /// </summary>
    public void CheckCorruption_ReportDroneContainers(){
        // Taking
        if(state == State.Taking){
            takeFrom.Stack.nbToBeTaken_DroneCheck += (nbContainersTotal - nbContainersCurrently);
            giveTo.Stack.nbToBeGiven_DroneCheck += nbContainersTotal;
        }
        // Giving
        if(state == State.Giving){
            giveTo.Stack.nbToBeGiven_DroneCheck += nbContainersCurrently;
        }
    }

//============================================================================== neis

    // delta to apply to depotCoords to get neigbors coords.  e.g. 'neis3[0] == new int2(1,0)'
    public List<int2> GetNeisDelta(){
        // Hex offsets differ between odd and even rows, so the shared tables are chosen by row
        // parity and indexed by range-1; range must be at least 1.
        return _neisDelta ?? ( (this.depotCoords.y % 2 != 0) ? GDrones.neisRef_Odd[depot.range-1] : GDrones.neisRef_Even[depot.range-1] );
    }
    // Get positions of range 1 or 3
    public int2 GetNei(List<int2> neisDelta, int i){
        int2 tmp = neisDelta[i] + this.depotCoords;
        // Only x is wrapped by the world width; y is returned as is.
        tmp.x = SMisc.Mod(tmp.x, GWorld.size.x);
        return tmp;
    }

//============================================================================== Save / Load

    public CDrone(CItem_ContentDepot depot_, int2 depotCoords_, int indexInDepot_){
        // Post-increment, so the first drone built gets id 0.
        this.id = CDrone.idMax++;
        this.droneDepotIndex = indexInDepot_;
        this.depot = depot_;
        this.depotCoords = depotCoords_;
        Init();
    }
    /// <summary>
    /// Reads fields in the order Save writes them. If the depot is gone or the slot is out of
    /// range, Init is skipped and CheckIsValid stays false, so Draw and the priority refresh ignore
    /// this drone.
    /// </summary>
    public CDrone(CBinaryReader r){
        id = r.Readint();
        this.droneDepotIndex = r.Readint();
        this.depotCoords = r.Readint2();
        depot = SSingleton<SWorld>.Inst.GetContent(this.depotCoords) as CItem_ContentDepot; // Don't use Assert here, because it makes Ionoa crash with bad savefiles.
        if(depot != null && this.droneDepotIndex < depot.nbDrones){
            Init();
            return;
        }
        Debug.LogWarning($"Drone corrupted. depot={depot} coords={depotCoords} content={SSingleton<SWorld>.Inst.GetContent(depotCoords)} depotIndex={droneDepotIndex}/{depot?.nbDrones??-1}");
    }
    public void Save(CBinaryWriter w){
        w.Write(id);
        w.Write(droneDepotIndex);
        w.Write(depotCoords);
    }
    private void Init(){
        this.homeTransform = this.GetHomeTransform();
        _iNei_LastGivenTo = 0;
    }

//============================================================================== update

    public void ComputeNeigbors(bool alreadyComputed, ref List<int2> neis){
        if(alreadyComputed){
            _neisDelta = neis;
            return;
        }
        var w = SSingleton<SWorld>.Inst;
        w.GetNeighborsInRange_IfNotStandard(this.depotCoords, depot.range, ref _neisDelta);
        neis = _neisDelta;
    }
    public void RecomputeHomeTransform(){
        this.homeTransform = this.GetHomeTransform();
    }
    public void Update() {
        // True once the current move's end time has passed, meaning the drone reached its target.
        bool changeTarget = GMain.simuUnitsTime > endTime;
        this.searchCooldown -= (float)GMain.simuUnitsDeltaTime;

        if(state == State.AtHome){
            if(this.searchCooldown <= 0)
                TryStartTaking();
        }else
        if(state == State.Taking){
            // Containers still reserved at the source but not yet picked up.
            int nbContainersToTake = nbContainersTotal - nbContainersCurrently;
            if(takeFrom.Stack.item != this.containerItem || takeFrom.Stack.nb < nbContainersToTake || !takeFrom.CheckIfValid()){ // stack changed / emptied / destroyed
                // Cancelling releases only the untaken part at both ends; containers already
                // carried stay reserved at the destination and are delivered while Giving.
                takeFrom.Stack.nbToBeTaken -= nbContainersToTake;
                giveTo.Stack.nbToBeGiven -= nbContainersToTake;
                if(nbContainersCurrently > 0){ // deliver the containers already carried
                    state = State.Giving;
                    SetupMove(takeFrom.coords, giveTo.coords);
                }else{
                    state = State.GoBackHome;
                    SetupMove(takeFrom.coords, depotCoords);
                }
            }else
            if(changeTarget){ // arrived at target
                // Takes two at a time from small stacks (nbMax below 10), otherwise one. Example:
                // 3 still to take from a stack of 5 with nbMax 8 takes 2, then a short hop of
                // durationFor2Containers takes the third.
                int count = SMisc.Min(nbContainersToTake, takeFrom.Stack.nb, takeFrom.Stack.nbMax < 10 ? 2 : 1);
                takeFrom.Stack.nb -= count;
                takeFrom.Stack.nbToBeTaken -= count;
                nbContainersCurrently += count;
                SSingleton<SViewArea>.Inst.OnChangeHex(takeFrom.coords, SViewArea.FlagsUpdate.Containers);
                if(nbContainersCurrently >= nbContainersTotal){ // take what we can, stop if drone is full
                    state = State.Giving;
                    SetupMove(takeFrom.coords, giveTo.coords);
                }else{ // take more if the stack as enough: load container, take another, update poly
                    SetupMove(takeFrom.coords, takeFrom.coords, true);
                }
            }
        }else
        if(state == State.Giving){
            // Nb_Left at or below zero means the destination has no room left.
            if(giveTo.Stack.item != this.containerItem || giveTo.Stack.Nb_Left <= 0 || !giveTo.CheckIfValid()){ // stack destroyed or item changed
                Debug.LogWarning($"Drone cannot give {nbContainersCurrently}/{nbContainersTotal} {containerItem?.codeName} to "+takeFrom.coords+" "+takeFrom.Stack.GetDebug());
                // Drops the reservation for the carried containers, then tries to unload them on
                // any neighbor stack of the same item before flying home.
                giveTo.Stack.nbToBeGiven -= nbContainersCurrently;
                TryToGetRidOfContainers();
                state = State.GoBackHome;
                SetupMove(giveTo.coords, depotCoords);
            }else
            if(changeTarget){ // arrived at target
                int count = SMisc.Min(nbContainersCurrently, giveTo.Stack.Nb_Left, giveTo.Stack.nbMax < 10 ? 2 : 1);
                giveTo.Stack.nb += count;
                giveTo.Stack.nbToBeGiven -= count;
                nbContainersCurrently -= count;
                SSingleton<SViewArea>.Inst.OnChangeHex(giveTo.coords, SViewArea.FlagsUpdate.Containers);
                // When the source was a vehicle, delivered containers are counted in its line's
                // statistics.
                takeFrom.vehicle?.line.stats?.AddToPeriod(count);
                if(nbContainersCurrently <= 0){ // finished giving out
                    state = State.GoBackHome;
                    SetupMove(giveTo.coords, depotCoords);
                    // The state is already GoBackHome here, so a found job starts a new trip at
                    // once; otherwise the drone keeps flying home.
                    TryStartTaking();
                }else{ // give out more if we can: unload container, give another, update poly
                    SetupMove(giveTo.coords, giveTo.coords, true);
                }
            }
        }else
        if(state == State.GoBackHome){
            // While returning, a drone can pick up a new job mid-flight once its cooldown expires.
            if(changeTarget)
                state = State.AtHome;
            else
            if(this.searchCooldown <= 0)
                TryStartTaking();
        }
    }

    // can decide the next step : start going to pick a new container
    public void TryStartTaking(bool prioritySearch = false) {
        // Skips busy drones, priority searches by drones already returning, and depots whose first
        // stack holds no item, since that item decides what drones carry.
        if(this.state == State.Giving || this.state == State.Taking || (prioritySearch && this.state == State.GoBackHome)
        || this.depot.GetStack(this.depotCoords, 0).item == null)
            return;
        if(GHexes.water[depotCoords.x, depotCoords.y] > depot.waterLevelStopBuildings){ // Don't start if water drowned the depot
            // Only slot 0 warns, so a drowned depot shows one warning rather than one per drone.
            if(droneDepotIndex == 0)
                SSingleton<SWarnings>.Inst.ShowWarning("Warning_BuildingDrowned", depotCoords, 2, 0.8f);
            return;
        }
        // The random factor of 0.8 to 1.2 spreads the searches of drones that started together.
        this.searchCooldown = GDrones.searchPeriod * Random.Range(0.8f,1.2f);
        int thingsFound = this.Search(prioritySearch);
        if(thingsFound != 0){
            this.containerItem = takeFrom.Stack.item;
            nbContainersCurrently = 0;
            nbContainersTotal = thingsFound;
            this.state = State.Taking;
            // Reserves the whole order at both ends so other drones' searches see the stacks as
            // partly emptied and filled.
            takeFrom.Stack.nbToBeTaken += nbContainersTotal;
            giveTo.Stack.nbToBeGiven += nbContainersTotal;
            SetupMove(depotCoords, takeFrom.coords);
        }
    }

//============================================================================== Search()

    private int Search(bool prioritySearch){
        takeFrom.stacks = giveTo.stacks = null;
        var neisDelta = GetNeisDelta();  int neisCount = neisDelta.Count;
        // Any source must score below 10000 and any destination above -10000 to be picked at all.
        float bestScoreFrom = 10000;
        float bestScoreTo = -10000;
        int  foundPosition_BestIndex = -1;
        for(int i=0 ; i<neisCount ; i++) {
            int iNei = (this._iNei_LastGivenTo+1 + i) % neisCount;
            int2 nei = GetNei(neisDelta, iNei);
            bool foundGiveTo = false;
            CItem_ContentNei content7Hexes = SSingleton<SWorld>.Inst.GetContent(nei) as CItem_ContentNei;
            if(content7Hexes != null)
                nei = content7Hexes.Get7HexCenter(nei);
            // Hex stacks
            CStacks hexStacks = GHexes.stacks[nei.x,nei.y];
            if(hexStacks != null){
                // A priority search only looks at hex stacks on the depot's own hex; vehicle
                // stacks are still examined.
                if(!prioritySearch || nei == depotCoords)
                    SearchStacks(nei, hexStacks, null, ref bestScoreFrom, ref bestScoreTo, ref foundGiveTo);
            }
            // Vehicle stacks
            CItem_WayStop content = SSingleton<SWorld>.Inst.GetContent(nei) as CItem_WayStop;
            if(content != null){
                int vehicleId = content.dataVehicleRegisteredId.GetValue(nei);
                CVehicle vehicle = SSingleton<SWays>.Inst.GetVehicle(vehicleId);
                if(vehicle != null)
                    SearchStacks(nei, vehicle.stacks, vehicle, ref bestScoreFrom, ref bestScoreTo, ref foundGiveTo);
            }
            // Records the last neighbor whose stacks improved the best destination; index 0 is
            // never recorded.
            if(foundGiveTo && iNei != 0)
                foundPosition_BestIndex = iNei;
        }

        if(foundPosition_BestIndex >= 0)
            this._iNei_LastGivenTo = foundPosition_BestIndex;

        if(takeFrom.stacks != null && giveTo.stacks != null && takeFrom.coords != giveTo.coords && bestScoreTo - bestScoreFrom > 19){ // otherwise not interesting enough
            // Between two depot stacks whose expected counts differ by 3 or less, only one
            // container is carried.
            bool dontGoToFarAwayDepot = takeFrom.Stack.IsDepot && giveTo.Stack.IsDepot && !(Mathf.Abs(takeFrom.Stack.Nb_AfterTakenGiven - giveTo.Stack.Nb_AfterTakenGiven) > 3);
            // Otherwise the drone carries what the source will still have, limited by the room
            // left at the destination, and clamped to between 1 and the depot's per-drone
            // capacity.
            return Mathf.Clamp( Mathf.Min(takeFrom.Stack.Nb_AfterTaken, giveTo.Stack.nbMax - giveTo.Stack.Nb_AfterGiven), 1, dontGoToFarAwayDepot ? 1 : depot.nbContainersPerDrone );
        }

        takeFrom.stacks = giveTo.stacks = null;
        return 0;
    }
    /// <summary>
    /// Only stacks holding the depot's transport item are considered, and each is tested both as
    /// source and as destination with the same base score. Comparisons are strict, so on a tie the
    /// stack examined first keeps the slot, and the scan runs from the last index down.
    /// </summary>
    private void SearchStacks(int2 coords, CStacks stacks, CVehicle vehicle, ref float bestScoreFrom, ref float bestScoreTo, ref bool foundGiveTo){
        CItem transport = depot.GetStack(depotCoords, 0).item;
        CStack[] sts = stacks.stacks;

        // pre-compute
        Vector3 shipStackPos = default; Quaternion shipStackRot = default; float shipStackCellOffset = 0;
        // Container-ship stack placement is computed once per vehicle and reused for each of its
        // stacks.
        if(vehicle?.ItemVehicle.containerShipStack == true)
            (shipStackPos, shipStackRot, shipStackCellOffset) = vehicle.GetStackContainerPos_ShipPrecompute();

        for(int i=stacks.stacks.Length-1 ; i>=0 ; i--){
            if(sts[i].item == transport){ // Note: CStack has no item if there's no Content, save & check the neighbors instaed
                float score = SearchStack_GetScoreBase(coords, ref sts[i], vehicle);
                Vector3 containerShipPos = Vector3.zero;
                if(vehicle != null && vehicle.ItemVehicle.containerShipStack)
                    containerShipPos = vehicle.GetStackContainerPos_Ship(shipStackPos, shipStackRot, shipStackCellOffset, i, sts[i].nb);
                    
                if(SearchStack_CheckIfBetter(coords, ref sts[i], true, score, ref bestScoreFrom, vehicle, containerShipPos))
                    SearchStack_AssignStep(coords, stacks, i, vehicle, ref takeFrom);
                if(SearchStack_CheckIfBetter(coords, ref sts[i], false, score, ref bestScoreTo, vehicle, containerShipPos)){
                    SearchStack_AssignStep(coords, stacks, i, vehicle, ref giveTo);
                    foundGiveTo = true;
                }
            }
        }
    }

    /// <summary>
    /// Producers get a low base score, so they are preferred as sources; consumers get a high one,
    /// so they are preferred as destinations. Vehicle stacks are pushed 1000 further both ways. Any
    /// other stack uses the depot priority stored at its hex.
    /// </summary>
    private float SearchStack_GetScoreBase(int2 coords, ref CStack st, CVehicle vehicle){
        return st.IsProducer ? vehicle != null ? -3000 : -2000
            :  st.IsConsumer ? vehicle != null ? +4000 : +3000
            : ((SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentDepot)).dataPriority.GetValue(coords);
    }
    /// <summary>
    /// Rejects a stack that pending work already empties or fills, or whose role forbids the
    /// direction, then adjusts the score and keeps it if it beats the best so far. For hex stacks
    /// each expected container costs 19, so fuller stacks win as sources and emptier ones as
    /// destinations. For container ships, distance times 10 and 2 per container weigh in.
    /// </summary>
    private bool SearchStack_CheckIfBetter(int2 coords, ref CStack st, bool isFrom, float score, ref float bestScore, CVehicle vehicle, Vector3 shipStackPos){
        // Check it's not already taken
        if(isFrom){
            if(st.Empty_AfterTaken || st.IsConsumer)
                return false; // already empty (assigned to be taken) or is a consumer (already full)
        }else{
            if(st.Full_AfterGiven  || st.IsProducer)
                return false; // already full  (assigned to be given) or is a prducer (already empty)
        }

        // Adapt score based on how full the stack is
        if(isFrom){
            if(vehicle == null)
                score -= st.Nb_AfterTakenGiven * 19;
            else
            if(vehicle.ItemVehicle.containerShipStack)
                score += Vector3.Distance(GHexes.Pos(depotCoords), shipStackPos)*10 - st.Nb_AfterTaken*2;
            // Give priority to hexes connected with a secondary supply
            if(st.demand == CStack.Demand.Depot && coords != this.depotCoords && this.depot.dataSecondarySupply.GetValue(coords) != 0 && (this.depot.GetStack(this.depotCoords,0).Nb_AfterGiven > 0.5f*this.depot.GetStack(this.depotCoords,0).nbMax))
                score += 10000;
        }else{
            if(vehicle == null)
                score -= st.Nb_AfterGiven * 19;
            else
            if(vehicle.ItemVehicle.containerShipStack)
                score += -Vector3.Distance(GHexes.Pos(takeFrom.coords), shipStackPos)*10 - st.Nb_AfterGiven*2;
            // Give priority to hexes connected with a secondary supply
            if(st.demand == CStack.Demand.Depot && coords != this.depotCoords && this.depot.dataSecondarySupply.GetValue(this.depotCoords) != 0 && st.Nb_AfterGiven > 0.5f*st.nbMax)
                score += -10000;
        }

        // Better score ?
        bool result = (isFrom && score < bestScore) || (!isFrom && score > bestScore);
        if(result)
            bestScore = score;
        return result;
    }
    private void SearchStack_AssignStep(int2 coords, CStacks stacks, int stackI, CVehicle vehicle, ref TransportStep step){
        step.stacks = stacks;
        step.stackId = stackI;
        step.coords = coords;
        step.vehicle = vehicle;
    }
    
    /// <summary>
    /// The flying pool gets the full model with its animator and effects; any other parent gets the
    /// simple model.
    /// </summary>
    public void InstantiateModel(CPoolModel model, Transform parent){
        if(parent == GDrones.modelsPool.GetModelsParent()){
            model.transform = MonoBehaviour.Instantiate(GDrones.modelDrone.Asset, parent).transform;
            Animator anim;
            model.animator = model.transform.TryGetComponent(out anim) ? anim : null;
            if(model.animator != null){
                model.animator.enabled = true; // default is on
                model.animOn = true;
            }
            model.animOn = false;
            model.fxOnItem = model.transform.GetComponentInChildren<CFxOnItem>();
        }else{
            model.transform = MonoBehaviour.Instantiate(GDrones.modelDroneSimple.Asset, parent).transform;
        }
    }
    public void Draw(){
        // Skips drones of invalid depots or depots whose first model is missing or inactive.
        if(!CheckIsValid() || !(GHexes.modelsContent[depotCoords.x,depotCoords.y]?[0].gameObject.activeInHierarchy??false))
            return;
        CTransform tr = UpdateCurrentTransform();

        // HQ
        if(state == State.AtHome){
            // A drone at home is drawn from the simple pool and plays no flight sound.
            GDrones.modelsSimplePool.Draw(this, tr);
        }else{
            GDrones.modelsPool.Draw(this, tr);
            GAudio.droneFlight?.Play(tr.pos, 1,1); // Rigidbody has Doppler stuff implemented
        }
        // Containers
        if(nbContainersCurrently > 0){
            if(state == State.Taking || state == State.Giving){
                if(nbContainersCurrently != 1)
                    tr.pos -= GHexes.upVector[depotCoords.x,depotCoords.y] * (nbContainersCurrently-1) * GItems.containersSpacing.y;
                CVehicle.Draw_ContainerMesh(containerItem, nbContainersCurrently-1, tr);
            }
        }
        lastFrameDrawn = Time.frameCount;
    }

    // Update current position to smoothly move between start & end positions
    public CTransform UpdateCurrentTransform(){
        // The home position follows the depot's first model every frame, so a moved model carries
        // its drones along.
        if(state == State.AtHome || state == State.GoBackHome){
            var models = GHexes.modelsContent[depotCoords.x,depotCoords.y];
            if(models != null && models.Count > 0)
                homeTransform.pos = models[0].position + homeTransform.rot * depot.dronesPosOffset[droneDepotIndex];
            else
            if(errorTimer.Check())
                Debug.LogError($"(slow mode) Drone with invalid modelsContent. coords={depotCoords} count={models?.Count}");
        }
        // State: AtHome
        if(state == State.AtHome)
            return currentTransform = homeTransform;

        // Compute start & end Transform : optionaly continue from last position, or start anew
        bool continuous = Time.frameCount <= lastFrameDrawn + 1;
        // First frame of a move while drawn continuously: the move starts where the drone is now
        // drawn.
        if(startTransform.Zero && continuous){ // init default values during continuous mode
            startTransform = currentTransform;
            endTransformSmoothed.Reset();
        }else
        if(!continuous){
            startTransform = homeTransform;
            if(state == State.Giving)
                ComputeTransformFromStack(takeFrom, 0, ref startTransform);
            else
            if(state == State.GoBackHome)
                ComputeTransformFromStack(giveTo, 0, ref startTransform);
            currentTransform = startTransform;
            endTransformSmoothed.Reset();
        }
        if(state == State.Taking){
            // Taking aims at the top container (nb-1), raised by the containers already carried;
            // Giving aims at the next free slot, raised by carried minus one.
            ComputeTransformFromStack(takeFrom, -1, ref endTransform, nbContainersCurrently);
        }else
        if(state == State.Giving){
            ComputeTransformFromStack(giveTo, 0, ref endTransform, nbContainersCurrently-1);
        }else
        if(state == State.GoBackHome)
            endTransform = homeTransform;

        // Smoothing
        float dt = (float)GMain.simuUnitsDeltaTime;
        double dtRemaining = endTime - GMain.simuUnitsTime;
        if(endTransformSmoothed.Zero)
            endTransformSmoothed = endTransform;
        else                  
            endTransformSmoothed = CTransform.Lerp(endTransformSmoothed, endTransform, (float)(dt / dtRemaining));

        // Compute position
        if(dtRemaining <= 0)
            return currentTransform = endTransform;
        float f = (float)((GMain.simuUnitsTime - startTime) / (endTime-startTime));
        // Cosine ease: progress 0.25 gives 0.146, 0.5 gives 0.5, and the ends stay at 0 and 1.
        float fSmooth = 0.5f - 0.5f * Mathf.Cos(f * Mathf.PI);
        currentTransform = CTransform.Lerp(startTransform, endTransformSmoothed, fSmooth);

        // Fly higher
        Vector3 delta = startTransform.pos - endTransformSmoothed.pos;
        float deltaMagnitude = delta.magnitude;
        float diff = Mathf.Abs(startTransform.pos.magnitude - endTransformSmoothed.pos.magnitude);
        // The arc factor is a half circle, 0 at both ends and 1 at mid-flight. The peak is a third
        // of the flight distance minus the difference in distance from the origin, clamped between
        // altitudeMin and altitudeMax.
        float altitude = Mathf.Clamp(deltaMagnitude/3 - diff, GDrones.altitudeMin, GDrones.altitudeMax) * Mathf.Sqrt(1 - Mathf.Pow(2*fSmooth-1, 2));
        currentTransform.pos += GHexes.upVector[depotCoords.x,depotCoords.y] * altitude;

        return currentTransform;
    }
    /// <summary>
    /// Called every 0.2 time units; only slot 0 of a valid depot acts. The wait starts at 0, so the
    /// first call reaches SetPriority. Success sets -20, after which every later call tries again.
    /// A failure from -0.2 leaves 1.8, which takes 9 more calls to count back to zero.
    /// </summary>
    public void UpdateDepotPriority_02s(){
        if(!CheckIsValid() || droneDepotIndex != 0)
            return;

        // Update the depot priority less often than all the drones run
        priorityRefreshWait -= 0.2f;
        if(priorityRefreshWait > 0)
            return;
        if(depot.SetPriority(depotCoords, this)){
            priorityRefreshWait = -20;
        }else{
            priorityRefreshWait += 2;
        }
    }

//============================================================================== Utils

    private void SetupMove(int2 coordsStart, int2 coordsend, bool is2ndContainer = false){
        this.startTransform.Reset();
        this.startTime = GMain.simuUnitsTime;
        if(is2ndContainer){
            this.endTime = this.startTime + GDrones.durationFor2Containers;
        }else{
            float dist = (GHexes.Pos(coordsStart) - GHexes.Pos(coordsend)).magnitude;
            float hackOffset = 0.01f*this.droneDepotIndex; // avoid 2 drones to arrive at the same time specifically.  Natural variation is too slow to arrive (1 drone for each pass)
            this.endTime = this.startTime + GDrones.durationTakeOff + dist/GDrones.speed + hackOffset;
        }
    }
    /// <summary>
    /// Targets container slot nb plus the offset, clamped to 0 to nbMax-1. A stock content at
    /// coords overrides the vehicle placement; with neither, and when stacks is null, transform is
    /// left unchanged.
    /// </summary>
    private void ComputeTransformFromStack(in TransportStep step, int containerIndexOffset, ref CTransform transform, int offsetUp = 0){
        if(step.stacks == null) // corrupted
            return;
        int containerId = Mathf.Clamp(step.Stack.nb + containerIndexOffset, 0, step.Stack.nbMax-1);
        if(step.vehicle != null)
            transform = step.vehicle.GetStackContainerTr(step.stacks, step.stackId, containerId, default, false);
        CItem_ContentStock depot = SSingleton<SWorld>.Inst.GetContent(step.coords) as CItem_ContentStock;
        if(depot != null)
            transform = depot.GetStackContainerTr(step.stacks, step.stackId, containerId, step.coords, false);
        if(offsetUp != 0)
            transform.pos += transform.rot * (Vector3.up * GItems.containersSpacing.y*offsetUp);
    }

    /// <summary>
    /// Places the drone at its depot slot offset, rotated into the hex's frame.
    /// </summary>
    private CTransform GetHomeTransform(){
        CTransform t = SSingleton<SWorld>.Inst.GetHexTransform(depotCoords, true);
        Vector3 drone_delta = depot.dronesPosOffset[droneDepotIndex]; // local offset from depot.  "z forward, x left"
        return new CTransform(t.pos + t.rot*drone_delta, t.rot);
    }

    // only used when not being able to find a place to unload containers
    void TryToGetRidOfContainers(){
        var neisDelta = GetNeisDelta();  int neisCount = neisDelta.Count;
        for(int i=0 ; i<neisCount && this.nbContainersCurrently > 0 ; i++){
            int iNei = (this._iNei_LastGivenTo+1 + i) % neisCount;
            int2 c = GetNei(neisDelta, iNei);
            CStacks st = GHexes.stacks[c.x, c.y];
            if(st == null)
                continue;
            for(int iSt = st.stacks.Length-1 ; iSt >= 0 ; iSt--){
                int count = Mathf.Min(this.nbContainersCurrently, st.stacks[iSt].Nb_Left);
                if(count > 0 && st.stacks[iSt].item == this.containerItem){
                    this.nbContainersCurrently -= count;
                    st.stacks[iSt].nb += count;
                    SSingleton<SViewArea>.Inst.OnChangeHex(c, SViewArea.FlagsUpdate.Containers);
                }
            }
        }
    }
    // Detect corrupted _neisDelta arrays.  See bug DRONE_REACH
    void CheckRangeCorrupted(){
        var neisDelta = GetNeisDelta();
        var neis2 = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(this.depotCoords, this.depot.range, true);
        bool ok = (neis2.Count == neisDelta.Count);
        for(int i=0 ; ok && i<neis2.Count ; i++){
            var c = this.GetNei(neisDelta, i);
            if(neis2[i] != c)
                ok = false;
        }
        if(!ok){
            string txt = $"Depot neis error at {this.depotCoords} {neisDelta.Count} =? {neis2.Count} _neisDelta={_neisDelta}";
            for(int i=0 ; i<Mathf.Min(neisDelta.Count,neis2.Count) ; i++){
                var c = GetNei(neisDelta, i);
                txt += "\n\t"+neis2[i] + "\t"+c;
            }
            Debug.Log(txt);
        }
    }
}
