/*
 * Describes an animal kind that MoonSharp Lua scripts can use: its model, movement and rotation
 * speeds, temperature and oxygen limits, sounds, and where it may spawn. IsValidHex checks one hex
 * against those spawn rules.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;

[MoonSharpUserData]
public class AnimalInfos : CLuaEntity
{
    public CAssetModel model;
    public bool canFly;
    public List<CItem_Content> contentsToSpawnOn;
    public List<CItem_Ground> groundsToSpawnOn;
    public bool canDestroyBuildings;

    public float speedMin = 0.1f;
    public float speedMax = 0.1f;
    public float speedControlWalk = 0.2f;
    public float speedControlRun = 1;
    public float rotationSpeed = 45;
    public float temperatureMin = -100;
    public float temperatureMax = 100;
    public float o2Minimum = 1;
    public CAssetSound soundOnSelect;
    public CAssetSound sound;
    public float soundDelayMin = 10;
    public float soundDelayMax = 20;
    [field: MoonSharpHidden] public bool controlled = false;

    private CAssetSprite icon;
    /// <summary>
    /// Builds the sprite on the first call from the default icon sheet, using the code name as the
    /// sprite name, then returns the cached sprite.
    /// </summary>
    public CAssetSprite Icon()
    {
        if (icon == null)
            icon = new CAssetSprite() { fileName = GItems.defaultIconsFilename, spriteName = codeName };
        return icon;
    }
    public bool IsValidHex(int2 coords)
    {
        float temp = SSingleton<SPlanet>.Inst.GetTemperature(coords);
        CItem_Content cont = SSingleton<SWorld>.Inst.GetContent(coords);
        CItem_Ground ground = SSingleton<SWorld>.Inst.GetGround(coords);
        // A null list accepts any content or ground, an empty list accepts only a hex that has
        // none, and otherwise the hex's value must be in the list. Temperature bounds are
        // inclusive, so with the defaults a hex at exactly 100 passes.
        if ((contentsToSpawnOn == null || contentsToSpawnOn.Contains(cont) || (contentsToSpawnOn.Count == 0 && cont == null)) &&
            (groundsToSpawnOn == null || groundsToSpawnOn.Contains(ground) || (groundsToSpawnOn.Count == 0 && ground == null)) &&
            (temp <= temperatureMax && temp >= temperatureMin))
            return true;
        return false;
    }
}
