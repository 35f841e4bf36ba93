/*
 * Menu panel with new-game, continue and choose-save buttons; on activation Continue is enabled
 * only when SLoad can continue and Choose only when at least one "*.save" file exists, and the
 * quick-load key continues directly while the panel updates.
 */
using UnityEngine.UI;

public class SScenePlay : SSceneSingleton<SScenePlay>
{
	public Button btContinue;
	public Button btChoose;
	
	protected override void OnActivate()
	{
		base.OnActivate();
		UpdateButtons();
		btContinue.GetComponentInChildren<Text>().text = SLoc.Get("CONTINUE");
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
		if (GInputs.quickLoad.IsKeyDown() && SSingleton<SLoad>.Inst.CanContinue())
			OnContinue();
	}

	/// <summary>
	/// Reports every cancel as handled so that earlier scenes never receive it, but only escape
	/// actually closes the panel.
	/// </summary>
	public override bool TryCancel(bool isEscape = false)
	{
		if (!isEscape)
			return true;
		OnCancel();
		return true;
	}


	public void OnCancel()
	{
		GAudio.uiBack.Play();
		Deactivate();
	}
	
	public void OnNew()
	{
		SSceneSingleton<SSceneNewPlanet>.Inst.Activate();
	}

	public void OnContinue()
	{
		SSingleton<SLoad>.Inst.LoadFromFile();
		Deactivate();
	}

	public void OnChoose()
	{
		SSceneSingleton<SSceneChooseLoad>.Inst.Activate();
	}
	
	public void UpdateButtons()
	{
		btChoose.interactable = SSingleton<SSaveUtils>.Inst.GetFilesByDate("*.save").Length > 0;
		btContinue.interactable = SSingleton<SLoad>.Inst.CanContinue();
	}
}
