/*
 * Animates tractors that drive between visible farms and their neighbouring field hexes. Once per
 * second, Update scans dynamic items for visible farms without a tractor and attaches one,
 * recording the farm in _farms. Farms that become invisible, stop being farms or get negative
 * coordinates lose their tractor. Each frame every tractor advances along its current hop.
 */
using System.Collections.Generic;
using UnityEngine;

public class SEnvironmentFXTractors : SSingleton<SEnvironmentFXTractors>
{
    public class CTractor
    {
        public GameObject gameObject;
        int2 _from;
        int2 _to;
        /// <summary>
        /// Starts at 1 so the first Update immediately picks a destination.
        /// </summary>
        float _t = 1f;

        public CTractor(int2 farmCoords)
        {
            gameObject = Object.Instantiate(GEnvironmentFX.tractorModel.Asset);
            _from = _to = farmCoords;
            gameObject.transform.position = SSingleton<SWorld>.Inst.GetPosAbove(farmCoords);
        }

        public void Update(SFarms.SiloData farm)
        {
            _t += Time.deltaTime * GEnvironmentFX.tractorSpeed;
            if (_t >= 1f)
            {
                _t = 0f;
                _from = _to;
                _to = farm.coords;
                // Starts at a random field and takes the first field hex other than the current
                // one. If there is none, including when neiFieldsArea is empty (Range(0,0) returns
                // 0 and the loop does not run), the tractor heads back to the farm.
                int start = Random.Range(0, farm.neiFieldsArea.Count);
                for (int i = 0; i < farm.neiFieldsArea.Count; i++)
                {
                    int2 c = farm.neiFieldsArea[(start + i) % farm.neiFieldsArea.Count];
                    if (c != _from && SSingleton<SWorld>.Inst.GetContent(c) is CItem_ContentField)
                    {
                        _to = c;
                        break;
                    }
                }
            }

            Vector3 from = SSingleton<SWorld>.Inst.GetPosAbove(_from);
            Vector3 to = SSingleton<SWorld>.Inst.GetPosAbove(_to);
            Transform tr = gameObject.transform;
            tr.position = Vector3.Lerp(from, to, _t);
            // Rotates only while moving; LookRotation with a zero direction has no defined facing.
            // The tractor's position is used as the up vector.
            if (to != from)
                tr.rotation = Quaternion.LookRotation(to - from, tr.position);
        }
    }

    const float scanPeriod = 1f;

    readonly List<SFarms.SiloData> _farms = new List<SFarms.SiloData>();    // farms having a tractor
    float _scanTimer;

    public void Reset()
    {
        foreach (SFarms.SiloData farm in _farms)
        {
            Object.Destroy(farm.tractor.gameObject);
            farm.tractor = null;
        }
        _farms.Clear();
        _scanTimer = 0;
    }

    public void Update()
    {
        // Iterates backwards so RemoveAt does not skip entries.
        for (int i = _farms.Count - 1; i >= 0; i--)
        {
            SFarms.SiloData farm = _farms[i];
            if (farm.coords.Negative || !farm.IsFarm() || !SSingleton<SViewArea>.Inst.IsVisible(farm.coords))
            {
                Object.Destroy(farm.tractor.gameObject);
                farm.tractor = null;
                _farms.RemoveAt(i);
            }
        }

        _scanTimer -= Time.deltaTime;
        if (_scanTimer <= 0 && GEnvironmentFX.tractorModel != null)
        {
            _scanTimer = scanPeriod;
            foreach (int2 coords in GItems.itemsDynamicCoords)
            {
                if (!(SSingleton<SWorld>.Inst.GetContent(coords) is CItem_ContentFarm) || !SSingleton<SViewArea>.Inst.IsVisible(coords))
                    continue;
                SFarms.SiloData farm = SSingleton<SFarms>.Inst.GetSiloData(coords, false);
                if (farm != null && farm.tractor == null && farm.IsFarm())
                {
                    farm.tractor = new CTractor(coords);
                    _farms.Add(farm);
                }
            }
        }

        foreach (SFarms.SiloData farm in _farms)
            farm.tractor.Update(farm);
    }
}
