/*
 * One row of the load screen, for a single planet. It shows the name, a summary, a build-version
 * warning and a dropdown of that planet's save files. Turning the row's toggle on, or changing the
 * dropdown while the toggle is on, passes the chosen file's full path to SSceneChooseLoad.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CUiSavePlanetInfos : MonoBehaviour
{
    public Toggle toggle;
    public Text textName;
    public Text textInfos;
    public Text textWarning;        // save not loadable by this version
    public Dropdown dropdownSaves;

    List<FileInfo> _saves = new List<FileInfo>();

    void Awake()
    {
        toggle.onValueChanged.AddListener(OnToggle);
        dropdownSaves.onValueChanged.AddListener(OnSaveChanged);
    }

    public void Refresh(SSaveUtils.Header header)
    {
        _saves = header.planetSaves;
        textName.text = header.planetName;
        textInfos.text = SLoc.Get("CHOOSE_LOAD_INFOS", header.levelNumber, SMisc.FormatNumberRegional(header.population), header.day,
            (int)(header.timePlayed / 3600) + "h" + ((int)(header.timePlayed / 60) % 60).ToString("00"));

        string status = SSingleton<SLoad>.Inst.GetHeaderBuildVersionStatus(header);
        textWarning.text = status;
        textWarning.gameObject.SetActive(status != null);
        // A non-null status makes the save unloadable, so the row cannot be selected.
        toggle.interactable = status == null;

        var options = new List<string>();
        foreach (FileInfo file in _saves)
        {
            string name = Path.GetFileNameWithoutExtension(file.Name);
            int separator = name.LastIndexOf(SSaveUtils.separator);
            // The label is the part of the file name after the last separator, or the whole name
            // if there is none. The file's last write time is appended in general short format.
            options.Add((separator < 0 ? name : name.Substring(separator + 1)) + " - " + file.LastWriteTime.ToString("g"));
        }
        dropdownSaves.ClearOptions();
        dropdownSaves.AddOptions(options);
        // Resetting without notify means no file path is sent while the row is being filled.
        dropdownSaves.SetValueWithoutNotify(0);
    }

    public void OnToggle(bool isOn)
    {
        if (isOn && _saves.Count > 0)
            SSceneSingleton<SSceneChooseLoad>.Inst.SetFilename(_saves[Mathf.Clamp(dropdownSaves.value, 0, _saves.Count - 1)].FullName);
    }

    public void OnSaveChanged(int index)
    {
        OnToggle(toggle.isOn);
    }
}
