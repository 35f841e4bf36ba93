/*
 * Splits the hex map into a grid of rectangular blocks and finds the block that contains a given
 * hex. GenerateData must run first: it sets GBlocks.nbBlocks and fills GBlocks.blocks row by row.
 * GetBlock relies on that layout and keeps a one-entry cache of the last block it returned, which
 * GenerateData clears.
 */
using UnityEngine;

public class SBlocks : SSingleton<SBlocks>
{
    CBlock _bufferLastBlockUsed = null;


    public CBlock GetBlock(int2 coord)
    {
        // Repeated lookups inside the cached block skip the search.
        if(_bufferLastBlockUsed != null && _bufferLastBlockUsed.coords.Contains(coord))
        {
            return _bufferLastBlockUsed;
        }

        // Uses the same row height as GenerateData, so coord.y / nbHexesPerRow picks the block
        // row; size.y 13000 split into 2 rows gives 6500, so y 7000 falls in row 1.
        int nbHexesPerRow = Mathf.CeilToInt(GWorld.size.y / (float)GBlocks.nbBlocks.y);
        int posY = coord.y / nbHexesPerRow;

            
        int minX = 0;
        int maxX = GBlocks.nbBlocks.x;
        // Binary search over block start columns: the block at minX always starts at or before
        // coord.x, and a null slot counts as starting at size.x, so the search moves left of it.
        while (minX + 1 < maxX)
        {
            int middle = (minX + maxX) / 2;
            int middleValue = (GBlocks.blocks[middle, posY] != null) ? GBlocks.blocks[middle, posY].coords.x : GWorld.size.x;

            if (coord.x < middleValue)
                maxX = middle;
            else
                minX = middle;
        }

        return _bufferLastBlockUsed = GBlocks.blocks[minX, posY];
    }


    public void GenerateData()
    {
        _bufferLastBlockUsed = null;

        GBlocks.nbBlocks.y = Mathf.CeilToInt(GWorld.size.y / GBlocks.sizeTargetAtEquator);
        int nbHexesPerRow = Mathf.CeilToInt(GWorld.size.y / (float)GBlocks.nbBlocks.y);
        
        // Find the max number of blocks for all planet rows
        GBlocks.nbBlocks.x = Mathf.CeilToInt(GWorld.size.x / GBlocks.sizeTargetAtEquator);
        GBlocks.blocks = new CBlock[GBlocks.nbBlocks.x, GBlocks.nbBlocks.y];

        int count = 0;
        for (int y = 0; y < GBlocks.nbBlocks.y; y++)
        {
            int pos_y = y * nbHexesPerRow;
            int pos_y_max = (y + 1) * nbHexesPerRow;


            int posMiddleRow = (int)((y + 0.5f) * nbHexesPerRow);

            // Nb blocks for this row
            int nbHexesPosValid = 0;
            for (int x = 0; x < GWorld.size.x; x++)
                if (GHexes.pos[x, posMiddleRow] != Vector3.zero)
                    nbHexesPosValid++;
            // Each row is split into ceil(valid / sizeTargetAtEquator) blocks holding about equal
            // numbers of hexes whose middle-row position is non-zero.
            int nbBlocksX = Mathf.CeilToInt(nbHexesPosValid / GBlocks.sizeTargetAtEquator);
            float averageNbHexesPerBlock = nbHexesPosValid / (float)nbBlocksX;
            int nbHexesAdded = 0;


            int posX = 0;
            for (int x = 0; x < GBlocks.nbBlocks.x && posX < GWorld.size.x; x++)
            {
                int posX_Start = posX;
                // Stops when the running count reaches round((x+1) * average); with 13000 valid
                // hexes and 2 blocks, the first block ends at the 6500th. The last block never
                // stops early and runs to the row end, and columns past it stay null.
                while (++posX < GWorld.size.x)
                    if (GHexes.pos[posX, posMiddleRow] != Vector3.zero && ++nbHexesAdded == Mathf.RoundToInt((x + 1) * averageNbHexesPerBlock) && x != nbBlocksX - 1)
                        break;
                int posX_End = posX;


                // Save
                count++;
                GBlocks.blocks[x, y] = new();
                GBlocks.blocks[x, y].coords = new RectInt(posX_Start, pos_y, posX_End - posX_Start, pos_y_max - pos_y);
                GBlocks.blockSizeMax.x = Mathf.Max(GBlocks.blockSizeMax.x, GBlocks.blocks[x, y].coords.width);
                GBlocks.blockSizeMax.y = Mathf.Max(GBlocks.blockSizeMax.y, GBlocks.blocks[x, y].coords.height);
            }
        }

        Debug.Log(SDebug.Tabs + $"\t<color=lightblue>- Block generated. nbBlocks={count}</color>");
    }
}
