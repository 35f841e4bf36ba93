/*
 * Tracks per-silo data keyed by the silo's packed world coordinates: in and out counts, short
 * histories, silos within range and, for farms, the field area around them. GetSiloData creates
 * entries lazily when the world holds a silo at those coordinates, and SetupSiloData fills their
 * neighbor lists. Update does not remove entries whose silo is gone; it marks them by setting
 * coords negative, so the dictionary can hold dead entries. Save writes the count plus one
 * followed by every entry, and Load reads them back and rebuilds the lists for live entries only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public class SFarms : SSingleton<SFarms>
{
    public class SiloData
    {
        /// <summary>
        /// int2.negative marks an unused entry; the rest of the class tells live from dead entries
        /// with coords.Positive.
        /// </summary>
        public int2 coords = int2.negative;
        public float nbIn;
        public float nbOut;
        public List<int2> neiSilos = new List<int2>(); // silos at max range of the silo
        public float farmPlantingCooldown = 0;
        public List<int2> neiFieldsArea = new List<int2>(); // fields area
        public SEnvironmentFXTractors.CTractor tractor;
        /// <summary>
        /// Both histories are always written, but read only from files carrying the FARM_HISTORY
        /// tag; otherwise they stay at zero.
        /// </summary>
        public float[] historyIn = new float[3];
        public float[] historyOut = new float[3];

        public SiloData()
        {
        }
        /// <summary>
        /// Reads fields in the order Save writes them.
        /// </summary>
        public SiloData(CBinaryReader r)
        {
            coords = r.Readint2();
            nbIn = r.Readfloat();
            nbOut = r.Readfloat();
            // Without the tag the six history floats are not read, so they are not consumed from
            // the stream.
            if (SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.FARM_HISTORY))
            {
                for (int i = 0; i < historyIn.Length; i++)
                    historyIn[i] = r.Readfloat();
                for (int i = 0; i < historyOut.Length; i++)
                    historyOut[i] = r.Readfloat();
            }
        }
        /// <summary>
        /// Only coords, counts and histories are stored; neighbor lists, cooldown and tractor are
        /// not, and Load rebuilds the lists through SetupSiloData.
        /// </summary>
        public void Save(CBinaryWriter w)
        {
            w.Write(coords);
            w.Write(nbIn);
            w.Write(nbOut);
            for (int i = 0; i < historyIn.Length; i++)
                w.Write(historyIn[i]);
            for (int i = 0; i < historyOut.Length; i++)
                w.Write(historyOut[i]);
        }
        /// <summary>
        /// True only when the field area list is non-empty, which SetupSiloData fills only for
        /// CItem_ContentFarm items.
        /// </summary>
        public bool IsFarm()
        {
            return neiFieldsArea.Count > 0;
        }
        public float GetNb(bool isOut)
        {
            return !isOut ? nbIn : nbOut;
        }
        public void ChangeNb(bool isOut, float addedNb)
        {
            if (isOut)
                nbOut += addedNb;
            else
                nbIn += addedNb;
        }
    }
    /// <summary>
    /// Key is SMisc.CoordToInt of the silo's coords.
    /// </summary>
    Dictionary<int, SiloData> silos = new Dictionary<int, SiloData>(); // [coords]
    // get from outside the class
    public SiloData GetSiloData(int2 coords, bool createIFN = true)
    {
        // Returns null whenever the tile does not hold a silo, whatever the dictionary contains.
        if (SSingleton<SWorld>.Inst.GetContent(coords) is not CItem_ContentSilo)
            return null;

        int silosIndex = SMisc.CoordToInt(coords);
        SiloData siloData;
        // A dead entry with negative coords is not returned; with createIFN it is replaced below
        // by a fresh one, losing its counts and histories.
        if (silos.TryGetValue(silosIndex, out siloData) && siloData.coords.Positive)
            return siloData;
        if (!createIFN)
            return null;

        // The blank entry must be stored first because SetupSiloData reads it back by the same
        // key.
        silos[silosIndex] = new SiloData();
        return SetupSiloData(coords);
    }
    public int GetSilosUsedCount()
    {
        // Counts live entries only, while GetSilosCount also counts dead ones.
        return silos.Where(x => x.Value.coords.Positive).Count();
    }
    public int GetSilosCount()
    {
        return silos.Count;
    }
    public string GetDebug()
    {
        string str = SSingleton<SFarms>.Inst.GetSilosUsedCount() + " / " + SSingleton<SFarms>.Inst.GetSilosCount();
        for (int i = 1; i < silos.Count; i++)
            str += "\n " + silos[i].coords + "\t " + SSingleton<SWorld>.Inst.GetContent(silos[i].coords)?.codeName + "\t area=" + silos[i].neiFieldsArea?.Count;
        return str;
    }

    // ==================================================================================================================

    public void Update()
    {
        // Entries are marked dead rather than removed, since removing from the dictionary inside
        // the foreach would break the enumeration; GetSiloData later replaces them.
        SDebug.FPS_Start("- SFarms.Update()", 1);

        // invalidate silo if not found in world anymore
        foreach ((int _, SiloData siloData) in silos)
            if (siloData.coords.Positive && SSingleton<SWorld>.Inst.GetContent(siloData.coords) is not CItem_ContentSilo)
                siloData.coords = int2.negative;

        SDebug.FPS_End();
    }
    public void Reset()
    {
        silos.Clear();
    }
    public void Save(CBinaryWriter w)
    {
        // Writes Count + 1 because Load loops from 1 to that value; e.g. with 3 silos it writes 4
        // and Load reads i = 1..3, three entries.
        w.Write(silos.Count + 1);
        foreach ((int _, SiloData siloData) in silos)
            siloData.Save(w);
    }
    public void Load(CBinaryReader r)
    {
        silos.Clear();
        // nb is the Count + 1 value written by Save.
        int nb = r.Readint();
        for (int i = 1; i < nb; i++)
        {
            SiloData siloData = new SiloData(r);
            // Entries saved with negative coords all produce the same key, so they collapse into
            // one dead entry.
            silos[SMisc.CoordToInt(siloData.coords)] = siloData;
            // Only live silos rebuild neighbors and fields, since those lists are not saved.
            if (siloData.coords.Positive)
                SetupSiloData(siloData.coords);
        }
    }

    // ==================================================================================================================

    SiloData SetupSiloData(int2 coords)
    {
        // The entry must already exist at this key; the indexer throws KeyNotFoundException
        // otherwise.
        int silosIndex = SMisc.CoordToInt(coords);
        SiloData siloData = silos[silosIndex];
        siloData.coords = coords;

        // A tile that no longer holds a silo leaves the entry dead, logs an error and returns it
        // with empty data untouched.
        if (SSingleton<SWorld>.Inst.GetContent(coords) is not CItem_ContentSilo itemSilo)
        {
            Debug.LogError("Invalid silo loaded at coords " + coords + ": item found is " + SSingleton<SWorld>.Inst.GetContent(coords));
            siloData.coords = int2.negative;
            return siloData;
        }

        // Lists are cleared so setting up an entry again does not duplicate neighbors or fields.
        siloData.farmPlantingCooldown = 0;
        siloData.neiSilos.Clear();
        siloData.neiFieldsArea.Clear();
        List<int2> neis = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, itemSilo.rangeSilos); // silos at max range of the silo
        for (int i = 0; i < neis.Count; i++)
            if (SSingleton<SWorld>.Inst.GetContent(neis[i]) is CItem_ContentSilo)
            {
                siloData.neiSilos.Add(neis[i]);

                // update silo neis
                SiloData neiSiloData = SSingleton<SFarms>.Inst.GetSiloData(neis[i], false);
                // createIFN is false, so untracked neighbors get no entry and no nested setup; a
                // tracked live neighbor gains a back-link to this silo once, with Contains
                // preventing duplicates.
                if (neiSiloData != null && !neiSiloData.neiSilos.Contains(coords))
                    neiSiloData.neiSilos.Add(coords);
            }

        // Farms are silos with fields: they collect the coordinates within rangeFields and start
        // their planting cooldown from the item's initial value, while plain silos keep cooldown
        // 0.
        if (itemSilo is CItem_ContentFarm itemFarm)
        {
            // The return value is not used; neiFieldsArea is passed in to receive the coordinates,
            // and IsFarm reads that list.
            SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, itemFarm.rangeFields, false, null, siloData.neiFieldsArea); // fields areas around the farm
            siloData.farmPlantingCooldown = itemFarm.plantingCooldownInitial;
        }

        return siloData;
    }
}
