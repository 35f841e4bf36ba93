using System.Collections.Generic;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GDrones{

    public static List<CDrone> drones = new List<CDrone>();

    public static CPoolModels<CDrone> modelsPool = new CPoolModels<CDrone>("Drones");             // flying drones
    public static CPoolModels<CDrone> modelsSimplePool = new CPoolModels<CDrone>("DronesAtHome"); // drones resting on their depot
    public static CAssetModel modelDrone;
    public static CAssetModel modelDroneSimple;

    public static float searchPeriod = 0.5f;            // s between 2 searches of a drone at home
    public static float speed = 1.5f;                   // hexes / s
    public static float durationTakeOff = 0.5f;         // s added to each flight
    public static float durationFor2Containers = 0.4f;  // s to take / give one more container on the same hex
    public static float altitudeMin = 0.15f;
    public static float altitudeMax = 0.6f;

    public const int rangeMax = 6;
    public static List<int2>[] neisRef_Even = ComputeNeisRef(0);
    public static List<int2>[] neisRef_Odd = ComputeNeisRef(1);

    // Same walk as SWorld.GetNeighborsInRange_IfNotStandard, on standard hexes (no slice border, no pole)
    static List<int2>[] ComputeNeisRef(int parity){
        var result = new List<int2>[rangeMax];
        var deltas = new List<int2>{ int2.zero };
        int prevCount = 0;
        for(int r=0 ; r<rangeMax ; r++){
            int count = deltas.Count;
            for(int ri=prevCount ; ri<count ; ri++){
                int2 c = deltas[ri];
                int am0 = (c.y + parity) % 2 != 0 ? 1 : 0;
                int am1 = 1 - am0;
                int2[] neis = { new int2(c.x+1, c.y), new int2(c.x+am0, c.y+1), new int2(c.x-am1, c.y+1),
                                new int2(c.x-1, c.y), new int2(c.x-am1, c.y-1), new int2(c.x+am0, c.y-1) };
                foreach(int2 n in neis)
                    if(!deltas.Contains(n))
                        deltas.Add(n);
            }
            prevCount = count;
            result[r] = new List<int2>(deltas);
        }
        return result;
    }
}
