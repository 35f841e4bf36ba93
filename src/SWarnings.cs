/*
 * Keeps timed on-map warnings, one per tile, and chooses which are drawn so markers do not pile up
 * when zoomed out. Each warning sits in a list and in a dictionary keyed by packed tile coords;
 * visible positions go in a third dictionary keyed by a coarse grid cell whose size grows with
 * camera zoom distance. ShowWarning creates a warning or restarts its timer, and Update rebuilds
 * the visible set when the target zoom changes and drops warnings whose delay has passed on the
 * unit-simulation clock.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SWarnings : SSingleton<SWarnings>
{
    public class CWarning
    {
        public string text;
        public int2 coords;
        public double timeStart;
        /// <summary>
        /// Time after timeStart, on the GMain.simuUnitsTime clock, before Update removes the
        /// warning.
        /// </summary>
        public float delay;
        public float altitude;
    }
    public List<CWarning> warnings { get; private set; } = new List<CWarning>();
    /// <summary>
    /// Keyed by SMisc.CoordToInt(coords), so a tile holds at most one warning.
    /// </summary>
    Dictionary<int, CWarning> warningsByCoords = new Dictionary<int, CWarning>();
    /// <summary>
    /// Keyed by packed cell coords (tile coords divided by cell size) and holding world positions,
    /// so at most one warning is shown per cell.
    /// </summary>
    Dictionary<int, Vector3> warningsVisiblePosition = new Dictionary<int, Vector3>();
    /// <summary>
    /// Compared with GCamera.zoomLevelTarget each Update to trigger a rebuild of the visible set.
    /// </summary>
    controlValue<int> zoomLevel;

    public CWarning GetWarning(int2 coords)
    {
        return warningsByCoords.GetValueOrDefault(SMisc.CoordToInt(coords));
    }
    public List<Vector3> GetVisibleWarnings()
    {
        return warningsVisiblePosition.Values.ToList();
    }
    public void ShowWarning(string textId, int2 coords, float delay = 0.2f, float altitude = 0.8f)
    {
        ShowWarning_(textId, coords, delay, altitude);
    }
    public void Reset()
    {
        warnings.Clear();
        warningsByCoords.Clear();
        warningsVisiblePosition.Clear();
    }

    public void Update()
    {
        SDebug.FPS_Start("- SWarnings.Update()", 1);

        if (zoomLevel.IsChanged(GCamera.zoomLevelTarget)) // zoom change ONLY
        {
            // Warnings are tested in list order, so earlier warnings claim cells first and later
            // ones nearby are left hidden.
            warningsVisiblePosition.Clear();
            int cellSize = GetCellSize();
            foreach (var warning in warnings)
            {
                var p = SSingleton<SWorld>.Inst.GetPosAbove(warning.coords, warning.altitude, true);
                // Integer division groups tiles into cells, e.g. with cell size 4 tile (10, 7)
                // falls in cell (2, 1).
                int2 w2 = new(warning.coords.x / cellSize, warning.coords.y / cellSize);
                if (IsFarFromOtherWarnings(warning.coords, p))
                    warningsVisiblePosition[SMisc.CoordToInt(w2)] = p;
            }
        }
        for (int i = 0; i < warnings.Count; i++)
        {
            var warning = warnings[i];
            // Expiry is measured on the unit-simulation clock, not on real time.
            if (GMain.simuUnitsTime > warning.timeStart + warning.delay)
            {
                int cellSize = GetCellSize();
                int2 w2 = new(warning.coords.x / cellSize, warning.coords.y / cellSize);
                warningsVisiblePosition.Remove(SMisc.CoordToInt(w2));
                warningsByCoords.Remove(SMisc.CoordToInt(warning.coords));
                warnings[i] = null;
            }
        }
        // Expired slots are nulled inside the loop and swept here, so the index loop is not thrown
        // off by list shifts.
        warnings.RemoveAll(w => w == null);

        SDebug.FPS_End();
    }
    int GetCellSize()
    {
        // Zoom distance divided by 80 and truncated, at least 1; e.g. a distance of 400 gives 5
        // and 50 gives 1.
        return Mathf.Max((int)GCamera.zoomDistances[GCamera.zoomLevelTarget] / 80, 1);
    }
    bool IsFarFromOtherWarnings(int2 coords, Vector3 p)
    {
        int cellSize = GetCellSize();

        if (cellSize == 1) // filter this because cost nothing to compute (unlike cellSize == 2 which make nothing with keeping it)
            return true;

        int2 w2 = new(coords.x / cellSize, coords.y / cellSize);
        // A warning whose own cell already holds a visible one stays hidden.
        if (warningsVisiblePosition.ContainsKey(SMisc.CoordToInt(w2)))
            return false;

        for (int i = 0; i < 3 * 3; i++) // the 3x3 neighborhood of cells
        {
            // i maps to offsets in -1..1, e.g. i = 5 gives dx = 1, dz = 0.
            int dx = (i % 3) - 1;
            int dz = (i / 3) - 1;

            // For each neighbor row the walk steps along cells, rightward for dx = 0 and in the dx
            // direction otherwise, for up to one world width of cells, and is blocked by a shown
            // warning closer than cellSize in world units.
            int nbTimes = GWorld.size.x / cellSize;
            for (int t = 0; t < nbTimes; t++)
            {
                int2 ww2 = new(w2.x + t * (dx == 0 ? 1 : dx), w2.y + dz);
                // x wraps around the world width, e.g. width 100, cell size 4 and cell x = -1 give
                // (-4 + 100) % 100 = 96.
                int2 c = new((ww2.x * cellSize + GWorld.size.x) % GWorld.size.x, (ww2.y + (ww2.y > GWorld.size.y / 2 ? 0 : 1)) * cellSize);
                if (c.y > GWorld.size.y || c.y < 0)
                    break;

                if (warningsVisiblePosition.ContainsKey(SMisc.CoordToInt(ww2)) && Vector3.Distance(warningsVisiblePosition[SMisc.CoordToInt(ww2)], p) < cellSize)
                    return false;

                // The walk in this direction stops once a real hex at c lies more than two cell
                // sizes from p.
                if (GHexes.IsHex(c) && Vector3.Distance(SSingleton<SWorld>.Inst.GetPosAbove(c, 0.8f, false), p) > cellSize * 2)
                    break;
            }
        }

        return true;
    }
    void ShowWarning_(string textId, int2 coords, float delay_, float altitude_)
    {
        int cellSize = GetCellSize();
        CWarning warning = warningsByCoords.GetValueOrDefault(SMisc.CoordToInt(coords));
        if (warning == null) // new content built, or building changed without moving camera (not calling MOVE_CAMERA_DONE)
        {
            // create
            warningsByCoords[SMisc.CoordToInt(coords)] = warning = new CWarning() { coords = coords, text = textId == null ? null : SLoc.Get(textId), delay = delay_, altitude = altitude_ };
            warnings.Add(warning);

            // update position (same code as camera action end)
            int2 w2 = new(warning.coords.x / cellSize, warning.coords.y / cellSize);
            var p = SSingleton<SWorld>.Inst.GetPosAbove(warning.coords, warning.altitude, false);
            if (IsFarFromOtherWarnings(warning.coords, p))
                warningsVisiblePosition[SMisc.CoordToInt(w2)] = p;
        }
        // Showing a warning again on the same tile only restarts its timer; text, delay and
        // altitude keep their first values.
        warning.timeStart = GMain.simuUnitsTime;
    }
}
