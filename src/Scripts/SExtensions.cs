/*
 * Extension helpers that sum an array through a selector, plus List and Transform shortcuts that
 * forward to SMisc.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ArrayExtensions
{
  /// <summary>
  /// Returns 0 for an empty array; in the default unchecked context an overflowing total wraps
  /// around.
  /// </summary>
  public static int Sum<T>(this T[] array, Func<T, int> selector)
  {
    int result = 0;
    for (int i = 0; i < array.Length; i++)
    {
      result += selector(array[i]);
    }
    return result;
  }
}

public static class MiscExtensions
{
  // Element at index, wrapping around both ends of the list
  public static T At<T>(this List<T> list, int index)
  {
    return list[SMisc.Mod(index, list.Count)];
  }

  public static void Shuffle<T>(this List<T> list)
  {
    SMisc.Shuffle(list);
  }

  public static void DestroyChildren(this Transform transform, Transform except = null)
  {
    SMisc.DestroyChildren(transform, except);
  }
}
