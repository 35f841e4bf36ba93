/*
 * Holds the spacelift's base position and cable state and picks a site for the base once per game.
 * PlaceSpaceLiftIFP samples random tiles around the middle row under filters that loosen as
 * attempts grow, builds the base on the first tile that passes and registers a tower landmark.
 * Reset, Save and Load cover the same five fields, and Save and Load use the same order.
 */
using UnityEngine;

public class SSpaceLift : SSingleton<SSpaceLift>
{
    int2[] neis = new int2[7];

    public float t = 0;
    public float angleBottom = 0;
    public float angleTop = 0;
    /// <summary>
    /// Negative means not yet placed; PlaceSpaceLiftIFP returns early once it is positive, and
    /// SGame treats negative at level 12 as a save to repair.
    /// </summary>
    public int2 coordsOnPlanet = int2.negative;
    public int cableLength = -1; // pseudo value of m (length is different due to slope angle)

    public void PlaceSpaceLiftIFP()
    {
        float time = Time.realtimeSinceStartup;
        Debug.Log("- SSpaceLift.PlaceSpaceLiftIFP()");

        if (coordsOnPlanet.Positive)
            return;

        SSingleton<SCities>.Inst.ComputeDistanceFromCities(2, true);

        GItems.spaceliftBase.nbOwned = 1;

        int maximaAttemptsFlat = 10_000;
        int maximaAttemptsMax = 50_000;
        int i = 0;
        for (; i < maximaAttemptsMax; i++)
        {
            // av rises from 0 to 1 over the first 10,000 attempts and stays at 1; e.g. at i =
            // 5000, av and avMin are 0.5, so only the middle row is sampled, distance must lie in
            // 100..800, altitude must be at least 2.5 and the flat radius is 50. At i = 0 those
            // are 200..400, 5 and 100.
            float av = Mathf.Clamp01((float)i / maximaAttemptsFlat); // incremental proximity value
            float avMin = 1 - av;
            // h0 is 0 until av passes 0.5 and reaches 0.2 of the world height at av = 1; the
            // integer Random.Range excludes its upper bound, so rows span -h0..h0 around the
            // middle.
            int h0 = Mathf.Max(0, (int)((av - 0.5f) * GWorld.size.y * 0.4f));
            int2 coords = new(Random.Range(0, GWorld.size.x), GWorld.size.y / 2 + Random.Range(-h0, h0 + 1));
            float distFromAnne = GHexes.pf_G[coords.x, coords.y];

            if (GHexes.IsHexStandard(coords) && !(distFromAnne < 200 * avMin) && !(distFromAnne > 400 * (1 + av * 2)) && !(GHexes.altitude[coords.x, coords.y] < 5 * avMin) && GItems.spaceliftBase.IsBuildable(coords, false, false))
            {
                int detectionRadius = (int)(100 * avMin);
                // At av = 1 the radius is 0, so this check passes for any tile that passed the
                // filters above.
                bool valid = SSingleton<SWorld>.Inst.GetNbFlatHexesAround(coords, detectionRadius) >= detectionRadius;
                if (valid)
                {
                    // The position is set, then the base is built and a tower landmark is added
                    // for it.
                    coordsOnPlanet = coords;
                    GItems.spaceliftBase.Build(coords, -1, true);
                    SSingleton<SGame>.Inst.AddLandmarkIFN(towerCoords: coordsOnPlanet);

                    break;
                }
            }
        }
        // After 50,000 failed attempts i equals the limit and coordsOnPlanet stays negative.
        if (i >= maximaAttemptsMax)
            Debug.LogError("Unable to place spacelift, an error occured");

        Debug.Log($"- SSpaceLift.PlaceSpaceLiftIFP(): Spacelift built at coords={coordsOnPlanet}. it={i} duration={SMisc.Round(1000 * (Time.realtimeSinceStartup - time), 2)}ms");
    }
    public void Reset()
    {
        t = 0;
        angleBottom = 0;
        angleTop = 0;
        coordsOnPlanet = int2.negative;
        cableLength = -1;
    }
    public void Save(CBinaryWriter w)
    {
        // Field order must match Load.
        w.Write(t);
        w.Write(angleBottom);
        w.Write(angleTop);
        w.Write(coordsOnPlanet);
        w.Write(cableLength);
    }
    public void Load(CBinaryReader r)
    {
        t = r.Readfloat();
        angleBottom = r.Readfloat();
        angleTop = r.Readfloat();
        coordsOnPlanet = r.Readint2();
        cableLength = r.Readint();

        Debug.Log($"{SDebug.Tabs}- Load spacelift broken: {t} {angleBottom} {angleTop} {coordsOnPlanet}");
    }
}
