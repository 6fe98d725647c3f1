/*
 * Spawns and tracks the board pickups (currency, ammo and barrels) that the player can shoot.
 * Awake sorts the base bonus definitions by type, and startBonusSpawn resets the spawn counters.
 * spawnBonus then places each new bonus and schedules the next one by advancing bonusZ. Collision
 * code asks predictHitBonus whether a collider belongs to a bonus, applies the result through
 * hitBonus, and enableBonuses re-arms the survivors. Per board step, advanceBonuses moves each
 * bonus one row closer, and Update deletes those that pass removeOnZ.
 */
using UnityEngine;
using System.Collections.Generic;

public class BonusManager : MonoBehaviour 
{
	public static BonusManager Inst;
	public bool launched = false;

	bool instActive = false;

	public LayerMask bonusLayer;
	/// <summary>
	/// tileSize, spawnZ and removeOnZ stay 0 until Update copies them from other managers in the
	/// launching state, so spawning before launch places bonuses at the wrong spot.
	/// </summary>
	int tileSize;
	int spawnZ;

	public bool overrideBonuses;
	public enum bonusTypes
	{
		currency,
		ammo,
		barrel
	}
	public bonusTypes bonusOverride;

	[System.Serializable]
	public class baseBonusData
	{
		public string name;
		public GameObject obj;
		public bonusTypes type;
		public bool passthrough;
		public Material mat;
		public int startHP;
		public GameObject hitFX;
	}
	public baseBonusData[] baseBonuses;


	[System.Serializable]
	public class activeBonusData
	{
		public GameObject obj;
		/// <summary>
		/// Index into baseBonuses for the bonus's hit effect and shared material.
		/// </summary>
		public int baseID;
		public bonusTypes type;
		public bool dead;
		/// <summary>
		/// boardX is the lane index and boardZ is the row counted toward the player, decreased by
		/// advanceBonuses.
		/// </summary>
		public int boardX;
		public int boardZ;
		public float deathTimer;
		public Transform xform;
		public Renderer ren;
		public ParticleSystem particles;
		public BoxCollider col;
		public Material mat;
		public int currentHP;
		public int predictedHP;
		public EffectParticles endFXP;
	}
	public List<activeBonusData> activeBonuses;
	public Transform activeGrp;
	public Vector3 hidePos;

	/// <summary>
	/// Spawn schedule value: spawnBonus adds the next gap to it each time.
	/// </summary>
	public int bonusZ;
	public int bonusStartMin;
	public int bonusStartMax;
	public int nextBonusMin;
	public int nextBonusMax;
	public int firstCurrencyAt;
	public int secondCurrencyAt;
	public int thirdCurrencyAt;
	public int barrelsStartAt;
	public int barrelChance;
	/// <summary>
	/// Number of spawns per step of progress, and each step of progress shortens the gap between
	/// bonuses by one.
	/// </summary>
	public int progressPer;
	public float barrelExplosionRange;
	public float barrelMarkSizeMin;
	public float barrelMarkSizeMax;

	bool bonusesPaused = false;

	int progress = 0;
	int removeOnZ;
	int bonusCount = 0;
	int perCount = 0;

	public int collectedAmmo;

	/// <summary>
	/// Master lists of baseBonuses indices per type. The matching Lists are the current draw bags,
	/// which are emptied by picks and refilled from these masters.
	/// </summary>
	int[] ammoMaster;
	int[] barrelMaster;
	List<int> ammoBonuses;
	List<int> barrelBonuses;

	void Awake()
	{
		Inst = this;

		ammoBonuses = new List<int> ();
		barrelBonuses = new List<int> ();
		// Sorts indices by type; currency is not collected because spawnBonus always uses index 0
		// for it. Every base object is moved to hidePos so the template stays out of view.
		for (int i = 0; i < baseBonuses.Length; i++)
		{
			switch (baseBonuses [i].type)
			{
			case bonusTypes.ammo :
				ammoBonuses.Add (i);
				break;
			case bonusTypes.barrel :
				barrelBonuses.Add (i);
				break;
			default :
				break;
			}

			if (baseBonuses [i].obj != null)
			{
				baseBonuses [i].obj.transform.position = hidePos;
			}
		}
		ammoMaster = ammoBonuses.ToArray ();
		barrelMaster = barrelBonuses.ToArray ();
	}

