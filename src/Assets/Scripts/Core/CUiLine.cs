/*
 * Builds the on-map preview of a transport line: a hex marker mesh for each stop and one or two
 * animated line renderers along the path. Reset reads the line's stops and path nodes, and it is
 * the only entry point. It samples each path node as a short Bezier curve, lifted above the
 * ground, over water for floating vehicles, and over bridges. The samples go into preallocated
 * buffers that the line renderers copy from. GetColorLine maps the preview type to the tint used
 * in the line material.
 */
using UnityEngine;


[ExecuteInEditMode]
public class CUiLine : MonoBehaviour
{
	/// <summary>
	/// Build and Blue share Building's value and Red shares BuildingInvalid's, so the switches
	/// below treat each alias like the name it stands for.
	/// </summary>
	public enum Type { Building, BuildingInvalid, LineSelected, MouseOver, MouseOverSecondary, Build = Building, Blue = Building, Red = BuildingInvalid }


	public Transform mainTr;
	public MeshRenderer meshRenderer;
	public LineRenderer[] lineRenderers;
	public CLine line;

	private Type _type;
	private CMesh_List mesh;
	/// <summary>
	/// Two position buffers, one for each line renderer. Nodes are capped at 9999 and each adds 6
	/// samples, so at most 59994 positions are written and they fit in 60000.
	/// </summary>
	private Vector3[][] _lineRendererPosList = new [] {
		new Vector3[60000],
		new Vector3[60000],
	};
	private static int2[] _neis = new int2[7];


