/*
 * Keeps the list of live zombies on an eight-column board: it spawns them a row at a time,
 * resolves shots against them, runs their emerge, archer and death behaviour, and places a
 * best-score marker. Awake sets the singleton and the path grids, startEnemySpawn builds the first
 * rows, and Update then follows GameFlowManager's game and playing states. In the enemySpawn state
 * Update calls findSpawn, which picks columns and hands each one to spawnEnemy or BonusManager. In
 * the enemyAction state it runs enemyBehaviour on each enemy and switches to aiming once none is
 * busy. A shot goes through predictHitEnemy and then hitEnemy, and a kill ends in enemyDeath. Rows
 * are counted by boardZ, which advanceEnemies lowers by one each step until enemyBehaviour removes
 * the enemy below removeOnZ.
 */
using UnityEngine;
using System.Collections.Generic;

//
// Manages the zombie pool
//

public class EnemyManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake; each Awake overwrites it, so the last EnemyManager to wake is the one reached
	/// through it.
	/// </summary>
	public static EnemyManager Inst;
	
	/// <summary>
	/// Set true by Update on every frame of the launching state; nothing here sets it back to
	/// false.
	/// </summary>
	public bool launched;
	/// <summary>
	/// When true, an archer missile that lands on the player's object sets
	/// PlayerManager.playerDead.
	/// </summary>
	public bool enemiesKill;
	public bool friendlyFire;
	/// <summary>
	/// Recounted by findSpawn as the number of entries not marked dead, before the new row is
	/// added.
	/// </summary>
	public int enemiesOnBoard;

	/// <summary>
	/// Number of rows startEnemySpawn builds before play, each pushed one tile closer than the
	/// next.
	/// </summary>
	public int startSpawnRows;

	/// <summary>
	/// Row cap at the start of a run; startEnemySpawn and destroyEnemies copy it into maxRowSpawns.
	/// </summary>
	public int startMaxRowSpawns;
	/// <summary>
	/// Ceiling for maxRowSpawns; once it is reached, rowCount stops counting.
	/// </summary>
	public int maxMaxRowSpawn;
	/// <summary>
	/// Most enemies one row may hold; findSpawn removes random picks beyond it.
	/// </summary>
	public int maxRowSpawns;
	/// <summary>
	/// The cap rises when rowCount goes above this, so once every rowSpawnsUpPer + 1 rows: with 3,
	/// the fourth row raises it.
	/// </summary>
	public int rowSpawnsUpPer;
	/// <summary>
	/// Scales columnValue into the spawn penalty for each live enemy already standing in a column.
	/// </summary>
	public float columnFactor;

	public int startMaxSpawns;
	/// <summary>
	/// Reset to startMaxSpawns by destroyEnemies.
	/// </summary>
	public int maxSpawns;
	public int maxSpawnsUpPer;
	/// <summary>
	/// Progression grows only when a 0 to 99 roll is above this, so 70 lets rolls 71 to 99 through,
	/// a 29% chance per row.
	/// </summary>
	public int noProgressPercent;

	// Special Zombie Spawning details
	public int startEmergeSpawnMin;
	/// <summary>
	/// With its Min, this bounds the score threshold that startEnemySpawn draws for each run. Next
	/// excludes the upper bound, so 10 and 20 give 10 to 19, and emerging zombies appear only once
	/// currentScore is above the drawn value. The helmet and shield pairs work the same way.
	/// </summary>
	public int startEmergeSpawnMax;
	/// <summary>
	/// Percent chance for each zombie spawned past the threshold: a roll of 0 to 99 must fall below
	/// it, so 25 means rolls 0 to 24.
	/// </summary>
	public int chanceForEmerge;
	public int startHelmetSpawnMin;
	public int startHelmetSpawnMax;
	public int chanceForHelmet;
	public int startShieldSpawnMin;
	public int startShieldSpawnMax;
	public int chanceForShield;

	/// <summary>
	/// findSpawn rounds progressionFactor into every column's spawn chance and adds
	/// progressionIncrease after a row. The cap is checked before the add, so the factor can pass
	/// it by up to one increase: with cap 20, increase 3 and factor 19, it reaches 22.
	/// destroyEnemies resets it to 1.
	/// </summary>
	public float progressionFactor, progressionIncrease;
	public int progressionCap;
	public int firstSpawnChance;
	public int spawnDefenderBonus, spawnHomingBonus;

	/// <summary>
	/// x and y are the lower and upper bounds of the random animator speed used while a buried
	/// zombie climbs out.
	/// </summary>
	public Vector2 emergeSpeedRange;
	/// <summary>
	/// A side hit counts as a shield hit when hitPoint.z plus this margin is still in front of the
	/// zombie's centre z.
	/// </summary>
	public float shieldMargin;

	/// <summary>
	/// Seconds the warning materials stay on before Update puts back the normal ones.
	/// </summary>
	public float warningTime;
	/// <summary>
	/// Its bits are tested against the layer of a missile's target when the missile lands.
	/// </summary>
	public LayerMask enemyLayer;
	
	[HideInInspector]
	public bool movingEnemies;
	[HideInInspector]
	public int spawnZ;			// spawn point along Z axis in board space
	[HideInInspector]
	public int clearZ;			// spaces to remain clear for player movement
	[HideInInspector]
	public int emergeFirstZ;	// first (closest to Z axis) row to emerge on
	[HideInInspector]
	public int emergeLastZ;	// last (farthest from Z axis) row to emerge on
	[HideInInspector]
	public int removeOnZ;		// Z value of zombie being auto-removed

	[HideInInspector]
	public float onBoardThreshold;

	/// <summary>
	/// Distance per second a missile moves; it is scaled by Time.deltaTime in MoveTowards.
	/// </summary>
	public float enemyMissileSpeed;			// firing speed of enemy missile
	/// <summary>
	/// Used twice: as the limit on how far ahead in z the player may be for an archer to fire, and
	/// as the raycast length.
	/// </summary>
	public float enemyMissileRange;
	public LayerMask enemyHitLayers;		// examined in the Archer firing phase for valid targets

	/// <summary>
	/// Painted over a killed zombie's body renderers when PlayerManager.drawDebugHits is on;
	/// enableEnemies restores the normal material.
	/// </summary>
	public Material debugRedMat;
	
	// Span of enemies
	public enum deathTypes {shot, barrelExplosion, scienceExplosion, resExplosion, spread};

	[System.Serializable]
	public class baseEnemyData {
		public string name;
		public bool inUse;
		/// <summary>
		/// shuffleEnemies adds the type to the selection bag this many times, so 0 keeps it out
		/// even when inUse is set.
		/// </summary>
		public int frequency;		// how often this variety spawns (1, 2, or 3)
		public bool archery;		// does this enemy fire missiles along the Z Plane at the player
		public GameObject obj;		// the base prefab for the enemy
		public GameObject missile;	// the base prefab for the enemy's projectile
		public Material mat;		// normal tinting of the enemy
		public Material warnMat;	// tinting when the enemy enters the warning range of the player
		public int baseHitPoints;	// the amount of HP the enemy has (used mainly for tanks)
		public GameObject hitFX;

	}

	/// <summary>
	/// Helmet and shield material outside the warning window; the warn variant is used during it.
	/// </summary>
	public Material extrasMat;
	public Material extrasWarnMat;
	/// <summary>
	/// Seconds for the dissolve; Update sets _CutOff to deathTimer / deathTime, so it runs from 1
	/// down to 0.
	/// </summary>
	public float deathTime;
	/// <summary>
	/// Copied per enemy on death so each dissolve has its own colour, texture and cutoff.
	/// </summary>
	public Material consumeMat;
	/// <summary>
	/// enemyDeath reads indices 0 to 4, so five or more entries are needed.
	/// </summary>
	public Color[] deathColours;
	public Transform activeGrp;

	[System.Serializable]
	public class activeEnemyData {
		public GameObject obj;
		public int type;
		// Basics and animation
		public bool dead;
		public deathTypes deathType;
		public bool fired;
		public bool invFront, invSides;
		/// <summary>
		/// While set, the collider is off and predictHitEnemy and hitEnemy ignore the zombie, until
		/// boardZ reaches emergeOnZ.
		/// </summary>
		public bool buried;
		/// <summary>
		/// Set while an archer missile is in flight; a busy enemy holds the enemyAction phase open.
		/// </summary>
		public bool busy;
		public float deathTimer;
		public int boardX, boardZ, emergeOnZ;
		public float animSpeed;
		public Transform xform;
		public Transform missileXform;
		public Vector3 missileGoal, missileNrm;
		public GameObject missileTarget;
		/// <summary>
		/// Body renderers, arms included, that take the normal, warning and death materials; the
		/// helmet, shield, emerge spot and shadow are kept apart.
		/// </summary>
		public Renderer[] rens;
		public Renderer blankArm, shieldArm;
		public Renderer shield, emergeSpot;
		public Mesh emergeMesh;
		public Renderer poolShadow;
		public Renderer helmet;
		/// <summary>
		/// Hit-logic flag, set apart from helmet.enabled: predictHitEnemy clears it on the first
		/// helmet hit, and enableEnemies sets it again while the helmet is still visible.
		/// </summary>
		public bool helmetON;
		public bool shieldON;
		public bool warning;
		public float warningTimer;
		public Animator anim;
		public AnimationClip[] anims;
		/// <summary>
		/// mat starts as the type's shared material, and enemyDeath replaces it with a per-enemy
		/// copy. The destroy methods free it only when it differs from the template's material.
		/// </summary>
		public Material mat, warnMat;
		public BoxCollider col;
		/// <summary>
		/// A copy of the emerge mesh's UVs, taken when the zombie is buried and written back when
		/// the emergence ends.
		/// </summary>
		public Vector2[] emergeUVs;
	}
	
	/// <summary>
	/// List indices serve as hit IDs. enemyBehaviour can remove the entry it is given, which shifts
	/// later indices down, so the loops that call it walk from the end.
	/// </summary>
	public List<activeEnemyData> activeEnemies;

	public baseEnemyData[] baseEnemies;
	public Transform bestMarker;

	public GameObject emergeFX;
	public GameObject helmetFX;
	public GameObject shieldFX;
	public GameObject dudShieldFX;
	/// <summary>
	/// Off-board position where templates and the marker are parked.
	/// </summary>
	public Transform emergeSpotOrphan;
	public Vector3 hidePos;

	/// <summary>
	/// Stays false until GameFlowManager.Inst exists, so Update touches no other manager before
	/// then.
	/// </summary>
	private bool instActive;
	private bool spawnedEnemies;
	private bool spawnedSingle;
	private bool archerEnemy;
	private bool archerEnv;
	private bool archerPlayer;
	private bool enemiesPaused;
	/// <summary>
	/// bestMarkerON means the marker is placed. bestMarkerUsed stops Update from calling
	/// checkForBest again.
	/// </summary>
	private bool bestMarkerON, bestMarkerUsed;
	/// <summary>
	/// Penalty unit per enemy found in a column. 100 / spawnZ is integer division, so a spawnZ of 7
	/// gives 14.
	/// </summary>
	private int columnValue;
	/// <summary>
	/// Copied from EnvManager only while the game is launching, so it stays 0 until then.
	/// </summary>
	private int tileSize;
	private int rowCount;
	private int spawnCount;
	private int highScore;
	private Transform playerXform;
	private RaycastHit archerHit;
	/// <summary>
	/// Bag of type indices drawn without replacement and refilled when it runs out, so each type
	/// spawns in proportion to its frequency.
	/// </summary>
	private List<int> enemySelection;
	private List<int> spawnOnX;
	private int startEmergeSpawn, startHelmetSpawn, startShieldSpawn;
	/// <summary>
	/// [column, row] grids of 8 by spawnZ. The last row holds the newest path column, and each
	/// findSpawn shifts every row one step toward row 0. The key path raises spawn chance near it
	/// and the break path lowers it.
	/// </summary>
	private bool[,] keySpot;
	private bool[,] breakSpot;
	/// <summary>
	/// Renderer tags and a clip-name fragment that spawnEnemy uses to sort the parts of a prefab.
	/// </summary>
	private string idle01AnimContains = "_idle01";
	private string emergeTag = "enemyEmerge";
	private string shadowTag = "enemyShadow";
	private string helmetTag = "enemyHelmet";
	private string blankArmTag = "enemyBlankArm";
	private string shieldArmTag = "enemyShieldArm";
	private string shieldTag = "enemyShield";
	
	private void Awake() {

		Inst = this;
		activeEnemies = new List<activeEnemyData>();
		enemySelection = new List<int>();
		spawnOnX = new List<int>();

		// Template objects are parked at hidePos; entries with no object are skipped.
		for (int i = 0; i < baseEnemies.Length; i++) {
			if (baseEnemies[i].obj != null) {
				baseEnemies[i].obj.transform.position = hidePos;
			}
		}
		
		bestMarker.position = hidePos;
		
		keySpot = new bool[8, spawnZ];
		breakSpot = new bool[8, spawnZ];
		// Example: with spawnZ 8, 100 / 8 gives 12, so each enemy in a column takes 12 ×
		// columnFactor, rounded, off its chance.
		columnValue = Mathf.RoundToInt(100 / spawnZ);
		
		// Fills the bag before the first spawnEnemy draws from it.
		shuffleEnemies();
		
	}

	// determines if the current players high or best score should be displayed on the enemy board
	// bestMarkerUsed prevents both indicators from being displayed at once to reduce visual clutter and confusion
	private void checkForBest() {

		// A best of under 6 never gets a marker.
		if (highScore < 6) {
			bestMarkerUsed = true;
		}
		
		// A best within the rows already on the board is marked at that row's world z: with
		// highScore 8 and tileSize 20, z is 160.
		if (!bestMarkerON && highScore < spawnZ && highScore >= 6) {
		
			bestMarker.position = new Vector3(0f, 0f, highScore * tileSize);
			bestMarkerON = true;
		
		} else if (!bestMarkerON && GameFlowManager.Inst.currentScore + spawnZ == highScore) {
		
			bestMarker.position = new Vector3(0f, 0f, PlayerManager.Inst.playerForward.position.z + (spawnZ * tileSize));
			bestMarkerON = true;
		
		} else if (bestMarkerON) {
		
			// Once the marker is more than removeOnZ tiles behind the player's forward point, it
			// is hidden for the rest of the run.
			if (bestMarker.position.z < (PlayerManager.Inst.playerForward.position.z + (removeOnZ * tileSize))) {
		
				bestMarker.position = hidePos;
				bestMarkerON = false;
				bestMarkerUsed = true;
			}
		}
	}
	
	/// <summary>
	/// Resets the rows, path grids, caps, thresholds and marker for a new run, then builds
	/// startSpawnRows rows. It uses tileSize, which Update fills only during the launching state.
	/// </summary>
	public void startEnemySpawn() {
		// Refills the bag so each run starts from a full set of types.
		shuffleEnemies();
		maxRowSpawns = startMaxRowSpawns;
		rowCount = 0;
		for (int i = 0; i < 8; i++) {
			for (int k = 0; k < spawnZ; k++) {
				keySpot[i, k] = false;
				breakSpot[i, k] = false;
			}
		}
		// Next excludes the upper bound, so each threshold falls in [Min, Max).
		startEmergeSpawn = GameFlowManager.Inst.enemyRandom.Next(startEmergeSpawnMin, startEmergeSpawnMax);
		startHelmetSpawn = GameFlowManager.Inst.enemyRandom.Next(startHelmetSpawnMin, startHelmetSpawnMax);
		startShieldSpawn = GameFlowManager.Inst.enemyRandom.Next(startShieldSpawnMin, startShieldSpawnMax);
		highScore = GameFlowManager.Inst.highScore;
		bestMarkerON = false;
		bestMarker.position = hidePos;
		bestMarkerUsed = false;
		// Replays show no marker.
		if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay) {
			bestMarkerUsed = true;
		}
		checkForBest();
		// Each pass spawns a row at spawnZ × tileSize, then shifts every enemy back one tile and
		// lowers its boardZ, along with the bonuses. With spawnZ 7 and 3 passes, the first row
		// ends at boardZ 5, 4 tiles from the start.
		for (int i = 0; i < startSpawnRows; i++) {
			findSpawn(true, GameFlowManager.Inst.layoutScheme);
			for (int t = 0; t < activeEnemies.Count; t++) {
				activeEnemies[t].xform.position -= new Vector3(0f, 0f, tileSize);
			}
			advanceEnemies();
			BonusManager.Inst.advanceBonuses();
		}
	}

	// selects the enemy types and how often they are chosen
	private void shuffleEnemies() {
		// Example: with three types in use at frequencies 1, 2 and 3, the bag becomes 0, 1, 1, 2,
		// 2, 2. spawnEnemy needs at least one type in use with a frequency above 0.
		enemySelection.Clear();
		for (int i = 0; i < baseEnemies.Length; i++) {
			if (baseEnemies[i].inUse) {
				for (int k = 0; k < baseEnemies[i].frequency; k++) {
					enemySelection.Add(i);
				}
			}
		}
	}
	
	// examines the spawn and breaker paths for this row and the previous row to determine if these
	// should migrate to the right or left
	private void findSpawn(bool starting, int layoutScheme) {
		int keyColumn = -1;
		int breakColumn = -1;
		for (int i = 0; i < 8; i++) {
			// Copies each row from the one beyond it. Reading row spawnZ - 1 at k = spawnZ - 2
			// records the previous row's path columns; a column stays -1 when none was set.
			for (int k = 0; k < (spawnZ - 1); k++) {
				if (keySpot[i, k + 1]) {
					keySpot[i, k] = true;
					if ((k + 2) == spawnZ) {
						keyColumn = i;
					}
				} else {
					keySpot[i, k] = false;
				}
				if (breakSpot[i, k + 1]) {
					breakSpot[i, k] = true;
					if ((k + 2) == spawnZ) {
						breakColumn = i;
					}
				} else {
					breakSpot[i, k] = false;
				}
			}
		}
		enemiesOnBoard = 0;
		// Starts as true and turns false if any live, unburied enemy is within the shooting range.
		bool skipShot = true;
		for(int i = 0; i < activeEnemies.Count; i++) {
			if (!activeEnemies[i].dead) {
				enemiesOnBoard++;
				if (activeEnemies[i].boardZ <= (spawnZ - clearZ) && !activeEnemies[i].buried) {
					skipShot = false;
				}
			}
		}
		if (skipShot) {
			PlayerManager.Inst.skipShot = true;
		} else {
			PlayerManager.Inst.skipShot = false;
		}
		// Example: a player x of -10 with tileSize 20 gives -0.5 + 4 = 3.5, which floors to column
		// 3.
		int playerColumn = Mathf.FloorToInt((PlayerManager.Inst.playerXform.position.x / tileSize) + 4);
		bool[] trueSpawn = new bool[8];
		spawnOnX.Clear();
		// Next's upper bound is exclusive, so the drift is -2 to 2 columns, as likely either way.
		int keyDrift = GameFlowManager.Inst.enemyRandom.Next(0, 5) - 2;
		int breakDrift = GameFlowManager.Inst.enemyRandom.Next(0, 5) - 2;
		int nextKeyColumn = keyColumn + keyDrift;
		// A drift that leaves columns 0 to 7 is undone, so a path at 6 that rolls +2 stays at 6.
		if (nextKeyColumn < 0 || nextKeyColumn > 7) {
			nextKeyColumn -= keyDrift;
		}
		int nextBreakColumn = breakColumn + breakDrift;
		if (nextBreakColumn < 0 || nextBreakColumn > 7) {
			nextBreakColumn -= breakDrift;
		}
		for (int i = 0; i < 8; i++) {
			int spawnRoll = GameFlowManager.Inst.enemyRandom.Next(0, 100);
			int chance = 50;
			trueSpawn[i] = false;
			// Each path adds or removes (3 - distance) × 40, so 120, 80 and 40 for the columns 0,
			// 1 and 2 away. Example: the key column, 2 from the breaker, with progression 4 and a
			// penalty of 14, gets 50 + 120 - 40 + 4 - 14 = 120.
			int keyBonus = Mathf.Max(0, 3 - Mathf.Abs(i - nextKeyColumn)) * 40;
			int breakerBonus = Mathf.Max(0, 3 - Mathf.Abs(i - nextBreakColumn)) * 40;
			chance += keyBonus;
			chance -= breakerBonus;
			chance += Mathf.RoundToInt(progressionFactor);
			// Both bounds together hold only when i == playerColumn, so the column straight ahead
			// of the player gets +30.
			if (i < (playerColumn + 1) && i > (playerColumn - 1)) {	// calculate possibility for player confinement
				chance += 30;
			}
			// Writes the new path column into the newest row; with a column of -1, no cell is set
			// and the next call finds -1 again.
			if (i == nextKeyColumn) {
				keySpot[i, spawnZ - 1] = true;
			} else {
				keySpot[i, spawnZ - 1] = false;
			}
			if (i == nextBreakColumn) {
				breakSpot[i, spawnZ - 1] = true;
			} else {
				breakSpot[i, spawnZ - 1] = false;
			}
			int colPen = 0;
			// Counts one penalty for each live enemy standing in this column in rows 1 to spawnZ -
			// 1.
			for (int k = 1; k < spawnZ; k++) {
				for (int e = 0; e < activeEnemies.Count; e++) {
					if (!activeEnemies[e].dead) {
						if (activeEnemies[e].boardX == i && activeEnemies[e].boardZ == k) {
							colPen += Mathf.RoundToInt(columnValue * columnFactor);
						}
					}
				}
			}
			chance -= colPen;
			// spawnRoll is 0–99 and chance is not clamped, so any chance of 100 or more always
			// spawns and any chance of 0 or less never does.
			if (spawnRoll < chance) {
				spawnOnX.Add(i);
				trueSpawn[i] = true;
			}
		}
		// Random picks are removed until the row holds exactly maxRowSpawns columns.
		if (spawnOnX.Count > maxRowSpawns) {
			int removals = spawnOnX.Count - maxRowSpawns;
			for (int i = 0; i < removals; i++) {
				int randomChoice = GameFlowManager.Inst.enemyRandom.Next(0, spawnOnX.Count);
				spawnOnX.RemoveAt(randomChoice);
			}
		}
		int bonusIndex = -1;
		// Once bonuses are on and the score has reached bonusZ, one chosen column gets a bonus
		// from BonusManager instead of an enemy.
		if (GameFlowManager.Inst.bonusesON && spawnOnX.Count > 0 && GameFlowManager.Inst.currentScore >= BonusManager.Inst.bonusZ) {
			bonusIndex = GameFlowManager.Inst.enemyRandom.Next(0, spawnOnX.Count);
			BonusManager.Inst.spawnBonus(spawnOnX[bonusIndex], GameFlowManager.Inst.layoutScheme);
		}
		for (int i = 0; i < spawnOnX.Count; i++) {
			if (i != bonusIndex) {
				spawnEnemy(spawnOnX[i], starting, GameFlowManager.Inst.layoutScheme);
			}
		}
		int progressRoll = GameFlowManager.Inst.enemyRandom.Next(0, 100);
		if (progressRoll > noProgressPercent && progressionFactor < progressionCap) {
			progressionFactor += progressionIncrease;
		}
		// rowCount runs only while the cap can still grow; see rowSpawnsUpPer.
		if (maxRowSpawns < maxMaxRowSpawn) {
			rowCount++;
		}
		if (rowCount > rowSpawnsUpPer) {
			maxRowSpawns++;
			rowCount = 0;
		}
	}
	
	private void spawnEnemy(int xPos, bool starting, int layoutScheme) {

		// Draws a type from the bag without replacement and refills the bag when it empties.
		int random = GameFlowManager.Inst.enemyRandom.Next(0, enemySelection.Count);
		int type = enemySelection[random];
		enemySelection.RemoveAt(random);
		if (enemySelection.Count == 0) {
			shuffleEnemies();
		}
		// Centres the columns on x = 0. With tileSize 20, column 0 gives (0 - 3) × 20 - 10 = -70
		// and column 7 gives 70. tileSize / 2 is integer division.
		float x = (xPos - 3) * tileSize - (tileSize / 2);
		// Rows built at the start use absolute z; rows built in play are placed ahead of the
		// player's forward point.
		float z = spawnZ * tileSize;
		if (!starting) {
			z += PlayerManager.Inst.playerForward.position.z;
		}

		GameObject newEnemy = Instantiate(baseEnemies[type].obj, new Vector3(x, 0f, z), Quaternion.identity) as GameObject;
		activeEnemyData newEnemyData = new activeEnemyData();
		
		newEnemyData.obj = newEnemy;
		newEnemyData.type = type;
		newEnemyData.dead = false;
		newEnemyData.xform = newEnemy.transform;
		newEnemyData.xform.SetParent(activeGrp);
		newEnemyData.boardX = xPos;
		// One row beyond the board, so the next advanceEnemies brings it to spawnZ.
		newEnemyData.boardZ = spawnZ + 1;
		newEnemyData.col = newEnemy.GetComponent<BoxCollider>();
		
		// Animation and enemy component determination
		newEnemyData.animSpeed = 1f;
		newEnemyData.anim = newEnemy.GetComponent<Animator>();
		newEnemyData.anims = new AnimationClip[1];
		// Keeps the last clip whose name contains the idle fragment. The prefab needs one, or
		// anims[0] stays null and its length is read below.
		foreach (AnimationClip t in newEnemyData.anim.runtimeAnimatorController.animationClips) {
			if (t.name.Contains(idle01AnimContains)) {
				newEnemyData.anims[0] = t;
			}
		}
		// A random start point keeps zombies from idling in step.
		float time = Random.Range(0, newEnemyData.anims[0].length);
		newEnemyData.anim.Play(newEnemyData.anims[0].name, 0, time);
		Renderer[] tempRen = newEnemy.GetComponentsInChildren<Renderer>();
		List<Renderer> tempList = new List<Renderer>();
		// Arms are stored in their own slots and also added to rens, so warning and death
		// materials tint them. The prefab needs every tagged part, because all of them are
		// switched below.
		for (int i = 0; i < tempRen.Length; i++) {
			if (tempRen[i].tag == emergeTag) {
				newEnemyData.emergeSpot = tempRen[i];
				// Reading MeshFilter.mesh gives this zombie its own mesh instance, so later UV
				// edits touch only this zombie.
				newEnemyData.emergeMesh = tempRen[i].GetComponent<MeshFilter>().mesh;
			} else if (tempRen[i].tag == shadowTag) {
				newEnemyData.poolShadow = tempRen[i];
			} else if (tempRen[i].tag == helmetTag) {
				newEnemyData.helmet = tempRen[i];
			} else if (tempRen[i].tag == blankArmTag) {
				newEnemyData.blankArm = tempRen[i];
				tempList.Add(tempRen[i]);
			} else if (tempRen[i].tag == shieldArmTag) {
				newEnemyData.shieldArm = tempRen[i];
				tempList.Add(tempRen[i]);
			} else if (tempRen[i].tag == shieldTag) {
				newEnemyData.shield = tempRen[i];
			} else {
				tempList.Add(tempRen[i]);
			}
		}
		newEnemyData.rens = tempList.ToArray();
		newEnemyData.mat = baseEnemies[type].mat;
		newEnemyData.warnMat = baseEnemies[type].warnMat;
		for (int i = 0; i < newEnemyData.rens.Length; i++) {
			newEnemyData.rens[i].sharedMaterial = newEnemyData.mat;
		}

		newEnemyData.invSides = false;
		newEnemyData.emergeOnZ = spawnZ;
		int emergeRoll = GameFlowManager.Inst.enemyRandom.Next(0, 100);
		if (GameFlowManager.Inst.currentScore > startEmergeSpawn && emergeRoll < chanceForEmerge) {
			newEnemyData.emergeOnZ = GameFlowManager.Inst.enemyRandom.Next(emergeFirstZ, emergeLastZ);
		}
		// A buried zombie cannot be shot: its collider and shadow are off and only the emerge spot
		// shows until enemyBehaviour brings it up.
		if (newEnemyData.emergeOnZ != spawnZ) {
			newEnemyData.buried = true;
			newEnemyData.emergeSpot.enabled = true;
			newEnemyData.poolShadow.enabled = false;
			newEnemyData.col.enabled = false;
			newEnemyData.emergeUVs = newEnemyData.emergeMesh.uv;
			newEnemyData.anim.SetTrigger("burying");
		} else {
			newEnemyData.buried = false;
			newEnemyData.emergeSpot.enabled = false;
		}
		
		int helmetRoll = GameFlowManager.Inst.enemyRandom.Next(0, 100);
		
		if (GameFlowManager.Inst.currentScore > startHelmetSpawn && helmetRoll < chanceForHelmet) {
			newEnemyData.helmet.enabled = true;
			newEnemyData.helmetON = true;
		} else {
			newEnemyData.helmet.enabled = false;
			newEnemyData.helmetON = false;
		}
		
		int shieldRoll = GameFlowManager.Inst.enemyRandom.Next(0, 100);
		
		if (GameFlowManager.Inst.currentScore > startShieldSpawn && shieldRoll < chanceForShield) {
			newEnemyData.invFront = true;
			newEnemyData.blankArm.enabled = false;
			newEnemyData.shieldArm.enabled = true;
			newEnemyData.shield.enabled = true;
			newEnemyData.shieldON = true;
		} else {
			newEnemyData.invFront = false;
			newEnemyData.blankArm.enabled = true;
			newEnemyData.shieldArm.enabled = false;
			newEnemyData.shield.enabled = false;
			newEnemyData.shieldON = false;
		}
		activeEnemies.Add(newEnemyData);

	}
	
	/// <summary>
	/// Finds the live, unburied entry whose object was hit, then decides whether the hit falls on a
	/// shield, on a helmet or kills. hitID is the list index that hitEnemy later uses. An enemy at
	/// boardZ 1 or less only sets passThrough.
	/// </summary>
	public PlayerManager.hitResult predictHitEnemy(GameObject hitObj, Vector3 hitNormal, Vector3 hitPoint, bool firstEnemyHit, bool firstWeaponHit, bool alwaysKill) {
		PlayerManager.hitResult hitRes = new PlayerManager.hitResult();
		for(int i = 0; i < activeEnemies.Count; i++) {
			if (hitObj == activeEnemies[i].obj && !activeEnemies[i].dead && !activeEnemies[i].buried) {
				if (activeEnemies[i].boardZ > 1) {		// don't allow players to fire after leaving board
					hitRes.hitID = i;
					hitRes.bonusExplosion = false;
					hitRes.worldPos = activeEnemies[i].xform.position;
					hitRes.boardX = activeEnemies[i].boardX;
					hitRes.boardZ = activeEnemies[i].boardZ;
					hitRes.shieldHit = false;
					hitRes.helmetHit = false;
					if (firstWeaponHit && !activeEnemies[i].anim.GetBool("reacting")) {
						// Random.Range(0.1, 2.9) rounded up gives reaction type 1, 2 or 3.
						activeEnemies[i].anim.SetInteger("reactType", Mathf.CeilToInt(UnityEngine.Random.Range(0.1f, 2.9f)));  // determines reaction
						activeEnemies[i].anim.SetBool("reacting", true);
					}
					if (!alwaysKill && activeEnemies[i].shieldON) {
						// A front hit always lands on the shield. A side hit lands on it when the
						// hit is more than shieldMargin in front of the centre: with enemy z 100
						// and margin 4, z 95 gives 99 < 100, a shield hit, but z 97 gives 101,
						// which is not.
						if (hitNormal.z == -1 || ((hitNormal.x != 0) && hitPoint.z + shieldMargin < activeEnemies[i].xform.position.z)) {
							hitRes.shieldHit = true;
							hitRes.kill = false;
						}
					}
					// A helmet absorbs one hit that misses the shield. helmetON is cleared at
					// once, so a second prediction before enableEnemies kills.
					if (!alwaysKill && !hitRes.shieldHit && activeEnemies[i].helmetON) {	// if you didn't hit a shield you may have hit a helmet...
						hitRes.helmetHit = true;
						activeEnemies[i].helmetON = false;
						hitRes.kill = false;
					}
					if (!hitRes.shieldHit && !hitRes.helmetHit) {
						if (PlayerManager.Inst.drawDebugHits) {
							for (int k = 0; k < activeEnemies[i].rens.Length; k++) {
								activeEnemies[i].rens[k].sharedMaterial = debugRedMat;
							}
						}
						hitRes.kill = true;
						// Turning the collider off lets later rays in the same shot pass through.
						activeEnemies[i].col.enabled = false;
					}
				} else {
					hitRes.passThrough = true;
				}
			}
		}
		return hitRes;
	}
	
	/// <summary>
	/// Applies a predicted hit: it plays a directional hit animation and effects, strips the helmet
	/// and shield, and on a kill counts the combo and calls enemyDeath.
	/// </summary>
	public void hitEnemy(PlayerManager.hitData thisHit, bool firstEnemyHit, deathTypes deathType) {
		if (!activeEnemies[thisHit.hitID].dead && !activeEnemies[thisHit.hitID].buried) {
			activeEnemies[thisHit.hitID].anim.SetBool("reacting", false);
			float idleOffset = Random.Range(0f, 1f);
			activeEnemies[thisHit.hitID].anim.SetFloat("idleTime", idleOffset);
			// Side hits also nudge the camera, with the sign of the normal's x.
			if (thisHit.hitNormal.x == 1) {
				activeEnemies[thisHit.hitID].anim.Play("zombie_hitRight");
				CameraManager.Inst.triggerJink(1);
			} else if (thisHit.hitNormal.x == -1) {
				activeEnemies[thisHit.hitID].anim.Play("zombie_hitLeft");
				CameraManager.Inst.triggerJink(-1);
			} else if (thisHit.hitNormal.z == 1) {
				activeEnemies[thisHit.hitID].anim.Play("zombie_hitRear");
			} else if (thisHit.hitNormal.z == -1) {
				activeEnemies[thisHit.hitID].anim.Play("zombie_hitFront");
			}
			// The helmet is removed here on a kill too, so enemyDeath finds it already off and
			// does not spawn its effect twice.
			if (activeEnemies[thisHit.hitID].helmet.enabled) {
				if (thisHit.helmetHit || thisHit.kill) {
					activeEnemies[thisHit.hitID].helmet.enabled = false;
					activeEnemies[thisHit.hitID].helmetON = false;
					Instantiate(helmetFX, activeEnemies[thisHit.hitID].helmet.transform.position, Quaternion.identity);
					if (deathType != deathTypes.resExplosion) {
						AudioManager.Inst.playPriorityGameSound(21, thisHit.hitPoint.z);
					}
				}
			}
			if (activeEnemies[thisHit.hitID].shield.enabled && thisHit.shieldHit) {
				AudioManager.Inst.playPriorityGameSound(20, thisHit.hitPoint.z);
				Instantiate(dudShieldFX, activeEnemies[thisHit.hitID].xform.position, Quaternion.identity);
			}
			if (thisHit.kill) {
				// The shield is stripped before enemyDeath for the same reason.
				if (activeEnemies[thisHit.hitID].shield.enabled) {
					activeEnemies[thisHit.hitID].shield.enabled = false;
					activeEnemies[thisHit.hitID].shieldArm.enabled = false;
					activeEnemies[thisHit.hitID].blankArm.enabled = true;
					Instantiate(shieldFX, activeEnemies[thisHit.hitID].shield.transform.position, Quaternion.identity);
				}
				GameObject hit = Instantiate(baseEnemies[activeEnemies[thisHit.hitID].type].hitFX, thisHit.hitPoint, Quaternion.identity) as GameObject;
				hit.transform.forward = thisHit.hitNormal;
				activeEnemies[thisHit.hitID].deathType = deathType;
				if (deathType != deathTypes.resExplosion) {
					UIManager.Inst.currentCombo++;
					AudioManager.Inst.playPriorityGameSound(0, thisHit.hitPoint.z);
				}
				enemyDeath(thisHit.hitID);
			}
		}
	}

	/// <summary>
	/// Dead entries are lowered as well, so they still reach removeOnZ and are removed.
	/// </summary>
	public void advanceEnemies() {
		for (int i = 0; i < activeEnemies.Count; i++) {
			activeEnemies[i].boardZ--;
		}
	}
	
	/// <summary>
	/// Only live zombies at boardZ 2, during play, take the warning materials; Update restores them
	/// after warningTime.
	/// </summary>
	public void warnOnEnemies() {
		for (int i = 0; i < activeEnemies.Count; i++) {
			if (!activeEnemies[i].dead && activeEnemies[i].boardZ == 2 && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) {
				activeEnemies[i].warningTimer = warningTime;
				activeEnemies[i].warning = true;
				for (int k = 0; k < activeEnemies[i].rens.Length; k++) {
					activeEnemies[i].rens[k].sharedMaterial = activeEnemies[i].warnMat;
				}
				if (activeEnemies[i].helmet.enabled) {
					activeEnemies[i].helmet.sharedMaterial = extrasWarnMat;
				}
				if (activeEnemies[i].shield.enabled) {
					activeEnemies[i].shield.sharedMaterial = extrasWarnMat;
				}
			} 
		}
	}
	
	/// <summary>
	/// Re-arms colliders after a shot. It sets helmetON and shieldON again from what is still
	/// visible, so protection that was predicted away but never applied comes back.
	/// </summary>
	public void enableEnemies() {
		for (int i = 0; i < activeEnemies.Count; i++) {
			if (!activeEnemies[i].dead && !activeEnemies[i].buried) {
				activeEnemies[i].col.enabled = true;
				if (activeEnemies[i].helmet.enabled) {
					activeEnemies[i].helmetON = true;
				}
				if (activeEnemies[i].shield.enabled) {
					activeEnemies[i].shieldON = true;
				}
				if (PlayerManager.Inst.drawDebugHits) {
					for (int k = 0; k < activeEnemies[i].rens.Length; k++) {
						activeEnemies[i].rens[k].sharedMaterial = activeEnemies[i].mat;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Frees the per-enemy dissolve materials and objects, then resets progression and the caps.
	/// </summary>
	public void destroyEnemies() {		// destroy all enemies
		for (int i = 0; i < activeEnemies.Count; i++) {
			if (activeEnemies[i].mat != baseEnemies[activeEnemies[i].type].mat) {
				Destroy(activeEnemies[i].mat);
			}
			Destroy(activeEnemies[i].obj);
		}
		activeEnemies.Clear();
		progressionFactor = 1f;
		maxRowSpawns = startMaxRowSpawns;
		maxSpawns = startMaxSpawns;
	}

	/// <summary>
	/// Moves every enemy, and the marker if it is placed, back 140 units in z.
	/// </summary>
	public void wrapEnemies() {
		for (int i = 0; i < activeEnemies.Count; i++) {
			activeEnemies[i].xform.position -= new Vector3(0f, 0f, 140f);
		}
		if (bestMarkerON) {
			bestMarker.position -= new Vector3(0f, 0f, 140f);
		}
	}

	/// <summary>
	/// Removing the entry shifts every later index down by one.
	/// </summary>
	private void destroyEnemy(int thisEnemy) {		// destroy specific enemy in pool
		if (activeEnemies[thisEnemy].mat != null && activeEnemies[thisEnemy].mat != baseEnemies[activeEnemies[thisEnemy].type].mat) {
			Destroy(activeEnemies[thisEnemy].mat);
		}
		if (activeEnemies[thisEnemy].obj != null) {
			Destroy(activeEnemies[thisEnemy].obj);
		}
		activeEnemies.RemoveAt(thisEnemy);
	}
		
	/// <summary>
	/// Marks the zombie dead and starts its dissolve. busy is cleared so it no longer holds up the
	/// enemyAction phase.
	/// </summary>
	private void enemyDeath(int thisEnemy) {
		if (activeEnemies[thisEnemy].helmet.enabled) {
			activeEnemies[thisEnemy].helmet.enabled = false;
			Instantiate(helmetFX, activeEnemies[thisEnemy].helmet.transform.position, Quaternion.identity);
		}
		if (activeEnemies[thisEnemy].shield.enabled) {
			activeEnemies[thisEnemy].shield.enabled = false;
			activeEnemies[thisEnemy].shieldArm.enabled = false;
			activeEnemies[thisEnemy].blankArm.enabled = true;
			Instantiate(shieldFX, activeEnemies[thisEnemy].shield.transform.position, Quaternion.identity);
		}
		activeEnemies[thisEnemy].col.enabled = false;
		activeEnemies[thisEnemy].dead = true;
		activeEnemies[thisEnemy].busy = false;
		activeEnemies[thisEnemy].deathTimer = deathTime;
		
		// The copy takes colour and texture from whatever rens[0] wears at that moment, which may
		// be the warning material.
		activeEnemies[thisEnemy].mat = Instantiate(consumeMat) as Material;
		activeEnemies[thisEnemy].mat.SetColor("_Color", activeEnemies[thisEnemy].rens[0].sharedMaterial.GetColor("_Color"));
		Color startColour = deathColours[0];
		// Colour indices: shot uses 0, scienceExplosion 1, spread 2, resExplosion 3,
		// barrelExplosion 4.
		switch (activeEnemies[thisEnemy].deathType) {
			case deathTypes.shot :
				startColour = deathColours[0];
				break;
			case deathTypes.barrelExplosion :
				startColour = deathColours[4];
				break;
			case deathTypes.resExplosion :
				startColour = deathColours[3];
				break;
			case deathTypes.scienceExplosion :
				startColour = deathColours[1];
				break;
			case deathTypes.spread :
				startColour = deathColours[2];
				break;
		}
		activeEnemies[thisEnemy].mat.SetColor("_StartColor", startColour);
		activeEnemies[thisEnemy].mat.SetTexture("_MainTex", activeEnemies[thisEnemy].rens[0].sharedMaterial.GetTexture("_MainTex"));
		// Starts fully visible; Update lowers _CutOff toward 0.
		activeEnemies[thisEnemy].mat.SetFloat("_CutOff", 1f);
		activeEnemies[thisEnemy].mat.SetVector("_VOffset", new Vector4(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 0f, 0f));
		for (int i = 0; i < activeEnemies[thisEnemy].rens.Length; i++) {
			activeEnemies[thisEnemy].rens[i].sharedMaterial = activeEnemies[thisEnemy].mat;
		}
	}
	
	// Determines if any additional behaviours should be executed after the rest of the zombie pool
	private bool enemyBehaviour(int thisEnemy) {
		if (!activeEnemies[thisEnemy].dead) {
			if (activeEnemies[thisEnemy].buried) {
				// Surfacing starts here; Update finishes it once the emerge animation's normalized
				// time reaches 1.
				if (activeEnemies[thisEnemy].emergeOnZ == activeEnemies[thisEnemy].boardZ) {
					Instantiate(emergeFX, activeEnemies[thisEnemy].xform.position, Quaternion.identity);
					activeEnemies[thisEnemy].col.enabled = true;
					activeEnemies[thisEnemy].anim.SetBool("emerging", true);
					activeEnemies[thisEnemy].animSpeed = Random.Range(emergeSpeedRange.x, emergeSpeedRange.y);
					activeEnemies[thisEnemy].anim.speed = activeEnemies[thisEnemy].animSpeed;
					activeEnemies[thisEnemy].buried = false;
				}
			}
			if (baseEnemies[activeEnemies[thisEnemy].type].archery && !activeEnemies[thisEnemy].fired) {		// archer fire (and other travel fire type) 
				activeEnemies[thisEnemy].fired = true;
				
				Vector3 firePos = activeEnemies[thisEnemy].xform.position + new Vector3(0f, 16f, 0f);
				Vector3 targetPos = playerXform.position + new Vector3(0f, 16f, 0f);
				// Fires only when the player is within half a tile in x and less than
				// enemyMissileRange ahead in z. fired is set either way, so a missed raycast means
				// no missile this phase.
				if (firePos.x > (targetPos.x - (tileSize / 2)) && firePos.x < (targetPos.x + (tileSize / 2)) && (firePos.z - targetPos.z) < enemyMissileRange) {	// can the enemy see the player?
					Vector3 fireDir = targetPos - firePos;
					if (Physics.Raycast(firePos, fireDir, out archerHit, enemyMissileRange, enemyHitLayers)) {
						activeEnemies[thisEnemy].busy = true;
						activeEnemies[thisEnemy].missileGoal = archerHit.point;
						GameObject newMissile = Instantiate(baseEnemies[activeEnemies[thisEnemy].type].missile, firePos, Quaternion.identity) as GameObject;
						activeEnemies[thisEnemy].missileXform = newMissile.transform;
						activeEnemies[thisEnemy].missileXform.forward = fireDir;
						activeEnemies[thisEnemy].missileTarget = archerHit.collider.gameObject;
						activeEnemies[thisEnemy].missileNrm = archerHit.normal;
					}
				}
			} else if (activeEnemies[thisEnemy].missileXform != null && baseEnemies[activeEnemies[thisEnemy].type].archery && activeEnemies[thisEnemy].fired) {	// missile travel (and hit) for archer class and other travel types
				// While the missile is in flight, busy stays true and the caller runs this branch
				// every frame until the missile reaches missileGoal.
				if (activeEnemies[thisEnemy].missileXform.position != activeEnemies[thisEnemy].missileGoal) {
					activeEnemies[thisEnemy].missileXform.position = Vector3.MoveTowards(activeEnemies[thisEnemy].missileXform.position, activeEnemies[thisEnemy].missileGoal, enemyMissileSpeed * Time.deltaTime);
				} else {
					Destroy(activeEnemies[thisEnemy].missileXform.gameObject);
					activeEnemies[thisEnemy].missileXform = null;
					activeEnemies[thisEnemy].busy = false;
					if (activeEnemies[thisEnemy].missileTarget != null) {
						int layerValue = 1 << activeEnemies[thisEnemy].missileTarget.layer;
						if ((enemyLayer.value & layerValue) > 0 && friendlyFire) {
						} else if (activeEnemies[thisEnemy].missileTarget == playerXform.gameObject && enemiesKill) {
							PlayerManager.Inst.playerDead = true;
						}
						activeEnemies[thisEnemy].missileTarget = null;
					}
				}
			}
		}
		// Removal happens for dead and live entries alike, after their behaviour; it returns false
		// so a removed enemy never holds the phase.
		if (activeEnemies[thisEnemy].boardZ < removeOnZ) {
			destroyEnemy(thisEnemy);
			return false;
		} else {
			return activeEnemies[thisEnemy].busy;
		}
	}
	
	private void Update() { 

		if (!instActive) {
			if (GameFlowManager.Inst != null) {
				instActive = true;
			}
		} else {
			// tileSize and playerXform are cached on each frame of the launching state.
			if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching) {
				launched = true;
				tileSize = EnvManager.Inst.tileSize;
				playerXform = PlayerManager.Inst.playerXform;
			} else {
				if (instActive && GameFlowManager.Inst.enemiesON && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)) {
						// Coming back from a pause restores each enemy's own speed, so zombies
						// still climbing out keep their emerge speed.
						if (enemiesPaused) {
							for (int i = 0; i < activeEnemies.Count; i++) {
								activeEnemies[i].anim.speed = activeEnemies[i].animSpeed;
							}
							enemiesPaused = false;
						}
						for (int i = activeEnemies.Count - 1; i >= 0; i--) {
							if (activeEnemies[i].anim.GetBool("emerging")) {
								if (activeEnemies[i].anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
									for (int k = 0; k < activeEnemies[i].emergeUVs.Length; k++) {
										// Moves the emerge spot's texture coordinates by half a
										// unit in u when the climb is done.
										activeEnemies[i].emergeUVs[k] = new Vector2(activeEnemies[i].emergeUVs[k].x + 0.5f, activeEnemies[i].emergeUVs[k].y);
									}
									activeEnemies[i].emergeMesh.uv = activeEnemies[i].emergeUVs;
									activeEnemies[i].anim.SetBool("emerging", false);
									activeEnemies[i].animSpeed = 1;
									activeEnemies[i].anim.speed = 1;
									float time = Random.Range(0, activeEnemies[i].anims[0].length);
									activeEnemies[i].anim.Play(activeEnemies[i].anims[0].name, 0, time);
									activeEnemies[i].poolShadow.enabled = true;
								}
							}
							if (activeEnemies[i].dead) {
								// Once the timer runs out, the zombie is hidden and its animator
								// stopped; the entry stays until enemyBehaviour removes it.
								if (activeEnemies[i].deathTimer <= 0) {
									for (int k = 0; k < activeEnemies[i].rens.Length; k++) {
										activeEnemies[i].rens[k].enabled = false;
									}
									activeEnemies[i].shield.enabled = false;
									activeEnemies[i].poolShadow.enabled = false;
									activeEnemies[i].anim.Stop();
								} else {
									activeEnemies[i].deathTimer -= Time.deltaTime;
									// Example: with a deathTime of 0.5, after 0.2 s the timer is
									// 0.3 and _CutOff is 0.6. All body renderers share this one
									// material.
									activeEnemies[i].rens[0].sharedMaterial.SetFloat("_CutOff", activeEnemies[i].deathTimer / deathTime);
								}
							} else if (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.moving && baseEnemies[activeEnemies[i].type].archery) {
								// reset darts to prevent multiple firing
								activeEnemies[i].fired = false;
							}
							//warning animation handling
							if (activeEnemies[i].warning) {
								activeEnemies[i].warningTimer -= Time.deltaTime;
								if (activeEnemies[i].warningTimer <= 0) {
									for (int k = 0; k < activeEnemies[i].rens.Length; k++) {
										// After a death, mat is the dissolve copy, so ending the
										// warning puts the dissolve back rather than the body
										// material.
										activeEnemies[i].rens[k].sharedMaterial = activeEnemies[i].mat;
									}
									if (activeEnemies[i].helmet.enabled) {
										activeEnemies[i].helmet.sharedMaterial = extrasMat;
									}
									if (activeEnemies[i].shield.enabled) {
										activeEnemies[i].shield.sharedMaterial = extrasMat;
									}
									activeEnemies[i].warning = false;
								}
							}
						}
						// During shooting, every reaction flag is cleared at once.
						if (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.shooting) {
							for (int i = 0; i < activeEnemies.Count; i++) {
								if (activeEnemies[i].anim.GetBool("reacting")) {
									activeEnemies[i].anim.SetBool("reacting", false);
								}
							}
						} else if (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.enemySpawn) {
							// Spawning runs once and moves straight to the moving state, so one
							// row is added per enemySpawn phase.
							findSpawn(false, GameFlowManager.Inst.layoutScheme);
							if (!bestMarkerUsed) {
								checkForBest();
							}
							GameFlowManager.Inst.playingState = GameFlowManager.playingStates.moving;
						} else if (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.enemyAction) {
							bool busyEnemy = false;
							for (int i = activeEnemies.Count - 1; i >= 0; i--) {
								bool busy = enemyBehaviour(i);
								if (busy) {
									busyEnemy = true;
								}
							}
							// Aiming starts only after no enemy is busy, so missiles finish first, and
							// only while the player lives: PlayerManager runs a missile kill's death
							// sequence here.
							if (!busyEnemy && !PlayerManager.Inst.playerDead) {
								GameFlowManager.Inst.playingState = GameFlowManager.playingStates.aiming;
							}
						}
				} else if (instActive) {
					// In a pause or the meta menu, animators are frozen once; their speeds come
					// back through the enemiesPaused check above.
					if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta) {
						if (!enemiesPaused) {
							for (int i = 0; i < activeEnemies.Count; i++) {
								activeEnemies[i].anim.speed = 0f;
							}
							enemiesPaused = true;
						}
					}
				}
			}
		}
	}
}
