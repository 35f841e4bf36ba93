/*
 * Lets the player steer one animal in third person over the spherical world. PlayFromAnimal marks
 * the animal as controlled, updates the controlled-animals stat and achievement, and switches the
 * camera, cursor, fog, skybox and UI into animal mode; Stop undoes those settings, resets the
 * animal at the hex under it and moves the strategic camera there. Each frame, Update orbits the
 * camera from mouse input. Flying animals then run a lean, pitch and speed model that climbs on
 * its own near the ground, while other animals walk or run over hexes, blocked by mountains and
 * steered around or through buildings. The frame ends by placing the camera behind the animal and
 * writing the focus point into GCamera.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class CinematicAnimalControl : Cinematic
{
	/// <summary>
	/// Movement state for one frame. It is compared with the previous frame's state so that a cry
	/// plays only when a state begins.
	/// </summary>
	private enum State
	{
		Idle,
		Walking,
		Running,
		Diving
	}

	public Material skybox;

	/// <summary>
	/// Restored by Stop in place of skybox, which is used while an animal is controlled.
	/// </summary>
	public Material defaultSkybox;

	public CAnimal animal;

	private Animator animator;

	/// <summary>
	/// Heading for ground movement. It starts at the animal's rotation and is lerped toward the
	/// input direction, and the step vector is taken from it.
	/// </summary>
	private Quaternion direction;

	/// <summary>
	/// Set to the distance from the world centre at start. On the ground path it becomes an offset
	/// along the radial direction in water and 0 on land.
	/// </summary>
	private float altitude;

	/// <summary>
	/// Update writes these bird values as literal numbers, so a change to one of these constants
	/// must be made there as well.
	/// </summary>
	private const float birdLeaningMax = 60f;

	private const float birdLeaningSpeed = 1f;

	private float birdLeaning;

	private const float birdVerticalAngleSpeed = 90f;

	private const float birdGlideAngle = -5f;

	private const float birdDiveAngle = -40f;

	private const float birdUpAngle = 40f;

	private const float birdUpAngle_Additional = 30f;

	private float birdVerticalAngle;

	/// <summary>
	/// Seconds of forced climb left. Update counts it down each frame and clamps it at 0.
	/// </summary>
	private float birdForcedUpTime;

	/// <summary>
	/// Height above ground recorded while the player steers vertically or the bird dives; sinking
	/// 0.5 below it starts a random climb.
	/// </summary>
	private float birdAutopilotAltitude;

	private float birdSpeed;

	public Vector3 speedMax = new Vector3(90f, 5f, 5f);

	public Vector3 speedMin = new Vector3(-90f, -5f, -5f);

	public Vector3 accelerationPositiveSpeed = new Vector3(45f, 2f, 5f);

	public Vector3 accelerationNegativeSpeed = new Vector3(-45f, -2f, -3f);

	public Vector3 decelerationSpeed = new Vector3(90f, 1.5f, 1.5f);

	/// <summary>
	/// Only z is read: it is the camera's distance behind the animal, which the scroll wheel
	/// changes within 1 to 20.
	/// </summary>
	public Vector3 distanceFromDrone = new Vector3(0f, 2f, 5f);

	/// <summary>
	/// Ground speed: shift uses it in full, otherwise 0.1 of it, times 0.8 in water.
	/// </summary>
	public float moveSpeed = 5f;

	public float targetAltitude = 5f;

	public float fallingSpeed = 0.3f;

	public float flyingUpSpeed = 1.5f;

	public float divingSpeed = 4f;

	private bool isFalling;

	private bool ignoreVerticalInput;

	private Vector3 speed = Vector3.zero;

	private Vector2 rotationAngle = Vector2.zero;

	private Vector2 targetCameraRotation = Vector2.zero;

	private Vector3 currentDirection = Vector2.zero;

	/// <summary>
	/// Unscaled time of the last cry, used to space cries 5 or 15 seconds apart.
	/// </summary>
	private float _lastSoundTime;

	/// <summary>
	/// Buffer for neighbour hex coordinates; GetNeighborsCoords returns how many entries are
	/// filled.
	/// </summary>
	private int2[] neis = new int2[7];

	private State _stateLastFrame;

	private State _stateCurrent;

	/// <summary>
	/// The cinematic owns the camera for its whole run, because Update sets the camera's position
	/// and rotation every frame.
	/// </summary>
	public override bool CameraFullControlTaken()
	{
		return true;
	}

	public override bool IsCameraOverrided()
	{
		return true;
	}

	/// <summary>
	/// Runs only the base start with none of the animal setup, so callers must use PlayFromAnimal.
	/// </summary>
	public override void Play()
	{
		base.Play();
		Debug.LogError("use PlayFromBird instead");
	}

	/// <summary>
	/// The parameter is the animal's Transform, while this.animal holds its CAnimal component.
	/// </summary>
	public void PlayFromAnimal(Transform animal)
	{
		base.Play();
		// Clears the motion and camera state from any earlier run before the new animal is set up.
		speed = Vector3.zero;
		rotationAngle = Vector2.zero;
		targetCameraRotation = Vector2.zero;
		currentDirection = Vector3.zero;
		Camera.main.nearClipPlane = 0.1f;
		Camera.main.fieldOfView = 60f;
		GCamera.shadowDistanceAdditional = 100f;
		this.animal = animal.GetComponent<CAnimal>();
		this.animal.isControlled = true;
		// Only the first control of an animal counts toward the stat. For example, with 5 of 5
		// animals marked controlled, the count equals animals.Count and the achievement is
		// granted.
		if (!this.animal.infos.controlled)
		{
			this.animal.infos.controlled = true;
			int controlledCount = GEnvironmentFX.animals.Sum((AnimalInfos x) => (!x.controlled) ? 0 : 1);
			GAchievements.stat_animals_controlled.SetStat(controlledCount);
			Debug.Log($"animals controlled: {controlledCount}");
			SStore.Inst.UploadStats();
			if (controlledCount == GEnvironmentFX.animals.Count)
			{
				GAchievements.animals_controlled.SetAchievement();
			}
		}
		animal.gameObject.SetActive(value: true);
		animator = animal.GetComponent<Animator>();
		Vector3 position = animal.position;
		// Positions are measured from the world centre, so the magnitude is the height from the
		// centre.
		altitude = position.magnitude;
		targetAltitude = altitude;
		direction = this.animal.transform.rotation;
		Cursor.lockState = CursorLockMode.Locked;
		Cursor.visible = false;
		RenderSettings.fog = true;
		RenderSettings.skybox = skybox;
		Camera.main.transform.GetChild(0).GetComponent<Camera>().fieldOfView = 60f;
		SSceneSingleton<SSceneHud>.Inst.OnToggle_Speed(1);
		GGame.isAnimalMode = true;
		GGame.hideUI = true;
		SSingleton<SGame>.Inst.RefreshHideUI();
		animator.SetBool("isFlying", isFalling);
		// The camera starts pitched at 45°, and rotationAngle is set to the same value so it does
		// not lerp up from zero.
		targetCameraRotation = new Vector2(0f, 45f);
		rotationAngle = targetCameraRotation;
	}

	public override void Stop()
	{
		base.Stop();
		animal.GetComponent<CAnimal>().isControlled = false;
		GOptions.mouseLocked.Apply();
		Cursor.visible = true;
		Camera.main.nearClipPlane = 3f;
		Camera.main.fieldOfView = 20f;
		GCamera.shadowDistanceAdditional = 0f;
		RenderSettings.fog = false;
		RenderSettings.skybox = defaultSkybox;
		Camera.main.transform.GetChild(0).GetComponent<Camera>().fieldOfView = 40f;
		// Uses the hex under the animal's final position to reset it and to move the strategic
		// camera.
		int2 coordsOnSphere_FromPos = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(animal.transform.position);
		animal.instance.ResetAt(coordsOnSphere_FromPos);
		SSingleton<SCamera>.Inst.MoveCameraTo(coordsOnSphere_FromPos, 2);
		GGame.isAnimalMode = false;
		GGame.hideUI = false;
		SSingleton<SGame>.Inst.RefreshHideUI();
	}

	public override void Update()
	{
		// Checked first so that, after Stop, nothing else runs this frame.
		if (GInputs.escape.IsKeyDown())
		{
			Stop();
			return;
		}
		SSingleton<SCamera>.Inst.ComputeSunPosition();
		// Scrolling up reduces the distance, bringing the camera closer.
		distanceFromDrone.z = Mathf.Clamp(distanceFromDrone.z - Input.mouseScrollDelta.y, 1f, 20f);
		Vector2 moveInput = new Vector2(x: GetInputAxis(GInputs.scrollRight, GInputs.scrollLeft), y: GetInputAxis(GInputs.scrollUp, GInputs.scrollDown));
		// The pause input lifts and shift lowers. Shift also means run on the ground path.
		float verticalInput = GetInputAxis(GInputs.pause, GInputs.shift);
		Vector3 animalPosition = animal.transform.position;
		int2 coordsOnSphere_FromPos = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(animalPosition);
		float groundAltitude = GHexes.altitude[coordsOnSphere_FromPos.x, coordsOnSphere_FromPos.y];
		// x is assigned each frame, not added up, so it acts as a smoothed yaw step applied to the
		// current camera forward. y is an accumulated pitch, clamped to 10..80 for walkers and
		// -80..80 for flyers.
		targetCameraRotation.x = Time.unscaledDeltaTime * Input.GetAxis("Mouse X") * 100f;
		targetCameraRotation.y -= Time.unscaledDeltaTime * Input.GetAxis("Mouse Y") * 100f;
		targetCameraRotation.y = Mathf.Clamp(targetCameraRotation.y, animal.infos.canFly ? (-80f) : 10f, 80f);
		rotationAngle = Vector2.Lerp(rotationAngle, targetCameraRotation, 0.2f);
		// The radial direction is the local up on the sphere.
		Vector3 up = animalPosition.normalized;
		// Builds a camera frame tangent to the sphere from the current camera forward, then
		// applies yaw about up and pitch about right.
		Vector3 cameraRight = Vector3.Cross(up, Camera.main.transform.forward).normalized;
		Vector3 cameraForward = Vector3.Cross(cameraRight, up).normalized;
		cameraForward = (Quaternion.AngleAxis(rotationAngle.x, up) * cameraForward).normalized;
		Vector3 viewDirection = (Quaternion.AngleAxis(rotationAngle.y, cameraRight) * cameraForward).normalized;
		Vector3 viewUp = Vector3.Cross(viewDirection, cameraRight).normalized;
		_stateCurrent = State.Idle;
		Transform transform = animal.transform;
		if (animal.infos.canFly)
		{
			// Removes last frame's roll and pitch and keeps only the heading tangent to the
			// sphere, because the lean and pitch are applied again below each frame.
			Vector3 birdRight = Vector3.Cross(up, transform.forward).normalized;
			Vector3 birdForward = Vector3.Cross(birdRight, up).normalized;
			transform.rotation = Quaternion.LookRotation(birdForward, up);
			float targetLeaning = 0f;
			// The target lean is the signed angle from the bird's heading to the input direction,
			// capped at ±60°; input at 90° to the right gives 60.
			if (moveInput.magnitude > 0f)
			{
				Vector3 inputDirection = (cameraForward * moveInput.y + cameraRight * moveInput.x).normalized;
				float inputAngle = Vector3.SignedAngle(birdForward, inputDirection, up);
				targetLeaning = Mathf.Sign(inputAngle) * Mathf.Min(Mathf.Abs(inputAngle), 60f);
			}
			// The lean eases in at rate 1 per second. It rolls the body and also yaws it by that
			// many degrees per second, which is how the bird turns.
			birdLeaning = Mathf.Lerp(birdLeaning, targetLeaning, Time.deltaTime * 1f);
			transform.Rotate(Vector3.forward, 0f - birdLeaning);
			transform.Rotate(up, birdLeaning * Time.deltaTime, Space.World);
			bool nearMountain = false;
			// Raises the safe height when any returned neighbour hex is a mountain.
			int neighborCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(coordsOnSphere_FromPos, neis, true);
			for (int i = 0; i < neighborCount; i++)
			{
				if (GHexes.IsMountain(neis[i]))
				{
					nearMountain = true;
				}
			}
			// Height over the surface: the distance from the centre minus the world radius, minus
			// the hex altitude, minus any water depth beyond 0.2.
			float heightAboveGround = transform.position.magnitude - GWorld.worldRadius - groundAltitude - Mathf.Max(0f, GHexes.water[coordsOnSphere_FromPos.x, coordsOnSphere_FromPos.y] - 0.2f);
			// The safe height is 1, plus 3 near mountains, plus 0 to 2 as birdSpeed goes from walk
			// to run speed. A bird at run speed near a mountain needs 6.
			float safeHeight = 1 + (nearMountain ? 3 : 0) + SMisc.RemapClamped(birdSpeed, animal.infos.speedControlWalk, animal.infos.speedControlRun, 0f, 2f);
			bool tooLow = heightAboveGround < safeHeight;
			bool muchTooLow = heightAboveGround < safeHeight / 2f;
			// Starts a short 0.3 s climb only when no climb is running already.
			if (tooLow && birdForcedUpTime == 0f)
			{
				birdForcedUpTime = 0.3f;
			}
			// A -5° glide does not update the recorded height, so a glide that sinks 0.5 below it
			// triggers a climb and holds the altitude roughly level.
			if (verticalInput != 0f || birdVerticalAngle < -6f)
			{
				birdAutopilotAltitude = heightAboveGround;
			}
			else if (heightAboveGround < birdAutopilotAltitude - 0.5f)
			{
				birdForcedUpTime = UnityEngine.Random.Range(0.2f, 2f);
			}
			// Pressing down cancels a forced climb unless the bird is too low.
			if (verticalInput < 0f && !tooLow)
			{
				birdForcedUpTime = 0f;
			}
			// Target pitch: climbing gives 40°, or 70° when much too low; down gives -40°; a bird
			// faster than walk speed flies level; otherwise it glides at -5°.
			float targetVerticalAngle = -5f;
			if (verticalInput > 0f || birdForcedUpTime > 0f)
			{
				targetVerticalAngle = 40f + ((!muchTooLow) ? 0f : 30f);
			}
			else if (verticalInput < 0f)
			{
				targetVerticalAngle = -40f;
				// Cries only when a dive begins and at least 5 s after the last cry.
				if (Time.unscaledTime - _lastSoundTime > 5f && _stateLastFrame != State.Diving)
				{
					animal.infos.sound?.Play(animal.transform.position, AudioRolloffMode.Logarithmic);
					_lastSoundTime = Time.unscaledTime;
				}
				_stateCurrent = State.Diving;
			}
			else if (birdSpeed > animal.infos.speedControlWalk)
			{
				targetVerticalAngle = 0f;
			}
			// The pitch changes at 90°/s, halved below -20° and doubled when much too low. For
			// example, rising from -30° takes 45°/s, or 90°/s when much too low.
			birdVerticalAngle = Mathf.MoveTowards(birdVerticalAngle, targetVerticalAngle, 90f * ((birdVerticalAngle < -20f) ? 0.5f : 1f) * ((!muchTooLow) ? 1 : 2) * Time.deltaTime);
			// Rotating about -right makes positive angles lift the nose.
			transform.Rotate(-birdRight, birdVerticalAngle, Space.World);
			// Flapping plays while climbing, and the animation runs at double speed when much too
			// low.
			animator.SetBool("isFlying", verticalInput > 0f || birdForcedUpTime > 0f);
			animator.speed = ((!muchTooLow) ? 1 : 2);
			birdForcedUpTime = Mathf.Max(0f, birdForcedUpTime - Time.deltaTime);
			// Below -20°, pitch is remapped from -10..-40 to walk..run speed. Above 0°, it is
			// remapped from 0..90 to walk..0.3×walk, so 40° gives about 0.69×walk.
			float targetSpeed = animal.infos.speedControlWalk;
			if (birdVerticalAngle < -20f)
			{
				targetSpeed = SMisc.Remap(birdVerticalAngle, -10f, -40f, animal.infos.speedControlWalk, animal.infos.speedControlRun);
			}
			else if (birdVerticalAngle > 0f)
			{
				targetSpeed = SMisc.Remap(birdVerticalAngle, 0f, 90f, animal.infos.speedControlWalk, animal.infos.speedControlWalk * 0.3f);
			}
			// Speeding up uses 10/s. Slowing down uses 5/s when climbing by input or much too low,
			// 2/s during a forced climb, and 0.5/s otherwise.
			float acceleration = 0.5f;
			if (targetSpeed > birdSpeed)
			{
				acceleration = 10f;
			}
			else if ((verticalInput > 0f) | muchTooLow)
			{
				acceleration = 5f;
			}
			else if (birdForcedUpTime > 0f)
			{
				acceleration = 2f;
			}
			birdSpeed = Mathf.MoveTowards(birdSpeed, targetSpeed, acceleration * Time.deltaTime);
			// Moves along forward, which still includes this frame's pitch and roll.
			transform.position += birdSpeed * Time.deltaTime * transform.forward;
			// After the move, takes back 70% of a climb pitch, so the body shows only 30% of the
			// climb angle.
			if (birdVerticalAngle > 0f)
			{
				transform.Rotate(birdRight, birdVerticalAngle * 0.7f, Space.World);
			}
		}
		else
		{
			int2 groundCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(transform.position);
			// Water deeper than 0.1 counts as swimming, and swimming always plays the run
			// animation.
			bool inWater = GHexes.water[groundCoords.x, groundCoords.y] > 0.1f;
			bool isShift = GInputs.shift.IsKey();
			bool isWalking = moveInput.magnitude > 0f && !isShift && !inWater;
			bool isRunning = (moveInput.magnitude > 0f && isShift) || inWater;
			// Running overrides walking when both checks hold.
			_stateCurrent = (isWalking ? State.Walking : _stateCurrent);
			_stateCurrent = (isRunning ? State.Running : _stateCurrent);
			animator.SetBool("isWalking", isWalking || isRunning);
			animator.SetBool("isRunning", isRunning);
			// Cries when running begins with a 5 s gap since the last cry, or when walking begins
			// with a 15 s gap.
			if ((_stateCurrent == State.Running && _stateLastFrame != State.Running && Time.unscaledTime - _lastSoundTime > 5f) || (_stateCurrent == State.Walking && _stateLastFrame != State.Walking && Time.unscaledTime - _lastSoundTime > 15f))
			{
				animal.infos.sound?.Play(animal.transform.position, AudioRolloffMode.Logarithmic);
				_lastSoundTime = Time.unscaledTime;
			}
			if (moveInput.magnitude > 0f)
			{
				Vector3 moveDirection = (cameraForward * moveInput.y + cameraRight * moveInput.x).normalized;
				Quaternion targetRotation = Quaternion.LookRotation(moveDirection, up);
				// Both the stored heading and the body turn toward the input at rate 2, and the
				// step follows the heading.
				direction = Quaternion.Lerp(direction, targetRotation, Time.deltaTime * 2f);
				transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 2f);
				// With moveSpeed 5, walking moves 0.5/s, running 5/s, and walking in water 0.4/s.
				Vector3 movement = moveSpeed * (isShift ? 1f : 0.1f) * (inWater ? 0.8f : 1f) * Time.deltaTime * (direction * Vector3.forward);
				// Tests the hex a little ahead of the step, and a mountain there cancels the move.
				int2 nextCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(transform.position + movement + transform.forward * 0.1f);
				if (GHexes.IsMountain(nextCoords))
				{
					movement = Vector3.zero;
				}
				CItem_Content content = SSingleton<SWorld>.Inst.GetContent(nextCoords);
				if (content != null)
				{
					if (content is CItem_ContentCity || content is CItem_ContentCityDead || content is CItem_ContentFactory || content is CItem_ContentDam || content is CItem_ContentExtractor || content is CItem_ContentSilo)
					{
						// Within 0.4 of the building hex's centre, shift destroys the building if
						// the animal can and the building allows it; otherwise the animal
						// sidesteps at half speed.
						if ((transform.position + movement - GHexes.Pos(nextCoords)).magnitude < 0.4f)
						{
							if (isShift && animal.infos.canDestroyBuildings && !content.preventDestroy && !content.is7Hex)
							{
								content.Destroy(nextCoords, true, true);
								GAudio.destroyExplosion.Play(nextCoords);
							}
							else
							{
								// The sign picks the side away from the building: a building on
								// the right gives -1, so the animal moves left.
								float side = Mathf.Sign(Vector3.Dot(-transform.right, GHexes.Pos(nextCoords) - transform.position));
								Debug.DrawLine(transform.position, transform.position + transform.right * side, Color.red, 0.1f);
								movement = moveSpeed / 2f * Time.deltaTime * transform.right * side;
							}
						}
					}
				}
				transform.position += movement;
			}
			// Snaps onto the ground of the hex sampled at the start of this branch and returns
			// that ground's normal.
			transform.position = SSingleton<SWorld>.Inst.GetPositionOnGround(transform.position, groundCoords, out var groundNormal);
			float animalHeight = animal.GetComponent<BoxCollider>().size.y * transform.localScale.y;
			if (inWater)
			{
				// Floats the animal half its collider height below the water level, bobbing by one
				// eighth of its height, then offsets it along the radial direction.
				altitude = Mathf.Lerp(altitude, GHexes.water[groundCoords.x, groundCoords.y] - animalHeight / 2f + animalHeight / 8f * Mathf.Sin(Time.time * 3f), 0.1f);
				transform.position += transform.position.normalized * altitude;
			}
			else
			{
				altitude = 0f;
				// Aligns the body to the ground normal, then rebuilds the frame so that forward
				// follows the slope and right is perpendicular to the radial direction.
				transform.rotation = Quaternion.LookRotation(transform.forward, groundNormal);
				Vector3 groundForward = Vector3.Cross(transform.right, groundNormal).normalized;
				Vector3 groundRight = Vector3.Cross(transform.position, groundForward).normalized;
				Vector3 upwards = Vector3.Cross(groundForward, groundRight);
				transform.rotation = Quaternion.LookRotation(groundForward, upwards);
			}
		}
		// Kept for the next frame's cry checks.
		_stateLastFrame = _stateCurrent;
		// Places the camera distanceFromDrone.z behind the animal along the view direction.
		Camera.main.transform.position = transform.position - viewDirection * distanceFromDrone.z;
		Camera.main.transform.rotation = Quaternion.LookRotation(viewDirection, viewUp);
		// Publishes a focus point 15 units in front of the camera, shifting the old focus into
		// focusPositionLastFrame first.
		GCamera.focusPositionLastFrame = GCamera.focusPosition;
		GCamera.focusPositionVector3 = Camera.main.transform.position + Camera.main.transform.forward * 15f;
		GCamera.focusPosition = new angles(GCamera.focusPositionVector3);
		GCamera.focusCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(GCamera.focusPosition.GetPos());
		SDebug.DrawHexa(GCamera.focusCoords, Color.red, false, 0.1f, false, false);
		// Depth of field runs from 60% to 80% of the maximum view distance.
		float maxViewDistance = SSingleton<SViewArea_ComputeArea>.Inst.GetMaxViewDistance();
		SSingleton<SCamera>.Inst.SetDepthOfField(true, maxViewDistance * 0.6f, maxViewDistance * 0.8f, GCamera.zoomDepthOfField_AnimalControlRadius);
		base.Update();
	}

	/// <summary>
	/// Returns 1 when only A is held, -1 when only B is held, and 0 when both or neither are held.
	/// </summary>
	private float GetInputAxis(CInput inputA, CInput inputB)
	{
		return (float)((!inputA.IsKey()) ? 0 : 1) - (float)((!inputB.IsKey()) ? 0 : 1);
	}
}
