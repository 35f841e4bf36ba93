using System;
using UnityEngine;
using UnityEngine.UI;

public static class ArrayExtensions
{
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
