/*
 * Finds, lists and reads save files under the player's persistent data folder, and defines the
 * Header at the front of each save. SaveHeaderInfos writes the header fields in a fixed order that
 * the Header constructor reads back. The tag list is read only when the stored build exceeds 481.
 * GetFilesByDate lists saves newest first, and GetHeaderFromFile reads just one file's header.
 * GetPlanetSavesByDate builds on both to group files per planet.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SSaveUtils : SSingleton<SSaveUtils>
{
	public const string extension = ".save";
	public const string separator = "_";
	public const int _autosavePeriod = 300; // seconds between auto save

	/// <summary>
	/// Tags are stored by name, not by number. Reordering entries leaves HasSameTagsAsBuild
	/// unaffected, but renaming or adding one makes older saves mismatch.
	/// </summary>
	public enum Tags
	{
		SPACELIFT_CABLE,		// 0
		NB_PRODUCED,			// 1
		LEVEL_14_ADDED,			// 2
		TREES_O2,				// 3
		FARMS,					// 4
		STAT_BOMBED_POP,		// 5
		CHARACTERS_AGING,		// 6
		FARM_HISTORY,			// 7
		MOUNTAIN_TYPE_FIX,		// 8
		SAVE_STACK_FIX,			// 9
		DRONES_V2,				// 10
		CREATIVE,				// 11
		ANIMALS_ACHIEVEMENTS,	// 12
	};

	public class Header
	{
		public string version;
		public int build;
		public float timePlayed;
		public int levelNumber;
		public Int64 population;
		public string planetName;
		public int day;
		public string[] tags;

		public string GetVersionPointBuild() { return version + "." + build; }
		/// <summary>
		/// The constructor leaves this empty; GetPlanetSavesByDate fills it.
		/// </summary>
		public List<FileInfo> planetSaves = new List<FileInfo>();

		public Header(CBinaryReader r, bool setLoadError = true)
		{
			// A missing label is only logged, and reading continues from the same position.
			if (!r.CheckLabel("SAVE FILE", setLoadError)) { UnityEngine.Debug.LogError("Save file corrupted - header label not found"); }

			version = r.ReadString();
			build = r.Readint();
			timePlayed = r.Readfloat();
			levelNumber = r.Readint();
			population = r.Readlong();
			planetName = r.ReadString();
			day = r.Readint();
			// Saves from build 481 or earlier carry no tag section, so tags stays null.
			// GetTagsDebug and HasSameTagsAsBuild both allow for that.
			if(build > 481)
			{
				tags = new string[r.Readint()];
				for (int i = 0; i < tags.Length; i++)
				{
					tags[i] = r.ReadString();
				}
			}
		}

		public static void SaveHeaderInfos(CBinaryWriter w)
		{
			// This string must match the label the constructor checks first, and the field order
			// below must match its reads.
			w.Write("SAVE FILE");
			w.Write(SBuildInfos.GetVersion());
			w.Write(SBuildInfos.GetBuild());
			w.Write(GMain.timePlayed);
			w.Write(GGame.level.levelNumber);
			w.Write(GGame.population);
			w.Write(GPlanet.name);
			w.Write(SSingleton<SPlanet>.Inst.GetDay());
			// Save tags
			Array tagValues = Enum.GetValues(typeof(Tags));
			// The count is written first so the reader can size its array before reading each
			// name.
			w.Write(tagValues.Length);
			foreach (object z in tagValues) { w.Write(z.ToString()); }
		}

		public string GetTagsDebug()
		{
			string tagsLabel = "";
			for (int i = 0; tags != null && i < tags.Length; i++)
			{
				tagsLabel += tags[i] + " ";
			}

			return tagsLabel;
		}

		/// <summary>
		/// Returns true only when the counts are equal and every tag of this build appears in the
		/// saved list. A null list gives false.
		/// </summary>
		public bool HasSameTagsAsBuild()
		{
			Array tagValues = Enum.GetValues(typeof(Tags)); // Read all tags of the build
 			// Identical number of tags ?
            if (tags == null || tags.Length != tagValues.Length)
            {
                return false;
            }

			// Ensure each tag exists
            foreach (object z in tagValues)
            {
                if (Array.IndexOf(tags, z.ToString()) < 0)
                {
                    return false;
                }
            }

			return true;
		}
	}

	public string GetDataFolder()
	{
		return Application.persistentDataPath + "/" + SStore.Inst.PlayerId;
	}

	public string GetSaveFolder()
	{
		return GetDataFolder() + "/Saves";
	}

	public string GetPlanetNameFromFile(FileInfo file)
	{
		// The last separator is used, so "My_World_QuickSave.save" yields "my_world". The result
		// is lowercased for case-insensitive matching.
		int indexSeparator = file.Name.LastIndexOf(separator);
		if (indexSeparator < 0)
		{
			Debug.LogWarning("Invalid file name, no separator [" + file.Name + "]");
			return file.Name;
		}

		return file.Name.Substring(0, indexSeparator).ToLower();
	}

	public FileInfo[] GetFilesByDate(string filter = "*" + extension)
	{
		DirectoryInfo saveDirectory = new DirectoryInfo(GetSaveFolder());
		// The folder is created if missing, so a first run lists nothing instead of failing.
		if (!saveDirectory.Exists) { saveDirectory.Create(); }

		var saveFiles = saveDirectory.GetFiles(filter).ToList();

		if (GGame.isPGW)
		{
			// The bundled folder is not created, so it must exist whenever isPGW is set.
			FileInfo[] pgwFiles = new DirectoryInfo(Application.dataPath + "/StreamingAssets/Saves").GetFiles(filter);
			saveFiles.AddRange(pgwFiles);
		}

		// Sort by reverse order, recent first
		saveFiles.Sort((x, y) => -1 * DateTime.Compare(x.LastWriteTime, y.LastWriteTime));
		return saveFiles.ToArray();
	}

	/// <summary>
	/// Returns null on any read failure, including a locked file, so callers must check for null.
	/// </summary>
	public Header GetHeaderFromFile(FileInfo file)
	{
		Header header = null;

		try
		{
			using (FileStream filestream = file.OpenRead())
			{
				using (CBinaryReader r = new CBinaryReader(filestream))
				{
					header = new Header(r, false);

					filestream.Close();
					r.Close();
					r.Dispose();
				}
			}
		}
		catch (System.IO.IOException ex) // locked file
		{
			Debug.LogError("- Saved file locked! (" + file.FullName + ") " + ex.Message);
		}
		catch (Exception ex)
        {
			Debug.LogError("- Error loading header of save file " + file.FullName + " " + ex.Message);
			header = null;
        }

		return header;
	}

    public List<SSaveUtils.Header> GetPlanetSavesByDate()
    {
        FileInfo[] saveFiles = GetFilesByDate();
		var headers = new List<SSaveUtils.Header>();

        for (int i = 0; i < saveFiles.Length; i++)
        {
			var planetName = GetPlanetNameFromFile(saveFiles[i]);

			// get or create planet header
			var headerPlanet = headers.Find(e => e.planetName.ToLower() == planetName);
			if (headerPlanet == null)
			{
				headerPlanet = SSaveUtils.Inst.GetHeaderFromFile(saveFiles[i]);
				if (headerPlanet == null) { continue; }
				headers.Add(headerPlanet);
			}
			headerPlanet.planetSaves.Add(saveFiles[i]);
        }

        return headers;
    }

	public void CheckFileUnlocked(string fileFullname)
	{
		try
		{
			// Opening the file for reading is the lock test; a failure is only logged.
			FileStream fileStream = new FileInfo(fileFullname).OpenRead();
			fileStream.Close();
			Debug.Log(SDebug.Tabs + "\t- Saved file free (" + fileFullname + ")");
		}
		catch (System.IO.IOException ex) // locked file
		{
			Debug.LogError("- Saved file locked! (" + fileFullname + ") " + ex.Message);
		}
	}

	public void Delete(string filename)
	{
		// File.Delete does nothing if the file does not exist. The argument is used as a path, not
		// joined to the save folder.
		File.Delete(filename);
	}
}