	/// <summary>
	/// Resets the spawn state for a new run, with the first bonus placed between bonusStartMin and
	/// bonusStartMax from bonusRandom.
	/// </summary>
	public void startBonusSpawn()
	{
		shuffleBonuses (bonusTypes.ammo);
		shuffleBonuses (bonusTypes.barrel);
		bonusCount = 0;
		bonusZ = GameFlowManager.Inst.bonusRandom.Next (bonusStartMin, bonusStartMax);
		progress = 0;
		perCount = 0;
	}

	/// <summary>
	/// Refills one bag from its master copy. The order stays the same, and randomness comes from
	/// spawnBonus drawing a random position.
	/// </summary>
	void shuffleBonuses(bonusTypes thisType)
	{
		switch (thisType)
		{
		case bonusTypes.ammo :
			ammoBonuses.Clear ();
			for (int i = 0; i < ammoMaster.Length; i++)
			{
				ammoBonuses.Add (ammoMaster [i]);
			}
			break;
		case bonusTypes.barrel :
			barrelBonuses.Clear ();
			for (int i = 0; i < barrelMaster.Length; i++)
			{
				barrelBonuses.Add (barrelMaster [i]);
			}
			break;
		default :
			break;
		}
	}

	public void spawnBonus(int xPos, int layoutScheme)
	{
		// The gap never drops below 3. With nextBonus values around 10 and progress 8, the drawn
		// gap minus progress can fall under 3, so 3 is used.
		bonusZ += Mathf.Max (3, GameFlowManager.Inst.bonusRandom.Next (nextBonusMin, nextBonusMax) - progress);
		bonusCount++;
		perCount++;
		if (perCount == progressPer)
		{
			perCount = 0;
			progress++;
		}
		bonusTypes bType = bonusTypes.ammo;

		// The first, second and third currency counts are fixed positions in the spawn order.
		// After barrelsStartAt spawns, a Next(0, 100) draw below barrelChance turns an ammo spawn
		// into a barrel.
		if (bonusCount == firstCurrencyAt || bonusCount == secondCurrencyAt || bonusCount == thirdCurrencyAt)
		{
			bType = bonusTypes.currency;
		}
		else if (bonusCount > barrelsStartAt)
		{
			int randNum = GameFlowManager.Inst.bonusRandom.Next (0, 100);
			if (randNum < barrelChance)
			{
				bType = bonusTypes.barrel;
			}
		}

		if (overrideBonuses)
		{
			bType = bonusOverride;
		}

		// Lane to world x. The lane is offset by 3 and shifted half a tile using integer division:
		// tileSize 2 and xPos 5 give (5-3)*2 - 1 = 3.
		float xGoal = (xPos - 3) * tileSize - (tileSize / 2);
		float zGoal = spawnZ * tileSize;
		zGoal += PlayerManager.Inst.playerForward.position.z;

		int chosenBonus = -1;

		switch (bType)
		{
		case bonusTypes.currency :
			chosenBonus = 0;
			break;
		case bonusTypes.ammo :
			// Drawing removes the pick, so each ammo variant appears once before the bag refills
			// from ammoMaster.
			int randNum = GameFlowManager.Inst.bonusRandom.Next (0, ammoBonuses.Count);
			chosenBonus = ammoBonuses [randNum];
			ammoBonuses.RemoveAt (randNum);
			if (ammoBonuses.Count <= 0)
			{
				shuffleBonuses (bType);
			}
			break;
		case bonusTypes.barrel :
			int randNum2 = GameFlowManager.Inst.bonusRandom.Next (0, barrelBonuses.Count);
			chosenBonus = barrelBonuses [randNum2];
			barrelBonuses.RemoveAt (randNum2);
			if (barrelBonuses.Count <= 0)
			{
				shuffleBonuses (bType);
			}
			break;
		default:
			break;
		}

		if (chosenBonus != -1)
		{
			GameObject newObj = Instantiate (baseBonuses [chosenBonus].obj, new Vector3 (xGoal, 0, zGoal), Quaternion.identity) as GameObject;
			activeBonusData newData = new activeBonusData ();
			newData.obj = newObj;
			newData.type = bType;
			newData.baseID = chosenBonus;
			newData.xform = newObj.transform;
			newData.xform.SetParent (activeGrp);
			newData.col = newObj.GetComponent<BoxCollider> ();
			newData.ren = newObj.GetComponent<Renderer> ();
			newData.currentHP = baseBonuses [chosenBonus].startHP;
			newData.predictedHP = newData.currentHP;
			newData.boardX = xPos;
			// Placed one row beyond spawnZ, because the board advances once before the bonus
			// reaches its first row.
			newData.boardZ = spawnZ + 1;
			newData.particles = newObj.GetComponentInChildren<ParticleSystem> ();
			// Keeps the shared material so enableBonuses can restore it after the debug material
			// is swapped in.
			newData.mat = newData.ren.sharedMaterial;

			activeBonuses.Add (newData);
		}
	}

