/*
 * Debug overlay. While debug infos are on, it shows a smoothed FPS counter and some game state.
 * With debugPriority on during play, it draws one label per drone depot showing that depot's
 * priority value. Labels are pooled in _labels and reused by index each frame. Labels beyond the
 * number drawn this frame are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SSceneDebug : SSceneSingleton<SSceneDebug>
{
    public Text textInfos;
    public RectTransform labelsParent;
    public Text labelRef;

    public bool debugPriority;

    List<Text> _labels = new List<Text>();
    HashSet<int2> _depots = new HashSet<int2>();
    float _fps;

    protected override void OnInit()
    {
        base.OnInit();
        labelRef.gameObject.SetActive(false);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        textInfos.gameObject.SetActive(GGame.debugInfos);
        if (GGame.debugInfos)
        {
            // Exponential smoothing: each frame moves 10% of the way toward the instant rate. The
            // 0.0001 floor avoids a division by zero when the delta time is zero.
            _fps = Mathf.Lerp(_fps, 1f / Mathf.Max(Time.unscaledDeltaTime, 0.0001f), 0.1f);
            textInfos.text = "FPS " + Mathf.RoundToInt(_fps) + "  frame " + Time.frameCount
                + "\nplaying=" + GGame.isPlaying + " speed=" + GMain.userGameSpeed + " planetTime=" + GMain.simuPlanetTime.ToString("0.0")
                + "\nmouse hex=" + GScene3D.mouseoverCoords + " mode=" + GScene3D.actionMode
                + "\npopulation=" + GGame.population + " cities=" + GGame.cities.Count + " drones=" + GDrones.drones.Count;
        }

        // Priority of every depot, over the depot
        int nbLabels = 0;
        if (debugPriority && GGame.isPlaying)
        {
            _depots.Clear();
            foreach (CDrone drone in GDrones.drones)
            {
                // HashSet.Add returns false for coordinates already seen, so a depot shared by
                // several drones is labelled once.
                if (_depots.Add(drone.depotCoords) && SSingleton<SWorld>.Inst.GetContent(drone.depotCoords) is CItem_ContentDepot depot)
                    DrawLabel(nbLabels++, drone.depotCoords, depot.dataPriority.GetValue(drone.depotCoords).ToString());
            }
        }
        for (int i = nbLabels; i < _labels.Count; i++)
            _labels[i].gameObject.SetActive(false);
    }

    void DrawLabel(int index, int2 coords, string text)
    {
        if (index >= _labels.Count)
            _labels.Add(Instantiate(labelRef, labelsParent));
        Text label = _labels[index];

        Vector3 worldPos = SSingleton<SWorld>.Inst.GetPosAbove(coords, 0.5f);
        // A label shows only when its world position, taken as a vector from the origin, points
        // against the camera's forward direction. With no camera transform, every label is hidden.
        bool isVisible = GCamera.camTransform != null && Vector3.Dot(worldPos, GCamera.camTransform.forward) < 0;
        label.gameObject.SetActive(isVisible);
        if (!isVisible)
            return;

        // A null camera is what RectTransformUtility expects for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(labelsParent, Camera.main.WorldToScreenPoint(worldPos), null, out Vector2 positionUI);
        label.transform.localPosition = positionUI;
        label.text = text;
    }
}
