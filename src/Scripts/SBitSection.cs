/*
 * Pairs a bit offset with a mask of nbBits low ones, so for example nbBits 3 gives mask 7.
 */
using UnityEngine;

public struct BitSection
{
  public short mask;
  public short offset;
  public BitSection(int nbBits, short offset_)
  {
    mask = (short)(Mathf.Pow(2, nbBits) - 1);
    offset = offset_;
  }
}
