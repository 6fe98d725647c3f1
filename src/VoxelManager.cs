/*
 * Builds and edits blocky chunks: each chunk is a grid of solid flags and colours copied from a
 * VoxelHandler model and turned into a face-culled mesh. makeChunk and resetChunk fill a chunk's
 * grids and queue its index. Update later rebuilds one queued chunk per frame through updateChunk,
 * blockData and the face helpers. hitChunk spreads a random, decaying removal from the struck
 * block, follows it into neighbouring chunks by raycast, optionally flood-fills connected regions,
 * and re-queues the chunk; modifyChunk removes one block. Chunks are known everywhere by their
 * index in chunks, and colliders are mapped back to that index by a linear search.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VoxelManager : MonoBehaviour {

    /// <summary>
    /// Set true by Update once the game is in its launching state and VoxelHandler reports its
    /// models loaded; nothing here sets it back to false.
    /// </summary>
    public bool launched = false;

    /// <summary>
    /// Upper bound for the random grey subtracted from every vertex colour of a chunk; 0 gives
    /// every chunk its model's exact colours.
    /// </summary>
    public float colourModRange = 0f;

    /// <summary>
    /// True while Update is draining chunkQueue. It turns false only on the first updating frame
    /// that finds the queue empty, so it lags the real queue state by one frame.
    /// </summary>
    public bool queueActive = false;
    /// <summary>
    /// When true, each explosion ends with removeIsolates, which flood-fills the chunk from its
    /// centre and eight corners.
    /// </summary>
    public bool isolateCalcON;

    /// <summary>
    /// Amount taken off the spread chance for each step along that axis in testAdjBlocks. With 25
    /// on x, the chance runs 100, 75, 50, 25 and then stops at 0, so at most three blocks past the
    /// hit are reached along x, each less likely than the last. A value of 0 leaves the chance
    /// undiminished along that axis.
    /// </summary>
    public int explodeXDecay = 0;
    public int explodeYDecay = 0;
    public int explodeZDecay = 0;

    public int corridorLength = 0;

    /// <summary>
    /// Half-width of the random vertical jitter added to a hit point in explodeChunk.
    /// </summary>
    public float randomHitY = 0f;

    public Transform chunkGrp = null;
    /// <summary>
    /// Prefab cloned for every chunk. It must carry a MeshFilter, a Renderer and a BoxCollider,
    /// since makeChunk reads all three.
    /// </summary>
    public GameObject baseChunk = null;
    /// <summary>
    /// World size of one block when building meshes. The hit-to-block mapping, the raycast origins
    /// and the box collider size count blocks in whole units and do not use this value.
    /// </summary>
    public float blockSize = 0f;
    public Vector3 discardPos;
    /// <summary>
    /// Layer mask for the one-unit raycasts in checkSharedBlock that look for a neighbouring chunk.
    /// </summary>
    public LayerMask voxelLayer;

    /// <summary>
    /// A chunk's index here is its identity in chunkQueue, affectedChunks and every thisChunk
    /// parameter. Nothing here removes entries, and removing one would shift the indices held
    /// elsewhere.
    /// </summary>
    public List<chunkClass> chunks = null;
    /// <summary>
    /// Indices of chunks whose block data changed and whose mesh must be rebuilt. Update processes
    /// them first-in first-out, one per frame, and each method here checks Contains before adding,
    /// so an index appears at most once.
    /// </summary>
    public List<int> chunkQueue = null;

    /// <summary>
    /// Becomes true on the first frame GameFlowManager.Inst exists; that frame does no other work.
    /// </summary>
    bool instActive = false;

    float prngNum = 0f;

    /// <summary>
    /// Chunks already exploded during the current hitChunk call, so the raycast hand-off between
    /// neighbours cannot explode a chunk twice or loop back.
    /// </summary>
    List<int> affectedChunks = null;

    /// <summary>
    /// Shared result slot for checkSharedBlock's raycast; its values are read into the call
    /// arguments before the recursive explodeChunk can overwrite it.
    /// </summary>
    RaycastHit voxelHit;

    /// <summary>
    /// Per-seed snapshots of the region flood-filled by makeIsolateArrays: the centre block and the
    /// eight corners each get their own copy of affectedBlocks. An array is replaced only when its
    /// seed block is solid, so after a run it may still hold an earlier result.
    /// </summary>
    bool[,,] centreIsolate;
    bool[,,] topRghtForeIsolate;
    bool[,,] topLeftForeIsolate;
    bool[,,] topRghtRearIsolate;
    bool[,,] topLeftRearIsolate;
    bool[,,] botRghtForeIsolate;
    bool[,,] botLeftForeIsolate;
    bool[,,] botRghtRearIsolate;
    bool[,,] botLeftRearIsolate;

    /// <summary>
    /// Number of marked cells in the matching isolate array from the latest makeIsolateArrays run.
    /// removeIsolates zeroes all nine first, so a seed that is empty leaves its count at 0.
    /// </summary>
    int centreIsoCount = 0;
    int topRghtForeIsoCount = 0;
    int topLeftForeIsoCount = 0;
    int topRghtRearIsoCount = 0;
    int topLeftRearIsoCount = 0;
    int botRghtForeIsoCount = 0;
    int botLeftForeIsoCount = 0;
    int botRghtRearIsoCount = 0;
    int botLeftRearIsoCount = 0;
    
    //-- VoxelManager Self-Reference via Singleton Design Pattern
    public static VoxelManager Inst { get; private set; }

    #region Awake

    /// <summary>
    /// Registers the singleton and creates the lists; makeChunk or hitChunk called before this
    /// would find them null.
    /// </summary>
    void Awake() {
        Inst = this;
        
        chunks = new List<chunkClass>();
        chunkQueue = new List<int>();

        affectedChunks = new List<int>();
    }

    #endregion

    #region Chunk Making Methods

    /// <summary>
    /// Resets the scratch mask across the chunk's current dimensions. Both the explosion spread and
    /// the flood fill treat true as already visited, so each needs a clean mask before it starts.
    /// </summary>
    void clearAffected(int thisChunk) {
        for(int x=0; x < chunks[thisChunk].chunkDim.x; x++) {
            for(int y=0; y < chunks[thisChunk].chunkDim.y; y++) {
                for(int z=0; z < chunks[thisChunk].chunkDim.z; z++) {
                    chunks[thisChunk].affectedBlocks[x, y, z] = false;
                }
            }
        }
    }

    /// <summary>
    /// Creates a chunk from model modelID at thisPos under parent and returns its new index. The
    /// chunk is only queued here, so its mesh appears on a later Update frame. With meshColl true,
    /// the prefab's box collider is replaced by a MeshCollider that updateChunk later fills with
    /// the built mesh.
    /// </summary>
    public int makeChunk(Vector3 thisPos, int modelID, Transform parent, bool meshColl) {
        intV3 dim = VoxelHandler.Inst.models[modelID].modelDim;

        chunkClass newChunk = new chunkClass();

        newChunk.verts = new List<Vector3>();
        newChunk.vertCols = new List<Color>();
        newChunk.tris = new List<int>();
        newChunk.uvs = new List<Vector2>();
        newChunk.colVerts = new List<Vector3>();
        newChunk.colTris = new List<int>();

        GameObject newObj = (GameObject)Instantiate(baseChunk, thisPos, Quaternion.identity);
        newObj.transform.parent = parent;
        // chunks.Count is read before the Add below, so the number in the name equals the returned
        // index.
        newObj.name = "chunk_" + chunks.Count;
        
        newChunk.obj = newObj;
        newChunk.xform = newObj.transform;
        // MeshFilter.mesh gives this object its own mesh instance, so rebuilding one chunk does
        // not change others cloned from the same prefab.
        newChunk.mesh = newObj.GetComponent<MeshFilter>().mesh;
        newChunk.renderer = newObj.GetComponent<Renderer>();
        newChunk.coll = newObj.GetComponent<BoxCollider>();
        //-- Set Chunk Collider Size regardless of collider type
        newObj.GetComponent<BoxCollider>().size = new Vector3(dim.x, dim.y, dim.z);

        newChunk.useMeshColl = false;

        if(meshColl) {
            newChunk.useMeshColl = true;

            // The box collider is removed and coll is pointed at the new MeshCollider, so the
            // collider lookups in explodeChunk and modifyChunk match the mesh collider instead.
            Destroy(newObj.GetComponent<BoxCollider>());
            newChunk.meshColl = newObj.AddComponent<MeshCollider>();
            newChunk.coll = newChunk.meshColl;
        }

        int thisIndex = chunks.Count;
        chunks.Add(newChunk);

        chunks[thisIndex].modelID = modelID;

        chunks[thisIndex].chunkDim = new intV3();
        chunks[thisIndex].chunkDim.x = dim.x;
        chunks[thisIndex].chunkDim.y = dim.y;
        chunks[thisIndex].chunkDim.z = dim.z;

        // Offset that centres the block grid on the chunk's origin, using integer division. For
        // example, dim.x 5 and blockSize 1 give 2, so block x positions run from -2 to 2 and the
        // mesh spans -2 to 3.
        chunks[thisIndex].chunkMid = new Vector3((dim.x / 2) * blockSize, (dim.y / 2) * blockSize, (dim.z / 2) * blockSize);

        chunks[thisIndex].blocks = new bool[dim.x, dim.y, dim.z];
        chunks[thisIndex].affectedBlocks = new bool[dim.x, dim.y, dim.z];

        chunks[thisIndex].colours = new Color[dim.x, dim.y, dim.z];

        // Copies solidity and colour per cell from the model; modelID -1 is handled as solid white
        // in every cell.
        for (int x = 0; x < dim.x; x++) {
            for (int y = 0; y < dim.y; y++) {
                for (int z = 0; z < dim.z; z++) {
                    chunks[thisIndex].affectedBlocks[x, y, z] = false;
                    
                    if (modelID == -1) {
                        chunks[thisIndex].blocks[x, y, z] = true;

                        chunks[thisIndex].colours[x, y, z] = Color.white;
                    }
                    else {
                        if(VoxelHandler.Inst.models[modelID].blocks[x, y, z]) {
                            chunks[thisIndex].blocks[x, y, z] = true;
                        }
                        else {
                            chunks[thisIndex].blocks[x, y, z] = false;
                        }

                        chunks[thisIndex].colours[x, y, z] = VoxelHandler.Inst.models[modelID].colours[x, y, z];
                    }
                }
            }            
        }

        //-- Set Colour Mod
        float thisMod = Random.Range(0f, colourModRange);
        // Random.Range on floats includes both ends, so the grey lies in [0, colourModRange] and
        // is the same for all three colour channels.
        chunks[thisIndex].colourMod = new Color(thisMod, thisMod, thisMod);

        //-- update Chunk Queue
        if(!chunkQueue.Contains(thisIndex)) { chunkQueue.Add(thisIndex); }

        return thisIndex;
    }

    /// <summary>
    /// Reloads an existing chunk in place with model modelID at thisPos, keeping its index and
    /// collider type. Like makeChunk, it only queues the rebuild.
    /// </summary>
    public void resetChunk(int thisChunk, Vector3 thisPos, int modelID) {
        intV3 dim = VoxelHandler.Inst.models[modelID].modelDim;

        // The GameObject, mesh and collider are reused. Only the block data, transform and a box
        // collider's size are replaced, and the queued rebuild regenerates the mesh.
        chunks[thisChunk].verts.Clear();
        chunks[thisChunk].tris.Clear();
        chunks[thisChunk].uvs.Clear();
        chunks[thisChunk].colVerts.Clear();
        chunks[thisChunk].colTris.Clear();

        chunks[thisChunk].xform.position = thisPos;

        chunks[thisChunk].modelID = modelID;

        chunks[thisChunk].chunkDim = new intV3();
        chunks[thisChunk].chunkDim.x = dim.x;
        chunks[thisChunk].chunkDim.y = dim.y;
        chunks[thisChunk].chunkDim.z = dim.z;

        chunks[thisChunk].chunkMid = new Vector3((dim.x / 2) * blockSize, (dim.y / 2) * blockSize, (dim.z / 2) * blockSize);

        // Only a box collider is resized here; a mesh collider takes its new shape from the
        // rebuilt mesh in updateChunk.
        if (!chunks[thisChunk].useMeshColl) {
            ((BoxCollider)chunks[thisChunk].coll).size = new Vector3(dim.x, dim.y, dim.z);
        }

        // Fresh arrays are allocated because the new model's dimensions may differ from the old
        // ones.
        chunks[thisChunk].blocks = new bool[dim.x, dim.y, dim.z];
        chunks[thisChunk].affectedBlocks = new bool[dim.x, dim.y, dim.z];
        
        chunks[thisChunk].colours = new Color[dim.x, dim.y, dim.z];
 
        for (int x = 0; x < dim.x; x++) {
            for (int y = 0; y < dim.y; y++) {
                for (int z = 0; z < dim.z; z++) {
                    chunks[thisChunk].affectedBlocks[x, y, z] = false;

                    if (modelID == -1) {
                        chunks[thisChunk].blocks[x, y, z] = true;

                        chunks[thisChunk].colours[x, y, z] = Color.white;
                    }
                    else {
                        if(VoxelHandler.Inst.models[modelID].blocks[x, y, z]) {
                            chunks[thisChunk].blocks[x, y, z] = true;
                        }
                        else {
                            chunks[thisChunk].blocks[x, y, z] = false;
                        }

                        chunks[thisChunk].colours[x, y, z] = VoxelHandler.Inst.models[modelID].colours[x, y, z];
                    }
                }
            }
        }

        //-- Set Colour Mod
        float thisMod = Random.Range(0f, colourModRange);
        chunks[thisChunk].colourMod = new Color(thisMod, thisMod, thisMod);

        //-- update Chunk Queue
        if (!chunkQueue.Contains(thisChunk)) { chunkQueue.Add(thisChunk); }
    }

    /// <summary>
    /// Regenerates a chunk's mesh from its blocks. Every solid block contributes one quad per
    /// exposed face via blockData, then the accumulated vertex, colour, triangle and UV lists are
    /// copied into the mesh. A chunk with no solid blocks ends with an empty mesh.
    /// </summary>
    private void updateChunk(int thisChunk) {
        
        chunks[thisChunk].verts.Clear();
        chunks[thisChunk].vertCols.Clear();
        chunks[thisChunk].tris.Clear();
        chunks[thisChunk].uvs.Clear();
        chunks[thisChunk].colVerts.Clear();
        chunks[thisChunk].colTris.Clear();

        for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
            for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                    if (chunks[thisChunk].blocks[x, y, z]) { blockData(thisChunk, x, y, z); }
                }
            }
        }
        
        //-- set chunk mesh data
        chunks[thisChunk].mesh.Clear();
        // The mesh was cleared first, so assigning fewer vertices than before does not clash with
        // the old triangle indices. Triangles are set after vertices for the same reason.
        chunks[thisChunk].mesh.vertices = chunks[thisChunk].verts.ToArray();
        chunks[thisChunk].mesh.colors = chunks[thisChunk].vertCols.ToArray();
        chunks[thisChunk].mesh.triangles = chunks[thisChunk].tris.ToArray();
        chunks[thisChunk].mesh.uv = chunks[thisChunk].uvs.ToArray();
        // Faces never share vertices, so each quad gets its own flat normal.
        chunks[thisChunk].mesh.RecalculateNormals();

        //-- update the chunk's mesh collider
        if (chunks[thisChunk].useMeshColl) {
            // Assigning null first makes the MeshCollider drop its old data, so assigning the same
            // mesh object again makes it take the new geometry.
            chunks[thisChunk].meshColl.sharedMesh = null;
            chunks[thisChunk].meshColl.sharedMesh = chunks[thisChunk].mesh;
        }
    }

    /// <summary>
    /// Splits the last four vertices added into two triangles along the first-to-third diagonal;
    /// with 8 vertices the indices are 4,5,6 and 4,6,7. Each face helper adds its corners clockwise
    /// as seen from outside the block, which Unity treats as the front face, so this must follow
    /// right after the four addVertex calls.
    /// </summary>
    private void addQuadTriangles(int thisChunk) {
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 4);
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 3);
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 2);
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 4);
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 2);
        chunks[thisChunk].tris.Add(chunks[thisChunk].verts.Count - 1);
    }

    /// <summary>
    /// Stores the block's colour minus the chunk's colourMod, so the RGB channels all drop by the
    /// same random grey and each chunk gets a slight shade of its own.
    /// </summary>
    private void addVertex(int thisChunk, Vector3 vertex, intV3 pos) {
        chunks[thisChunk].verts.Add(vertex);
        chunks[thisChunk].vertCols.Add(chunks[thisChunk].colours[pos.x, pos.y, pos.z] - chunks[thisChunk].colourMod);
    }

    private void addTriangle(int thisChunk, int tri) {
        chunks[thisChunk].tris.Add(tri);
    }

    private struct intV2 {
        public int x;
        public int y;
    }

    private intV2 texturePosition(direction direction) {
        intV2 pos = new intV2();

        pos.x = 0;
        pos.y = 0;

        return pos;
    }

    /// <summary>
    /// Maps a block to one cell of a dimZ-by-dimY grid in UV space using only its z and y indices,
    /// so every face of a block gets the same UVs. Example with dimZ 4, dimY 2 and block z 0, y 0:
    /// U runs 0.25 to 0.5 and V runs 0.5 to 1.0. Element i pairs with the i-th vertex the face
    /// helper adds.
    /// </summary>
    private Vector2[] flatFaceUVs(int thisChunk, intV3 blockPos) {
        Vector2[] flatUVs = new Vector2[4];

        flatUVs[0] = new Vector2((blockPos.z + 1f) / chunks[thisChunk].chunkDim.z, (blockPos.y + 1f) / chunks[thisChunk].chunkDim.y);
        flatUVs[1] = new Vector2((blockPos.z + 1f) / chunks[thisChunk].chunkDim.z, (blockPos.y + 1f) / chunks[thisChunk].chunkDim.y + 1f / chunks[thisChunk].chunkDim.y);
        flatUVs[2] = new Vector2((blockPos.z + 1f) / chunks[thisChunk].chunkDim.z + 1f / chunks[thisChunk].chunkDim.z, (blockPos.y + 1f) / chunks[thisChunk].chunkDim.y + 1f / chunks[thisChunk].chunkDim.y);
        flatUVs[3] = new Vector2((blockPos.z + 1f) / chunks[thisChunk].chunkDim.z + 1f / chunks[thisChunk].chunkDim.z, (blockPos.y + 1f) / chunks[thisChunk].chunkDim.y);

        return flatUVs;
    }

    /// <summary>
    /// Converts the block index into its minimum corner in chunk space, then emits a face for each
    /// side whose neighbour is outside the grid or empty, so faces between two solid blocks are
    /// never built. Each test checks the bound before indexing, which keeps edge blocks in range; a
    /// block surrounded by solid neighbours adds nothing.
    /// </summary>
    private void blockData(int thisChunk, int x, int y, int z) {
        float xPos = (x * blockSize) - chunks[thisChunk].chunkMid.x;
        float yPos = (y * blockSize) - chunks[thisChunk].chunkMid.y;
        float zPos = (z * blockSize) - chunks[thisChunk].chunkMid.z;

        Vector3 facePos = new Vector3(xPos, yPos, zPos);

        intV3 blockPos = new intV3();
        blockPos.x = x;
        blockPos.y = y;
        blockPos.z = z;

        if (y + 1 >= chunks[thisChunk].chunkDim.y || !chunks[thisChunk].blocks[x, y + 1, z]) { faceDataUp(thisChunk, facePos, blockPos); }

        if (y - 1 < 0 || !chunks[thisChunk].blocks[x, y - 1, z]) { faceDataDown(thisChunk, facePos, blockPos); }

        if (z + 1 >= chunks[thisChunk].chunkDim.z || !chunks[thisChunk].blocks[x, y, z + 1]) { faceDataNorth(thisChunk, facePos, blockPos); }

        if (z - 1 < 0 || !chunks[thisChunk].blocks[x, y, z - 1]) { faceDataSouth(thisChunk, facePos, blockPos); }

        if (x + 1 >= chunks[thisChunk].chunkDim.x || !chunks[thisChunk].blocks[x + 1, y, z]) { faceDataEast(thisChunk, facePos, blockPos); }

        if (x - 1 < 0 || !chunks[thisChunk].blocks[x - 1, y, z]) { faceDataWest(thisChunk, facePos, blockPos); }
    }

    /// <summary>
    /// The top face lies at y + blockSize. All six helpers add four corners, two triangles and four
    /// UVs, so verts, vertCols and uvs stay the same length.
    /// </summary>
    private void faceDataUp(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }

    private void faceDataDown(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z + blockSize), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }

    private void faceDataNorth(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z + blockSize), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }
    
    private void faceDataEast(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z + blockSize), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }
    
    private void faceDataSouth(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y + blockSize, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x + blockSize, facePos.y, facePos.z), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }
    
    private void faceDataWest(int thisChunk, Vector3 facePos, intV3 blockPos) {
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z + blockSize), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y + blockSize, facePos.z), blockPos);
        addVertex(thisChunk, new Vector3(facePos.x, facePos.y, facePos.z), blockPos);

        addQuadTriangles(thisChunk);

        chunks[thisChunk].uvs.AddRange(flatFaceUVs(thisChunk, blockPos));
    }

    public enum direction { north, east, south, west, up, down }

    #endregion

    #region Chunk Affecting Methods

    /// <summary>
    /// Integer 3D index or size; Serializable lets Unity serialize fields of this type.
    /// </summary>
    [System.Serializable]
    public struct intV3 {
        public int x;
        public int y;
        public int z;
    }
    
    /// <summary>
    /// Starts an explosion on the chunk owning thisCollider. It resets the per-hit chunk list and
    /// starts with decay 100, which every 0-to-99 roll in testAdjBlocks beats, so the first step
    /// always spreads. Colliders that belong to no chunk are ignored.
    /// </summary>
    public void hitChunk(Collider thisCollider, Vector3 contactPos, Vector3 contactNrm) {
        affectedChunks.Clear();
        explodeChunk(thisCollider, contactPos, contactNrm, 100);
    }

    /// <summary>
    /// Finds the chunk for the collider, maps the contact to a block, marks a random region around
    /// it with testAdjBlocks, removes the marked solid blocks and queues the chunk. It also runs
    /// for neighbouring chunks reached through checkSharedBlock, carrying their remaining decay.
    /// </summary>
    private void explodeChunk(Collider thisCollider, Vector3 contactPos, Vector3 contactNrm, int decay) {
        //-- check the current list of chunks for the supplied collider
        int thisIndex = -1;
        // Every chunk is compared and the last match is kept.
        for(int i=0; i < chunks.Count; i++) {
            if(thisCollider == chunks[i].coll) {
                thisIndex = i;
            }
        }

        if(thisIndex != -1) {
            // Recorded before spreading, so a raycast from a neighbouring chunk back into this one
            // is ignored.
            affectedChunks.Add(thisIndex);

            //-- clear this chunk affected blocks
            clearAffected(thisIndex);

            //--modify the contactPos slightlyy to compensate for a perfect hit at the edge of a chunk, else this breaks the chunk
            contactPos.y += Random.Range(-randomHitY, randomHitY);

            bool blockHit = false;

            //-- 1. match contactPos to the block to be destroyed
            Vector3 blockHitPos = contactPos + new Vector3(chunks[thisIndex].chunkDim.x / 2, chunks[thisIndex].chunkDim.y / 2, chunks[thisIndex].chunkDim.z / 2);

            //-- adjust the hit pos slightly to defeat bouncing grenade breaking edges
            if (blockHitPos.x - (int)blockHitPos.x == 0 || blockHitPos.x - (int)blockHitPos.x == 1) { blockHitPos = new Vector3(blockHitPos.x - contactNrm.x / 2, blockHitPos.y, blockHitPos.z); }
            // Each axis is checked on its own. A whole-number coordinate lies on a block boundary
            // and could floor to either side, so stepping half a unit against the contact normal
            // moves it into the block that was struck.
            if (blockHitPos.y - (int)blockHitPos.y == 0 || blockHitPos.y - (int)blockHitPos.y == 1) { blockHitPos = new Vector3(blockHitPos.x, blockHitPos.y - contactNrm.y / 2, blockHitPos.z); }
            if (blockHitPos.z - (int)blockHitPos.z == 0 || blockHitPos.z - (int)blockHitPos.z == 1) { blockHitPos = new Vector3(blockHitPos.x, blockHitPos.y, blockHitPos.z - contactNrm.z / 2); }
            
            // The block index is the floor of the shifted point minus the chunk position, one
            // world unit per block. Example with randomHitY 0: a chunk at (10, 0, 0) with dims 8,
            // contact (9.3, 1.0, 0.4) and normal (0, 1, 0) gives (13.3, 5.0, 4.4). The y value has
            // no fraction, so it moves to 4.5, and the block is (3, 4, 4).
            int blockX = Mathf.FloorToInt(blockHitPos.x - chunks[thisIndex].xform.position.x);
            int blockY = Mathf.FloorToInt(blockHitPos.y - chunks[thisIndex].xform.position.y);
            int blockZ = Mathf.FloorToInt(blockHitPos.z - chunks[thisIndex].xform.position.z);
            
            // Scanning the grid for the matching index also acts as the bounds check. An index
            // outside the chunk matches nothing, so blockHit stays false and the chunk is left
            // unchanged and unqueued.
            for (int x = 0; x < chunks[thisIndex].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisIndex].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisIndex].chunkDim.z; z++) {
                        if(!blockHit && x == blockX && y == blockY && z == blockZ) {
                            intV3 hitBlock = new intV3();
                            hitBlock.x = x;
                            hitBlock.y = y;
                            hitBlock.z = z;
                            // testAdjBlocks reads hitOrigin to choose which edge blocks may hand
                            // the explosion to a neighbouring chunk.
                            chunks[thisIndex].hitOrigin = hitBlock;

                            testAdjBlocks(thisIndex, decay, x, y, z);

                            blockHit = true;
                        }
                    }
                }
            }

            //-- go through destroyed blocks making them null
            if (blockHit) {
                
                // testAdjBlocks ignores solidity, so the spread also crosses empty cells; the test
                // here removes only marked cells that are solid.
                for (int x = 0; x < chunks[thisIndex].chunkDim.x; x++) {
                    for (int y = 0; y < chunks[thisIndex].chunkDim.y; y++) {
                        for (int z = 0; z < chunks[thisIndex].chunkDim.z; z++) {
                            if (chunks[thisIndex].affectedBlocks[x, y, z] && chunks[thisIndex].blocks[x, y, z]) {
                                chunks[thisIndex].blocks[x, y, z] = false;
                            }
                        }
                    }
                }

                if(isolateCalcON) {
                    // This overwrites affectedBlocks with flood-fill results, so the explosion
                    // mask is gone afterwards.
                    removeIsolates(thisIndex);
                }
                

                if (!chunkQueue.Contains(thisIndex)) { chunkQueue.Add(thisIndex); }
            }
        }
    }

    /// <summary>
    /// Recursively marks blocks in affectedBlocks, starting from the hit block. A block is marked
    /// only if it is unmarked and decay is above 0. Each in-bounds neighbour is then entered if a
    /// 0-to-99 roll is below decay, with decay reduced by that axis's amount. Marked blocks are
    /// never revisited, so the first path to reach a block fixes its decay, and the shape depends
    /// on the fixed west, below, south, east, above, north order as well as the rolls.
    /// </summary>
    private void testAdjBlocks(int thisChunk, int decay, int blockX, int blockY, int blockZ) {

        if (!chunks[thisChunk].affectedBlocks[blockX, blockY, blockZ] && decay > 0) {
            //-- 1. set this block as removed
            chunks[thisChunk].affectedBlocks[blockX, blockY, blockZ] = true;

            //-- 2. test all adj blocks

            //-- west
            if (blockX - 1 >= 0) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeXDecay, blockX - 1, blockY, blockZ); }
            }
            //-- edge shared block cleanup
            else if(blockY == chunks[thisChunk].hitOrigin.y && blockZ == chunks[thisChunk].hitOrigin.z) {
                // Only the block on the straight line through hitOrigin along this axis hands off
                // at an edge, so each face direction raycasts at most once per chunk explosion.
                // The hand-off passes the current decay without a roll.
                checkSharedBlock(new Vector3(-1, 0, 0), thisChunk, decay, blockX, blockY, blockZ);
            }

            //-- below
            if (blockY - 1 >= 0) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeYDecay, blockX, blockY - 1, blockZ); }
            }
            //-- edge shared block cleanup
            else if(blockX == chunks[thisChunk].hitOrigin.x && blockZ == chunks[thisChunk].hitOrigin.z) {
                checkSharedBlock(new Vector3(0, -1, 0), thisChunk, decay, blockX, blockY, blockZ);
            }

            //-- south
            if (blockZ - 1 >= 0) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeZDecay, blockX, blockY, blockZ - 1); }
            }
            //-- edge shared block cleanup
            else if(blockX == chunks[thisChunk].hitOrigin.x && blockY == chunks[thisChunk].hitOrigin.y) {
                checkSharedBlock(new Vector3(0, 0, -1), thisChunk, decay, blockX, blockY, blockZ);
            }

            //-- east
            if (blockX + 1 < chunks[thisChunk].chunkDim.x) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeXDecay, blockX + 1, blockY, blockZ); }
            }
            //-- edge shared block cleanup
            else if(blockY == chunks[thisChunk].hitOrigin.y && blockZ == chunks[thisChunk].hitOrigin.z) {
                checkSharedBlock(new Vector3(1, 0, 0), thisChunk, decay, blockX, blockY, blockZ);
            }

            //-- above
            if (blockY + 1 < chunks[thisChunk].chunkDim.y) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeYDecay, blockX, blockY + 1, blockZ); }
            }
            //-- edge shared block cleanup
            else if(blockX == chunks[thisChunk].hitOrigin.x && blockZ == chunks[thisChunk].hitOrigin.z) {
                checkSharedBlock(new Vector3(0, 1, 0), thisChunk, decay, blockX, blockY, blockZ);
            }

            //-- north
            if (blockZ + 1 < chunks[thisChunk].chunkDim.z) {
                int roll = Random.Range(0, 100);
                if (roll < decay) { testAdjBlocks(thisChunk, decay - explodeZDecay, blockX, blockY, blockZ + 1); }
            }
            //-- edge shared block cleanup
            else if(blockX == chunks[thisChunk].hitOrigin.x && blockY == chunks[thisChunk].hitOrigin.y) {
                checkSharedBlock(new Vector3(0, 0, 1), thisChunk, decay, blockX, blockY, blockZ);
            }
        }
    }

    private void checkSharedBlock(Vector3 dir, int thisChunk, int decay, int blockX, int blockY, int blockZ) {
        // Converts the edge block's index back to the world centre of that block, one unit per
        // block, using the same offset as explodeChunk. Example: with dims 8, a chunk at (10, 0,
        // 0) and block (7, 4, 4), the centre is (13.5, 0.5, 0.5).
        Vector3 pointPos = new Vector3(blockX, blockY, blockZ) - new Vector3(chunks[thisChunk].chunkDim.x / 2, chunks[thisChunk].chunkDim.y / 2, chunks[thisChunk].chunkDim.z / 2) + chunks[thisChunk].xform.position + new Vector3(0.5f, 0.5f, 0.5f);

        // A one-unit ray from the block centre leaves through the face and reaches half a unit
        // into whatever lies beyond it.
        if (Physics.Raycast(pointPos, dir, out voxelHit, 1, voxelLayer)) {
            //-- grab the correct index from this collider
            int cIndex = -1;
            for(int i=0; i < chunks.Count; i++) {
                if(voxelHit.collider == chunks[i].coll) { cIndex = i; }
            }

            // A hit on a known chunk not yet exploded this hit restarts the explosion there at the
            // ray's hit point with the same decay, so a blast can cross chunk borders.
            if(cIndex != -1 && !affectedChunks.Contains(cIndex)) {
                explodeChunk(voxelHit.collider, voxelHit.point, voxelHit.normal, decay);
            }
        }
    }

    /// <summary>
    /// Removes exactly the one struck block. It uses the same contact-to-block mapping as
    /// explodeChunk, but with no y jitter, no spread and no isolate pass. The chunk is queued only
    /// if a solid block was removed, so a hit on an empty cell or outside the grid changes nothing.
    /// </summary>
    public void modifyChunk(Collider thisCollider, Vector3 contactPos, Vector3 contactNrm) {
        //-- check the current list of chunks for the supplied collider
        int thisIndex = -1;
        for (int i = 0; i < chunks.Count; i++) {
            if (thisCollider == chunks[i].coll) {
                thisIndex = i;
            }
        }

        //-- if a chunk found at that coordinate, modify its block data
        if (thisIndex != -1) {
            bool blockHit = false;

            //-- 1. match contactPos to the block to be destroyed
            Vector3 blockHitPos = contactPos + new Vector3(chunks[thisIndex].chunkDim.x / 2, chunks[thisIndex].chunkDim.y / 2, chunks[thisIndex].chunkDim.z / 2);

            //-- test if exact mid-point ( causes issues ), can nudge it Vector3 towards the mid
            if (blockHitPos.x - (int)blockHitPos.x == 0 || blockHitPos.x - (int)blockHitPos.x == 1) { blockHitPos = new Vector3(blockHitPos.x - contactNrm.x / 2, blockHitPos.y, blockHitPos.z); }
            if (blockHitPos.y - (int)blockHitPos.y == 0 || blockHitPos.y - (int)blockHitPos.y == 1) { blockHitPos = new Vector3(blockHitPos.x, blockHitPos.y - contactNrm.y / 2, blockHitPos.z); }
            if (blockHitPos.z - (int)blockHitPos.z == 0 || blockHitPos.z - (int)blockHitPos.z == 1) { blockHitPos = new Vector3(blockHitPos.x, blockHitPos.y, blockHitPos.z - contactNrm.z / 2); }
            
            int blockX = Mathf.FloorToInt(blockHitPos.x - chunks[thisIndex].xform.position.x);
            int blockY = Mathf.FloorToInt(blockHitPos.y - chunks[thisIndex].xform.position.y);
            int blockZ = Mathf.FloorToInt(blockHitPos.z - chunks[thisIndex].xform.position.z);

            for (int x = 0; x < chunks[thisIndex].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisIndex].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisIndex].chunkDim.z; z++) {
                        // If the mapped cell is already empty, nothing is removed; no other cell
                        // is tried.
                        if (!blockHit && x == blockX && y == blockY && z == blockZ && chunks[thisIndex].blocks[x, y, z]) {
                            chunks[thisIndex].blocks[x, y, z] = false;
                            blockHit = true;
                        }
                    }
                }
            }

            if (blockHit && !chunkQueue.Contains(thisIndex)) { chunkQueue.Add(thisIndex); }
        }
    }

    #endregion

    #region Chunk Isolation Cleanup Methods

    /// <summary>
    /// Resets the mask and the nine counts, then records the connected solid regions reached from
    /// the chunk's centre and eight corners. The results go into the isolate arrays and counts;
    /// this method itself changes no blocks.
    /// </summary>
    private void removeIsolates(int thisChunk) {
        //-- clear previous affected array
        for(int x=0; x < chunks[thisChunk].chunkDim.x; x++) {
            for(int y=0; y < chunks[thisChunk].chunkDim.y; y++) {
                for(int z=0; z < chunks[thisChunk].chunkDim.z; z++) {
                    chunks[thisChunk].affectedBlocks[x, y, z] = false;
                }
            }
        }

        //-- clear previous isolate counts
        centreIsoCount = 0;
        topRghtForeIsoCount = 0;
        topLeftForeIsoCount = 0;
        topRghtRearIsoCount = 0;
        topLeftRearIsoCount = 0;
        botRghtForeIsoCount = 0;
        botLeftForeIsoCount = 0;
        botRghtRearIsoCount = 0;
        botLeftRearIsoCount = 0;

        makeIsolateArrays(thisChunk);
    }

    /// <summary>
    /// Runs up to nine flood fills, one for each seed that is solid. Each fill starts from a
    /// cleared mask, so each array holds only the region connected to its own seed, and seeds in
    /// the same region give identical arrays and counts. In a 4x4x4 chunk the centre seed is (2, 2,
    /// 2) and the corners use 0 and 3 on each axis.
    /// </summary>
    private void makeIsolateArrays(int thisChunk) {
        //-- centre isolate
        int midX = chunks[thisChunk].chunkDim.x / 2;
        int midY = chunks[thisChunk].chunkDim.y / 2;
        int midZ = chunks[thisChunk].chunkDim.z / 2;

        if (chunks[thisChunk].blocks[midX, midY, midZ]) {
            clearAffected(thisChunk);
            centreIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, midX, midY, midZ);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        centreIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (centreIsolate[x, y, z]) {
                            centreIsoCount++;
                        }
                    }
                }
            }
        }

        //-- botLeftFore isolate
        if (chunks[thisChunk].blocks[0, 0, 0]) {
            clearAffected(thisChunk);
            botLeftForeIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, 0, 0, 0);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        botLeftForeIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (botLeftForeIsolate[x, y, z]) {
                            botLeftForeIsoCount++;
                        }
                    }
                }
            }
        }

        //-- botRghtFore isolate
        if (chunks[thisChunk].blocks[chunks[thisChunk].chunkDim.x - 1, 0, 0]) {
            clearAffected(thisChunk);
            botRghtForeIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, chunks[thisChunk].chunkDim.x - 1, 0, 0);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        botRghtForeIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (botRghtForeIsolate[x, y, z]) {
                            botRghtForeIsoCount++;
                        }
                    }
                }
            }
        }

        //-- botLeftRear isolate
        if (chunks[thisChunk].blocks[0, 0, chunks[thisChunk].chunkDim.z - 1]) {
            clearAffected(thisChunk);
            botLeftRearIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, 0, 0, chunks[thisChunk].chunkDim.z - 1);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        botLeftRearIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (botLeftRearIsolate[x, y, z]) {
                            botLeftRearIsoCount++;
                        }
                    }
                }
            }
        }

        //-- botRghtRear isolate
        if (chunks[thisChunk].blocks[chunks[thisChunk].chunkDim.x - 1, 0, chunks[thisChunk].chunkDim.z - 1]) {
            clearAffected(thisChunk);
            botRghtRearIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, chunks[thisChunk].chunkDim.x - 1, 0, chunks[thisChunk].chunkDim.z - 1);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        botRghtRearIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (botRghtRearIsolate[x, y, z]) {
                            botRghtRearIsoCount++;
                        }
                    }
                }
            }
        }

        //-- topLeftFore isolate
        if (chunks[thisChunk].blocks[0, chunks[thisChunk].chunkDim.y - 1, 0]) {
            clearAffected(thisChunk);
            topLeftForeIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, 0, chunks[thisChunk].chunkDim.y - 1, 0);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        topLeftForeIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (topLeftForeIsolate[x, y, z]) {
                            topLeftForeIsoCount++;
                        }
                    }
                }
            }
        }

        //-- topRghtFore isolate
        if (chunks[thisChunk].blocks[chunks[thisChunk].chunkDim.x - 1, chunks[thisChunk].chunkDim.y - 1, 0]) {
            clearAffected(thisChunk);
            topRghtForeIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, chunks[thisChunk].chunkDim.x - 1, chunks[thisChunk].chunkDim.y - 1, 0);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        topRghtForeIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (topRghtForeIsolate[x, y, z]) {
                            topRghtForeIsoCount++;
                        }
                    }
                }
            }
        }

        //-- topLeftRear isolate
        if (chunks[thisChunk].blocks[0, chunks[thisChunk].chunkDim.y - 1, chunks[thisChunk].chunkDim.z - 1]) {
            clearAffected(thisChunk);
            topLeftRearIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, 0, chunks[thisChunk].chunkDim.y - 1, chunks[thisChunk].chunkDim.z - 1);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        topLeftRearIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (topLeftRearIsolate[x, y, z]) {
                            topLeftRearIsoCount++;
                        }
                    }
                }
            }
        }

        //-- topRghtRear isolate
        if (chunks[thisChunk].blocks[chunks[thisChunk].chunkDim.x - 1, chunks[thisChunk].chunkDim.y - 1, chunks[thisChunk].chunkDim.z - 1]) {
            clearAffected(thisChunk);
            topRghtRearIsolate = new bool[chunks[thisChunk].chunkDim.x, chunks[thisChunk].chunkDim.y, chunks[thisChunk].chunkDim.z];

            floodFill(thisChunk, chunks[thisChunk].chunkDim.x - 1, chunks[thisChunk].chunkDim.y - 1, chunks[thisChunk].chunkDim.z - 1);

            for (int x = 0; x < chunks[thisChunk].chunkDim.x; x++) {
                for (int y = 0; y < chunks[thisChunk].chunkDim.y; y++) {
                    for (int z = 0; z < chunks[thisChunk].chunkDim.z; z++) {
                        topRghtRearIsolate[x, y, z] = chunks[thisChunk].affectedBlocks[x, y, z];

                        //-- record count
                        if (topRghtRearIsolate[x, y, z]) {
                            topRghtRearIsoCount++;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks every unmarked solid block 6-connected to the start, visiting neighbours depth-first
    /// in the same order as testAdjBlocks. Unlike that spread it has no randomness and never
    /// crosses empty cells, so the marked set is exactly the start block's connected component. An
    /// empty start marks nothing.
    /// </summary>
    private void floodFill(int thisChunk, int blockX, int blockY, int blockZ) {
        if (!chunks[thisChunk].affectedBlocks[blockX, blockY, blockZ] && chunks[thisChunk].blocks[blockX, blockY, blockZ]) {
            //-- 1. mark this block as reached
            chunks[thisChunk].affectedBlocks[blockX, blockY, blockZ] = true;

            //-- 2. test all adj blocks

            //-- west
            if (blockX - 1 >= 0) {
                floodFill(thisChunk, blockX - 1, blockY, blockZ);
            }

            //-- below
            if (blockY - 1 >= 0) {
                floodFill(thisChunk, blockX, blockY - 1, blockZ);
            }

            //-- south
            if (blockZ - 1 >= 0) {
                floodFill(thisChunk, blockX, blockY, blockZ - 1);
            }

            //-- east
            if (blockX + 1 < chunks[thisChunk].chunkDim.x) {
                floodFill(thisChunk, blockX + 1, blockY, blockZ);
            }

            //-- above
            if (blockY + 1 < chunks[thisChunk].chunkDim.y) {
                floodFill(thisChunk, blockX, blockY + 1, blockZ);
            }

            //-- north
            if (blockZ + 1 < chunks[thisChunk].chunkDim.z) {
                floodFill(thisChunk, blockX, blockY, blockZ + 1);
            }
        }
    }
    
    #endregion

    #region Chunk Structure

    /// <summary>
    /// Per-chunk state held by index in chunks: the block grids and colours, the lists updateChunk
    /// refills on each rebuild, and the Unity objects that carry the mesh and collider.
    /// </summary>
    public class chunkClass {
        public int modelID;

        /// <summary>
        /// blocks marks solid cells. affectedBlocks is scratch space shared by the explosion spread
        /// and the flood fills and is cleared before each use. colours holds one colour per cell,
        /// solid or not.
        /// </summary>
        public bool[,,] blocks;
        public bool[,,] affectedBlocks;
        public Color[,,] colours;

        public intV3 chunkDim;
        /// <summary>
        /// Half the dimensions, rounded down, times blockSize; blockData subtracts it to centre the
        /// mesh.
        /// </summary>
        public Vector3 chunkMid;

        public List<Vector3> verts;
        public List<Color> vertCols;
        public List<int> tris;
        public List<Vector2> uvs;

        /// <summary>
        /// The collider matched against hits: the prefab's BoxCollider, or the MeshCollider when
        /// useMeshColl is set.
        /// </summary>
        public Collider coll;
        public bool useMeshColl;
        public MeshCollider meshColl;
        public List<Vector3> colVerts;
        public List<int> colTris;

        public GameObject obj;
        public Transform xform;
        public Mesh mesh;
        public Renderer renderer;

        /// <summary>
        /// Index of the block struck by the latest explosion in this chunk.
        /// </summary>
        public intV3 hitOrigin;

        /// <summary>
        /// Grey subtracted from every vertex colour, drawn once per makeChunk or resetChunk.
        /// </summary>
        public Color colourMod;
    }
    
    #endregion

    #region Chunk Update Manager
    
    /// <summary>
    /// Waits for GameFlowManager and flags launch once models are loaded. Otherwise, in the listed
    /// game states, it rebuilds at most one queued chunk per frame, so a burst of edits is spread
    /// over several frames. In states not listed, queued entries wait until one of those states
    /// returns.
    /// </summary>
    void Update() {
        //-- wait for references
        if (!instActive && GameFlowManager.Inst != null) {
            instActive = true;
        }
        else {
            if(instActive) {
                //-- wait for launch signal
                if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) {
                    // launched stays false until VoxelHandler's models are loaded, even if the
                    // launching state comes earlier.
                    if(VoxelHandler.Inst.modelsLoaded) {
                        launched = true;
                    }
                }
                else {
                    //-- update chunk graphics and colliders as required
                    if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making ||
                        GameFlowManager.Inst.gameState == GameFlowManager.gameStates.resetReplay ||
                        GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame ||
                        GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing ||
                        GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay) {
                        
                        // The oldest entry is rebuilt first. A chunk edited again while waiting is
                        // not added twice, so one rebuild picks up all its changes.
                        if(chunkQueue.Count > 0) {
                            updateChunk(chunkQueue[0]);
                            chunkQueue.RemoveAt(0);

                            queueActive = true;
                        }
                        else {
                            if(queueActive) {
                                queueActive = false;
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}
