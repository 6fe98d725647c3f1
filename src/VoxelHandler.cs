/*
 * Loads voxel models from text assets when the component wakes and shares them through the static
 * Inst. Awake stores the instance and calls getModels. For each text asset, getModels makes one
 * modelClass whose ID is the asset's array index, then fills it with loadModel. modelsLoaded turns
 * true only after every asset is parsed.
 */
using UnityEngine;

public class VoxelHandler : MonoBehaviour
{
	public static VoxelHandler Inst;
	
	public TextAsset[] modelFiles;
	[System.Serializable]
	public class modelClass
	{
		public string name;
		public int modelID;
		public VoxelManager.intV3 modelDim;
		public bool[,,] blocks;  // true = visible,   false = invisible
		public Color[,,] colours;
	}
	public modelClass[] models;
	
	public bool modelsLoaded;
	
	private string filePath;
	private string[] readLine;
	private string[] readNum;

	// Use this for initialization
	void Awake ()
	{
		Inst = this;
		this.modelsLoaded = false;
		
		this.getModels();
	}
	
	public void getModels()
	{
		this.models = new modelClass[this.modelFiles.Length];
		
		for(int i = 0; i < this.models.Length; i++){
			this.models[i] = new modelClass();
			this.models[i].name = this.modelFiles[i].name;
			this.models[i].modelID = i;
			
			this.loadModel(i);
		}
		
		this.modelsLoaded = true;
	}
	
	private void loadModel(int thisModel)
	{
		this.readLine = this.modelFiles[thisModel].text.Split('\n');
		// The first line holds four space-separated integers: a colour divisor, then the x, y and
		// z sizes.
		this.readNum = this.readLine[0].Split(' ');
		int colDenom = int.Parse(this.readNum[0]);
		int x = int.Parse(this.readNum[1]);
		int y = int.Parse(this.readNum[2]);
		int z = int.Parse(this.readNum[3]);
		this.models[thisModel].modelDim = new VoxelManager.intV3 { x = x, y = y, z = z };
		
		this.models[thisModel].blocks = new bool[this.models[thisModel].modelDim.x, this.models[thisModel].modelDim.y, this.models[thisModel].modelDim.z];
		this.models[thisModel].colours = new Color[this.models[thisModel].modelDim.x, this.models[thisModel].modelDim.y, this.models[thisModel].modelDim.z];
			
		for(int ix = 0; ix < this.models[thisModel].modelDim.x; ix++){
			for(int iy = 0; iy < this.models[thisModel].modelDim.y; iy++){
				for(int iz = 0; iz < this.models[thisModel].modelDim.z; iz++){
					int rL = ix * this.models[thisModel].modelDim.y * this.models[thisModel].modelDim.z + iy * this.models[thisModel].modelDim.z + iz + 2;
					this.readNum = this.readLine[rL].Split(' ');
					
					// Only a leading 1 marks a visible block; any other value makes it invisible.
					int viz = int.Parse(this.readNum[0]);
					if(viz == 1){
						this.models[thisModel].blocks[ix, iy, iz] = true;
					} else {
						this.models[thisModel].blocks[ix, iy, iz] = false;
					}
					
					
					// Each channel is its integer divided by the header divisor, e.g. 128 / 255 ≈
					// 0.502.
					float r = (float)int.Parse(this.readNum[1]) / colDenom;
					float g = (float)int.Parse(this.readNum[2]) / colDenom;
					float b = (float)int.Parse(this.readNum[3]) / colDenom;
					this.models[thisModel].colours[ix, iy, iz] = new Color(r, g, b);
				}
			}
		}
	}
}
