
/*
 * Draws the dynamic minimap layer and places landmark labels. The mesh holds small squares for
 * depots and for vehicles on multi-stack lines, and it is rebuilt about once a second. Each frame
 * Update_Labels reuses a pool of CUiMinimapLabel copies for the landmarks, works out the hovered
 * label, and, when flagged, runs DisperseLabels. DisperseLabels is a randomized search that gives
 * each label the text direction with the lowest overlap cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CUiMinimapOverlay : CUiMinimap
{
	/// <summary>
	/// Preference cost for each text direction, indexed like CUiMinimapLabel's directions.
	/// Upper-right (1) costs 0 and right (4) costs 7.
	/// </summary>
	private readonly int[] costPerDir = {
		6,
		0,
		4,
		2,
		7,
		3,
		5,
		1
	};
	
	private float counterRefresh;
	private List<CUiMinimapLabel> labels = new List<CUiMinimapLabel>();
	
	[SerializeField]
	private CUiMinimapLabel labelRef = null;
	private CUiMinimapLabel labelMouseover;
	private bool needDisperseLabels;
	
	public int2 GetMouseoverLabelCoords()
	{
		return labelMouseover?.Coords ?? int2.negative;
	}

	protected override void Awake()
	{
		if (!Application.isPlaying) return;

		// The template's siblings are cleared, and the template itself is hidden so it only serves
		// as the source for Instantiate.
		labelRef.transform.parent.DestroyChildren(labelRef.transform);
		labelRef.gameObject.SetActive(false);

		SSceneSingleton<SSceneHud_Minimap>.Inst.eventResize += () => {
			needDisperseLabels = true;
		};
	}

	public void Update()
	{
		if (!Application.isPlaying) return;

		if (GGame.isPlaying)
		{
			// Labels update only during play, when no action is active or the minimap action is
			// active.
			if (GScene3D.actionMode == GScene3D.ActionModes.NONE || GScene3D.actionMode == GScene3D.ActionModes.Minimap)
			{
				Update_Labels();
			}
		}

		// Unscaled time keeps the refresh running while the game is paused.
		counterRefresh += Time.unscaledDeltaTime;
		if (counterRefresh > 1)
		{	
			SetVerticesDirty();
			counterRefresh = 0;
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);

		vh.Clear();

		for (var i = 0; i < GItems.itemsDynamicCoords.Count; i++)
		{
			var item = GItems.itemsDynamicCoords[i];
			var content = SSingleton<SWorld>.Inst.GetContent(item) as CItem_ContentDepot;

			if (content != null)
			{
				var pos = ProjectToMinimapPos(item);

				AddMesh(vh, pos, 1.5f, content.colorItem);

				// Each quad adds 4 vertices, so drawing stops shortly after 64000. The check
				// before each line keeps the vehicle pass from adding more.
				if (vh.currentVertCount > 64000)
				{
					break;
				}
			}
		}

		for (var j = 1; j < GWays.lines.Count; j++)
		{
			if (GWays.lines[j].ItemVehicle.nbStacks != 1 && vh.currentVertCount <= 64000)
			{
				for (var i = 0; i < GWays.lines[j].vehicles.Count; i++)
				{
					var v = GWays.lines[j].vehicles[i];
					// Each vehicle is drawn at its mid-length point.
					var pos = ProjectToMinimapPos(v.GetPos(v.t + v.ItemVehicle.totalLength / 2f));

					AddMesh(vh, pos, 1f, Color.white);

					if (vh.currentVertCount > 64000)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a square with half-size s, centred on pos, as two triangles.
	/// </summary>
	private void AddMesh(VertexHelper vh, Vector3 pos, float s, Color color)
	{
		int vhIndex = vh.currentVertCount;

		vh.AddVert(pos + new Vector3(-s, -s), color, Vector4.zero);
		vh.AddVert(pos + new Vector3(s, -s), color, Vector4.zero);
		vh.AddVert(pos + new Vector3(s, s), color, Vector4.zero);
		vh.AddVert(pos + new Vector3(-s, s), color, Vector4.zero);

		vh.AddTriangle(vhIndex, vhIndex + 2, vhIndex + 1);
		vh.AddTriangle(vhIndex, vhIndex + 3, vhIndex + 2);
	}


	private void Update_Labels()
	{
		var i = 0;

		foreach (var l in GGame.landmarks)
		{
			// City landmarks use font size 14 and other landmarks use 12.
			var size = l.city != null ? 14 : 12;
			var text = l.visibleInMinimap ? l.textWithShortcut : l.textShortcutOnly;
			// When the space lift's on-planet coords match this landmark and its content there is
			// a lift or the lift base, the label shows the lift's localized name.
			bool isSpacelift = SSingleton<SSpaceLift>.Inst.coordsOnPlanet.Positive && SSingleton<SSpaceLift>.Inst.coordsOnPlanet == l.Coords 
			                                                                       && (SSingleton<SWorld>.Inst.GetContent(SSingleton<SSpaceLift>.Inst.coordsOnPlanet) is CItem_ContentSpaceLift 
			                                                                           || SSingleton<SWorld>.Inst.GetContent(SSingleton<SSpaceLift>.Inst.coordsOnPlanet) == GItems.spaceliftBase);
			Show(i++, l.Coords, isSpacelift ? SLoc.Get("ITEM_NAME_spacelift") : text, l.Color, size, ref needDisperseLabels);
		}

		for (var j = i; j < labels.Count; j++)
		{
			labels[j].gameObject.SetActive(false);
		}

		var mousePos = GetMouseLocalPos();
		var oldMouseOver = labelMouseover;

		labelMouseover = null;
		float dist = float.MaxValue;
		// Among labels whose text or dot contains the mouse, the one whose dot is nearest wins.
		for (var j = 0; j < i; j++)
		{
			float d = (labels[j].PointPos - mousePos).sqrMagnitude;
			if (!labels[j].RectText.Contains(mousePos) && !labels[j].RectPoint.Contains(mousePos)) continue;
			if (d < dist)
			{
				dist = d;
				labelMouseover = labels[j];
			}
		}
			
		labelMouseover?.SetHighlighted();

		// The pass-by sound plays only when the hover moves onto a different label, not when it
		// leaves.
		if (oldMouseOver != labelMouseover && labelMouseover != null)
		{
			GAudio.uiLandmarkPassby.Play(int2.negative);
		}
		
		if (needDisperseLabels)
		{
			needDisperseLabels = false;

			DisperseLabels(i);
		}
	}

	private void Show(int index, int2 coords, string text, Color color, int size, ref bool needDisperseLabels)
	{
		CUiMinimapLabel label;
		// The pool only grows, and unused labels are hidden above.
		if (index >= labels.Count)
		{
			labels.Add(label = Instantiate(labelRef, labelRef.transform.parent));
		}
		else
		{
			label = labels[index];
		}

		label.Show(ProjectToMinimapPos(coords), coords, text, size, color, ref needDisperseLabels);
	}

	/// <summary>
	/// Runs up to 100 restarts. Each one randomizes every direction, then repeatedly moves one
	/// label at a time to its cheapest direction, starting at a random label. The direction set
	/// with the lowest total score is applied at the end. After 10 ms it stops, but only once more
	/// than 10 restarts have run.
	/// </summary>
	private void DisperseLabels(int nbLabels)
	{
		// Optimization loop

		float startTime = Time.realtimeSinceStartup;

		float bestScore = ComputeOverlapScore(nbLabels);

		const int maxTries = 100;
		const int maxTime = 10; // ms

		for (int tries = 0; tries < maxTries; tries++)
		{
			if (Time.realtimeSinceStartup - startTime > maxTime / 1000f && tries > 10) break;

			for (var i = 0; i < nbLabels; i++)
			{
				labels[i].SetRandomDir();
			}

			var currLabelIndex = Random.Range(0, nbLabels);
			var labelsStable = 0;

			// This stops once more than nbLabels labels in a row keep their direction, or after
			// nbLabels × 100 steps.
			for (var j = 0; j < nbLabels * maxTries; j++)
			{
				var label = labels[(currLabelIndex + j) % nbLabels];

				// Compute optimal dir
				var leastCost = float.MaxValue;
				var dir = label.TextDir;
				var dirBest = 0;

				for (var k = 0; k < CUiMinimapLabel.nbDirs; k++)
				{
					label.SetDir(k);
					var cost = ComputeOverlapScore(nbLabels, label);

					if (cost < leastCost)
					{
						leastCost = cost;
						dirBest = k;
					}
				}

				label.SetDir(dirBest);

				if (dir != dirBest)
				{
					labelsStable = 0;
				}
				
				if (labelsStable++ > nbLabels) break;
			}

			var score = ComputeOverlapScore(nbLabels);

			if (score < bestScore)
			{
				bestScore = score;
				
				for (var j = 0; j < nbLabels; j++)
				{
					labels[j].SaveDirAsBest();
				}
			}
		}


		for (var i = 0; i < nbLabels; i++)
		{
			labels[i].LoadBestDir();
		}
	}

	/// <summary>
	/// Each pair is counted once because label l is compared only with the labels after it. Every
	/// label adds its own penalties once.
	/// </summary>
	private float ComputeOverlapScore(int nbLabels, bool debug = false)
	{
		float score = 0;

		for (int l = 0; l < nbLabels; l++)
		{
			score += ComputeOverlapScore(nbLabels, labels[l], l + 1);
		}

		return score;
	}

	/// <summary>
	/// Counts text against text, and text against dot in both orders. Dot against dot is not
	/// counted. The RectGlobal test skips pairs that cannot touch.
	/// </summary>
	private float ComputeOverlapScore(int nbLabels, CUiMinimapLabel label, int labelIndexStart = 0)
	{
		float score = 0;

		score += GetSurface_MalusTextNotCentered(label);
		score += GetSurface_OutOfMinimap(label);

		for (int k = labelIndexStart; k < nbLabels; k++)
		{
			if (label == labels[k]) continue;

			if (label.RectGlobal.Overlaps(labels[k].RectGlobal))
			{
				score += GetSurface_RectsOverlap(label.RectText, labels[k].RectText);
				score += GetSurface_RectsOverlap(label.RectText, labels[k].RectPoint);
				score += GetSurface_RectsOverlap(label.RectPoint, labels[k].RectText);
			}
		}

		return score;
	}

	private float GetSurface_MalusTextNotCentered(CUiMinimapLabel label)
	{
		// The direction cost is scaled by a fraction of the dot area. With a 20×20 dot, direction
		// 4 costs 7/8 × 0.2 × 400 = 70.
		return ((float) costPerDir[label.TextDir] / CUiMinimapLabel.nbDirs) * .2f * label.RectPoint.width * label.RectPoint.height;
	}
	
	private float GetSurface_OutOfMinimap(CUiMinimapLabel label)
	{
		float surface = label.RectText.width * label.RectText.height;
		float surfaceInsideMinimap = GetSurface_RectsOverlap(label.RectText, SSceneSingleton<SSceneHud_Minimap>.Inst.minimap.rectTransform.rect);
		// Text area outside the minimap rect is weighted 3× per unit.
		return 3 * Mathf.Max(0, surface - surfaceInsideMinimap);
	}
	
	private float GetSurface_RectsOverlap(Rect r1, Rect r2)
	{
		float SI = Mathf.Min(r1.xMax, r2.xMax) - Mathf.Max(r1.x, r2.x);
		float SJ = Mathf.Min(r1.yMax, r2.yMax) - Mathf.Max(r1.y, r2.y);
		
		// Returns the intersection area, or 0 when either extent is negative, which means the
		// rects do not meet.
		return Mathf.Max(0, SI * SJ);
	}
}