	/// <summary>
	/// Returns a default hitResult when thisObj is no active bonus. A bonus within the first rows
	/// (boardZ 1 or less) reports passThrough instead of a hit.
	/// </summary>
	public PlayerManager.hitResult predictHitBonus(GameObject thisObj)
	{
		PlayerManager.hitResult newData = new PlayerManager.hitResult();
		for (int i = 0; i < activeBonuses.Count; i++)
		{
			if (thisObj == activeBonuses [i].obj)
			{
				if (activeBonuses [i].boardZ > 1)
				{
					// hitID indexes activeBonuses, so it stays correct only until an earlier entry
					// is removed by destroyBonus.
					newData.hitID = i;
					newData.bonusExplosion = false;
					newData.worldPos = activeBonuses [i].xform.position;
					newData.boardX = activeBonuses [i].boardX;
					newData.boardZ = activeBonuses [i].boardZ;
					newData.shieldHit = false;
					newData.helmetHit = false;

					if (PlayerManager.Inst.drawDebugHits)
					{
						activeBonuses [i].ren.sharedMaterial = EnemyManager.Inst.debugRedMat;
					}
					if (activeBonuses [i].type == bonusTypes.barrel)
					{
						newData.bonusExplosion = true;
					}

					// Disabling the collider keeps the same bonus from being predicted twice in
					// one step, and enableBonuses turns it back on.
					activeBonuses[i].col.enabled = false;
				}
				else
				{
					newData.passThrough = true;
				}
			}
		}
		return newData;
	}

	/// <summary>
	/// Applies a predicted hit by playing the bonus's effect and sound, hiding it, and crediting it
	/// by type. The object itself stays in the list, marked dead, until it passes removeOnZ.
	/// </summary>
	public void hitBonus(int thisBonus)
	{
		if (baseBonuses [activeBonuses[thisBonus].baseID].hitFX != null)
		{
			GameObject newFX = Instantiate (baseBonuses [activeBonuses [thisBonus].baseID].hitFX, activeBonuses [thisBonus].xform.position, Quaternion.identity) as GameObject;
			activeBonuses[thisBonus].endFXP = newFX.GetComponent<EffectParticles> ();
		}
		activeBonuses [thisBonus].col.enabled = false;
		activeBonuses [thisBonus].dead = true;
		if (activeBonuses [thisBonus].particles != null)
		{
			activeBonuses [thisBonus].particles.Stop ();
			activeBonuses [thisBonus].particles.Clear ();
		}

		switch (activeBonuses [thisBonus].type) 
		{
		case bonusTypes.currency:
			// Currency is credited only in live play, not during replays.
			if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
			{
            	UIManager.Inst.addCollectible ();
			}
			activeBonuses[thisBonus].ren.enabled = false;
			AudioManager.Inst.playPriorityGameSound (14, activeBonuses[thisBonus].xform.position.z);
			break;
		case bonusTypes.ammo:
			collectedAmmo += 1;
			activeBonuses [thisBonus].ren.enabled = false;
			AudioManager.Inst.playPriorityGameSound (13, activeBonuses[thisBonus].xform.position.z);
			break;
		case bonusTypes.barrel:
			Vector3 thisPos = activeBonuses[thisBonus].xform.position;
			// A barrel hit marks an explosion at the barrel's position with a random size between
			// the two mark-size fields.
			PlayerManager.Inst.markExplosion (thisPos, Random.Range (barrelMarkSizeMin, barrelMarkSizeMax));
			activeBonuses [thisBonus].ren.enabled = false;
			AudioManager.Inst.playPriorityGameSound (12, activeBonuses[thisBonus].xform.position.z);
			break;
		default :
			break;
		}
	}

