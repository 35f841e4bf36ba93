/*
 * Benchmarks ways of copying two million Vector3 values between two arrays and a list. Each TestN
 * method moves data between _arrayTest, _arrayTest2 and _listTest and returns a label. Test
 * refills the buffers with known values, times one such method, sums the x components of a chosen
 * buffer as a checksum, and logs name, sum, milliseconds and label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static STests;

public class STests
{
    public Vector3[] _arrayTest = new Vector3[2000000];
    public Vector3[] _arrayTest2 = new Vector3[2000000];

    /// <summary>
    /// This sets capacity, not Count: the list starts empty, so indexed tests throw until elements
    /// are added, as InitTest does with one element per array slot.
    /// </summary>
    public List<Vector3> _listTest = new List<Vector3>(2000000);




    double result;
    public void Run()
    {


    }
    public enum Result { array, array2, list }
    private float Test(TestMethod test, Result resultList)
    {
        // Initialiser le tableau avec des nouveaux Vector3
        for (int i = 0; i < _arrayTest.Length; i++)
            _arrayTest[i] = Vector3.one * i;

        // Initialiser le tableau avec des nouveaux Vector3
        for (int i = 0; i < _arrayTest2.Length; i++)
            _arrayTest2[i] = Vector3.one * (i + 10);


        // Initialiser la liste avec des nouveaux Vector3
        for (int i = 0; i < _listTest.Count; i++)
            _listTest[i] = Vector3.one * (i + 100);


        // Only the call to test() falls inside the timed span; the refills and the checksum stay
        // outside it.
        float PreciseTime = Time.realtimeSinceStartup;

        string mess = test();
        // realtimeSinceStartup is in seconds, so a 0.0125 s difference logs as 12.5 ms.
        float timeMS = (1000) * (Time.realtimeSinceStartup - PreciseTime);

        // If test() leaves _arrayTest untouched, Result.array sums 0+1+…+1999999 = 1999999000000,
        // which a double holds exactly.
        double sumX = 0;
        if (resultList == Result.array)
            for (int i = 0; i < _arrayTest.Length; i++)
                sumX += _arrayTest[i].x;

        if (resultList == Result.array2)
            for (int i = 0; i < _arrayTest2.Length; i++)
                sumX += _arrayTest2[i].x;

        if (resultList == Result.list)
            for (int i = 0; i < _listTest.Count; i++)
                sumX += _listTest[i].x;

        Debug.Log("- " + test.Method.Name + " : " + sumX + " \t" + SMisc.Round(timeMS, 3) + "ms\t" + mess);

        return timeMS;
    }

    private void InitTest()
    {
        for (int i = 0; i < _arrayTest.Length; i++)
        {
            _arrayTest[i] = Vector3.one * UnityEngine.Random.value;
            _listTest.Add(Vector3.one * UnityEngine.Random.value);
        }
    }

    private string Test1()
    {
        // Stopping at 1999000 leaves the last 1000 destination slots as they were; _listTest needs
        // at least 1999000 elements or this throws.
        for (int i = 0; i < 1999000; i++)
            _listTest[i] = (_arrayTest[i]);
        return "ARRAY=>LIST \t for { list[i]=array[i] }";
    }
    private string Test2()
    {
        _listTest.Clear();
        for (int i = 0; i < 1999000; i++)
            _listTest.Add(_arrayTest[i]);
        return "ARRAY=>LIST \t for { list[i]=array[i] }";
    }
    private string Test4()
    {
        _listTest.Clear();
        // The segment is a view over the first 1999000 elements, so AddRange reads them straight
        // from the array without an intermediate copy.
        ArraySegment<Vector3> slice = new ArraySegment<Vector3>(_arrayTest, 0, 1999000);
        _listTest.AddRange(slice);
        return "ARRAY=>LIST \t using ArraySegment<>";
    }

    private string Test10()
    {
        _listTest.Clear();
        _listTest.AddRange(_arrayTest);
        return "ARRAY=>LIST FULL \t list.addrange(array)";
    }
    private string Test11()
    {
        // Replaces the list object, so later tests work on a new list whose Count is 2,000,000.
        _listTest = new List<Vector3>(_arrayTest);
        return "ARRAY=>LIST FULL \t list = new list(array)";
    }
    private string Test12()
    {
        _listTest.Clear();
        _listTest.InsertRange(0, _arrayTest);
        return "ARRAY=>LIST FULL\t InsertRange PAS de count avant C# ultérieur";
    }
    private string Test20()
    {
        return "ARRAY=>ARRAY\t System.Buffer.BlockCopy()";
    }
    private string Test21()
    {
        Array.Copy(_arrayTest, _arrayTest2, 1999000);
        return "ARRAY=>ARRAY \t System.Array.Copy()";
    }
    private string Test22()
    {
        for (int i = 0; i < 1999000; i++)
            _arrayTest2[i] = (_arrayTest[i]);
        return "ARRAY=>ARRAY \t for { test2 = test }";
    }

    private string Test30()
    {
        // Loops over the array's length, so _listTest must hold at least 2,000,000 elements.
        for (int i = 0; i < _arrayTest.Length; i++)
            _arrayTest[i] = (_listTest[i]);
        return "LIST=>ARRAY \t for { array[i] = list[i] }";
    }
    private string Test31()
    {
        // Replaces _arrayTest with a new array sized to the list's Count.
        _arrayTest = _listTest.ToArray();
        return "LIST=>ARRAY \t array = list.ToArray()";
    }
    private string Test32()
    {
        // CopyTo throws if the array is shorter than the list's Count.
        _listTest.CopyTo(_arrayTest);
        return "LIST=>ARRAY \t list.copyTo(array)";
    }

    /// <summary>
    /// The log line names each run by test.Method.Name.
    /// </summary>
    public delegate string TestMethod();
}