	/// <summary>
	/// Redraws the whole preview for line_. isReverse flips the sign of the scroll speed sent to
	/// the material.
	/// </summary>
	public void Reset(CLine line_, Type type, bool isReverse = false)
	{
		_type = type;

		// The stop mesh is created once, on the first call that has a renderer, and is regenerated
		// on each later call.
		if (meshRenderer != null && mesh == null)
		{
			mesh = new CMesh_List();
			meshRenderer.GetComponent<MeshFilter>().mesh = mesh.mesh;
		}

		this.line = line_;

		var isComplete = line.IsComplete();

		if (meshRenderer != null)
		{
			mesh.BeginGeneration();

			for (var i = 0; i < line.stops.Count; i++)
			{
				// The selected line gets the selected hex colour, an invalid build gets the
				// invalid colour, and every other type gets the hover colour. The first stop is
				// flagged so it can be drawn differently.
				var color = type == Type.LineSelected ? GColors.hexSelected
					: type == Type.BuildingInvalid ? GColors.hexInvalid
					: GColors.hexOver;
			
				mesh.GenerateHexStop(line.stops[i].coords, .03f, color, i == 0, line.ItemStop.isFloatable);
			}

			mesh.EndGeneration();
		}

		var nbNodes = Mathf.Min(line.PathNodes.Count, 9999);

		if (nbNodes > 0)
		{
			// ns holds the write count for each buffer and num is the buffer now being filled. It
			// starts at 0 and moves to 1 after the path reaches stop 1.
			var ns = new int[] { 0, 0 };
			var num = 0;

			for (var i = 0; i < Mathf.Min(10000, nbNodes); i++)
			{
				var coords = line.PathNodes[i].coords;

				// Lift of 0.1 along the local up, plus the water height at this hex when the
				// vehicle floats.
				var up = GHexes.UpVector(coords) * (.1f + (line.itemVehicle.isFloatable ? GHexes.water[coords.x, coords.y] : 0f));
				var pos = line.PathNodes[i].posMiddle + up;

				var pNeg = 0f;
				var pPos = 0f;
				var pMid = 0f;

				Vector3 p0, p1 = pos, p2;
				// For vehicles that ride between hex centres, the end points are the midpoints
				// toward the previous and next nodes. The curve bends at the node centre and joins
				// its neighbours' curves at those midpoints.
				if (line.itemVehicle.rideOnNeighbors)
				{
					// Indices wrap, so node 0 uses the last node as its predecessor.
					var nPrev = line.PathNodes[(i - 1 + nbNodes) % nbNodes].coords;
					var nNext = line.PathNodes[(i + 1) % nbNodes].coords;
					
					var upPrev = GHexes.UpVector(coords) * (.1f + (line.itemVehicle.isFloatable ? GHexes.water[nPrev.x, nPrev.y] : 0f));
					var upNext = GHexes.UpVector(coords) * (.1f + (line.itemVehicle.isFloatable ? GHexes.water[nNext.x, nNext.y] : 0f));

					p0 = line.PathNodes[(i - 1 + nbNodes) % nbNodes].posMiddle + upPrev;
					p1 = line.PathNodes[i].posMiddle + up;
					p2 = line.PathNodes[(i + 1) % nbNodes].posMiddle + upNext;
					p0 += (p1 - p0) / 2f;
					p2 += (p1 - p2) / 2f;
				}
				else
				{
					// Other vehicles run from the previous node's exit point to this node's exit
					// point. On an incomplete line, node 0 starts at its own middle because there
					// is no loop back to the last node.
					p0 =
						(
						!isComplete && i == 0
						? line.PathNodes[0].posMiddle
						: line.PathNodes[(i - 1 + nbNodes) % nbNodes].posExit
						)
						+ up;
					p2 = line.PathNodes[i].posExit + up;

					pMid = line.GetBridgeHeight(coords);

					// pNeg and pPos are the bridge heights halfway to the previous and next nodes.
					// The curve eases from them toward pMid.
					pNeg = (pMid + line.GetBridgeHeight(line.PathNodes[(i - 1 + nbNodes) % nbNodes].coords)) / 2;
					pPos = (pMid + line.GetBridgeHeight(line.PathNodes[(i + 1) % nbNodes].coords)) / 2;
				}

				// Six samples per node, at t = 0 to 5/6. The next node supplies t = 1.
				for (var j = 0; j < 6; j++)
				{
					var p = SMisc.Bezier(p0, p1, p2, 1f * j / 6);

					var y = pMid;
					var t = 1f * j / 6;
					// For example, pMid 2 and a previous bridge height 0 give pNeg 1. The lift
					// starts at 1.5 when t is 0 and reaches 2 when t is 0.5.
					if (t < .5f)
					{
						y = Mathf.Lerp((pMid + pNeg) / 2, pMid, t * 2);
					}
					else
					{
						y = Mathf.Lerp(pMid, (pMid + pPos) / 2, (t - .5f) * 2);
					}

					// The bridge lift is applied along the sample's direction from the origin. In
					// the neighbour branch pMid stays 0, so no lift is added.
					var normal = p.normalized * y;

					_lineRendererPosList[num][ns[num]++] = p + normal;
				}

				if (line.stops.Count > 1 && line.IsStop(line.PathNodes[i].coords, 1))
				{
					num = 1;
				}
			}

			// The second segment, after stop 1, is shown only for vehicles that cannot U-turn or
			// that ride on neighbours. Otherwise only buffer 0 is drawn.
			var active = !line.ItemVehicle.canUTurn || line.itemVehicle.rideOnNeighbors;

			lineRenderers[1].gameObject.SetActive(active);

			for (int i = 0; i <= (active ? 1 : 0); i++)
			{
				lineRenderers[i].positionCount = ns[i];

				lineRenderers[i].SetPositions(_lineRendererPosList[i]);

				lineRenderers[i].gameObject.SetActive(true);

				lineRenderers[i].material.SetColor("_Color", GetColorLine(type));

				lineRenderers[i].material.SetFloat("_Speed", line_.ItemVehicle.speedMax * (isReverse ? -1 : 1));
			}
		}
		else
		{
			// With no path nodes, every line renderer is hidden and only the stop markers remain.
			for (int i = 0; i < lineRenderers.Length; i++)
			{
				lineRenderers[i].gameObject.SetActive(false);
			}
		}

		mainTr.gameObject.SetActive(true);
	}

	/// <summary>
	/// MouseOver, MouseOverSecondary and Building all fall back to the hover line colour.
	/// </summary>
	private Color GetColorLine(Type type) {
        switch (type)
        {
			case Type.LineSelected:
				return GColors.lineSelected.ColorGamma;
			case Type.Building:
				return GColors.lineOver.ColorGamma;
			case Type.BuildingInvalid:
				return GColors.lineOverInvalid.ColorGamma;
			default:
				return GColors.lineOver.ColorGamma;
        }
    }
}
