/*
 * Builds the textured world map as a grid of quads, one column for each world slice. Each column
 * stacks nbSlices rows from the south pole upward. It uses the inherited projection, and the UVs
 * read each slice's used span from a shared world texture.
 */
using UnityEngine;
using UnityEngine.UI;


public class CUiMinimapWorld : CUiMinimap
{
    protected override void Awake()
    {
	    enabled = true;

        base.Awake();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
	    base.OnPopulateMesh(vh);

	    vh.Clear();
			
	    var nbSlicesAjusted = GWorld.nbSlices;
	    var nbSplitsAjusted = GWorld.nbSlices;
	    var splitSlices = 1;
	    // With splitSlices at 1, slice equals n and split is always 0, so each column spans its
	    // slice's full texture width.
	    for (int n = 0; n < GWorld.nbSlices; n++)
	    {
		    float angle = 2f * Mathf.PI / (float) nbSlicesAjusted;
		    // Integer division centres the columns. With 4 slices, column 0 starts at -π and
		    // column 3 ends at π.
		    float angleLeft = (n - nbSlicesAjusted / 2) * angle;
		    float angleRight = (n + 1 - nbSlicesAjusted / 2) * angle;
		    int slice = n / splitSlices;
		    int textureOffset = GWorld.sliceWidth * slice;
		    int split = n % splitSlices;
		    // The first row starts at the south pole.
		    var pos = ProjectToMinimapPos(angleLeft, -Mathf.PI / 2);
		    var pos2 = ProjectToMinimapPos(angleRight, -Mathf.PI / 2);
		    for (int l = 0; l < nbSplitsAjusted; l++)
		    {
			    // Upper edge of row l. With 4 rows, the edges are -π/4, 0, π/4 and π/2.
			    float altitude = Mathf.PI * ((float) (l + 1) / (float) nbSplitsAjusted - .5f);
			    var posplop = ProjectToMinimapPos(angleLeft, altitude);
			    var pos2plop = ProjectToMinimapPos(angleRight, altitude);
			    float latitude = (float) l / (float) nbSplitsAjusted * GWorld.size.y / GViewWorld.textureSize;
			    float latitude2 = (l + 1f) / nbSplitsAjusted * GWorld.size.y / GViewWorld.textureSize;
			    // Distance in texture rows from the equator. It indexes sliceLeft and sliceRight,
			    // which give the used horizontal span of a slice at that distance.
			    int heightTop = Mathf.Abs(GWorld.size.y * l / nbSplitsAjusted - GWorld.size.y / 2);
			    int heightBottom = Mathf.Abs(Mathf.Min(GWorld.size.y * (l + 1) / nbSplitsAjusted, GWorld.size.y - 1) - GWorld.size.y / 2);
			    int[] ySliceLeft = GWorld.sliceLeft;
			    int[] ySliceRight = GWorld.sliceRight;
			    float textureSize = GViewWorld.textureSize;
			    Vector2 uv1 = new Vector2(0, 0);
			    Vector2 uv2 = new Vector2(0, 0);
			    Vector2 uv3 = new Vector2(0, 0);
			    Vector2 uv4 = new Vector2(0, 0);
					
			    if (GGame.isPlaying)
			    {
				    // u is the slice's texture offset plus the span start, up to span end + 1 for
				    // the right edge, divided by the texture size. v is the row fraction of the
				    // world height in the texture.
				    uv1 = new Vector2(((textureOffset + ySliceLeft[heightTop] + (ySliceRight[heightTop] + 1 - ySliceLeft[heightTop]) * split / splitSlices)) / textureSize, latitude);
				    uv2 = new Vector2(((textureOffset + ySliceLeft[heightTop] + (ySliceRight[heightTop] + 1 - ySliceLeft[heightTop]) * (split + 1) / splitSlices)) / textureSize, latitude);
				    uv3 = new Vector2(((textureOffset + ySliceLeft[heightBottom] + (ySliceRight[heightBottom] + 1 - ySliceLeft[heightBottom]) * (split + 1) / splitSlices)) / textureSize, latitude2);
				    uv4 = new Vector2(((textureOffset + ySliceLeft[heightBottom] + (ySliceRight[heightBottom] + 1 - ySliceLeft[heightBottom]) * split / splitSlices)) / textureSize, latitude2);
			    }

			    int vhIndex = vh.currentVertCount;

			    vh.AddVert(pos, Color.white, uv1);
			    vh.AddVert(pos2, Color.white, uv2);
			    vh.AddVert(pos2plop, Color.white, uv3);
			    vh.AddVert(posplop, Color.white, uv4);

			    vh.AddTriangle(vhIndex, vhIndex + 2, vhIndex + 1);
			    vh.AddTriangle(vhIndex, vhIndex + 3, vhIndex + 2);

			    // The upper edge of this row becomes the lower edge of the next one.
			    pos = posplop;
			    pos2 = pos2plop;
		    }
	    }
    }
}
