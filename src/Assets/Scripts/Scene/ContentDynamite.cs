/*
 * Holds settings for a dynamite content item: progress and explode data for each hex, fuse and
 * mountain-appearance delays, a minimum altitude, and the dirt-pile item.
 */
using UnityEngine;

/// <summary>
/// Choice: dynamite or pile of dirt
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentDynamite : CItem_Content
{
    public CItem itemPileOfDirt;
    public CItemData progress = new CItemData(7, 100);
    public CItemData explode = new CItemData(1, 1);
    public float fuseDelay = 2;
    public float mountainApparitionDelay = 0.35f;
    public float altitudeMin = -30f;
}
