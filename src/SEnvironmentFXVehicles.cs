/*
 * Animates vehicles that wander between hexes of visible cities. Update first drops vehicles whose
 * city no longer exists or is out of view. It then tops each visible city up to its wanted count
 * and moves every vehicle. Move interpolates a vehicle from one hex to the next and picks a random
 * neighbouring city hex when a hop completes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SEnvironmentFXVehicles : SSingleton<SEnvironmentFXVehicles>
{
    class Vehicle
    {
        public GameObject gameObject;
        public CCity city;
        public int2 from;
        public int2 to;
        /// <summary>
        /// Progress of the current hop from 0 to 1; vehicles start at 1 so the first Move picks a
        /// target.
        /// </summary>
        public float t;
    }

    readonly List<Vehicle> _vehicles = new List<Vehicle>();
    readonly int2[] _neis = new int2[7];

    public void Reset()
    {
        foreach (Vehicle v in _vehicles)
            Object.Destroy(v.gameObject);
        _vehicles.Clear();
    }

    public void Update()
    {
        for (int i = _vehicles.Count - 1; i >= 0; i--)
        {
            Vehicle v = _vehicles[i];
            if (!GGame.cities.Contains(v.city) || !SSingleton<SViewArea>.Inst.IsVisible(v.city.center))
            {
                Object.Destroy(v.gameObject);
                _vehicles.RemoveAt(i);
            }
        }

        if (GEnvironmentFX.vehiclesModels != null)
            foreach (CCity city in GGame.cities)
            {
                if (city.hexes.Count == 0 || !SSingleton<SViewArea>.Inst.IsVisible(city.center))
                    continue;
                // At most half the city's hexes; for example, 3 hexes give 1 vehicle and 20 hexes
                // give vehiclesPerCityMax if that is lower than 10.
                int wanted = Mathf.Min(GEnvironmentFX.vehiclesPerCityMax, city.hexes.Count / 2);
                for (int n = _vehicles.FindAll(x => x.city == city).Count; n < wanted; n++)
                {
                    int2 start = city.hexes[Random.Range(0, city.hexes.Count)];
                    var v = new Vehicle { city = city, from = start, to = start, t = 1f };
                    v.gameObject = Object.Instantiate(GEnvironmentFX.vehiclesModels.GetAt(Random.Range(0, 1000)));
                    _vehicles.Add(v);
                }
            }

        foreach (Vehicle v in _vehicles)
            Move(v);
    }

    void Move(Vehicle v)
    {
        v.t += Time.deltaTime * GEnvironmentFX.vehiclesSpeed;
        if (v.t >= 1f)
        {
            v.t = 0f;
            v.from = v.to;
            // Fills the shared _neis buffer and returns how many entries are valid.
            int nb = SSingleton<SWorld>.Inst.GetNeighborsCoords(v.from, _neis);
            int start = Random.Range(0, nb);
            // Tries neighbours from a random start and keeps the first one inside the city. If
            // there is none, to stays equal to from, so the vehicle waits one hop without turning.
            for (int i = 0; i < nb; i++)
            {
                int2 c = _neis[(start + i) % nb];
                if (c != v.from && v.city.hexes.Contains(c))
                {
                    v.to = c;
                    break;
                }
            }
        }

        Vector3 from = SSingleton<SWorld>.Inst.GetPosAbove(v.from);
        Vector3 to = SSingleton<SWorld>.Inst.GetPosAbove(v.to);
        Transform tr = v.gameObject.transform;
        tr.position = Vector3.Lerp(from, to, v.t);
        if (to != from)
            tr.rotation = Quaternion.LookRotation(to - from, tr.position);
    }
}
