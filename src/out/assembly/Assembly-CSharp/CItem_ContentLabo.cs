/// <summary>
/// A lab factory tied to the first city found within two hex rings. Each 0.1-second update
/// registers it with that city and shows a warning when it is disconnected, refused or drowned. The
/// base factory update runs only once progress is above zero. Its selection panel shows progress
/// against a required duration that depends on the city's population.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentLabo : CItem_ContentFactory
{
    public int laboIndex;
    
    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        base.FillSelectionUI(fullReset, coords, uiSelection);
        CCity city = this.GetFirstConnectedCity(coords);
        if (city != null)
        {
            float requiredDuration = CCity.GetRecipeInDuration(city.population);
            uiSelection.progress.Set("UI_Selection_Progress", (float)dataProgress.GetValue(coords) * (float)this.GetMultiplicator(coords) / (requiredDuration * 10f), requiredDuration);
        }
        else
        {
            uiSelection.progress.active = false;
            uiSelection.progress.rootGO.SetActive(false);
        }
    }
    
    public CCity GetFirstConnectedCity(int2 coords)
    {
        // Fills the shared _neis list with hexes up to two rings away; the first one holding city
        // content, in list order, decides the city.
        SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, 2, false, null, this._neis);

        for (int i = 0; i < this._neis.Count; i++)
        {
            if (SSingleton<SWorld>.Inst.GetContent(this._neis[i]) is CItem_ContentCity)
            {
                return SSingleton<SGame>.Inst.GetCity(this._neis[i]);
            }
        }
        return null;
    }

    private System.Collections.Generic.List<int2> _neis = new System.Collections.Generic.List<int2>();

    public override void Update01s(int2 coords)
    {
        CCity city = this.GetFirstConnectedCity(coords);
        if (city == null)
        {
            SSingleton<SWarnings>.Inst.ShowWarning("Warning_LaboDisconnected", coords, 2f, 1.2f);
        }
        else
        {
            // A non-null id means the city refused the registration, and the update stops after
            // showing it.
            string warningId = city.RegisterLaboIFP(coords);
            if (warningId != null)
            {
                SSingleton<SWarnings>.Inst.ShowWarning(warningId, coords, 2f, 1.2f);
                return;
            }
            // A drowned lab only shows a warning here; the progress check below still runs.
            if (GHexes.water[coords.x, coords.y] >= this.waterLevelStopBuildings)
            {
                SSingleton<SWarnings>.Inst.ShowWarning("Warning_BuildingDrowned", coords, 2f, 0.8f);
            }
            if (dataProgress.GetValue(coords) > 0)
            {
                base.Update01s(coords);
            }
        }
    }
    
    public override bool Update_IfSelected(int2 coords, int indexInSelection)
    {
        // The dev-mode debug key pushes city updates only for labs the city has registered.
        if ((GGame.debugDevMode) && GInputs.debugADD.IsKey())
        {
            CCity city = this.GetFirstConnectedCity(coords);
            if (city != null && city.registeredLaboCoords.Contains(coords))
            {
                city.UpdateCityHex(10, this.laboIndex);
            }
        }
        return base.Update_IfSelected(coords, indexInSelection);
    }
}
