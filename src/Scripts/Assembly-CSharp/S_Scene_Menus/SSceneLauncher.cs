// Boot screen: shown while the game initialises, then hands over to the home menu.
// (Options in launcher mode, COption.InstantiateUI(container, true), are not shown: the launcher only bridges the boot.)
public class SSceneLauncher : SSceneSingleton<SSceneLauncher>
{
	protected override void OnUpdate()
	{
		base.OnUpdate();

		// Scenes are updated once all of them are initialised: the game is ready, go to the home menu
		Deactivate();
		SSceneSingleton<SSceneHome>.Inst.Activate();
	}
}
