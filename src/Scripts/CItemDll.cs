/*
 * Per-item data with its fields laid out in declaration order, the fixed memory layout that
 * passing the struct to native code requires; yes/no values are stored as int.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct CItemDll
{
  public Color colorItem_gamma;
  public float colorWorld_itemRate;
  public Color colorGroundSpecific_gamma;
  public float colorGroundSpecific_ratio;
  public Color colorGroundSpecific2_gamma;
  public int UVsSpecial;

  public uint wayTypes;
  public int wayIsStop;

  public int isItemContent;
  public int isItemMineral;
  public int mineral_QuantityMax;
  public float mineral_colorGroundSpecific_MinRate;
  public int isItemMountain;
  public float mountain_colorGroundSpecific_deltaSlope;
  public int isItemGrass;

  public float damHeight;
  public int isDestructibleAuto;
  public float damPumpSpeed;
  public int isNei7Hex;
}
