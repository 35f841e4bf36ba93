/*
 * Writes a save file in three layers: an uncompressed header, then the hex-grid arrays packed into
 * one byte block, followed by a labelled stream of each manager's own Save output. The hex block
 * and the dynamic stream are compressed together with SCompressor_CLZF2 and appended after the
 * header. Only the header can be read without decompressing. GetFilename chooses the name, and
 * autosaves rotate over numbered files. Any write error is logged and shown to the player, and the
 * lock check, stats upload and asset unload still run afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;


public class SSave : SSingleton<SSave>
{
	public enum SaveType { QuickSave, AutoSave, QuitSave }

	public void Save(SaveType saveType)
	{
		// The name comes from the planet and the save type, so a quick save or quit save
		// overwrites the previous one of its kind.
		Save(GetFilename(saveType));
	}

	public void Save(string filename)
	{
		string filepath = SSaveUtils.Inst.GetSaveFolder() + '/' + filename;

		Debug.Log("- Saving " + filename + "...");
		float time = Time.realtimeSinceStartup;

		// LAYER (1) Save Header
		MemoryStream fileStream1 = new MemoryStream();
		CBinaryWriter w = new CBinaryWriter(fileStream1);
		SSaveUtils.Header.SaveHeaderInfos(w);
		byte[] buffer1 = fileStream1.ToArray();


		// LAYER (2) Dynamic part
		MemoryStream fileStream2 = new MemoryStream();
		w = new CBinaryWriter(fileStream2);
		// Each section is written in call order behind a label, so reordering or inserting a call
		// changes the file layout.
		SaveWithLabel(SSingleton<SPlanetOptions>.Inst.Save, w);
		SaveWithLabel(SSingleton<SCreative>.Inst.Save, w);
		SaveWithLabel(SMain.Inst.Save, w);
		SaveWithLabel(SSingleton<SGame>.Inst.Save, w);
		SaveWithLabel(SSingleton<SPlanet>.Inst.Save, w);
		SaveWithLabel(SSingleton<SItems>.Inst.Save, w);
		SaveWithLabel(SSingleton<SSpaceLift>.Inst.Save, w);
		SaveWithLabel(SSingleton<SFarms>.Inst.Save, w);
		SaveWithLabel(SSingleton<SWater>.Inst.Save, w);
		SaveWithLabel(SSingleton<SDrones>.Inst.Save, w);
		SaveWithLabel(SSingleton<SWays>.Inst.Save, w);
		SaveWithLabel(SSingleton<SCamera>.Inst.Save, w);
		SaveWithLabel(SSingleton<SEnvironmentFX>.Inst.Save, w);
		SaveWithLabel(SSingleton<SScenesManager>.Inst.SaveAllScenes, w);
		w.WriteLabel("DYNAMIC PART END");
		byte[] buffer2 = fileStream2.ToArray();

		// LAYER (3) Static part
		int2 hexSize = GWorld.size;
		int nbHexes = hexSize.x * hexSize.y;
		// 20 bytes per hex: flags 4, altitude 4, water 4, contentId 1, contentData 4, groundId 1,
		// groundData 2. A 100x100 grid gives 10000 hexes and 200000 bytes.
		int totalBytesHexes = nbHexes * (4 + 4 + 4 + 1 + 4 + 1 + 2);
		byte[] bufferHex = new byte[ totalBytesHexes + buffer2.Length];
		// The dynamic stream goes after the hex block, so the hex arrays fill offsets 0 to
		// totalBytesHexes.
		Buffer.BlockCopy(buffer2, 0, bufferHex, totalBytesHexes, buffer2.Length);


		// Prepare hexes datas
		float timeHexes = Time.realtimeSinceStartup;
		// Flags are converted to uint because Buffer.BlockCopy accepts only arrays of primitive
		// types.
		uint[,] hexesFlags = new uint[hexSize.x, hexSize.y];
		for (int x = 0; x < hexSize.x; x++)
		{
			for (int z = 0; z < hexSize.y; z++)
			{
				hexesFlags[x, z] = (uint)GHexes.flags[x, z];
			}
		}
		// BlockCopy counts are in bytes. Each offset is the sum of the sizes before it (0, 4n, 8n,
		// 12n, 13n, 17n, 18n), so each count must match its array's element size.
		Buffer.BlockCopy(hexesFlags, 0, bufferHex, 0, nbHexes * 4);
		Buffer.BlockCopy(GHexes.altitude, 0, bufferHex, nbHexes * 4, nbHexes * 4);
		Buffer.BlockCopy(GHexes.water, 0, bufferHex, nbHexes * 8, nbHexes * 4);
		Buffer.BlockCopy(GHexes.contentId, 0, bufferHex, nbHexes * 12, nbHexes);
		Buffer.BlockCopy(GHexes.contentData, 0, bufferHex, nbHexes * 13, nbHexes * 4);
		Buffer.BlockCopy(GHexes.groundId, 0, bufferHex, nbHexes * 17, nbHexes);
		Buffer.BlockCopy(GHexes.groundData, 0, bufferHex, nbHexes * 18, nbHexes * 2);


		// Compress
		float time2 = Time.realtimeSinceStartup;
		// The header stays outside the compressed block, which lets GetHeaderFromFile read it
		// straight from disk.
		byte[] bufferHexesCompressed = SCompressor_CLZF2.Compress(bufferHex);
		byte[] buffer12 = buffer1.Concat(bufferHexesCompressed).ToArray();
		float time3 = Time.realtimeSinceStartup;
		
		try
		{
            // FileMode.Create truncates any existing file of the same name.
            using (var writerFile = new BinaryWriter(File.Open(filepath, FileMode.Create)))
			{
                writerFile.Write(buffer12);
                writerFile.Flush();
				writerFile.Close();

				// The percentage compares the written size, header included, to the uncompressed
				// block. For example, 50000 written bytes against 200000 gives 25.
				Debug.Log("- Game saved in " + SMisc.Round(Time.realtimeSinceStartup - time, 2) + "s. Compression=" + (int)(100f*buffer12.Length / bufferHex.Length) + "% filename=" + filepath + "\ndynamic part:" + SMisc.Round(timeHexes - time, 3) + "s hexes part:" + SMisc.Round(time2 - timeHexes, 3) + "s compress:" + SMisc.Round(time3 - time2, 3) + "s writeall:" + SMisc.Round(Time.realtimeSinceStartup - time3, 3) + "s");
				SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_SavingOk"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
			}
		}
		catch (Exception e)
		{
			// Any exception is caught here, so a failed write is reported but does not stop the
			// steps that follow.
			Debug.LogError("Cannot write save file " + e.Message + "\n" + e.Source + "\n" + e.StackTrace);
			SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_SavingKO", new object[] { e.Message }), SSceneUIOverlay.MessageType.Error, 5f, 2f);
		}


		// Unlock
		SSaveUtils.Inst.CheckFileUnlocked(filepath);


		// Send data on server
		SStore.Inst.UploadStats();

		// Free unused assets
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Non-autosaves get a fixed name. Autosaves use a single-digit suffix found by the "?"
	/// pattern, with files sorted newest first.
	/// </summary>
	private string GetFilename(SaveType saveType)
	{
		string filename = GPlanet.name + "_" + saveType.ToString();
		if (saveType != SaveType.AutoSave)
		{
			return filename + ".save";
		}

		FileInfo[] filesByDate = SSaveUtils.Inst.GetFilesByDate(filename + "?.save");
		// Slot 1 is used when no autosave exists, when the newest is not slot 1, or when any other
		// autosave is under 1050 s old.
		if (filesByDate.Length < 1 || filesByDate[0].Name != filename + "1.save" || filesByDate.Skip(1).Any(x => (DateTime.Now - x.LastWriteTime).TotalSeconds < 1050))
		{
			return filename + "1.save";
		}

		if (filesByDate.Length < 3)
		{
			// Example: the newest file is slot 1, and slot 2 was written 1200 s ago. The check
			// above fails, the length is 2, so the result is slot 3.
			return filename + (filesByDate.Length + 1).ToString() + ".save";
		}

		// With three or more files, the third newest is overwritten.
		return filesByDate[2].Name;
	}

	private void SaveWithLabel(Action<CBinaryWriter> method, CBinaryWriter w)
	{
		// The label is the target instance's ToString upper-cased, so method must be an instance
		// method with a non-null Target.
		w.WriteLabel(method.Target.ToString().ToUpper());
		method(w);
	}
}
