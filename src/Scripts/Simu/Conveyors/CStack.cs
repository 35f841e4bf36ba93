using UnityEngine;

public class CStack{

    public enum Demand{
        Producer, // drones take containers from it
        Consumer, // drones bring containers to it
        Depot,    // drones balance it with the other depots
    }

    public CItem item;
    public int nb;
    public int nbMax;
    public Demand demand;
    public int nbToBeTaken; // containers that drones are coming to take
    public int nbToBeGiven; // containers that drones are bringing
    public int nbToBeTaken_DroneCheck; // recounted from the drones, see CStacks.CheckCorruption
    public int nbToBeGiven_DroneCheck;

    public CStack(int nbMax_){
        nbMax = nbMax_;
    }

    public bool Empty => nb <= 0;
    public int Nb_AfterTaken => nb - nbToBeTaken;
    public int Nb_AfterGiven => nb + nbToBeGiven;
    public int Nb_AfterTakenGiven => nb - nbToBeTaken + nbToBeGiven;
    public int Nb_Left => nbMax - nb; // free places now
    public int NbCapped => Mathf.Min(nb, nbMax);
    public bool Full_AfterGiven => Nb_AfterGiven >= nbMax;
    public bool Empty_AfterTaken => Nb_AfterTaken <= 0;
    public bool IsProducer => demand == Demand.Producer;
    public bool IsConsumer => demand == Demand.Consumer;
    public bool IsDepot => demand == Demand.Depot;

    public void SetItem(CItem item_, int nb_ = 0){
        item = item_;
        nb = item_ == null ? 0 : nb_;
    }
    public void Add(int count){
        nb = Mathf.Max(0, nb + count);
    }
    // Add (or remove if negative) as many as the stack can; true if something changed
    public bool AddIFP(int count){
        int before = nb;
        nb = Mathf.Clamp(nb + count, Mathf.Min(0, nb), Mathf.Max(nbMax, nb));
        return nb != before;
    }
    public void Reset(){
        item = null;
        nb = 0;
        demand = Demand.Producer;
    }
    public CStack Clone(){
        return (CStack)MemberwiseClone();
    }
    public string GetDebug(){
        return $"[{item?.codeName ?? "-"} {nb}/{nbMax} {demand} toTake={nbToBeTaken} toGive={nbToBeGiven}]";
    }
}
