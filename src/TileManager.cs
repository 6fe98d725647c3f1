/*
 * Holds a set of tile grids, one per board, and watches for the game's launching state. Awake
 * publishes the instance as Inst. It then replaces every entry of the boards array, whose length
 * must already be set, with a boardXDim by boardZDim grid of new tiles. Every tile gets wallID 0,
 * no enemy and no bonus, except tile (0, 8), which gets wallID 1. Update sets launched once
 * GameFlowManager reports launching and never clears it.
 */
using UnityEngine;

public class TileManager : MonoBehaviour
{
    [System.Serializable]
    public class boardData
    {
        /// <summary>
        /// Indexed [x, z] and sized boardXDim by boardZDim in initialiseBoards.
        /// </summary>
        public tileData[,] tiles;
    }

    public class tileData
    {
        public int wallID;
        public bool enemy;
        public bool bonus;
    }

    //public static variables
    
    public static TileManager Inst = null;
    

    public bool launched = false;
    public bool useRandomSeed;
    public string seed;

    //public variables

    public int boardXDim;
    public int boardZDim;
    public boardData[] boards;

    //private

    bool instActive = false;

    void Awake()
    {
        Inst = this;
        this.initialiseBoards();
    }

    void initialiseBoards()
    {
        for (int i = 0; i < boards.Length; i++)
        {
            boardData newBoard = new boardData();
            newBoard.tiles = new tileData[this.boardXDim, this.boardZDim];
            for (int j = 0; j < this.boardXDim; j++)
            {
                for (int k = 0; k < this.boardZDim; k++)
                {
                    tileData newTile = new tileData();

                    newTile.wallID = 0;
                    // Only tile (0, 8) gets wall 1, and when boardZDim is 8 or less no tile does.
                    if (j == 0 && k == 8)
                    {
                        newTile.wallID = 1;
                    }

                    newTile.enemy = false;
                    newTile.bonus = false;

                    newBoard.tiles[j, k] = newTile; 
                }
            }
            boards[i] = newBoard;
        }
    }

    /// <summary>
    /// Rebuilds boards[boardID] in place with the initialiseBoards layout, so that board's tiles
    /// array must already be at least boardXDim by boardZDim.
    /// </summary>
    void makeNewBoard(int boardID, int type)
    {
        for (int j = 0; j < this.boardXDim; j++)
        {
            for (int k = 0; k < this.boardZDim; k++)
            {
                tileData newTile = new tileData();

                newTile.wallID = 0;
                if (j == 0 && k == 8)
                {
                    newTile.wallID = 1;
                }

                newTile.enemy = false;
                newTile.bonus = false;

                boards[boardID].tiles[j, k] = newTile;
            }
        }
    }

    void Update()
    {
        // The frame that first sees GameFlowManager.Inst only sets the flag, so the launching
        // check starts on the following frame.
        if (!instActive && (GameFlowManager.Inst != null))
        {
            instActive = true;
        }
        else if (instActive)
        {
            if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
            {
                launched = true;
            }
        }

    }
}
