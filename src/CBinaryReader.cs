/*
 * Reads save files, adding the game's own types on top of BinaryReader. An int2 is two Int32
 * values, vectors and angles are three Singles, and lists and queues are an Int32 count followed
 * by that many items. Values must be read in the same order they were written. CheckLabel checks a
 * section marker, so a misaligned read shows up at the next label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CBinaryReader : BinaryReader
{
    public CBinaryReader(Stream stream) : base(stream)
    {
    }

    public int Readint() => ReadInt32();
    public float Readfloat() => ReadSingle();
    public long Readlong() => ReadInt64();

    public int2 Readint2()
    {
        int x = ReadInt32();
        // x goes into a local first, so the two Int32 values are taken in x, y order.
        return new int2(x, ReadInt32());
    }

    public Vector3 ReadVector3()
    {
        float x = ReadSingle();
        float y = ReadSingle();
        return new Vector3(x, y, ReadSingle());
    }

    public angles Readangles()
    {
        float alpha = ReadSingle();
        float beta = ReadSingle();
        return new angles(alpha, beta, ReadSingle());
    }

    public List<int2> ReadListint()
    {
        // The count also sets the list capacity; a negative count makes the List constructor
        // throw.
        int count = ReadInt32();
        List<int2> list = new List<int2>(count);
        for (int i = 0; i < count; i++)
            list.Add(Readint2());
        return list;
    }

    public List<float> ReadListfloat()
    {
        int count = ReadInt32();
        List<float> list = new List<float>(count);
        for (int i = 0; i < count; i++)
            list.Add(ReadSingle());
        return list;
    }

    public Queue<bool> readQueueBool()
    {
        int count = ReadInt32();
        Queue<bool> queue = new Queue<bool>(count);
        for (int i = 0; i < count; i++)
            queue.Enqueue(ReadBoolean());
        return queue;
    }

    // Reads the next section label (written by CBinaryWriter.WriteLabel) and tells if it is the one expected
    public bool CheckLabel(string label, bool setLoadError)
    {
        string read;
        try
        {
            read = ReadString();
        }
        catch (Exception e)
        {
            // A failed read, such as at the end of the stream, is turned into a bracketed message,
            // so the log shows why no label was found.
            read = "<" + e.Message + ">";
        }
        if (read == label)
            return true;

        Debug.LogError("- Save file: label '" + label + "' expected, '" + read + "' found");
        if (setLoadError)
            SLoad.Inst.LoadError = "Label " + label.Trim() + " not found";
        return false;
    }
}
