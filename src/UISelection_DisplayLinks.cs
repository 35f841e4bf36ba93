/*
 * Draws links between pairs of hexes as pooled LineRenderer copies, keyed by a hash of the two
 * ends and the colour. AddLink reuses a matching link, takes over a hidden one, or clones the
 * template. SetActiveAllGO shows or hides every pooled link.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UILinks
{
    public LineRenderer lineRendererRef;
    
    private Dictionary<int, CLink> dicoLinks = new Dictionary<int, CLink>();
    
    public void AddLink(int2 coordStart_, int2 coordEnd_, CColor color)
    {
        CLink temp = null;

        int hash = GetHash(coordStart_, coordEnd_, color);
        dicoLinks.TryGetValue(hash, out temp);

        // With no link under this hash, any hidden link is taken over under the new key; positions
        // and colour are set only in that case.
        if(temp == null)
        {
            foreach( var (key, value) in dicoLinks)
            {
                if (!value.line.gameObject.activeSelf)
                {
                    dicoLinks.Remove(key, out temp);
                    break;
                }
            }
            if(temp == null)
            {
                temp = new CLink();
                temp.line = Object.Instantiate(lineRendererRef, lineRendererRef.transform.parent);
            }
            dicoLinks[hash] = temp;
            temp.hash = hash;
            temp.line.SetPosition(0, SSingleton<SWorld>.Inst.GetPosAbove(coordStart_, 0.1f));
            temp.line.SetPosition(1, SSingleton<SWorld>.Inst.GetPosAbove(coordEnd_, 0.1f));
            temp.line.startColor = temp.line.endColor = color.ColorLinear;
        }
        temp.line.gameObject.SetActive(true);
    }

    public void SetActiveAllGO(bool state)
    {
        foreach (var (key, value) in dicoLinks)
        {
            value.line.gameObject.SetActive(state);
        }
    }

    public class CLink
    {
        public LineRenderer line;
        public int hash;
    }

    private int GetHash(int2 coordStart, int2 coordEnd, CColor color)
    {
        // The two end hashes are ordered, so a link from A to B and one from B to A get the same
        // key.
        int hashStart = coordStart.x * 5000011 + coordStart.y * 7000003;
        int hashEnd = coordEnd.x * 5000011 + coordEnd.y * 7000003;
        if (hashStart > hashEnd)
        {
            int temp = hashStart;
            hashStart = hashEnd;
            hashEnd = temp;
        }
        Color32 c32 = color.ColorGamma;
        return (hashStart * 1607 + hashEnd * 700079 + c32.r * 200003 + c32.g * 300007 + c32.b * 400009);
    }
}