	public void advanceBonuses()
	{
		for (int i = 0; i < activeBonuses.Count; i++)
		{
			activeBonuses [i].boardZ -= 1;
		}
	}

	/// <summary>
	/// Re-arms every bonus that has not been collected for the next round of hit prediction, and
	/// resets predictedHP to the real HP.
	/// </summary>
	public void enableBonuses()
	{
		for (int i = 0; i < activeBonuses.Count; i++)
		{
			if (!activeBonuses [i].dead)
			{
				if (PlayerManager.Inst.drawDebugHits)
				{
					activeBonuses [i].ren.sharedMaterial = activeBonuses [i].mat;
				}
				activeBonuses [i].col.enabled = true;
				activeBonuses [i].predictedHP = activeBonuses [i].currentHP;
			}
		}
	}

	public void destroyBonuses()
	{
		for (int i = 0; i < activeBonuses.Count; i++)
		{
			Destroy (activeBonuses [i].obj);
		}
		activeBonuses.Clear ();
	}

	/// <summary>
	/// Moves every bonus back 140 units in z without changing its board row.
	/// </summary>
	public void wrapBonuses()
	{
		for (int i = 0; i < activeBonuses.Count; i++)
		{
			activeBonuses [i].xform.position -= new Vector3 (0, 0, 140);
		}
	}

	void destroyBonus(int thisBonus)
	{
		// Destroys the material only when it differs from the base definition's, so a shared asset
		// is never destroyed.
		if (activeBonuses [thisBonus].mat != null && activeBonuses [thisBonus].mat != baseBonuses [activeBonuses [thisBonus].baseID].mat)
		{
			Destroy (activeBonuses [thisBonus].mat);
		}
		if (activeBonuses [thisBonus].obj != null)
		{
			Destroy (activeBonuses [thisBonus].obj);
		}
		activeBonuses.RemoveAt (thisBonus);
	}

    public bool[] checkBonusX()
    {
        // One flag per lane, set for live bonuses in rows 1 or 2, the rows closest to the player.
        bool[] theseSpaces = new bool[8];
        for (int i = 0; i < theseSpaces.Length; i++)
        {
            theseSpaces [i] = false;
        }

        for (int i = 0; i < activeBonuses.Count; i++)
        {
            if (!activeBonuses [i].dead)
            {
                if (activeBonuses [i].boardZ == 2 || activeBonuses [i].boardZ == 1)
                {
                    theseSpaces [activeBonuses [i].boardX] = true;
                }
            }
        }
        return theseSpaces;
    }

	void Update()
	{
		if (!instActive && GameFlowManager.Inst != null)
		{
			instActive = true;
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
		{
			launched = true;
			tileSize = EnvManager.Inst.tileSize;
			spawnZ = EnemyManager.Inst.spawnZ;
			removeOnZ = EnemyManager.Inst.removeOnZ;

		}
		else if (instActive && GameFlowManager.Inst.bonusesON && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
		{
			if (bonusesPaused)
			{
				for (int i = 0; i < activeBonuses.Count; i++)
				{
					if (!activeBonuses [i].dead && activeBonuses [i].particles != null)
					{
						activeBonuses [i].particles.Play ();
					}
				}
				bonusesPaused = false;
			}
			// The loop runs backward because destroyBonus removes entries from the list, and a
			// forward loop would skip the entry after each one removed.
			for (int i = activeBonuses.Count - 1; i >= 0; i--)
			{
				if (activeBonuses [i].boardZ < removeOnZ)
				{
					destroyBonus (i);
				}
			}
		}
		else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta))
		{
			// Particles pause once on entering paused or menuMeta and resume in the playing
			// branch; dead bonuses are skipped because their particles were already stopped.
			if (!bonusesPaused)
			{
				for (int i = 0; i < activeBonuses.Count; i++)
				{
					if (!activeBonuses[i].dead && activeBonuses [i].particles != null)
					{
						activeBonuses [i].particles.Pause ();
					}
				}
				bonusesPaused = true;
			}
		}
	}
}
