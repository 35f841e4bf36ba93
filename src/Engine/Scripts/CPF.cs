/*
 * Priority queues of grid positions keyed by F score, plus a small per-block record. CPF_OpenList
 * keeps positions and float scores in parallel lists and finds the minimum by a linear scan.
 * CPF_OpenListInteger sorts positions into 150 buckets by integer score modulo 150 and scans
 * forward from a moving lower bound. Both keep their storage across Clear calls and reuse it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CBlock
{
    public RectInt           coords;
    public CViewBlock        lastViewBlock;

    public SViewArea.FlagsUpdate updateFlags;
    /// <summary>
    /// True when any bit of flag is set in updateFlags, so a combined mask matches if even one of
    /// its flags is present.
    /// </summary>
    public bool HasFlagUpdate(SViewArea.FlagsUpdate flag) { return (updateFlags & flag) != 0; }
}

internal class CPF_OpenList
{
    /// <summary>
    /// Parallel to _nodesPos. Only the first _count entries are live; later slots are leftovers
    /// that the next inserts overwrite.
    /// </summary>
    private List<float>         _nodesF   = new List<float>(1024);
    private List<int2>          _nodesPos = new List<int2>(1024);
    private int                 _count;
    public  int                 Count => _count;
    
    public void Clear() { _count = 0; }

    public string GetDebugList()
    {
        string s = "";
        for (int i = 0; i < Count; i++)
            s += "\n" + _nodesF[i];
        return s;
    }
    
    public void AddOrUpdateNodeIfBetterF(int2 pos, float newF)
    {
        for (int i = 0; i < _count; i++)
        {
            if (_nodesPos[i] == pos)
            {
                if (newF < _nodesF[i])
                    _nodesF[i] = newF;
                return;
            }
        }

        // Grow the lists only when every allocated slot is in use; otherwise overwrite a slot
        // freed by Clear or PopBest.
        if (_count >= _nodesPos.Count)
        {
            _nodesPos.Add(pos);
            _nodesF.Add(newF);
        }
        else
        {
            _nodesPos[_count] = pos;
            _nodesF[_count] = newF;
        }

        _count++;
    }
    
    /// <summary>
    /// When isAlreadyParsed is false, the search is skipped and pos is appended even if it is
    /// already present. When true, an entry with an equal or higher F is kept at the lower value,
    /// counted in nbModif, and true is returned. An entry whose stored F is lower is copied into
    /// oldF and false is returned. A missing entry returns false without being inserted.
    /// </summary>
    public bool AddOrUpdateNode(int2 pos, float newF, ref int nbInsert, ref int nbModif, ref float oldF, bool isAlreadyParsed)
    {
        // Search in the list
        if (isAlreadyParsed)
        {
            for (int i = 0; i < _count; i++)
            {
                if (_nodesPos[i] == pos)
                {
                    if (!isAlreadyParsed)
                        return false;

                    bool better = newF < _nodesF[i];
                    if (newF > _nodesF[i])
                    {
                        oldF = _nodesF[i];
                        return false;
                    }
                    if (better)
                        _nodesF[i] = newF;
                    nbModif++;
                    
                    return true;
                }
            }
        }

        // Not found, insert a new node
        if (isAlreadyParsed)
            return false;
        if (_count >= _nodesPos.Count)
        {
            _nodesPos.Add(pos);
            _nodesF.Add(newF);
            nbInsert++;
        }
        else
        {
            _nodesPos[_count] = pos;
            _nodesF  [_count] = newF;
            nbInsert++;
        }

        _count++;

        return true;
    }

    public int2 PopBest()
    {
        if (_count <= 0)
            return int2.negative;

        // Search better F score
        int iMini = 0;
        for (int i = 1; i < _count; i++)
            if (_nodesF[i] < _nodesF[iMini])
                iMini = i;

        // Copy and pop
        int2 pos          = _nodesPos[iMini];
        // Fill the gap with the last live entry so the live range stays contiguous; order is lost,
        // but every pop rescans anyway.
        _nodesPos[iMini]  = _nodesPos[_count - 1];
        _nodesF  [iMini]  = _nodesF  [_count - 1];
        _count--;

        return pos;
    }
}

internal class CPF_OpenListInteger
{
    /// <summary>
    /// Bucket i holds positions whose F modulo 150 is i, so scores 3 and 153 share a bucket; pops
    /// follow F order only while pending scores span fewer than 150. Buckets stay null until Clear
    /// runs, so Clear must come before first use.
    /// </summary>
    private List<int2>[]    _data = new List<int2>[150];
    private int             _minF;
    private int             _count;
    public int              Count => _count;

    public override string ToString()
    {
        string s = "";
        for (int i = 0; i < _data.Length; i++)
        {
            if (_data[i].Count == 0)
            {
                s += "-";
                continue;
            }
            s += "{";
            for (int j = 0; j < _data[i].Count; j++)
                s += (j > 0 ? "," : "") + _data[i][j].x;
            s += "}";
        }
        return s;
    }

    public void Clear(int initialF = 0)
    {
        for (int i = 0; i < _data.Length; i++)
        {
            if (_data[i] == null)
                _data[i] = new List<int2>();
            else
                _data[i].Clear();
        }
        _minF = initialF;
        _count = 0;
    }

    public int2 PopBest()
    {
        // Start the scan five buckets below the last minimum, so entries inserted slightly below
        // it are still found first.
        _minF -= 5;

        for (int i = 0; i < 150; i++)
        {
            // The double modulo keeps the index in 0..149 when _minF is negative: -3 gives ((-3 %
            // 150) + 150) % 150 = 147.
            int j = ((_minF + i) % 150 + 150) % 150;
            if (_data[j].Count > 0)
            {
                var a = _data[j];
                _minF += i;
                // Take the bucket's newest entry so no list elements need shifting.
                int2 minCoord = a[a.Count - 1];
                a.RemoveAt(a.Count - 1);
                _count--;
                return minCoord;
            }
        }

        return int2.negative;
    }

    public void Insert(int2 coords, int newF)
    {
        _data[newF%150].Add(coords);
        _count++;
    }

    public void Decrease(int2 coords, int oldF, int newF)
    {
        // Count is unchanged because the node only changes bucket. A node missing from its old
        // bucket is logged and still added to the new one.
        if (!_data[oldF % 150].Remove(coords))
            Debug.LogError("- DecreaseNode didn't find node coords=" + coords + " oldG=" + oldF + " newG=" + newF);
        _data[newF % 150].Add(coords);
    }

    public void DrawAllNodes()
    {
        for (int i = 0; i < 150; i++)
            for (int j = 0; j < _data[i].Count; j++)
                SDebug.DrawHexa(_data[i][j], Color.gray, true);
    }
}
