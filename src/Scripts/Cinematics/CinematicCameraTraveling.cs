/*
 * Pans the camera through a list of hex coordinates in a loop, hiding the UI and driving a
 * full-screen fade. Play sets zoom and the current pan; Update advances each pan and moves to the
 * next coordinate; Stop restores the UI and hides the fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CinematicCameraTraveling : Cinematic
{
	/// <summary>
	/// Seconds per pan; t divided by this gives the progress for the fade curve and angle lerp.
	/// </summary>
	public float travelingTime = 10f;

	public angles angleFrom;

	public angles angleTo;

	public List<int2> coords;

	private int coordsIndex;

	public AnimationCurve fade;

	public override bool IsCameraOverrided()
	{
		return true;
	}

	public override void Play()
	{
		GCamera.zoomLevelTarget = 2;
		GCamera.zoomLog = GCamera.zoomLogs[GCamera.zoomLevelTarget];
		SSingleton<SCamera>.Inst.Update();
		base.Play();
		GGame.hideUI = true;
		SSingleton<SGame>.Inst.RefreshHideUI();
		ComputeAngles();
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(value: true);
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = true;
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.alpha = 1f;
	}

	public void PlayFromCoords(List<int2> coords)
	{
		this.coords = coords;
		coordsIndex = 0;
		Play();
	}

	public override void Stop()
	{
		base.Stop();
		GGame.hideUI = false;
		SSingleton<SGame>.Inst.RefreshHideUI();
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(value: false);
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = false;
	}

	private void ComputeAngles()
	{
		// Sweeps beta one degree (Math.PI/180) either side of the hex, e.g. beta 0.5 gives 0.4825
		// to 0.5175.
		angles angles = new angles(GHexes.Pos(coords[coordsIndex]));
		angleFrom = new angles(angles.alpha, angles.beta - (float)Math.PI / 180f, angles.radius);
		angleTo = new angles(angles.alpha, angles.beta + (float)Math.PI / 180f, angles.radius);
	}

	public override void Update()
	{
		base.Update();
		// Unscaled time keeps the pan moving even when Time.timeScale is zero.
		t += Time.unscaledDeltaTime;
		SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.alpha = fade.Evaluate(t / travelingTime);
		float alpha = SMisc.LerpAngleRad(angleFrom.alpha, angleTo.alpha, t / travelingTime);
		float beta = SMisc.LerpAngleRad(angleFrom.beta, angleTo.beta, t / travelingTime);
		GCamera.focusPosition = new angles(alpha, beta, GWorld.worldRadius);
		if (t > travelingTime)
		{
			t = 0f;
			// Wraps around, so with three coords the index runs 0, 1, 2, 0.
			coordsIndex = (coordsIndex + 1) % coords.Count;
			ComputeAngles();
		}
		SSingleton<SCamera>.Inst.Update();
	}
}
