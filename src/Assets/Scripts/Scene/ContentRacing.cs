using UnityEngine;

/// <summary>
/// Plays the cinematic animal animation when selected
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserData]
public class CItem_ContentRacing : CItem_Content
{
    public override void OnSelectItem(int2 coords)
    {
        SSceneSingleton<SSceneCinematic>.Inst.animalControl.Play();
        base.OnSelectItem(coords);
    }
}
