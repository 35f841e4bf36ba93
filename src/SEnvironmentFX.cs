/*
 * Runs the environment effects and persists which animals are flagged as controlled. Update steps
 * the animals, tractors and vehicles each frame. Save writes a count followed by one codeName per
 * controlled animal, and Load reads the same layout back.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class SEnvironmentFX : SSingleton<SEnvironmentFX>
{
    public void Reset()
    {
        foreach (AnimalInfos animal in GEnvironmentFX.animals)
            if (animal != null)
                animal.controlled = false;
    }

    public void Update()
    {
        SSingleton<SEnvironmentFXAnimals>.Inst.Update();
        SSingleton<SEnvironmentFXTractors>.Inst.Update();
        SSingleton<SEnvironmentFXVehicles>.Inst.Update();
    }

    public void Save(CBinaryWriter w)
    {
        var controlled = GEnvironmentFX.animals.FindAll(x => x != null && x.controlled);
        w.Write(controlled.Count);
        foreach (AnimalInfos animal in controlled)
            w.Write(animal.codeName);
    }

    public void Load(CBinaryReader r)
    {
        int count = r.Readint();
        for (int i = 0; i < count; i++)
        {
            string name = r.ReadString();
            // A saved name with no matching animal is skipped.
            AnimalInfos animal = GEnvironmentFX.animals.Find(x => x != null && x.codeName == name);
            if (animal != null)
                animal.controlled = true;
        }
    }
}
