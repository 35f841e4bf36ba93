/*
 * A vehicle shuttling around a line's looped path between its two stops, carrying stacks of
 * containers of the line's item. Update advances t, the path position of the vehicle's rear,
 * accelerating and then braking toward either the next stop or the free space ahead. On arrival
 * the vehicle writes its id on the stop and sets its stacks to be filled at stop 0 or emptied at
 * stop 1. It departs once done and after the minimum wait. Drawing places the body and container
 * models from t. Save and the reading constructor handle the same fields in the same order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CVehicle : IPoolTarget, IStacksOwner{

    public static int idMax = 1;
    const int idLimit = 262140; // CItem_WayStop.dataVehicleRegisteredId max
    const int shipStackWidth = 7; // container ships: stacks side by side

    public int PoolModelId{ get; set; } = -1;
    public int id;
    public CLine line;
    public CStacks stacks;
    public float t;
    public bool alive = true;
    public bool placed; // has a place on the path (see CLine.GetFreePlace)
    private float _speed;
    private int _stopIndex;   // stop it goes to / waits at
    private bool _atStop;
    private float _waitTime;

    public CItem_Vehicle ItemVehicle => line.itemVehicle;

    public CVehicle(CLine line_){
        id = idMax;
        // Ids cycle through 1..idLimit, so 262140 is followed by 1.
        idMax = idMax % idLimit + 1;
        line = line_;
        stacks = new CStacks(ItemVehicle.nbStacks, ItemVehicle.nbContainersPerStack);
        SetItem(line.itemTransported);
    }

//============================================================================== Move

    public void Place(float t_){
        Unregister();
        t = t_;
        placed = true;
        _speed = 0;
        _atStop = false;
        float middle = t + ItemVehicle.totalLength / 2;
        // Heads for the stop nearest ahead of its middle. DistanceTo only measures forward, so a
        // stop just behind counts as almost a full loop away.
        _stopIndex = DistanceTo(line.GetStopT(1), middle) < DistanceTo(line.GetStopT(0), middle) ? 1 : 0;
    }

    public void OnPathChanged(float tTotalOld){
        // Keeps the same fraction of the path: t = 30 on a 100-long path becomes 36 when the path
        // grows to 120.
        if(tTotalOld > 0)
            t = line.Loop(t / tTotalOld * line.GetTTotal());
        // A waiting vehicle is put back so that its middle sits on its stop.
        if(_atStop)
            t = line.Loop(line.GetStopT(_stopIndex) - ItemVehicle.totalLength / 2);
    }

    float DistanceTo(float target, float from){
        float d = line.Loop(target - from);
        // Forward distance around the loop from from to target. A distance within 0.01 of a full
        // loop counts as 0, so being just past the target reads as having arrived.
        return d > line.GetTTotal() - 0.01f ? 0 : d;
    }

    public void Update(float dt){
        CItem_Vehicle iv = ItemVehicle;
        if(line.GetTTotal() <= 0 || line.IsBlocked()){
            _speed = 0;
            return;
        }
        if(_atStop){
            _waitTime += dt;
            // Both the minimum wait and finished stacks are needed before it leaves.
            if(_waitTime >= iv.durationLoadWait && IsDoneAtStop())
                Depart();
            return;
        }
        float toStop = DistanceTo(line.GetStopT(_stopIndex), t + iv.totalLength / 2);
        // Never plans farther than the stop or the vehicle ahead, whichever is closer.
        float dist = Mathf.Min(toStop, line.GetFreeDistanceAhead(this));
        // Braking curve v = sqrt(2·a·d), capped at speedMax and floored at 0.02 so the vehicle
        // still creeps forward: with a = 2 and dist = 1, the target is 2.
        float speedTarget = Mathf.Min(iv.speedMax, Mathf.Max(0.02f, Mathf.Sqrt(2 * iv.accelerationBraking * dist)));
        // Speed rises by acceleration·dt per update but drops straight to the target when braking.
        _speed = Mathf.Min(speedTarget, _speed + iv.acceleration * dt);
        // The step is clamped to dist, so the vehicle never passes the stop or the vehicle ahead.
        float step = Mathf.Min(_speed * dt, dist);
        t = line.Loop(t + step);
        // The small tolerance absorbs float error once the step has reached the stop.
        if(toStop - step <= 0.0001f)
            Arrive();
    }

    void Arrive(){
        _atStop = true;
        _waitTime = 0;
        _speed = 0;
        // Writes the id on the stop's hex; Unregister clears it only if that id is still the one
        // stored there.
        int2 coords = GetStopObjective();
        (SSingleton<SWorld>.Inst.GetContent(coords) as CItem_WayStop)?.dataVehicleRegisteredId.SetValue(coords, id);
        SetItem(line.itemTransported);
        // At stop 0 the stacks are consumers that drones fill; at stop 1 they are producers that
        // drones empty.
        for(int i=0 ; i<stacks.stacks.Length ; i++)
            stacks.stacks[i].demand = _stopIndex == 0 ? CStack.Demand.Consumer : CStack.Demand.Producer;
    }

    bool IsDoneAtStop(){
        for(int i=0 ; i<stacks.stacks.Length ; i++){
            CStack st = stacks.stacks[i];
            // At stop 0 every stack must be full, and it is never done while the line carries no
            // item. At stop 1 every stack must be empty, with no drone still coming to take from
            // it.
            if(_stopIndex == 0 ? (line.itemTransported == null || st.nb < st.nbMax) : (st.nb > 0 || st.nbToBeTaken > 0))
                return false;
        }
        return true;
    }

    void Depart(){
        Unregister();
        _atStop = false;
        _stopIndex = 1 - _stopIndex;
        ItemVehicle.soundDeparture?.Play(GetPos(t));
    }

    void Unregister(){
        // Nothing to clear while moving, or when the line no longer has that stop index.
        if(!_atStop || line.stops.Count <= _stopIndex)
            return;
        int2 coords = GetStopObjective();
        CItem_WayStop stop = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_WayStop;
        if(stop != null && stop.dataVehicleRegisteredId.GetValue(coords) == id)
            stop.dataVehicleRegisteredId.SetValue(coords, 0);
    }

    public int2 GetStopObjective(){
        return line.stops[_stopIndex].coords;
    }

//============================================================================== Containers

    // New item carried: containers of the old one are dumped near the closest stop
    public void SetItem(CItem item){
        for(int i=0 ; i<stacks.stacks.Length ; i++){
            CStack st = stacks.stacks[i];
            // Stacks already holding that item keep their containers.
            if(st.item == item)
                continue;
            if(st.item != null && st.nb > 0)
                SSingleton<SItems>.Inst.DumpContainersAround(GetClosestStop(), st.item, st.nb);
            st.SetItem(item, 0);
        }
    }

    public void Remove(){
        Unregister();
        SetItem(null);
        alive = false;
    }

    int2 GetClosestStop(){
        float middle = t + ItemVehicle.totalLength / 2;
        // Takes the distance in either direction around the loop, so a stop just behind the
        // vehicle also counts as close.
        float d0 = Mathf.Min(DistanceTo(line.GetStopT(0), middle), DistanceTo(middle, line.GetStopT(0)));
        float d1 = Mathf.Min(DistanceTo(line.GetStopT(1), middle), DistanceTo(middle, line.GetStopT(1)));
        return line.stops[d1 < d0 ? 1 : 0].coords;
    }

    public CTransform GetStackContainerTr(CStacks stacks, int iStack, int iContainer, int2 coords = default, bool forceOnAltitude0 = false){
        CItem_Vehicle iv = ItemVehicle;
        // Ships lay their stacks out on a deck grid; other vehicles carry one stack per wagon.
        if(iv.containerShipStack){
            (Vector3 shipPos, Quaternion shipRot, float cellOffset) = GetStackContainerPos_ShipPrecompute();
            return new CTransform(GetStackContainerPos_Ship(shipPos, shipRot, cellOffset, iStack, iContainer), shipRot);
        }
        (Vector3 pos, Quaternion rot) = GetPosRot(t + iv.totalLength - iv.frontTargetDist - iv.wagonLength * (iStack + 0.5f)); // one stack per wagon
        // Each level of a stack rises by containersSpacing.y above containerOffset.
        return new CTransform(pos + rot * (iv.containerOffset + Vector3.up * GItems.containersSpacing.y * iContainer), rot);
    }

    // Container ships: stacks in rows of shipStackWidth on the deck, centered on the ship
    public (Vector3, Quaternion, float) GetStackContainerPos_ShipPrecompute(){
        CItem_Vehicle iv = ItemVehicle;
        (Vector3 pos, Quaternion rot) = GetPosRot(t + iv.totalLength / 2);
        // Number of rows, rounded up: 10 stacks give 2 rows of 7.
        int nbRows = (iv.nbStacks + shipStackWidth - 1) / shipStackWidth;
        // Shifts back by half the rows' total depth, so the rows are centered on the ship's
        // middle.
        pos += rot * (iv.containerOffset - Vector3.forward * GItems.containersSpacing.z * (nbRows - 1) / 2f);
        // An offset of -3 centers the 7 columns: columns 0..6 land at -3..3.
        return (pos, rot, -(shipStackWidth - 1) / 2f);
    }

    public Vector3 GetStackContainerPos_Ship(Vector3 shipPos, Quaternion shipRot, float cellOffset, int iStack, int iContainer){
        // Uses column iStack % 7, level iContainer and row iStack / 7, each scaled by the spacing:
        // stack 9, container 2 lands at (-1, 2, 1) spacings.
        return shipPos + shipRot * Vector3.Scale(new Vector3(iStack % shipStackWidth + cellOffset, iContainer, iStack / shipStackWidth), GItems.containersSpacing);
    }

//============================================================================== Draw

    public Vector3 GetPos(float t_){
        return GetPosRot(t_).Item1;
    }

    (Vector3, Quaternion) GetPosRot(float t_){
        CItem_Vehicle iv = ItemVehicle;
        Vector3 pos = line.GetPathPos(t_, out Vector3 forward);
        Vector3 up = pos.normalized;
        // Ships ride lower as they fill, moving from sinkStacksEmpty to sinkStacksFull with the
        // fill ratio.
        float sink = iv.containerShipStack ? Mathf.Lerp(iv.sinkStacksEmpty, iv.sinkStacksFull, GetFillRatio()) : 0;
        // Up points away from the origin, and the side direction is perpendicular to both up and
        // forward.
        pos += Vector3.Cross(up, forward).normalized * iv.distSideWay + up * (iv.altitudeAboveWay - sink);
        return (pos, Quaternion.LookRotation(forward, up));
    }

    float GetFillRatio(){
        int nb = 0, nbMax = 0;
        for(int i=0 ; i<stacks.stacks.Length ; i++){
            nb += stacks.stacks[i].nb;
            nbMax += stacks.stacks[i].nbMax;
        }
        // Zero total capacity gives a ratio of 0 rather than a division by zero.
        return nbMax > 0 ? (float)nb / nbMax : 0;
    }

    public void InstantiateModel(CPoolModel model, Transform parent){
        // The model is chosen by the vehicle's id.
        model.transform = Object.Instantiate(ItemVehicle.models.GetAt(id), parent).transform;
        model.fxOnItem = model.transform.GetComponentInChildren<CFxOnItem>();
    }

    public void Draw(){
        CItem_Vehicle iv = ItemVehicle;
        if(line.GetTTotal() <= 0 || iv.models == null || iv.PoolVehicles == null)
            return;
        (Vector3 pos, Quaternion rot) = GetPosRot(t + iv.totalLength / 2);
        // Nothing is drawn when the vehicle's middle is off camera.
        if(!SSingleton<SViewWorld>.Inst.IsPosInCamera(pos))
            return;
        iv.PoolVehicles.Draw(this, new CTransform(pos, rot));
        for(int i=0 ; i<stacks.stacks.Length ; i++){
            CStack st = stacks.stacks[i];
            // A stack of 10 draws models of 4, 4 and 2 containers, passing nb as 3, 3 and 1.
            for(int j=0 ; j<st.nb ; j+=4) // models hold up to 4 containers
                Draw_ContainerMesh(st.item, Mathf.Min(4, st.nb - j) - 1, GetStackContainerTr(stacks, i, j));
        }
    }

    static Transform _containersParent;
    /// <summary>
    /// Instances of each container model, reused from frame to frame; _containersUsed counts how
    /// many of each have been shown so far in this frame.
    /// </summary>
    static Dictionary<GameObject, List<GameObject>> _containers = new Dictionary<GameObject, List<GameObject>>();
    static Dictionary<GameObject, int> _containersUsed = new Dictionary<GameObject, int>();
    static int _containersFrame = -1;

    // Show the model of nb+1 stacked containers of item at tr, for this frame
    public static void Draw_ContainerMesh(CItem item, int nb, CTransform tr){
        if(item?.containersModelsGenerated == null || item.containersModelsGenerated.Count == 0)
            return;
        if(_containersFrame != Time.frameCount){ // new frame: hide the containers shown last frame
            _containersFrame = Time.frameCount;
            foreach(var list in _containers.Values)
                for(int i=0 ; i<list.Count ; i++)
                    if(list[i] != null)
                        list[i].SetActive(false);
            _containersUsed.Clear();
        }
        if(_containersParent == null)
            _containersParent = new GameObject("Pool Containers").transform;
        // nb selects the model of nb+1 containers, clamped to the models that exist.
        GameObject model = item.containersModelsGenerated[Mathf.Clamp(nb, 0, item.containersModelsGenerated.Count - 1)];
        if(!_containers.TryGetValue(model, out List<GameObject> instances))
            _containers[model] = instances = new List<GameObject>();
        int used = _containersUsed.GetValueOrDefault(model);
        // Every instance of this model is already in use this frame, so the list grows by one
        // slot.
        if(used == instances.Count)
            instances.Add(null);
        // Slots are filled on first use, and again if their object has been destroyed.
        if(instances[used] == null)
            instances[used] = Object.Instantiate(model, _containersParent);
        instances[used].transform.SetPositionAndRotation(tr.pos, tr.rot);
        instances[used].SetActive(true);
        _containersUsed[model] = used + 1;
    }

//============================================================================== Save / Load

    public void Save(CBinaryWriter w){
        // The fields are written in exactly the order the reading constructor reads them.
        w.Write(id);
        w.Write(t);
        w.Write(_speed);
        w.Write(_stopIndex);
        w.Write(_atStop);
        w.Write(_waitTime);
        stacks.Save(w);
    }

    public CVehicle(CLine line_, CBinaryReader r){
        line = line_;
        id = r.Readint();
        t = r.Readfloat();
        _speed = r.Readfloat();
        _stopIndex = r.Readint();
        _atStop = r.ReadBoolean();
        _waitTime = r.Readfloat();
        placed = true;
        // Sized from the line's vehicle item, with 0 stacks when there is none, before the saved
        // stacks are read into it.
        stacks = new CStacks(line.itemVehicle?.nbStacks ?? 0, line.itemVehicle?.nbContainersPerStack ?? 0);
        stacks.Load(r);
        // Moves the counter past the loaded id: loading id 50 while idMax is 10 sets idMax to 51.
        idMax = Mathf.Max(idMax, id % idLimit + 1);
    }
}
