/*
 * Owns a fixed-size buffer and appends its first count elements to a list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CArraySegment<T>
{
  public T[] array;
  public CArraySegment(int count)
  {
    array = new T[count];
  }
  public void AddRangeTo(List<T> list, int count)
  {
    // A count beyond the buffer is logged first, and then the ArraySegment constructor throws
    // ArgumentException.
    if (count > array.Length) Debug.LogError("- AddRangeTo: array=" + array + " array.length=" + array?.Length + " count=" + count);
    var arraySegment = new ArraySegment<T>(array, 0, count);
    list.AddRange(arraySegment);
  }
}
