/*
 * A BinaryWriter extended with game types. Each composite is written field by field, and each list
 * or queue as an Int32 count followed by its elements, so the reader must read them back in the
 * same order and format.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CBinaryWriter : BinaryWriter
{
	public CBinaryWriter(Stream stream) : base(stream)
	{
	}

	// Section label, checked at load by CBinaryReader.CheckLabel
	public void WriteLabel(string label)
	{
		Write(label);
	}

	public void Write(int2 v)
	{
		Write(v.x);
		Write(v.y);
	}

	public void Write(Vector3 v)
	{
		Write(v.x);
		Write(v.y);
		Write(v.z);
	}

	public void Write(angles a)
	{
		Write(a.alpha);
		Write(a.beta);
		Write(a.radius);
	}

	public void Write(List<int2> list)
	{
		Write(list.Count);
		for (int i = 0; i < list.Count; i++)
			Write(list[i]);
	}

	public void Write(List<float> list)
	{
		Write(list.Count);
		for (int i = 0; i < list.Count; i++)
			Write(list[i]);
	}

	public void Write(Queue<bool> queue)
	{
		Write(queue.Count);
		foreach (bool b in queue)
			Write(b);
	}
}
