/*
 * Builds and endlessly recycles a strip of road tiles, dressing each tile with two houses, a
 * right-side scenery piece, two voxel facades and a road material drawn from shared index pools.
 * All random picks come from GameFlowManager.Inst.envRandom, and building waits for
 * GameFlowManager's gotSeed flag. Update follows the game state: making runs makeFirstEnv,
 * startGame or resetReplay runs restartEnv, and cycleEnv moves the front tile to the back with
 * fresh content. resetEnv must run before any per-tile pick, because it refills the pools, parks
 * every object at envDiscard and places the entrance. The pools tileMats, envHouses, envFacades,
 * rEnvTypes and rEnvMids hold only indices not currently placed on a tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnvManager : MonoBehaviour
{
    #region Variables
    public static EnvManager Inst; //make this available to other scripts

    [HideInInspector]public bool launched;

    /// <summary>
    /// Per-tile record; -1 in the house, facade, road material or right-side fields means nothing
    /// is assigned (set by resetTile), and order is the tile's slot counted from the front.
    /// </summary>
    [System.Serializable] public class tileData
    {
        public Transform xform; public Renderer tileRen; public BoxCollider leftSideCol;
        public int order;
        public int house1, house2, facade1, facade2;
        public int facade1VoxelID, facade2VoxelID;
        public int rEnvType, rEnvNum, rEnvSwapType;
        public int roadMatID;
    }

    public bool voxelLeftWall;
    public int tileSize;
    public float firstTileZ;
    public float wallX, facadeX;    

    /// <summary>
    /// makingEnv keeps a build from repeating every frame within one state, envMade is set once a
    /// build finishes, and envPaused records whether animations were stopped.
    /// </summary>
    bool instActive, envPaused, envMade, makingEnv;

    public bool entranceON;
    public Transform entranceXform;
    public Renderer aimNUF, bounceNUF;
    Renderer[] entranceRens;
    public Vector3 entHousePos;
    /// <summary>
    /// Index into houses of the house shown at the entrance; it is removed from envHouses until
    /// cycleEnv returns it.
    /// </summary>
    int entranceHouseID;

    public ParticleSystem carParticles;
    public Material carMat;
    public int carSaturation;
    public int carBrightRange; public float carBaseBright;

    public float flickerSpeed;
    public int flickerFrequency;
    public float flickerStutter;
    public Material streetLightMat;
    float lightShade, lightGoal;

    public LayerMask envLayer;

    public tileData[] tiles;
    /// <summary>
    /// The previous house2 of a recycled tile, parked behind the first slot until the next
    /// pickHouses call returns it to the pool; -1 when nothing is parked.
    /// </summary>
    int lastHouseID;

    public Transform envObjectsGrp;
    public Material[] roadMats;
    List<int> tileMats;

    public Transform housesGrp;
    public Transform[] houses;
    List<int> envHouses;

    public int rightEnvType;
    public int rESwapChanceStart, rESwapChanceDecay;
    /// <summary>
    /// rEnvTypes holds every right-side type except the current one; rEnvMids holds the unused mid
    /// indices of the current type.
    /// </summary>
    List<int> rEnvTypes, rEnvMids;

    public Vector3 envDiscard;
    public Animation[] envAnims;

    List<int> envFacades;

    public int rainChance;

    int numTiles;

    /// <summary>
    /// envSwap is the threshold a 0-99 roll must beat to change scenery type; swapsMade counts
    /// recent swaps so no more than two happen in a row.
    /// </summary>
    int envSwap, swapsMade;

    [System.Serializable]public class rightSideEnv
    {
        public string name;
        public Transform grp, start, end;
        public Transform[] mid;
        /// <summary>
        /// Parallel to mid; true while that mid piece sits on a tile.
        /// </summary>
        public bool[] used;
    }
    public rightSideEnv[] rightSideEnvs;
    #endregion

    #region Initializations
    /// <summary>
    /// Caches the tile count and entrance renderers and creates the pools; these must exist before
    /// any build method runs.
    /// </summary>
    void Awake(){ Inst = this; numTiles = tiles.Length; entranceRens = entranceXform.GetComponentsInChildren<Renderer>(); tileMats = new List<int>(); rEnvTypes = new List<int>(); rEnvMids = new List<int>(); envHouses = new List<int>(); envFacades = new List<int>(); }
    /// <summary>
    /// Per tile, order matters: resetTile clears the -1 markers, then the picks fill them, and the
    /// facade ids must be set before the chunk positions below read them. Chunks are created only
    /// here; later builds reuse their ids through resetVoxels.
    /// </summary>
    void makeFirstEnv()
    {
        resetEnv();
        for (int i = 0; i < numTiles; i++)
        {
            resetTile(i);
            pickRightEnv(i);
            pickHouses(i);
            pickFacades(i);
            pickTileMat(i);

            if (voxelLeftWall)
            {
                // y is half the model height so its base rests at zero, and z is the tile start
                // plus half the depth. Example: tile z 100 and model depth 20 give a centre at
                // 110; the second facade adds one more depth, giving 100 + 10 + 20 = 130, directly
                // behind the first.
                Vector3 pos = new Vector3(-facadeX, VoxelHandler.Inst.models[tiles[i].facade1].modelDim.y / 2, tiles[i].xform.position.z + VoxelHandler.Inst.models[tiles[i].facade1].modelDim.z / 2);
                tiles[i].facade1VoxelID = VoxelManager.Inst.makeChunk(pos, tiles[i].facade1, tiles[i].xform, false);
                pos = new Vector3(-facadeX, VoxelHandler.Inst.models[tiles[i].facade2].modelDim.y / 2, tiles[i].xform.position.z + VoxelHandler.Inst.models[tiles[i].facade2].modelDim.z / 2 + VoxelHandler.Inst.models[tiles[i].facade2].modelDim.z);
                tiles[i].facade2VoxelID = VoxelManager.Inst.makeChunk(pos, tiles[i].facade2, tiles[i].xform, false);
                tiles[i].leftSideCol.enabled = false;
            }
            else { tiles[i].leftSideCol.enabled = true; }
        }

        envMade = true;
    }
    void restartEnv()
    {
        resetEnv();
        // Same as makeFirstEnv, except that it clears each tile's decals and rebuilds the existing
        // voxel chunks instead of creating new ones.
        for (int i = 0; i < numTiles; i++) { resetTile(i); DecalManager.Inst.resetTexture(i); pickRightEnv(i); pickHouses(i); pickFacades(i); pickTileMat(i); resetVoxels(i); }
        envMade = true;
    }
    /// <summary>
    /// Moves every tile one slot forward; a tile whose order drops below zero wraps to numTiles - 1
    /// and is redressed. Example with 4 tiles: orders 0,1,2,3 become 3,0,1,2, and with firstTileZ 0
    /// and tileSize 14 the wrapped tile lands at 14 * 10 * 3 = 420.
    /// </summary>
    public void cycleEnv()
    {
        // The entrance only lasts until the first cycle; its house goes back into the house pool.
        if (entranceON)
        {
            for (int i = 0; i < entranceRens.Length; i++) { entranceRens[i].enabled = false; }
            carParticles.Stop(); carParticles.Clear();
            houses[entranceHouseID].parent = housesGrp; houses[entranceHouseID].position = envDiscard; envHouses.Add(entranceHouseID);
            entranceON = false;
        }

        for (int i = 0; i < numTiles; i++)
        {
            tiles[i].order--;
            if (tiles[i].order < 0) { tiles[i].order = numTiles - 1; DecalManager.Inst.resetTexture(i); pickRightEnv(i); pickHouses(i); pickFacades(i); pickTileMat(i); resetVoxels(i); }
            tiles[i].xform.position = new Vector3(0, 0, firstTileZ + (tileSize * 10 * tiles[i].order));
        }
    }

    /// <summary>
    /// Releases whatever the tile held before picking again: a mid piece is returned and its used
    /// flag cleared, or on a swap tile both the old type's end and the new type's start are parked.
    /// </summary>
    void pickRightEnv(int thisTile)
    {
        int swapRoll = GameFlowManager.Inst.envRandom.Next(0, 100);
        if (tiles[thisTile].rEnvNum != -1)
        {
            rightSideEnvs[tiles[thisTile].rEnvType].mid[tiles[thisTile].rEnvNum].parent = rightSideEnvs[tiles[thisTile].rEnvType].grp; rightSideEnvs[tiles[thisTile].rEnvType].mid[tiles[thisTile].rEnvNum].position = envDiscard;
            rightSideEnvs[tiles[thisTile].rEnvType].used[tiles[thisTile].rEnvNum] = false;
        }
        else if (tiles[thisTile].rEnvSwapType != -1) { rightSideEnvs[tiles[thisTile].rEnvType].end.parent = rightSideEnvs[tiles[thisTile].rEnvType].grp; rightSideEnvs[tiles[thisTile].rEnvType].end.position = envDiscard; rightSideEnvs[tiles[thisTile].rEnvSwapType].start.parent = rightSideEnvs[tiles[thisTile].rEnvSwapType].grp; rightSideEnvs[tiles[thisTile].rEnvSwapType].start.position = envDiscard; }

        //decide if swapping out for new env and pick that category
        if (swapRoll > envSwap && swapsMade < 2)
        {
            // swapsMade rises on each swap and falls, clamped at zero, on each non-swap, so a
            // third swap needs a non-swap first.
            swapsMade++;
            int oldRightEnvType = rightEnvType;
            int r = GameFlowManager.Inst.envRandom.Next(0, rEnvTypes.Count);
            rightEnvType = rEnvTypes[r];
            // Putting the old type back keeps rEnvTypes equal to all types except the current one.
            rEnvTypes.RemoveAt(r); rEnvTypes.Add(oldRightEnvType);
            // Resetting envSwap makes a new swap unlikely right after one. Example: start 90 and
            // decay 10 need a roll above 90 now, but above 60 after three non-swaps.
            envSwap = rESwapChanceStart;

            rightSideEnvs[oldRightEnvType].end.parent = tiles[thisTile].xform; rightSideEnvs[oldRightEnvType].end.localPosition = Vector3.zero;
            rightSideEnvs[rightEnvType].start.parent = tiles[thisTile].xform; rightSideEnvs[rightEnvType].start.localPosition = Vector3.zero;

            // rEnvNum -1 marks this as a swap tile holding the old type's end and the new type's
            // start, which the release step above relies on.
            tiles[thisTile].rEnvNum = -1; tiles[thisTile].rEnvType = oldRightEnvType; tiles[thisTile].rEnvSwapType = rightEnvType;
        }
        else //continue using current env
        {
            swapsMade--; if (swapsMade < 0) { swapsMade = 0; }
            envSwap -= rESwapChanceDecay;
            // Needs at least one free mid of the current type, so the type needs more mid pieces
            // than the tiles that can be showing it.
            int r = GameFlowManager.Inst.envRandom.Next(0, rEnvMids.Count); int id = rEnvMids[r];
            tiles[thisTile].rEnvNum = id; tiles[thisTile].rEnvType = rightEnvType; tiles[thisTile].rEnvSwapType = -1;
            rightSideEnvs[rightEnvType].mid[id].parent = tiles[thisTile].xform; rightSideEnvs[rightEnvType].mid[id].localPosition = Vector3.zero;
            rightSideEnvs[rightEnvType].used[id] = true;
        }

        // Rebuilt from the used flags so that after a swap the list describes the new current
        // type.
        rEnvMids.Clear();
        for (int i = 0; i < rightSideEnvs[rightEnvType].used.Length; i++) { if (!rightSideEnvs[rightEnvType].used[i]) { rEnvMids.Add(i); } }
    }

    /// <summary>
    /// Returns the tile's old house1 and parks its old house2 just behind the first slot for one
    /// more call, then draws two new houses from the pool; the pool must hold at least two free
    /// houses.
    /// </summary>
    void pickHouses(int thisTile)
    {
        //put the house furthest behind back in the list for randomization
        if (lastHouseID != -1) { houses[lastHouseID].position = envDiscard; envHouses.Add(lastHouseID); }

        //do the first house on the tile
        if (tiles[thisTile].house1 != -1)
        {
            houses[tiles[thisTile].house1].parent = housesGrp; houses[tiles[thisTile].house1].position = envDiscard; envHouses.Add(tiles[thisTile].house1);
        }

        //do the 2nd house
        if (tiles[thisTile].house2 != -1)
        {
            houses[tiles[thisTile].house2].parent = housesGrp;
            houses[tiles[thisTile].house2].position = new Vector3(0, 0, firstTileZ - 70);
            lastHouseID = tiles[thisTile].house2;
            //now it is moved 1 over as far back as possible
        }

        int i = GameFlowManager.Inst.envRandom.Next(0, envHouses.Count);
        int id = envHouses[i];
        envHouses.RemoveAt(i); tiles[thisTile].house1 = id;
        houses[id].parent = tiles[thisTile].xform; houses[id].localPosition = Vector3.zero;

        i = GameFlowManager.Inst.envRandom.Next(0, envHouses.Count);
        int id2 = envHouses[i];
        envHouses.RemoveAt(i); tiles[thisTile].house2 = id2;
        houses[id2].parent = tiles[thisTile].xform; houses[id2].localPosition = new Vector3(0, 0, 70);
    }

    /// <summary>
    /// Works as a shuffle bag: facades are never returned when a tile is recycled, and the pool is
    /// refilled with every model index only once it empties, so a model repeats only after all the
    /// others have been drawn.
    /// </summary>
    void pickFacades(int thisTile)
    {
        int i = GameFlowManager.Inst.envRandom.Next(0, envFacades.Count);
        int id = envFacades[i];
        envFacades.RemoveAt(i);
        if (envFacades.Count <= 0) { for (int r = 0; r < VoxelHandler.Inst.models.Length; r++) { envFacades.Add(r); } }
        tiles[thisTile].facade1 = id;

        //do the 2nd facade
        i = GameFlowManager.Inst.envRandom.Next(0, envFacades.Count);
        id = envFacades[i];
        envFacades.RemoveAt(i);
        if (envFacades.Count <= 0) { for (int r = 0; r < VoxelHandler.Inst.models.Length; r++) { envFacades.Add(r); } }
        tiles[thisTile].facade2 = id;
    }

    /// <summary>
    /// The tile's own previous material is returned before drawing, so it may be drawn again, while
    /// materials on other tiles stay excluded; this needs roadMats to be at least as long as the
    /// number of tiles.
    /// </summary>
    void pickTileMat(int thisTile)
    {
        if (tiles[thisTile].roadMatID != -1) { tileMats.Add(tiles[thisTile].roadMatID); }
        int i = GameFlowManager.Inst.envRandom.Next(0, tileMats.Count);
        int id = tileMats[i];
        tileMats.RemoveAt(i);
        tiles[thisTile].roadMatID = id;
        tiles[thisTile].tileRen.sharedMaterial = roadMats[id];
    }

    void resetTile(int thisTile)
    {
        tiles[thisTile].order = thisTile;
        tiles[thisTile].rEnvType = -1; tiles[thisTile].rEnvNum = -1; tiles[thisTile].rEnvSwapType = -1;
        tiles[thisTile].house1 = tiles[thisTile].house2 = tiles[thisTile].facade1 = tiles[thisTile].facade2 = tiles[thisTile].roadMatID = -1;
        tiles[thisTile].xform.position = new Vector3(0, 0, firstTileZ + (tileSize * 10 * thisTile));
    }

    /// <summary>
    /// Refills every pool and parks all houses and right-side pieces at envDiscard under their
    /// groups. It then picks the starting scenery type, shows the entrance, tints the cars, takes
    /// the entrance house and rolls for rain.
    /// </summary>
    void resetEnv()
    {
        tileMats.Clear(); for (int i = 0; i < roadMats.Length; i++) { tileMats.Add(i); }

        envHouses.Clear(); for (int i = 0; i < houses.Length; i++) { envHouses.Add(i); houses[i].parent = housesGrp; houses[i].position = envDiscard; }
        envFacades.Clear(); for (int i = 0; i < VoxelHandler.Inst.models.Length; i++) { envFacades.Add(i); }

        rEnvTypes.Clear();
        for(int i = 0; i < rightSideEnvs.Length; i++)
        {
            rEnvTypes.Add(i);
            rightSideEnvs[i].start.parent = rightSideEnvs[i].grp; rightSideEnvs[i].end.parent = rightSideEnvs[i].grp; rightSideEnvs[i].start.position = envDiscard; rightSideEnvs[i].end.position = envDiscard;
            rightSideEnvs[i].used = new bool[rightSideEnvs[i].mid.Length];
            for (int m = 0; m < rightSideEnvs[i].mid.Length; m++) { rightSideEnvs[i].mid[m].parent = rightSideEnvs[i].grp; rightSideEnvs[i].mid[m].position = envDiscard; rightSideEnvs[i].used[m] = false; }
        }

        envSwap = rESwapChanceStart;
        int j = GameFlowManager.Inst.envRandom.Next(0, rEnvTypes.Count);
        rightEnvType = rEnvTypes[j]; rEnvTypes.RemoveAt(j);
        rEnvMids.Clear();
        for (int i = 0; i < rightSideEnvs[rightEnvType].mid.Length; i++) { rEnvMids.Add(i); }
        swapsMade = 0;

        for (int i = 0; i < entranceRens.Length; i++) { entranceRens[i].enabled = true; }
        if (!UIManager.Inst.newUser) { aimNUF.enabled = false; bounceNUF.enabled = false; }
        carParticles.Play();

        // Next(-range, range) / 1000 gives an offset from -range/1000 up to just under range/1000
        // (for example, range 100 gives -0.1 to 0.099). Each channel then adds its own offset
        // within carSaturation/1000 of that shared grey.
        float baseCarShade = (GameFlowManager.Inst.envRandom.Next(-carBrightRange, carBrightRange) / 1000f) + carBaseBright;
        float carTintR = (GameFlowManager.Inst.envRandom.Next(-carSaturation, carSaturation) / 1000f) + (baseCarShade);
        float carTintG = (GameFlowManager.Inst.envRandom.Next(-carSaturation, carSaturation) / 1000f) + (baseCarShade);
        float carTintB = (GameFlowManager.Inst.envRandom.Next(-carSaturation, carSaturation) / 1000f) + (baseCarShade); carMat.SetColor("_Tint", new Color(carTintR, carTintG, carTintB, 1));

        int k = GameFlowManager.Inst.envRandom.Next(0, envHouses.Count);
        int id = envHouses[k];
        envHouses.RemoveAt(k);
        entranceHouseID = id;
        houses[id].parent = entranceXform; houses[id].localPosition = entHousePos;
        // Nothing is parked yet, so the first pickHouses skips returning a house.
        lastHouseID = -1;
        entranceON = true;

        // The roll runs from 0 to 99, so rainChance 30 rains 30% of the time.
        int rainRoll = GameFlowManager.Inst.envRandom.Next(0, 100);
        if(rainRoll < rainChance) { PlayerManager.Inst.raining = true; PlayerManager.Inst.rainFX.Play(); }
        else { PlayerManager.Inst.raining = false; PlayerManager.Inst.rainFX.Stop(); PlayerManager.Inst.rainFX.Clear(); }
    }

    /// <summary>
    /// Rebuilds the tile's existing chunks with its new facade models, using the same position
    /// formula as makeFirstEnv; does nothing unless voxelLeftWall is set.
    /// </summary>
    void resetVoxels(int thisTile)
    {
        if (voxelLeftWall)
        {
            Vector3 pos = new Vector3(-facadeX, VoxelHandler.Inst.models[tiles[thisTile].facade1].modelDim.y / 2, tiles[thisTile].xform.position.z + VoxelHandler.Inst.models[tiles[thisTile].facade1].modelDim.z / 2);
            VoxelManager.Inst.resetChunk(tiles[thisTile].facade1VoxelID, pos, tiles[thisTile].facade1);
            pos = new Vector3(-facadeX, VoxelHandler.Inst.models[tiles[thisTile].facade2].modelDim.y / 2, tiles[thisTile].xform.position.z + VoxelHandler.Inst.models[tiles[thisTile].facade2].modelDim.z / 2 + VoxelHandler.Inst.models[tiles[thisTile].facade2].modelDim.z);
            VoxelManager.Inst.resetChunk(tiles[thisTile].facade2VoxelID, pos, tiles[thisTile].facade2);
        }
    }

    /// <summary>
    /// Eases the shade toward its goal at flickerSpeed per second and picks a new goal on arrival.
    /// It uses UnityEngine.Random rather than envRandom, so the flicker does not follow the
    /// environment's random sequence.
    /// </summary>
    void streetLightFlicker()
    {
        if (lightShade != lightGoal)
        {
            lightShade = Mathf.MoveTowards(lightShade, lightGoal, flickerSpeed * (Time.deltaTime));
            streetLightMat.SetColor("_Color", new Color(lightShade, lightShade, lightShade, 1));
        }
        else
        {
            // The int Range excludes flickerFrequency, so the goal is 0 only when the draw is 0.
            // With 20 that happens 5% of the time; otherwise the goal is 1, then lowered by a
            // random stutter.
            lightGoal = Mathf.Min(1, Random.Range(0, flickerFrequency));
            lightGoal -= Random.Range(0, flickerStutter);
        }
    }
    #endregion

    #region GameController
	void Update()
    {
        // Only sets instActive once GameFlowManager exists; because of the else-if chain, no state
        // is handled on that frame.
        if (!instActive && GameFlowManager.Inst != null) { instActive = true; }
        
        //launch state clears the making flags
        else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) { launched = true; makingEnv = false; envMade = false; }

        //making state fills the main objects and ends with a soft transition in
        else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making)
        {
            // The first environment is built only if envMade is false, which the launching state
            // ensures; the entrance is then placed at the first tile position.
            if (!makingEnv && GameFlowManager.Inst.gotSeed) { if (!envMade) { makeFirstEnv(); } entranceXform.position = new Vector3(0, 0, firstTileZ); makingEnv = true; }

            // The transition waits until the voxel queue is empty, so chunks are finished before
            // it runs.
            if (!UIManager.Inst.transitionON && envMade && !VoxelManager.Inst.queueActive) { UIManager.Inst.doTransition(10, 1f, false, false); }
        }

        //startGame or resetReplay resets level
        else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.resetReplay))
        {
            if (!makingEnv && GameFlowManager.Inst.gotSeed) { restartEnv(); makingEnv = true; }

            // resetReplay returns straight to menuIdle without a transition, while startGame
            // starts one.
            if (!UIManager.Inst.transitionON && envMade && !VoxelManager.Inst.queueActive) { if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.resetReplay) { GameFlowManager.Inst.gameState = GameFlowManager.gameStates.menuIdle; } else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame) { UIManager.Inst.doTransition(15, 1f, false, true); } }
        }

        //menu idle state allows for making again
        else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle) { if (makingEnv) { makingEnv = false; envMade = false; } }

        //playing or replay state resumes environment animations
        else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
        {
            if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay) { if (aimNUF.enabled) { aimNUF.enabled = false; } if (bounceNUF.enabled) { bounceNUF.enabled = false; } }
            // Clearing both flags lets the next making or startGame state build again.
            if (makingEnv) { makingEnv = false; envMade = false; }

            // Resuming happens only after the paused or menuMeta branch set envPaused; car
            // particles play again only while the entrance is still shown.
            if (envPaused) //environment animations are resumed
            {
                if (entranceON) { carParticles.Play(); }
                for (int i = 0; i < envAnims.Length; i++) { foreach (AnimationState animState in envAnims[i]) { animState.speed = 1; } }
                envPaused = false;
            }

            streetLightFlicker();
        }
        
        //paused state pauses environment animations
        else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta))
        {
            if (!envPaused) //environment animations are paused
            {
                if (entranceON) { carParticles.Pause(); }
                for (int i = 0; i < envAnims.Length; i++) { foreach (AnimationState animState in envAnims[i]) { animState.speed = 0; } }
                envPaused = true;
            }
        }
	}
    #endregion
}
