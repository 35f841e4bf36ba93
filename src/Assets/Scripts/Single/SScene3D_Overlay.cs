/*
 * Draws the planet overlay: item-coloured particles for hauler vehicles and dynamic item hexes,
 * warning particles, and screen-space text labels for landmarks. GenerateMeshes has to run first,
 * because Update skips each particle section while its particle system is null. Update rebuilds
 * the item particle buffer whenever CheckRealTime(0.43f) passes or the items have just become
 * visible. It refreshes warnings on a separate CheckRealTime(0.27f) check. LateUpdateScene reuses
 * a pool of Text labels by index through DrawText and hides any labels left over.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


public class SScene3D_Overlay : SSceneSingleton<SScene3D_Overlay>
{
	public RectTransform		uiLabelsParent;
	public Text					uiLabelRef;

	public RectTransform		itemsParticlesParent;
	public ParticleSystem		prefabItemsParticles;
	ParticleSystem				_itemsParticleSystem;
	/// <summary>
	/// Reused item buffer that IncreasePartIFN grows and nothing here shrinks; each rebuild uploads
	/// only its first iPart entries.
	/// </summary>
	ParticleSystem.Particle[]	_itemsParticles;
	/// <summary>
	/// Lets Update rebuild at once when items switch from hidden to shown, instead of waiting for
	/// the next CheckRealTime pass.
	/// </summary>
	bool						_isItemsVisibleLastFrame;

	public RectTransform		warningsParent;
	public ParticleSystem		prefabWarningParticles;
	ParticleSystem				_warningsParticleSystem;
	ParticleSystem.Particle[]	_warningsParticles;




	 
	#region ====================================== SScene3D API ======================================= 
	
	protected override void OnInit()
	{
		base.OnInit();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		SMisc.DestroySiblingsAndDeactivate(uiLabelRef.transform);
		// The pool is emptied together with the label objects, so DrawText instantiates new clones
		// again from index 0.
		uiLabels.Clear();
	}


	/// <summary>
	/// Replaces any existing particle system instances with new ones from the prefabs, and starts
	/// both particle buffers at 10 entries.
	/// </summary>
	public void GenerateMeshes()
	{
		// ITEM SPRITES
		SMisc.DestroyChildren(itemsParticlesParent, null);
		_itemsParticleSystem = GameObject.Instantiate(prefabItemsParticles, itemsParticlesParent);
		_itemsParticles = new ParticleSystem.Particle[10];

		SMisc.DestroyChildren(warningsParent, null);
		_warningsParticleSystem = GameObject.Instantiate(prefabWarningParticles, warningsParent);
		_warningsParticles = new ParticleSystem.Particle[10];
	}
	
	 
	public void Update()
	{
		// ONLY WHEN FAR VIEW OR MIDDLE ZOOM
		bool isUIVisible = !GGame.hideUI || !GGame.hideUI_includeOverlay;


		if( _itemsParticleSystem != null )
		{
			bool isZoomFar = (SSingleton<SCamera>.Inst.GetZoom() == GCamera.Zoom.Far);
			// Item particles are shown only at Far or Intermediary zoom, and only while the
			// overlay UI is visible.
			bool isItemsDisplayed = isZoomFar || (SSingleton<SCamera>.Inst.GetZoom() == GCamera.Zoom.Intermediary);
			isItemsDisplayed &= isUIVisible;
			_itemsParticleSystem.gameObject.SetActive(isItemsDisplayed);

			// At Far zoom, side items are added and AdjustPosSize places particles on the sphere
			// surface; at Intermediary zoom only haulers are drawn, at a third of their size.
			bool includeDynamic = isZoomFar;

			if( SMisc.CheckRealTime(0.43f) || (isItemsDisplayed && ! _isItemsVisibleLastFrame) )
			{
				// HAULERS
				int iPart = 0;
				// Line index 0 is skipped; every vehicle of the other lines whose midpoint is on
				// camera adds one particle.
				for( int iLine=1 ; iLine<GWays.lines.Count ; iLine++ )
				{
					for( int iVeh=0 ; iVeh<GWays.lines[iLine].vehicles.Count ; iVeh++ )
					{
						CVehicle veh = GWays.lines[iLine].vehicles[iVeh];
						Vector3 pos = veh.GetPos(veh.t + veh.ItemVehicle.totalLength/2.0f);

						if( SViewWorld.Inst.IsPosInCamera(pos) )
						{
							// A point 0.5 further along the path gives the travel direction in
							// viewport space. The x difference is negated, so a vehicle moving
							// right gets an angle of 180°.
							Vector3 posMoved = veh.GetPos(veh.t + veh.ItemVehicle.totalLength/2.0f + 0.5f);
							Vector2 posScreen = GCamera.camera.WorldToViewportPoint(pos);
							Vector2 posScreenMoved = GCamera.camera.WorldToViewportPoint(posMoved);

							float angle = Mathf.Atan2(posScreenMoved.y - posScreen.y, posScreen.x - posScreenMoved.x) * Mathf.Rad2Deg;

							// Makes sure the buffer has at least 5 free slots beyond iPart before
							// that slot is written.
							IncreasePartIFN(iPart);
							float itemSize = (veh.ItemVehicle.nbStacks == 1) ? 1 : 2;
							AdjustPosSize(ref pos, ref itemSize, includeDynamic);
							// The colour comes from the first stack's item when there is one,
							// otherwise from the vehicle item's own colour.
							UpdateParticle(ref _itemsParticles[iPart], pos, itemSize, veh.stacks?.stacks[0].item?.colorItem ?? veh.ItemVehicle.colorItem, angle);
							iPart ++;
						} 
					}
				}

				// SIDE ITEMS
				int nbItems = (includeDynamic) ? GItems.itemsDynamicCoords.Count : 0;
				for( int iItem=0 ; iItem<nbItems ; iItem ++ )
				{
					int2 coords = GItems.itemsDynamicCoords[iItem];

					Vector3 pos = GHexes.Pos(coords);

					if( SViewWorld.Inst.IsPosInCamera(pos) )
					{
						IncreasePartIFN(iPart);
						
						CItem_Content contentFlow = SWorld.Inst.GetContent(coords);
						
						float itemSize = 2;
						AdjustPosSize(ref pos, ref itemSize, includeDynamic);
						
						Color color = Color.white;
						// Colour depends on the hex content: a silo's output item, a stock's main
						// stack item, or the transported item of the line at a way stop. Anything
						// else, or a missing value, gives white.
						if( contentFlow is CItem_ContentSilo )
						{
							color = ((CItem_ContentSilo)contentFlow).itemOut.colorItem;
						}
						else if( contentFlow is CItem_ContentStock )
						{
							color = ((CItem_ContentStock)contentFlow).GetMainStackItem(coords)?.colorItem ?? Color.white;
						}
						else if( contentFlow is CItem_WayStop )
						{
							color = SWays.Inst.GetLine(coords)?.itemTransported?.colorItem ?? Color.white;
						}

						UpdateParticle(ref _itemsParticles[iPart], pos, itemSize, color);
						iPart ++;
					}
				}
				 
				// Only the first iPart particles are uploaded, so entries left beyond that from
				// earlier rebuilds are not shown.
				_itemsParticleSystem.SetParticles(_itemsParticles, iPart);
			}

			_isItemsVisibleLastFrame = isItemsDisplayed;
		}
		
		
		// WARNING PARTICLES
		if( _warningsParticleSystem && SMisc.CheckRealTime(0.27f) )
		{
			_warningsParticleSystem.gameObject.SetActive(SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Far) && isUIVisible);

			List<Vector3> warningsPos = SSingleton<SWarnings>.Inst.GetVisibleWarnings();
			int nbWarnings = warningsPos.Count;

			// The buffer grows to twice the count plus 10; for example, 15 warnings with 10 slots
			// gives 40 slots.
			if( nbWarnings > _warningsParticles.Length )
			{
				_warningsParticles = new ParticleSystem.Particle[nbWarnings*2 + 10];
			}

			for( int iPos=0 ; iPos<nbWarnings ; iPos++ )
			{
				UpdateParticle(ref _warningsParticles[iPos], warningsPos[iPos], 1, Color.white);
			}
			 
			_warningsParticleSystem.SetParticles(_warningsParticles, nbWarnings);
		}
	}
	
	public override void LateUpdateScene()
	{
		base.LateUpdateScene();

		bool isUIVisible = !GGame.hideUI || !GGame.hideUI_includeOverlay;

		int iText = 0;

		foreach( CLandmark landmark in GGame.landmarks )
		{
			if( isUIVisible )
			{
				// Landmarks with a city get font size 14, and the others get 12.
				int fontSize = (landmark.city != null) ? 14 : 12;
				// The spacelift name replaces the landmark text when the spacelift coordinates are
				// positive and equal this landmark's. The zoom level target must also be above 4,
				// and the content there must be the spacelift or its base.
				bool isPlanetSpaceLift = (SSingleton<SSpaceLift>.Inst.coordsOnPlanet.Positive
										&& (SSingleton<SSpaceLift>.Inst.coordsOnPlanet == landmark.Coords) 
										&& (GCamera.zoomLevelTarget > 4)
										&& ((SWorld.Inst.GetContent(SSingleton<SSpaceLift>.Inst.coordsOnPlanet) is CItem_ContentSpaceLift) || (SWorld.Inst.GetContent(SSingleton<SSpaceLift>.Inst.coordsOnPlanet) == GItems.spaceliftBase)));
				DrawText(iText++, landmark.Coords, (isPlanetSpaceLift) ? SLoc.Get("ITEM_NAME_spacelift") : landmark.textWithShortcut, landmark.Color, fontSize);
			}
		}

		// Hides unused pooled labels; when the UI is hidden iText stays 0, so every label is
		// hidden.
		while( iText < uiLabels.Count )
		{
			uiLabels[iText++].gameObject.SetActive(false);
		}
	}
	
	#endregion
	 
	#region Private methods ================================= 

	void IncreasePartIFN(int iPart)
	{
		// Grows when fewer than 5 slots remain past iPart; for example, iPart 6 with 10 slots
		// gives a new size of 6*2+100 = 112.
		if( iPart+5 > _itemsParticles.Length )
		{
			_itemsParticles = new ParticleSystem.Particle[iPart*2 + 100];
			Debug.Log("- Overlay: increase nb parts to " + iPart + " => " + _itemsParticles.Length);
		}
	}

	/// <summary>
	/// The default float.MinValue angle means no direction: the particle is square with rotation 0.
	/// With an angle it is half as tall as wide. The huge lifetimes keep particles alive between
	/// rebuilds.
	/// </summary>
	void UpdateParticle(ref ParticleSystem.Particle part, Vector3 pos, float size, Color color, float angle = float.MinValue)
	{
		part.position = pos;
		part.remainingLifetime = 1000000; // inf
		part.startLifetime = 1000000; // inf
		part.startColor = color;
		if( angle > float.MinValue )
		{
			part.startSize3D = new Vector3(size, size/2.0f, 1);
			part.rotation = angle;
		}
		else
		{
			part.startSize3D = new Vector3(size, size, 1);
			part.rotation = 0.0f;
		}
	}

	/// <summary>
	/// At far zoom the point is pushed out to radius worldRadius + size/2, so size 2 sits 1 unit
	/// above the surface. Otherwise the size is divided by 3 (2 becomes about 0.667) and the point
	/// moves outward by half of that.
	/// </summary>
	void AdjustPosSize(ref Vector3 pos, ref float size, bool isZoomFar)
	{
		if( isZoomFar )
		{
			pos = pos.normalized * (GWorld.worldRadius + size/2.0f);
		}
		else
		{
			size /= 3.0f;
			pos += pos.normalized * size / 2.0f;
		}
	}

	#endregion
	 

	#region ====================================== UI LABELS =========================================== 

	 
	List<Text> uiLabels = new List<Text>();

	/// <summary>
	/// Callers pass consecutive indices from 0, so adding one clone when the index reaches the
	/// count keeps the pool in step.
	/// </summary>
	void DrawText(int uiIndex, int2 coords, string text, Color color, int size)
	{
		if( uiIndex >= uiLabels.Count )
		{
			uiLabels.Add(Instantiate(uiLabelRef, uiLabelsParent));
		}

		Text uiLabel = uiLabels[uiIndex];

		Vector3 worldPos = SWorld.Inst.GetPosAbove(coords, 1.0f);
		// The label is shown only when the direction from the origin to the point opposes the
		// camera's forward vector, meaning it faces the camera, and the zoom is Far or closer.
		bool isVisible = (GCamera.camTransform != null) 
						&& (Vector3.Dot(worldPos, GCamera.camTransform.forward) < 0)
						&& SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Far);

		uiLabel.gameObject.SetActive(isVisible);

		if( isVisible )
		{
			Vector3 positionScreen = Camera.main.WorldToScreenPoint(worldPos);
			Vector2 positionUI;
			// Uses a null camera, as for a screen-space overlay canvas, to turn the screen point
			// into uiLabelsParent local coordinates.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(uiLabelsParent, positionScreen, null, out positionUI);
			
			uiLabel.transform.localPosition = positionUI;
			uiLabel.text = text;
			uiLabel.color = color;
			uiLabel.fontSize = size;
		}
	}

	#endregion
}
