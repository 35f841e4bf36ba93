/*
 * Previews a way along a hex path with one LineRenderer. Each step adds three smoothed points
 * between neighbouring hex positions. The path is measured as it is built: length is counted as OK
 * while the owned way pieces last, and every step counts toward the total. The colour is then set
 * to plain OK, plain KO, or a hard gradient switching at the OK share of the length. The width is
 * at least a minimum number of screen pixels.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIWay
{
    public LineRenderer lineRenderer;

    /// <summary>
    /// Holds 3 points for each of at most 10000 steps, which is 30000 points.
    /// </summary>
    private Vector3[] _lineRendererPosList = new Vector3[30000];
    private Gradient gradient = new Gradient();
    private GradientColorKey[] colorKeys = new GradientColorKey[2] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 0) };
    private GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 0) };

    public void Update(List<int2> hexes, CItem_Way itemWay, CColor colorOK, CColor colorKO)
    {
        if (hexes.Count == 0) return;
        Vector3 posAboveCur = SSingleton<SWorld>.Inst.GetPosAbove(hexes[0], 0.08f);
        Vector3 posAbovePrev = posAboveCur;
        int index = 0;
        int nbOwned = itemWay.nbOwned;
        float lengthOK = 0;
        float lengthKO = 0;
        // Runs one step past the last hex, which repeats the final hex so the line reaches its
        // end; the loop stops at 10000 steps.
        for (int i = 0; i < hexes.Count + 1 && i < 10000; ++i)
        {
            int2 coord = hexes[Mathf.Min(i, hexes.Count - 1)];
            Vector3 posAboveNext = SSingleton<SWorld>.Inst.GetPosAbove(coord, 0.08f);

            // Two points blend the previous, current and next positions with weights 3, 1 and 0.2
            // over 4.2, and the third is the midpoint.
            _lineRendererPosList[index++] = (1.0f * posAboveCur + 3.0f * posAbovePrev + 0.2f * posAboveNext) / 4.2f;
            _lineRendererPosList[index++] = (1.0f * posAboveNext + 3.0f * posAbovePrev + 0.2f * posAboveCur) / 4.2f;
            _lineRendererPosList[index++] = (posAbovePrev + posAboveNext) / 2.0f;

            posAboveCur = posAbovePrev;
            posAbovePrev = posAboveNext;

            float lengthSegment = ((_lineRendererPosList[index - 1] - _lineRendererPosList[index - 2]).magnitude
                                + (_lineRendererPosList[index - 2] - _lineRendererPosList[index - 3]).magnitude
                                + (_lineRendererPosList[index - 3] - _lineRendererPosList[Mathf.Max(0, index - 4)]).magnitude);
            // Each hex whose content shares no way type with itemWay uses up one owned piece. Once
            // nbOwned goes negative, further length counts only toward the total, lengthKO.
            if (!itemWay.HasCommonWayType(SSingleton<SWorld>.Inst.GetContent(coord) as CItem_Way)) --nbOwned;
            if (i < hexes.Count && nbOwned >= 0) lengthOK += lengthSegment;
            lengthKO += lengthSegment;
        }
             
        if (lengthOK == 0) lineRenderer.startColor = lineRenderer.endColor = colorKO.ColorLinear; 
        else if (lengthOK == lengthKO) lineRenderer.startColor = lineRenderer.endColor = colorOK.ColorLinear;
        else
        {
            // The switch is placed at the OK share plus a small offset; 4 of 10 gives 0.46, and KO
            // starts 0.01 later.
            float time = (lengthOK + 0.6f) / lengthKO;
            gradient.mode = GradientMode.Fixed;
            colorKeys[0].color = colorOK.ColorLinear; colorKeys[0].time = time;
            colorKeys[1].color = colorKO.ColorLinear; colorKeys[1].time = time + 0.01f;
            gradient.colorKeys = colorKeys;
            lineRenderer.colorGradient = gradient;
        }

        // positionCount limits drawing to the points filled in this call.
        lineRenderer.positionCount = index;
        lineRenderer.SetPositions(_lineRendererPosList);
        lineRenderer.gameObject.SetActive(true);

        UpdateLineRendererWidth(lineRenderer, 0.17f, 3.0f);
    }


    private void UpdateLineRendererWidth(LineRenderer lineRenderer, float width, float widthPixelMin)
    {
        if (!lineRenderer.gameObject.activeSelf) return;
        float distFromCam = (lineRenderer.GetPosition(0) - GCamera.camTransform.position).magnitude;
        // Gives the world width that covers widthPixelMin pixels at the first point's distance;
        // the larger of that and width is used.
        float widthRatioPixel = widthPixelMin * Mathf.Tan(Mathf.Deg2Rad*GCamera.camera.fieldOfView/2.0f) * distFromCam / (Screen.height / 2);
        lineRenderer.startWidth = lineRenderer.endWidth = Mathf.Max(width, widthRatioPixel);
    }

}
