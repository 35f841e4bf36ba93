/*
 * Runs the new-planet menu, where the player picks a name, four planet options and creative-mode
 * settings. On activation every choice is reset: a random name, default planet options, and
 * creative mode off with default values. UI callbacks edit private copies and refresh the widgets.
 * OnClick_Start copies the planet options and a filename-safe name into the globals, sets
 * _isStarting and starts loading. The load later calls Reset, which applies the creative choices
 * only because _isStarting was set.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SSceneNewPlanet : SSceneSingleton<SSceneNewPlanet>
{
	[Serializable]
	public class UIPlanetOption
	{
		public Slider slider;
		public Text textValue;
	}

	public InputField inputName;
	public UIPlanetOption uiResources, uiWater, uiMountains, uiCityGrowth;	// same order as GPlanetOptions.listOptions

	public Toggle toggleCreative;
	public GameObject creativePanel;
	public Toggle toggleAllFree, toggleAllUnlocked, toggleOreUnlimited, toggleWasteOptional, toggleSupplyOptional;
	public InputField inputTemperature;

	/// <summary>
	/// One start, one or two middles and one end are concatenated; three of the nine endings are
	/// empty, so many names end on a middle part.
	/// </summary>
	static readonly string[] _namesStart = { "Ka", "Ze", "Tor", "Vel", "Xa", "Mi", "Pra", "Sol", "Ny", "Gal", "Or", "Be", "Dra", "Lu", "Ix", "Qua", "Te", "Ar" };
	static readonly string[] _namesMiddle = { "ra", "no", "li", "ta", "ve", "kon", "mar", "dus", "phi", "ris", "ga", "zo", "lan", "tis", "be", "nia", "ros", "the" };
	static readonly string[] _namesEnd = { "", "", "", "a", "on", "is", "us", "ia", "ar" };

	string _name;
	/// <summary>
	/// Indexed like GPlanetOptions.listOptions; _creativeValues is likewise parallel to
	/// GCreativeMode.listOptions.
	/// </summary>
	int[] _planetOptions = new int[GPlanetOptions.listOptions.Length];
	bool _creativeOn;
	float[] _creativeValues = new float[GCreativeMode.listOptions.Length];
	bool _isStarting;

	/// <summary>
	/// Builds a new array on each access; index i pairs with listOptions[i] and with
	/// SetPlanetOption(i, ...).
	/// </summary>
	UIPlanetOption[] UIOptions => new[] { uiResources, uiWater, uiMountains, uiCityGrowth };

	public string GenerateRandomName_BestGeneratorEver()
	{
		string name = _namesStart[UnityEngine.Random.Range(0, _namesStart.Length)];
		// Unity's integer Random.Range excludes its maximum, so this gives 1 or 2 middles.
		int nbMiddle = UnityEngine.Random.Range(1, 3);
		for (int i = 0; i < nbMiddle; i++)
			name += _namesMiddle[UnityEngine.Random.Range(0, _namesMiddle.Length)];
		name += _namesEnd[UnityEngine.Random.Range(0, _namesEnd.Length)];
		// There is a one-in-three chance of a suffix from -2 to -999; for example, Ka + ra + on +
		// -57 gives Karaon-57.
		if (UnityEngine.Random.Range(0, 3) == 0)
			name += "-" + UnityEngine.Random.Range(2, 1000);
		return name;
	}

	// Called by SScenesManager.ResetAllScenes while loading, after SCreative.Reset: a new planet gets the creative options chosen here
	public override void Reset()
	{
		// Leaves the global creative options untouched on loads not started from this screen, and
		// clears the flag so it applies once.
		if (!_isStarting)
			return;
		_isStarting = false;

		GCreativeMode.creativeOn = _creativeOn;
		string log = SDebug.Tabs + "\t- New planet creative mode: on=" + _creativeOn;
		for (int i = 0; i < GCreativeMode.listOptions.Length; i++)
		{
			GCreativeMode.Option option = GCreativeMode.listOptions[i];
			// With creative mode off, every option returns to its default, so values set in the
			// hidden panel have no effect.
			option.value = _creativeOn ? _creativeValues[i] : option.defaultValue;
			log += " " + option.locId + "=" + option.value;
		}
		Debug.Log(log);
	}

	public override bool TryCancel(bool isEscape = false)
	{
		// Only Escape runs OnCancel, yet the scene always reports the cancel as handled.
		if (isEscape)
			OnCancel();
		return true;
	}

	protected override void OnInit()
	{
		base.OnInit();
		UIPlanetOption[] uis = UIOptions;
		for (int i = 0; i < uis.Length; i++)
		{
			uis[i].slider.wholeNumbers = true;
			uis[i].slider.minValue = 0;
			// Each slider steps through the whole-number indices 0 to nbValues - 1 of its option.
			uis[i].slider.maxValue = GPlanetOptions.listOptions[i].nbValues - 1;
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// The Play scene is hidden while this menu is open; OnCancel reactivates it.
		SSceneSingleton<SScenePlay>.Inst.Deactivate();

		_name = GenerateRandomName_BestGeneratorEver();
		for (int i = 0; i < _planetOptions.Length; i++)
			_planetOptions[i] = GPlanetOptions.listOptions[i].DefaultValue;
		_creativeOn = false;
		for (int i = 0; i < _creativeValues.Length; i++)
			_creativeValues[i] = GCreativeMode.listOptions[i].defaultValue;

		inputName.text = _name;
		inputTemperature.text = "";
		RefreshUI();
	}

	void RefreshUI()
	{
		UIPlanetOption[] uis = UIOptions;
		for (int i = 0; i < uis.Length; i++)
		{
			GPlanetOptions.CPlanetOption option = GPlanetOptions.listOptions[i];
			// Without-notify setters update the widgets without firing their change events.
			uis[i].slider.SetValueWithoutNotify(_planetOptions[i]);
			// The label's localization key is the option's locName plus "_" and the chosen index.
			uis[i].textValue.text = SLoc.Get(option.locName + "_" + _planetOptions[i]);
		}

		toggleCreative.SetIsOnWithoutNotify(_creativeOn);
		creativePanel.SetActive(_creativeOn);
		toggleAllFree.SetIsOnWithoutNotify(GetCreative(GCreativeMode.allFree) != 0);
		toggleAllUnlocked.SetIsOnWithoutNotify(GetCreative(GCreativeMode.allUnlocked) != 0);
		toggleOreUnlimited.SetIsOnWithoutNotify(GetCreative(GCreativeMode.oreUnlimited) != 0);
		toggleWasteOptional.SetIsOnWithoutNotify(GetCreative(GCreativeMode.wasteOptional) != 0);
		toggleSupplyOptional.SetIsOnWithoutNotify(GetCreative(GCreativeMode.supplyOptional) != 0);
	}

	void SetPlanetOption(int index, int value)
	{
		// Clamps out-of-range values into 0 to nbValues - 1.
		_planetOptions[index] = Mathf.Clamp(value, 0, GPlanetOptions.listOptions[index].nbValues - 1);
		RefreshUI();
	}

	/// <summary>
	/// _creativeValues is found through the option's position in listOptions.
	/// </summary>
	float GetCreative(GCreativeMode.Option option) => _creativeValues[Array.IndexOf(GCreativeMode.listOptions, option)];

	void SetCreative(GCreativeMode.Option option, float value)
	{
		_creativeValues[Array.IndexOf(GCreativeMode.listOptions, option)] = value;
		RefreshUI();
	}

	#region BUTTONS

	public void OnNameChanged(string name)
	{
		_name = name;
	}

	public void OnClick_RandomName()
	{
		inputName.text = _name = GenerateRandomName_BestGeneratorEver();
	}

	public void OnClick_OptionResources(int value) => SetPlanetOption(0, value);
	public void OnClick_OptionWater(int value) => SetPlanetOption(1, value);
	public void OnClick_OptionMountains(int value) => SetPlanetOption(2, value);
	public void OnClick_OptionCityGrowth(int value) => SetPlanetOption(3, value);

	public void OnToggle_Creative(bool isOn)
	{
		_creativeOn = isOn;
		RefreshUI();
	}

	public void OnToggle_CreativeAllFree(bool isOn) => SetCreative(GCreativeMode.allFree, isOn ? 1 : 0);
	public void OnToggle_CreativeAllUnlocked(bool isOn) => SetCreative(GCreativeMode.allUnlocked, isOn ? 1 : 0);
	public void OnToggle_CreativeOreUnlimited(bool isOn) => SetCreative(GCreativeMode.oreUnlimited, isOn ? 1 : 0);
	public void OnToggle_CreativeWasteOptional(bool isOn) => SetCreative(GCreativeMode.wasteOptional, isOn ? 1 : 0);
	public void OnToggle_CreativeSupplyOptional(bool isOn) => SetCreative(GCreativeMode.supplyOptional, isOn ? 1 : 0);

	// Forced average temperature in °C, empty = simulated temperature
	public void OnChange_CreativeTemperature(string text)
	{
		// Invariant culture makes "21.5" parse the same in every locale; empty or unparsable text
		// falls back to the default.
		bool isSet = float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float temperature);
		SetCreative(GCreativeMode.temperature, isSet ? temperature : GCreativeMode.temperature.defaultValue);
	}

	public void OnClick_Start()
	{
		for (int i = 0; i < _planetOptions.Length; i++)
			GPlanetOptions.listOptions[i].value = _planetOptions[i];

		// the name is part of the save file names
		string name = string.Concat((_name ?? "").Split(Path.GetInvalidFileNameChars())).Trim();
		GPlanet.name = name.Length > 0 ? name : GenerateRandomName_BestGeneratorEver();

		// Set before loading starts so the Reset called during the load applies the creative
		// options.
		_isStarting = true;
		Deactivate();
		SSceneSingleton<SSceneHome>.Inst.Deactivate();
		SSingleton<SLoad>.Inst.LoadNewPlanet();
	}

	public void OnCancel()
	{
		GAudio.uiBack.Play();
		Deactivate();
		SSceneSingleton<SScenePlay>.Inst.Activate();
	}

	#endregion
}
