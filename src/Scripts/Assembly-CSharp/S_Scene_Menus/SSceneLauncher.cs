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
