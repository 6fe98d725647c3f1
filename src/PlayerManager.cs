/*
 * Runs the player's side of each turn, dispatched from Update on GameFlowManager's playingState:
 * opening walk-in, aiming, shooting, moving forward, world wrapping, enemy action, and the
 * continue or game-over endings. While aiming, a touch, a replay entry or autoRun fixes a snapped
 * shot angle, and the predictShot coroutine raycasts every shot's full bounce path ahead of time
 * into shots[].hits. It asks EnemyManager and BonusManager for kill and passthrough results and
 * predictAOE for area hits. shootingPhase then flies pooled missiles along those stored points in
 * shotAction, applying hits and effects on arrival, and moveOnX slides the player to the X chosen
 * by getPlayerPosX before endTurn hands over to enemy spawning. Shot counts and angles go into
 * replayShots, which recordReplay writes to PlayerPrefs and loadReplay parses back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Static handle assigned in Awake; holds whichever instance woke last.
    /// </summary>
    public static PlayerManager Inst;

	/// <summary>
	/// When true, a player-layer secondary hit from a barrel or scigun explosion makes shotAction
	/// call playerInstaDeath; when false such hits are ignored.
	/// </summary>
	public bool playerAOEKill = false;
	/// <summary>
	/// When true, shotAction stops a missile as soon as no enemy or bonus hit remains further along
	/// its stored path.
	/// </summary>
	public bool shotEndOnNoHit = false;
	/// <summary>
	/// drawDebugLines makes predictShot draw one line per predicted segment of shot 0; drawDebugEnd
	/// shows endMarker at the X picked by getPlayerPosX.
	/// </summary>
	public bool drawDebugLines = false;
	public bool drawDebugHits = false;
	public bool drawDebugEnd = false;
	/// <summary>
	/// Percent compared with playerRandom.Next(0,100) in aimingPhase; getPlayer copies it from the
	/// character table, or forces 100 when overrideWeapon is set.
	/// </summary>
	public int skillShotChance;
	/// <summary>
	/// When true, getPlayer keeps the inspector-set weapon instead of the character's.
	/// </summary>
	public bool overrideWeapon = false;
	public weaponTypes weapon;
	/// <summary>
	/// Number of shots fired together this turn; resetShot sizes both shots and the missile pool to
	/// it.
	/// </summary>
	public int numShots;

	public bool inputDown = false;
	/// <summary>
	/// getPlayerPosX uses minPush to pull the far limit in when pushing the player toward the
	/// centre, and maxPush to cap how far from its current X the player may move in one turn.
	/// </summary>
	public float minPush;
	public float maxPush;
	/// <summary>
	/// Percent chance per turn that getPlayerPosX pushes the player toward the centre.
	/// </summary>
	public int moveCentring;
	/// <summary>
	/// Within this distance of either edge (±playerMaxX) the push toward the centre happens
	/// regardless of the roll.
	/// </summary>
	public int edgeMargin;
	/// <summary>
	/// Steps per degree and per unit used to snap angles and X positions; with 10, an angle of
	/// 23.47 becomes RoundToInt(234.7)=235, i.e. 23.5, and 235 is what recordReplay writes.
	/// </summary>
	public int replayAccuracy;

    public Transform playerXform;
	public Transform playerForward;
    public Transform playerModel;
	public int playerID;
    public GameObject playerActual;

    public Animator playerAnim;

	public Transform playerTorso;
	public Transform playerHead;
	/// <summary>
	/// Torso and head turning settings read in LateUpdate: speeds in degrees per second, margins in
	/// degrees under which the rotation snaps to its goal, and the replay-only proportional speed
	/// factor with its clamp range.
	/// </summary>
	public float torsoRotSpeed;
	public float torsoRotMargin;
	public float torsoReRotFactor;
	public float torsoReMinSpeed;
	public float torsoReMaxSpeed;
	public float headRotSpeed;
	public float headRotMargin;

	/// <summary>
	/// World Z where playerForward starts in openingPhase before walking to zero.
	/// </summary>
	public float openPosition;
    public float playerXSpeed;
    /// <summary>
    /// Half-width of the strip the player may stand in; also clamps shotEndX.
    /// </summary>
    public float playerMaxX;
    public float playerForwardSpeed;
    public float playerEntrySpeed;

	public BoxCollider rearStop;
	public BoxCollider topWall;
	public int maxBouceCount;
    /// <summary>
    /// moveCount starts at startMoveCount; wrappingPhase shifts the world back once it equals
    /// snapMoveCount.
    /// </summary>
    public int startMoveCount;
    public int snapMoveCount;
    /// <summary>
    /// Seconds notcontinuingPhase waits before a replay may end.
    /// </summary>
    public float endTime;

    /// <summary>
    /// Set in wrappingPhase when the world has just been shifted back; aimingPhase clears it.
    /// </summary>
    public bool worldWrap;

    public Transform skidMarkXform;
    public Material skidMarkMat;
    /// <summary>
    /// Skid mark settings: the alpha value it starts at, the per-second speed at which that value
    /// moves back to 1, and the scale applied per unit of sideways travel.
    /// </summary>
    public float skidFadeSpeed;
    public float skidStartDepth;
    public float skidFactor;

    /// <summary>
    /// notcontinuingPhase leaves the game only once this is true; in this class it is set only
    /// while replaying, after endTime.
    /// </summary>
    public bool isEnded;

    /// <summary>
    /// Per-second offset added to the end-shade texture scroll, which wraps into [0,1).
    /// </summary>
    public float fogScrollSpeed;
	public Material endShadeMat;
	public GameObject deathFX;
	public GameObject burnFX;
	public GameObject sciBurnFX;
	public Transform deathMark;
	/// <summary>
	/// The death mark grows from deathMarkMin toward deathMarkMax at deathMarkGrowSpeed per second
	/// during the ending state.
	/// </summary>
	public float deathMarkGrowSpeed;
	public float deathMarkMin;
	public float deathMarkMax;
	public GameObject resFX;
	/// <summary>
	/// resExplosion kills enemies within resEffectRadius of the player plus any living enemy whose
	/// boardZ is at most resEffectRowRange.
	/// </summary>
	public int resEffectRowRange;
	public int resEffectRadius;
	public float resMarkSize;
	public int particleReport;

	public bool playerDead;

	public float torsoRestRot;

	/// <summary>
	/// rainFX is paused and resumed with the game only while raining is true.
	/// </summary>
	public bool clearBoard;
	public bool raining;
	public ParticleSystem rainFX;

	/// <summary>
	/// Layers the aim ray in castInputRay may hit.
	/// </summary>
	[Header("Input")]
	public LayerMask inputLayer;
	/// <summary>
	/// Last aim point after clamping to ±aimEdgeX, flattening to y 0 and enforcing minShotZ ahead
	/// of the player.
	/// </summary>
	public Vector3 inputPosition;

	/// <summary>
	/// Draws a fading laser along shot 0's predicted path; aimingPhase turns it on only for a rifle
	/// skill shot outside replays.
	/// </summary>
	public bool laserSiteON;

	/// <summary>
	/// Minimum Z distance ahead of the player for the aim point, so the arrow can never point
	/// backward or sideways past this line.
	/// </summary>
	public float minShotZ;
	public float minArrowLength;
	public float arrowLength;
	public float maxArrowLength;
	/// <summary>
	/// True once an aim has resolved; in replayShot it also marks that the current replay entry's
	/// angle has been loaded.
	/// </summary>
	public bool shotReady;
    public bool shotActive;

    public Transform shotArrow;
	public Transform arrowTip;
	public float arrowHeight;
	public float aimEdgeX;
	/// <summary>
	/// Each predicted hit point gets a random height in this range, which the missile then flies
	/// to.
	/// </summary>
	public float minHitY;
	public float maxHitY;
	/// <summary>
	/// Divides the signed snapped shot angle to give CameraManager's aimGoal.
	/// </summary>
	public float camAimFactor;

	[Header("Missile")]
	public bool skipShot;
	public bool skillShot;
	/// <summary>
	/// Index into missileMasters used when resetShot creates missiles; set per character by
	/// getPlayer.
	/// </summary>
	public int missileID;
	/// <summary>
	/// Line shown by an autoRifle skill shot from the first target to the next solid hit; Update
	/// fades lineFXMat to black and then hides it.
	/// </summary>
	public LineRenderer passthroughLine;
	public Material lineFXMat;
	public Color lineFXCol;
	public float lineFXFadeSpeed;
	public float lineFXHeight;
	public GameObject spreadFX;

	public GameObject[] missileMasters;

	/// <summary>
	/// The laser colour drops linearly to black over this much accumulated path distance.
	/// </summary>
	public float laserMaxDist;
	public Color laserStartCol;

	public GameObject scienceXplodFX;
	/// <summary>
	/// Used as the radius for both the scigun explosion and the shotgun spread.
	/// </summary>
	public float scienceXplodRange;
	public float scienceMarkSizeMin;
	public float scienceMarkSizeMax;

	/// <summary>
	/// While true, every enemy or bonus hit is forced to pass through; predictShot sets it for an
	/// autoRifle skill shot's first target and clears it at the next non-target hit.
	/// </summary>
	public bool alwaysThrough;

    /// <summary>
    /// shotDelay is the wait in shootingPhase before missiles move; shot s starts shotSeperation*s
    /// units ahead and must travel back to the gun, so the shots fire staggered by
    /// shotSeperation/missileSpeed seconds.
    /// </summary>
    public float shotDelay;
    public float shotSeperation;

    public ParticleSystem gunFireParticles;
    public ParticleSystem secondFireParticles;
    public GameObject wallHitFX;
    public float maxMissileRayLength;

    public GameObject shellCasingMaster;
    public GameObject exploMarkMaster;

    /// <summary>
    /// Scratch transform placed at each previous hit point and aimed along its outgoing direction
    /// so getReflectedVector can raycast from it.
    /// </summary>
    public Transform predictorXform;

    public Transform endMarker;

    public float missileSpeed;
    public Transform gunFirePoint;

    public Vector3 shellOffset;
    public Vector3 shellForce;
    public Vector3 shellTorque;
    public float shellForceVariance;
    /// <summary>
    /// Shell casings and explosion marks further than these distances behind playerForward are
    /// destroyed in wrappingPhase.
    /// </summary>
    public float shellDestroyZ;
    public float exploMarkDestroyZ;
    public Transform firePointAnchor;
	public float missileEndZ;

    public LayerMask hitLayers;
    public LayerMask playerLayer;
    /// <summary>
    /// predictShot waits yieldOnWhile seconds on the iteration where the running rayCount equals
    /// maxRayYield.
    /// </summary>
    public int maxRayYield;
    public float yieldOnWhile;
    /// <summary>
    /// Parent for spawned missiles, shells, marks and debug lines.
    /// </summary>
    public Transform gizmosGrp;

    public GameObject debugLineMaster;
    /// <summary>
    /// Off-screen position used to park masters, markers and the passthrough line.
    /// </summary>
    public Vector3 hidePos;

    /// <summary>
    /// One entry per simultaneous shot; hits[0] is the start at the gun and each later entry is a
    /// predicted contact.
    /// </summary>
    public shotData[] shots;

    /// <summary>
    /// Becomes true on the first Update after GameFlowManager.Inst exists; nothing else runs until
    /// then.
    /// </summary>
    bool instActive;

    public bool launched;

    bool gotX;
    /// <summary>
    /// predictionComplete is set by predictShot when no shot is still predicting; shotPrepped makes
    /// prepShot run once per shot.
    /// </summary>
    bool predictionComplete;
    bool shotPrepped;
    /// <summary>
    /// True between touches, so the first frame of a new press starts a fresh shot instead of
    /// continuing an aim.
    /// </summary>
    bool noTouch;
    /// <summary>
    /// Set when a key skips the opening, so the touch that did it cannot start aiming; cleared when
    /// all touches end off the UI.
    /// </summary>
    bool preventInput;
    bool inputUp;
    bool shotCancelled;
    /// <summary>
    /// False from the moment a shot is committed until the last shot's start hit fires in
    /// shotAction; moveOnX waits for it.
    /// </summary>
    bool allFired;
    /// <summary>
    /// Set by LateUpdate while the torso is still rotating toward its goal; replayShot and
    /// shootingPhase wait until it clears.
    /// </summary>
    bool turning;
    /// <summary>
    /// Set when a prediction ray hits nothing; it ends the predictShot loop and blocks committing
    /// the shot.
    /// </summary>
    bool noRayHit;
    bool moveGoalSet;
    /// <summary>
    /// Forces castInputRay to rerun the prediction even if the aim point did not change.
    /// </summary>
    bool firstInput;
    bool playerPaused;
    bool openSet;
    /// <summary>
    /// replaying marks a menu replay; replayOver is set when every loaded entry has been fired;
    /// replayReload keeps the reload animation from being restarted.
    /// </summary>
    bool replaying;
    bool replayOver;
    bool replayReload;
    /// <summary>
    /// Makes the skid mark set up only once per slide; cleared by endTurn and by the death and
    /// continue paths.
    /// </summary>
    bool skidSet;
    bool ressing;
    /// <summary>
    /// Set by loadReplay when the replay contains a continue entry; at the end of the replay it
    /// chooses continuing over notcontinuing.
    /// </summary>
    bool replayRes;
    /// <summary>
    /// Make the skill roll and X choice, and the autoRun shot, happen once per turn; shootingPhase
    /// clears both.
    /// </summary>
    bool gotShotFactors;
    bool gotAutoShot;
    /// <summary>
    /// firstWeaponHit is true until the first predicted contact of a shot; firstTarget is true
    /// until its first enemy or bonus contact. Both gate skill-shot effects.
    /// </summary>
    bool firstWeaponHit;
    bool firstTarget;
    bool passthroughLineON;

    /// <summary>
    /// activeEnemies index of the first enemy hit, or -1; that enemy is left out of the reaction
    /// reset in predictShot.
    /// </summary>
    int firstHitEnemy;
    int replayCount;
    int rayCount;
    /// <summary>
    /// Board tile size copied from EnvManager at launch; used for forward steps, wrapping and
    /// column maths.
    /// </summary>
    int tileSize;
	int moveCount;
    /// <summary>
    /// activeEnemies index of the enemy that reached the player's row, or -1.
    /// </summary>
    int thisKiller;

    /// <summary>
    /// X of shot 0's stop contact, clamped to ±playerMaxX.
    /// </summary>
    float shotEndX;
    float laserDist;
    float skidAlpha;
    /// <summary>
    /// playerStartX is where the current slide began, for skid length; playerResultX is the X the
    /// player slides to this turn.
    /// </summary>
    float playerStartX;
    float playerResultX;
    float delayTimer;
    float endTimer;
    float fogScroll;
    /// <summary>
    /// X the killer slides to, which is the player's X when checkForDeath ran.
    /// </summary>
    float killerGoalX;

    Vector2 inputPos;
    Vector3 lastInput;
    Vector3 forwardGoal;
    Color laserCol;

    /// <summary>
    /// Extra rotations multiplied onto the torso and head bones each LateUpdate; the Actual values
    /// chase the Goal values.
    /// </summary>
    Quaternion torsoActual;
    Quaternion torsoGoal;
    Quaternion headActual;
    Quaternion headGoal;

    /// <summary>
    /// Layer masks copied from the managers at launch and used to classify hits by the hit object's
    /// layer bit.
    /// </summary>
    LayerMask voxelLayer;
    LayerMask enemyLayer;
    LayerMask envLayer;
    LayerMask bonusLayer;

    /// <summary>
    /// Animator parameter names; playerReload, playerFire, playerWalking, playerDeath and
    /// playerRise are bools and playerFiringFire is a trigger.
    /// </summary>
    string ac_playerReload = "playerReload";
	string ac_playerFire = "playerFire";
	string ac_playerFiringFire = "playerFiringFire";
	string ac_playerWalking = "playerWalking";
	string ac_playerDeath = "playerDeath";
	string ac_playerRise = "playerRise";
	/// <summary>
	/// Tags getPlayer looks for among the spawned character's children.
	/// </summary>
	string animTag = "playerAnim";
	string headTag = "playerHead";
	string torsoTag = "playerTorso";
	string playerTag = "playerMesh";
	string scopeTag = "playerScope";
	string particleTag = "playerParticles";

	Camera gameCamera;

    Renderer shotArrowRen;
	Renderer arrowTipRen;

    Ray inputRay;
    RaycastHit inputHit;
    RaycastHit ballHit;

    GameObject thisRes;
	Transform deathFXform;
	Transform scopePoint;
    ParticleSystem playerParticles;

    /// <summary>
    /// Missile pool; missiles[s] flies shots[s], so both lists must be the same length, which
    /// resetShot keeps true.
    /// </summary>
    List<missileData> missiles;
    List<GameObject> debugLines;
    List<GameObject> shellCasings;
    List<GameObject> explosionMarkers;

    /// <summary>
    /// Scratch result that getReflectedVector overwrites on every ray; predictShot copies its
    /// fields into a new hitData before the next ray.
    /// </summary>
    hitData thisHit;

	/// <summary>
	/// Area effects: shotgunSpread only reaches the hit target's row or column, and the two
	/// explosions reach everything in range.
	/// </summary>
	public enum aoeTypes
	{
		none,
		shotgunSpread,
		scigunExplosion,
		barrelExplosion
	}

	/// <summary>
	/// start marks the gun point; top and stop are matched by collider identity, the rest by layer.
	/// </summary>
	public enum hitTypes
	{
		start,
		voxel,
		enemy,
		bonus,
		env,
		top,
		stop,
		player
	}

	public enum weaponTypes
	{
		shotgun,
		rifle,
		dual,
		autoRifle,
		scigun
	}

	public class missileData
	{
		public GameObject obj;
		public Transform xform;
		public Renderer ren;
		public bool particlesPaused;
		public ParticleSystem[] shotParticles;
	}

    /// <summary>
    /// actionCount is the index of the hit point the missile is heading for; bounceCount counts
    /// predicted contacts; kills counts predicted kills for endTurn's progress counters.
    /// </summary>
    public class shotData
    {
        public bool active;
        public int actionCount;
        public bool predicting;
        public int bounceCount;

        public int kills;

		public List<hitData> hits;
    }

    /// <summary>
    /// dist is the cumulative path length from the gun, including the shot's start offset; sHits
    /// holds the area hits triggered at this contact.
    /// </summary>
    public class hitData
    {
		public float dist;
		public bool passthrough;
        public Vector3 reflectedVector;
        public Vector3 hitPoint;
        public Vector3 hitNormal;
        public Collider hitCollider;
        public GameObject hitObj;
		public bool shieldHit;
		public bool helmetHit;
		public bool kill;
		public hitTypes hitType;
		public int hitID;
		public List<sHitData> sHits;
    }

	public class sHitData
	{
		public int hitID;
		public hitTypes hitType;
		public Vector3 hitNormal;
		public aoeTypes aoeType;
	}

	/// <summary>
	/// Returned by the managers' predict methods; boardX and boardZ give the target's board cell
	/// for spread filtering.
	/// </summary>
	public class hitResult
	{
		public int hitID;
		public bool passThrough;
		public bool kill;
		public bool shieldHit;
		public bool helmetHit;

		public bool bonusExplosion;
		public Vector3 worldPos;
		public int boardX;
		public int boardZ;
	}

	List<replayShotData> replayShots;

	/// <summary>
	/// num is the shot count, with -1 marking a continue and 0 the placeholder entry from
	/// openingPhase; angle is in degrees; info is written as 0 here.
	/// </summary>
	public class replayShotData
	{
		public int num;
		public float angle;
		public int info;
	}

    /// <summary>
    /// Caches renderers, hides the arrow and masters, and sets up the lists that later phases
    /// assume are non-null.
    /// </summary>
    void Awake()
    {
        Inst = this;

        shotReady = false;
        firstInput = true;

        shotArrowRen = shotArrow.GetComponent<Renderer>();
        shotArrowRen.enabled = false;

		arrowTipRen = arrowTip.GetComponent<Renderer>();
        arrowTipRen.enabled = false;

        shotActive = false;
        debugLines = new List<GameObject>();

        thisHit = new hitData();
        missiles = new List<missileData>();

        shellCasingMaster.transform.position = hidePos;
        exploMarkMaster.transform.position = hidePos;
        endMarker.position = hidePos;

        moveCount = startMoveCount;

        // Starts true so LateUpdate can return the torso to rest before any shot has been fired.
        allFired = true;

        replayShots = new List<replayShotData>();
        shellCasings = new List<GameObject>();
        explosionMarkers = new List<GameObject>();

        noTouch = true;
        playerResultX = 0;

        // Copies both materials so the per-frame SetColor fades change this object's copies
        // instead of the shared assets.
        skidMarkMat = Instantiate<Material>(skidMarkMat);
        skidMarkXform.GetComponent<Renderer>().sharedMaterial = skidMarkMat;

		lineFXMat = Instantiate<Material>(lineFXMat);
		passthroughLine.sharedMaterial = lineFXMat;
    }

    /// <summary>
    /// Closes a turn: a shot bonus that was used is consumed back to 1, the best combo is kept, and
    /// each shot with 2 or more kills adds to gameProgress1 and with 4 or more also to
    /// gameProgress2. Play then moves to enemySpawn unless already ending. Collected ammo adds to
    /// the bonus, capped at 6: bonus 1 plus 3 ammo gives 4, bonus 5 plus 3 gives 6.
    /// </summary>
    void endTurn()
    {
        skidSet = false;

		if(UIManager.Inst.useShotBonus)
		{
			UIManager.Inst.currentShotBonus = 1;
			UIManager.Inst.useShotBonus = false;
		}

		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
		{
			if(UIManager.Inst.currentCombo > GameFlowManager.Inst.currentBestCombo)
			{
				GameFlowManager.Inst.currentBestCombo = UIManager.Inst.currentCombo;
			}

			for(int s = 0; s < numShots; s++)
			{
				if(shots[s].kills >= 2)
				{
					GameFlowManager.Inst.gameProgress1++;
				}

				if(shots[s].kills >= 4)
				{
					GameFlowManager.Inst.gameProgress2++;
				}
			}
		}

		if(GameFlowManager.Inst.playingState != GameFlowManager.playingStates.ending)
		{
			GameFlowManager.Inst.playingState = GameFlowManager.playingStates.enemySpawn;
		}

		if(BonusManager.Inst.collectedAmmo > 0)
		{
			UIManager.Inst.currentShotBonus = Mathf.Min(6, UIManager.Inst.currentShotBonus + BonusManager.Inst.collectedAmmo);

			BonusManager.Inst.collectedAmmo = 0;
			UIManager.Inst.gotShotBonus = true;
		}
	}

	/// <summary>
	/// Raycasts the UI event system at the mouse position and reports whether any UI element lies
	/// under it.
	/// </summary>
	bool IsPointerOverUIObject()
	{
		PointerEventData eventData = new PointerEventData(EventSystem.current);
		eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData, results);
		
		return results.Count > 0;
	}

    /// <summary>
    /// The four branches cover every mix of over-UI and touch count, so inputDown is true only on
    /// frames with at least one touch, which keeps GetTouch(0) in range. Then a new press starts a
    /// shot, a held press aims through castInputRay, and a release commits the aim.
    /// </summary>
    void getAimInput()
    {
		bool overUI = IsPointerOverUIObject();

		if(!overUI && Input.touchCount > 0)
		{
			inputDown = true;
			inputUp = false;
		}

		else if(!overUI && Input.touchCount <= 0)
		{
			inputDown = false;
			inputUp = true;
			preventInput = false;
		}

		else if(overUI && Input.touchCount > 0)
		{
			cancelShot();
			inputDown = false;
		}

		else if(overUI && Input.touchCount <= 0)
		{
			inputDown = false;
			inputUp = true;
			noTouch = true;
		}

        
		if(!overUI && inputDown)
        {
            inputPos = Input.GetTouch(0).position;
        }

        // First frame of a press: reset the combo, take the shot count from the bonus or 1, add
        // one for a dual skill shot, and rebuild shots and missiles.
        if (inputDown && noTouch && !preventInput)
        {
			if(UIManager.Inst.currentCombo != 0)
			{
				UIManager.Inst.currentCombo = 0;
			}

			if(UIManager.Inst.useShotBonus)
			{
				numShots = UIManager.Inst.currentShotBonus;
			}
			else
			{
				numShots = 1;
			}

			if(skillShot && weapon == weaponTypes.dual)
			{
				numShots++;
			}

			resetShot();

			noTouch = false;
        }

        else if (inputDown && !inputUp && !noTouch && !preventInput)
        {
            castInputRay(inputPos);
        }

        else if (!inputDown && inputUp && !noTouch && !preventInput)
        {
            noTouch = true;

			CameraManager.Inst.aimGoal = 0;

			// Only commits if an aim resolved and the last prediction ray hit something; the
			// running predictShot coroutine finishes the path and shootingPhase waits for it.
			if(shotReady && !noRayHit)
			{
                // The angle stored here is already snapped to 1/replayAccuracy, so the integer
                // written by recordReplay reproduces it exactly.
                replayShotData newShot = new replayShotData();
					newShot.angle = shotArrow.localEulerAngles.y;

				newShot.num = numShots;
				newShot.info = 0;
				replayShots.Add(newShot);

                allFired = false;
                firstInput = true;
                shotPrepped = false;

                if(drawDebugLines || laserSiteON)
                {
                    for(int i = 0; i < debugLines.Count; i++)
                    {
                        DestroyImmediate(debugLines[i]);
                    }

                    debugLines.Clear();
                }

                if(drawDebugEnd)
                {
                    endMarker.GetComponent<Renderer>().enabled = false;
                }
            
                shotArrowRen.enabled = false;
                arrowTipRen.enabled = false;
                shotReady = false;

                GameFlowManager.Inst.playingState = GameFlowManager.playingStates.shooting;
			}
        }
    }

    /// <summary>
    /// Turns a screen point into a clamped ground aim point, snaps the arrow's yaw, places the
    /// arrow and tip, and restarts prediction when the aim moved. If the ray misses inputLayer the
    /// aim is cancelled.
    /// </summary>
    void castInputRay(Vector2 screenPoint)
    {
        inputRay = gameCamera.ScreenPointToRay(screenPoint);
        
        if (Physics.Raycast(inputRay, out inputHit, gameCamera.farClipPlane, inputLayer))
        {
            inputPosition = inputHit.point;
            inputPosition.x = Mathf.Clamp(inputPosition.x, -aimEdgeX, aimEdgeX);
            inputPosition.y = 0;

            inputPosition.z = Mathf.Max(inputPosition.z, minShotZ + playerXform.position.z);

            shotReady = true;
            
            Vector3 looker = new Vector3(playerXform.position.x, arrowHeight, playerXform.position.z);
            Vector3 target = new Vector3(inputPosition.x, arrowHeight, inputPosition.z);

			//LookAt snapping
            shotArrow.position = looker;
                shotArrow.LookAt(target);

            // Snap: with replayAccuracy 10 a LookAt yaw of 23.47 gives RoundToInt(234.7)=235 and
            // 23.5 degrees.
            int snapRot = Mathf.RoundToInt(shotArrow.localEulerAngles.y * replayAccuracy);
            float snapAngle = (float)snapRot / (float)replayAccuracy;
            shotArrow.localEulerAngles = new Vector3(0, snapAngle, 0);

            shotArrow.localScale = new Vector3(1, 1, arrowLength);

            firePointAnchor.rotation = shotArrow.rotation;

            arrowTip.rotation = shotArrow.rotation;
                arrowTip.position = (arrowTip.forward * arrowLength) 
                    + new Vector3(playerXform.position.x, arrowHeight - 0.1f, playerXform.position.z);

            shotArrowRen.enabled = true;
            arrowTipRen.enabled = true;

            // The comparison uses the unsnapped aim point, so any movement of the touch restarts
            // prediction even if the snapped angle is unchanged.
            if (inputPosition != lastInput || firstInput)
            {
				// Converts the 0..360 yaw to a signed angle, so 350 becomes -10 before dividing by
				// camAimFactor.
				if(snapAngle > 180)
				{
					snapAngle -= 360;
				}

				CameraManager.Inst.aimGoal = snapAngle / camAimFactor;

                if(drawDebugLines || laserSiteON)
                {
                    for(int i = 0; i < debugLines.Count; i++)
                    {
                        DestroyImmediate(debugLines[i]);
                    }
                    debugLines.Clear();
                }

                predictionComplete = false;

                // Enemies and bonuses are re-enabled and the hit state reset before each fresh
                // prediction, because predictShot and the managers' predict calls work on that
                // state.
                EnemyManager.Inst.enableEnemies();
                BonusManager.Inst.enableBonuses();

                resetHits();

                StartCoroutine("predictShot");

                firstInput = false;
                lastInput = inputPosition;
            }
        }

        else
        {
            cancelShot();
        }
    }

    /// <summary>
    /// Raycasts along the transform's forward, stores the contact in thisHit and mirrors the
    /// direction off the surface normal with its Y removed so paths stay level. The type is found
    /// by layer in the order enemy, env, bonus, voxel, then by comparing the collider with topWall
    /// and rearStop.
    /// </summary>
    void getReflectedVector(Transform thisXform)
    {
        noRayHit = false;

        if (Physics.Raycast(thisXform.position, thisXform.forward, out ballHit, maxMissileRayLength, hitLayers))
        {
			thisHit.hitNormal = ballHit.normal;
			thisHit.hitPoint = ballHit.point;
			thisHit.hitCollider = ballHit.collider;
			thisHit.hitObj = thisHit.hitCollider.gameObject;

            thisHit.reflectedVector = Vector3.Reflect(thisXform.forward, thisHit.hitNormal);

			thisHit.reflectedVector = new Vector3(thisHit.reflectedVector.x, 0f, thisHit.reflectedVector.z);

			int objMask = 1 << thisHit.hitObj.layer;
			if((enemyLayer.value & objMask) > 0)
			{
				thisHit.hitType = hitTypes.enemy;
			}

			else if((envLayer.value & objMask) > 0)
            {
				thisHit.hitType = hitTypes.env;
            }

            else if((bonusLayer.value & objMask) > 0)
			{
				thisHit.hitType = hitTypes.bonus;
			}

            else if((voxelLayer.value & objMask) > 0)
			{
				thisHit.hitType = hitTypes.voxel;
            }

			else if(thisHit.hitCollider == topWall)
			{
				thisHit.hitType = hitTypes.top;
			}

			else if(thisHit.hitCollider == rearStop)
			{
				thisHit.hitType = hitTypes.stop;
			}
			
        }

		else
		{
			noRayHit = true;
		}
    }

    /// <summary>
    /// Resets per-prediction state and seeds each shot with a start hit at the gun along the arrow;
    /// start dist is shotSeperation*s, so with 2 the shots start at 0, 2 and 4. Needs resetShot to
    /// have created shots[s].hits first.
    /// </summary>
    void resetHits()
    {
		firstHitEnemy = -1;
        firstWeaponHit = true;
		firstTarget = true;

		laserDist = 0;
		laserCol = laserStartCol;
		noRayHit = false;

        for(int s = 0; s < numShots; s++)
        {
            shots[s].hits.Clear();
            shots[s].active = false;
            shots[s].actionCount = 0;
            shots[s].predicting = true;
            shots[s].bounceCount = 0;
            shots[s].kills = 0;

            hitData startHit = new hitData();
                startHit.hitPoint = gunFirePoint.position;
                startHit.reflectedVector = shotArrow.forward;
                startHit.dist = shotSeperation * s;

                startHit.hitObj = null;
                startHit.hitNormal = Vector3.zero;
                startHit.hitCollider = null;
                startHit.hitType = hitTypes.start;
                startHit.sHits = new List<PlayerManager.sHitData>();
				startHit.shieldHit = false;
				startHit.helmetHit = false;
				startHit.kill = false;
				startHit.hitID = 0;

            shots[s].hits.Add(startHit);
        }
    }

    /// <summary>
    /// Rebuilds shots for numShots and grows or shrinks the missile pool to match; new missiles are
    /// named by index and hidden until their start hit fires.
    /// </summary>
    void resetShot()
    {
        shots = new shotData[numShots];

        for(int s = 0; s < numShots; s++)
        {
            shots[s] = new shotData();
                shots[s].predicting = true;
                shots[s].kills = 0;
                shots[s].hits = new List<hitData>();
        }

        if(numShots > missiles.Count)
        {
            for(int m = missiles.Count; m < numShots; m++)
            {
                missileData newMissile = new missileData();
                    newMissile.obj = Instantiate(missileMasters[missileID], Vector3.zero, Quaternion.identity) as GameObject;
                        newMissile.obj.name = "missile_" + m.ToString();
                    newMissile.xform = newMissile.obj.transform;
                        newMissile.xform.SetParent(gizmosGrp);
                    newMissile.ren = newMissile.xform.GetComponentInChildren<Renderer>();
                    newMissile.ren.enabled = false;
                    newMissile.shotParticles = newMissile.xform.GetComponentsInChildren<ParticleSystem>();
                missiles.Add(newMissile);
            }
        }

        else if(numShots < missiles.Count)
        {
            // Removes from the end so the remaining indices still line up with shots.
            for(int m = missiles.Count - 1; m >= numShots; m--)
            {
                Destroy(missiles[m].obj);
                missiles.RemoveAt(m);
            }
        }
    }

    void cancelShot()
    {
        firstInput = true;

        shotArrowRen.enabled = false;
        arrowTipRen.enabled = false;

        shotReady = false;

        if(drawDebugLines || laserSiteON)
        {
            for(int i = 0; i < debugLines.Count; i++)
            {
                DestroyImmediate(debugLines[i]);
            }

            debugLines.Clear();
        }
    }

    /// <summary>
    /// Puts each missile dist ahead of the gun along the shot direction; it must fly back to the
    /// gun point, hits[0], before firing. In a menu replay delayTimer starts at shotDelay so
    /// shootingPhase skips the wait; otherwise it waits the full shotDelay.
    /// </summary>
    void prepShot()
    {
        for(int s = 0; s < numShots; s++)
        {
            missiles[s].xform.position = shots[s].hits[0].hitPoint;
            missiles[s].xform.forward = shots[s].hits[0].reflectedVector;
            missiles[s].xform.Translate(0f, 0f, shots[s].hits[0].dist);

            shots[s].active = true;
        }

		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
		{
			delayTimer = shotDelay;

		}

		else
		{
			delayTimer = 0f;
		}

        // Prediction consumed the target state and the first flags, so they are restored before
        // shotAction applies the real hits.
        EnemyManager.Inst.enableEnemies();
        BonusManager.Inst.enableBonuses();

        firstWeaponHit = true;
        firstTarget = true;
    }

    /// <summary>
    /// Spawns a shell at the gun and throws it with one random vector added to both force and
    /// torque: x between 0 and 2v, y between -v and v, z between -2v and 0, where v is
    /// shellForceVariance.
    /// </summary>
    void ejectShell(Vector3 offset)
    {
        GameObject shellCasingClone = Instantiate(shellCasingMaster, gunFirePoint.position + shellOffset + offset, gunFirePoint.rotation) as GameObject;
        shellCasings.Add(shellCasingClone);
        shellCasingClone.transform.SetParent(gizmosGrp);
        shellCasingClone.name = "shellCasingClone";
        Vector3 shellRandom = new Vector3(
            Random.Range(0, shellForceVariance * 2),
            Random.Range(-shellForceVariance, shellForceVariance),
            Random.Range(-shellForceVariance * 2, 0));

        shellCasingClone.GetComponent<Rigidbody>().isKinematic = false;
        shellCasingClone.GetComponent<Rigidbody>().AddRelativeForce(shellForce + shellRandom, ForceMode.Impulse);
        shellCasingClone.GetComponent<Rigidbody>().AddRelativeTorque(shellTorque + shellRandom, ForceMode.Impulse);
    }

    /// <summary>
    /// Extends the shot whose last point has the smallest cumulative dist, one ray per iteration,
    /// so contacts are resolved in the order missiles reach them. With offsets 0 and 2, shot 0 goes
    /// first; if its next contact is at 5, shot 1 (at 2) goes next. The loop stops when every shot
    /// reaches the stop wall or a ray misses.
    /// </summary>
    IEnumerator predictShot()
    {
        while(!predictionComplete && !noRayHit)
        {
            int nextShot = 0;
            float shortestDist = Mathf.Infinity;

            // Scanning from the last shot down with a strict comparison makes ties go to the
            // higher index.
            for(int s = numShots-1; s >= 0; s--)
            {
                if(shots[s].predicting && shots[s].hits[shots[s].hits.Count - 1].dist < shortestDist)
                {
                    shortestDist = shots[s].hits[shots[s].hits.Count - 1].dist;
                    nextShot = s;
                }
            }

            predictorXform.position = shots[nextShot].hits[shots[nextShot].hits.Count - 1].hitPoint;
            predictorXform.forward = shots[nextShot].hits[shots[nextShot].hits.Count - 1].reflectedVector;

            getReflectedVector(predictorXform);

            rayCount++;
            if(rayCount == maxRayYield)
            {
                yield return new WaitForSeconds(yieldOnWhile);
            }

            if(nextShot == 0 && drawDebugLines)
            {
                GameObject newLine = Instantiate(debugLineMaster, Vector3.zero, Quaternion.identity) as GameObject;
                newLine.transform.SetParent(gizmosGrp);
                LineRenderer lineLR = newLine.GetComponent<LineRenderer>();
                    Vector3 lineStart = new Vector3(predictorXform.position.x, gunFirePoint.position.y, predictorXform.position.z);
                    Vector3 lineEnd = new Vector3(thisHit.hitPoint.x, gunFirePoint.position.y, thisHit.hitPoint.z);

                lineLR.SetPositions(new Vector3[]{lineStart, lineEnd});

                debugLines.Add(newLine);

            }

            hitData newHit = new hitData();
                newHit.hitPoint = thisHit.hitPoint;
                newHit.passthrough = false;

            if(shots[nextShot].hits.Count > 0)
            {
                newHit.hitPoint.y = Random.Range(minHitY, maxHitY);
            }

            newHit.hitNormal = thisHit.hitNormal;
            newHit.hitObj = thisHit.hitObj;
            newHit.hitCollider = thisHit.hitCollider;
            newHit.hitType = thisHit.hitType;
            newHit.sHits = new List<sHitData>();
            // Cumulative distance: a previous dist of 2 plus a 5-unit segment gives 7.
            newHit.dist = shots[nextShot].hits[shots[nextShot].hits.Count - 1].dist 
                + (thisHit.hitPoint - shots[nextShot].hits[shots[nextShot].hits.Count - 1].hitPoint).magnitude;

            // Laser colour fades per segment: each channel drops by its starting value /
            // laserMaxDist times the new hit's cumulative dist; with red 1, laserMaxDist 50 and
            // dist 10, red falls by 0.2. A stop contact ends the line in black.
            if(nextShot == 0 && laserSiteON && laserDist < laserMaxDist && scopePoint != null)
			{
				GameObject newLine = Instantiate(debugLineMaster, Vector3.zero, Quaternion.identity) as GameObject;
				newLine.transform.SetParent(gizmosGrp);
				LineRenderer lineLR = newLine.GetComponent<LineRenderer>();
					Vector3 lineStart = new Vector3(predictorXform.position.x, scopePoint.position.y, predictorXform.position.z);

					// The first laser segment starts at the scope itself; later ones start at the
					// previous contact at scope height.
					if(debugLines.Count == 0)
					{
						lineStart = scopePoint.position;
					}

					Vector3 lineEnd = new Vector3(thisHit.hitPoint.x, scopePoint.position.y, thisHit.hitPoint.z);

				lineLR.SetPositions(new Vector3[]{lineStart, lineEnd});

				debugLines.Add(newLine);

				Color lineStartCol = laserCol;
				
				float laserR = laserCol.r - laserStartCol.r/laserMaxDist*(newHit.dist);
				float laserG = laserCol.g - laserStartCol.g/laserMaxDist*(newHit.dist);
				float laserB = laserCol.b - laserStartCol.b/laserMaxDist*(newHit.dist);
					Color lineEndCol = new Color(laserR, laserG, laserB);

				if(newHit.hitType == hitTypes.stop)
				{
					lineEndCol = Color.black;
				}

				lineLR.SetColors(lineStartCol, lineEndCol);

				laserCol = lineEndCol;

				laserDist += newHit.dist;
			}

			// Target contacts ask the managers for the outcome. A skill shot's first target, or
			// any target while alwaysThrough is on, is forced to die, and an autoRifle skill turns
			// alwaysThrough on so later targets are passed through too.
			if(newHit.hitType == hitTypes.enemy || newHit.hitType == hitTypes.bonus)
			{
				hitResult thisHitResult = new hitResult();

				bool alwaysKill = false;

				if(alwaysThrough)
				{
					alwaysKill = true;
				}

				bool exploded = false;

				if(firstTarget && skillShot)
				{
					alwaysKill = true;

					if(weapon == weaponTypes.autoRifle)
					{
						alwaysThrough = true;
					}
				}

				if(newHit.hitType == hitTypes.enemy)
				{
				 	thisHitResult = EnemyManager.Inst.predictHitEnemy(newHit.hitObj, newHit.hitNormal, newHit.hitPoint, firstTarget, firstWeaponHit, alwaysKill);

					if(thisHitResult.kill)
					{
						shots[nextShot].kills++;
					}

					if(firstWeaponHit)
					{
						firstHitEnemy = thisHitResult.hitID;
					}
				}

				else if(newHit.hitType == hitTypes.bonus)
				{
					thisHitResult = BonusManager.Inst.predictHitBonus(newHit.hitObj);

					// An exploding bonus adds its barrel area hits here, which also stops the
					// skill-shot area below from replacing them.
					if(thisHitResult.bonusExplosion)
					{
						newHit.sHits = predictAOE(thisHitResult.worldPos, BonusManager.Inst.barrelExplosionRange, newHit.hitNormal,
							thisHitResult.boardX, thisHitResult.boardZ, aoeTypes.barrelExplosion);

						exploded = true;
					}
				}

				newHit.passthrough = thisHitResult.passThrough;
				newHit.hitID = thisHitResult.hitID;
				newHit.kill = thisHitResult.kill;
				newHit.helmetHit = thisHitResult.helmetHit;
				newHit.shieldHit = thisHitResult.shieldHit;

				if(alwaysThrough)
				{
					newHit.passthrough = true;
				}

				// First-target skill effects: scigun adds an explosion and shotgun a row or column
				// spread, both using scienceXplodRange.
				if(firstTarget && skillShot && !exploded)
				{
					if(weapon == weaponTypes.scigun)
					{
						newHit.sHits =
							predictAOE(thisHitResult.worldPos, scienceXplodRange, newHit.hitNormal,
							thisHitResult.boardX, thisHitResult.boardZ, aoeTypes.scigunExplosion);
					}

					else if(weapon == weaponTypes.shotgun)
					{
						newHit.sHits =
							predictAOE(thisHitResult.worldPos, scienceXplodRange, newHit.hitNormal,
							thisHitResult.boardX, thisHitResult.boardZ, aoeTypes.shotgunSpread);
					}
				}

				firstTarget = false;
			}

			else if(alwaysThrough)
			{
				alwaysThrough = false;
			}

            // A passthrough keeps the previous direction, so the path continues straight through
            // the target; otherwise it follows the reflected direction.
            if(!newHit.passthrough)
            {
                newHit.reflectedVector = thisHit.reflectedVector;
            }

			else
			{
				newHit.reflectedVector = shots[nextShot].hits[shots[nextShot].hits.Count - 1].reflectedVector;
			}

			// The stop wall ends that shot's prediction; shot 0's stop X is also kept in shotEndX.
			if(newHit.hitType == hitTypes.stop)
			{
				shots[nextShot].predicting = false;

				if(nextShot == 0)
				{
					shotEndX = newHit.hitPoint.x;
					shotEndX = Mathf.Clamp(shotEndX, -playerMaxX, playerMaxX);
				}
			}

			// On a shot's first contact, enemies other than the first one hit stop their reacting
			// animation and restart idle at a random point.
			if(firstWeaponHit)
			{
				for(int e = 0; e < EnemyManager.Inst.activeEnemies.Count; e++)
				{
					if(e != firstHitEnemy)
					{
						if(EnemyManager.Inst.activeEnemies[e].anim.GetBool("reacting"))
						{
							float animRestart = Random.Range(0, 1f);
							EnemyManager.Inst.activeEnemies[e].anim.SetFloat("idleTime", animRestart);
							EnemyManager.Inst.activeEnemies[e].anim.SetBool("reacting", false);
						}
					}
				}

				firstWeaponHit = false;
			}

            shots[nextShot].hits.Add(newHit);

            shots[nextShot].bounceCount++;

			// Prediction is complete only when no shot is still predicting.
			bool shotFinished = true;
			for(int s = 0; s < numShots; s++)
			{
				if(shots[s].predicting)
				{
					shotFinished = false;
				}
			}

			if(shotFinished)
			{
				predictionComplete = true;
			}
        }
    }

	/// <summary>
	/// Collects the enemies, bonuses and player within range of origin as area hits. Each gets an
	/// axis normal from comparing the signed X and Z offsets: offset (3,1) gives (-1,0,0) and
	/// (-3,1) gives (0,0,-1). Exploding bonuses recurse with a barrel explosion at their position,
	/// and their secondaries are added before the bonus itself.
	/// </summary>
	List<sHitData> predictAOE(Vector3 origin, float range, Vector3 thisNormal, int thisX, int thisZ, aoeTypes aoeType)
	{
		List<sHitData> sHits = new List<sHitData>();

		Collider[] nearby = Physics.OverlapSphere(origin, range);
		for(int c = 0; c < nearby.Length; c++)
		{
			int objMask = 1 << nearby[c].gameObject.layer;

			if((enemyLayer.value & objMask) > 0 || (bonusLayer.value & objMask) > 0 || (playerLayer.value & objMask) > 0)
			{
				sHitData newSHit = new sHitData();

				GameObject thisObj = nearby[c].gameObject;
				float tZ = thisObj.transform.position.z - origin.z;
				float tX = thisObj.transform.position.x - origin.x;

				// The directly hit target is also inside the sphere; shotAction skips any area hit
				// whose hitID equals the contact's own.
				if(tX > tZ && tX > 0)
				{
					newSHit.hitNormal = new Vector3(-1,0,0);
				}

				else if(tX > tZ && tX <= 0)
				{
					newSHit.hitNormal = new Vector3(1,0,0);
				}

				else if(tZ >= tX && tZ > 0)
				{
					newSHit.hitNormal = new Vector3(0,0,-1);
				}

				else if(tZ >= tX && tZ <= 0)
				{
					newSHit.hitNormal = new Vector3(0,0,1);
				}

				newSHit.aoeType = aoeType;

				if((enemyLayer.value & objMask) > 0)
				{
					newSHit.hitType = hitTypes.enemy;

					if(aoeType == aoeTypes.barrelExplosion || aoeType == aoeTypes.scigunExplosion)
					{
						hitResult explodeHit = EnemyManager.Inst.predictHitEnemy(thisObj, newSHit.hitNormal, origin, false, false, true);
						newSHit.hitID = explodeHit.hitID;
						sHits.Add(newSHit);
					}

					else if(aoeType == aoeTypes.shotgunSpread)
					{
						// Spread example: with thisNormal (1,0,0) and thisX 3, only enemies with
						// boardX 3 are included.
						for(int e = 0; e < EnemyManager.Inst.activeEnemies.Count; e++)
						{
							if(EnemyManager.Inst.activeEnemies[e].obj == thisObj)
							{
								//horizontal kills are only vertical, vert kills are only horizontal
								if( ((thisNormal.x == 1 || thisNormal.x == -1) && EnemyManager.Inst.activeEnemies[e].boardX == thisX) ||
									((thisNormal.z == 1 || thisNormal.z == -1) && EnemyManager.Inst.activeEnemies[e].boardZ == thisZ))
								{
									hitResult explodeHit = EnemyManager.Inst.predictHitEnemy(thisObj, newSHit.hitNormal, origin, false, false, true);
									newSHit.hitID = explodeHit.hitID;
									sHits.Add(newSHit);
								}
							}
						}
					}
				}

				else if((bonusLayer.value & objMask) > 0)
				{
					newSHit.hitType = hitTypes.bonus;

					if(aoeType == aoeTypes.barrelExplosion || aoeType == aoeTypes.scigunExplosion)
					{
						hitResult explodeHit = BonusManager.Inst.predictHitBonus(thisObj);

						if(explodeHit.bonusExplosion)
						{
							List<sHitData> secondaries = predictAOE( explodeHit.worldPos, BonusManager.Inst.barrelExplosionRange, newSHit.hitNormal,
								explodeHit.boardX, explodeHit.boardZ, aoeTypes.barrelExplosion);

								sHits.AddRange(secondaries);
						}

						newSHit.hitID = explodeHit.hitID;
						sHits.Add(newSHit);
					}

					else if(aoeType == aoeTypes.shotgunSpread)
					{
						for(int b = 0; b < BonusManager.Inst.activeBonuses.Count; b++)
						{
							if(BonusManager.Inst.activeBonuses[b].obj == thisObj)
							{
								//horizontal kills are only vertical, vert kills are only horizontal
								if( ((thisNormal.x == 1 || thisNormal.x == -1) && BonusManager.Inst.activeBonuses[b].boardX == thisX) ||
									((thisNormal.z == 1 || thisNormal.z == -1) && BonusManager.Inst.activeBonuses[b].boardZ == thisZ))
								{
									newSHit.hitType = hitTypes.bonus;
									hitResult explodeHit = BonusManager.Inst.predictHitBonus(thisObj);

									if(explodeHit.bonusExplosion)
									{
										List<sHitData> secondaries = predictAOE( explodeHit.worldPos, BonusManager.Inst.barrelExplosionRange, newSHit.hitNormal,
											explodeHit.boardX, explodeHit.boardZ, aoeTypes.barrelExplosion);

											sHits.AddRange(secondaries);
									}

									newSHit.hitID = explodeHit.hitID;
									sHits.Add(newSHit);
								}
							}
						}
					}
				}
				
				else if((playerLayer.value & objMask) > 0)
				{
					// The player can only be caught by the two explosion types, never by the
					// spread.
					if(aoeType == aoeTypes.barrelExplosion || aoeType == aoeTypes.scigunExplosion)
					{
						newSHit.hitType = hitTypes.player;
						sHits.Add(newSHit);
					}
				}
			}
		}

		return sHits;
	}

    /// <summary>
    /// Each frame, moves every active missile toward its next stored point at missileSpeed;
    /// MoveTowards lands exactly on the target, so the equality test detects arrival. On arrival
    /// the index advances, the missile turns to the outgoing direction and the contact's effects
    /// are applied by type.
    /// </summary>
    void shotAction()
    {
        for(int s = 0; s < numShots; s++)
        {
            if(shots[s].active && missiles.Count > s)
            {
                Vector3 target = shots[s].hits[shots[s].actionCount].hitPoint;

                if(missiles[s].xform.position != target)
                {
                    missiles[s].xform.position = Vector3.MoveTowards(missiles[s].xform.position, target, missileSpeed * Time.deltaTime);
                }

                else
                {
                    int c = shots[s].actionCount;
                    shots[s].actionCount++;

                    missiles[s].xform.forward = shots[s].hits[c].reflectedVector;

                    // Start contact: the gun fires, the missile becomes visible, and a
                    // weapon-specific shell and sound play.
                    if(shots[s].hits[c].hitType == hitTypes.start)
                    {
                        gunFireParticles.Play();
                        missiles[s].ren.enabled = true;

                        for(int sp = 0; sp < missiles[s].shotParticles.Length; sp++)
                        {
                            missiles[s].shotParticles[sp].Play();
                        }

                        CameraManager.Inst.triggerShake(1);

                        // If the fire bool is already set from an earlier shot, the firing-fire
                        // trigger replays the shot animation.
                        playerAnim.ResetTrigger(ac_playerFiringFire);

                        if(playerAnim.GetBool(ac_playerFire))
                        {
                            playerAnim.SetTrigger(ac_playerFiringFire);
                        }

                        playerAnim.SetBool(ac_playerFire, true);

                        switch(weapon)
                        {
                            case weaponTypes.shotgun:
                            ejectShell(Vector3.zero);
                            AudioManager.Inst.playPriorityGameSound(2, playerXform.position.z);
                            break;
                            case weaponTypes.rifle:
                            ejectShell(Vector3.zero);
                            AudioManager.Inst.playPriorityGameSound(6, playerXform.position.z);
                            break;
                            case weaponTypes.dual:
                            secondFireParticles.Play();
                            ejectShell(Vector3.zero);
                            ejectShell(new Vector3(-8.7f, 0f, 0f));
                            AudioManager.Inst.playPriorityGameSound(4, playerXform.position.z);
                            break;
                            case weaponTypes.autoRifle:
                            ejectShell(Vector3.zero);
                            AudioManager.Inst.playPriorityGameSound(10, playerXform.position.z);
                            break;
                            case weaponTypes.scigun:
                            AudioManager.Inst.playPriorityGameSound(8, playerXform.position.z);
                            break;
                        }

                        // The last shot has the largest start offset and so fires last, which is
                        // why its start hit sets allFired.
                        if(s == numShots - 1)
                        {
                            allFired = true;
                        }
                    }

                    else if(shots[s].hits[c].hitType == hitTypes.top)
                    {
                        AudioManager.Inst.playPriorityGameSound(1, shots[s].hits[c].hitPoint.z);
                    }

                    else if(shots[s].hits[c].hitType == hitTypes.env)
                    {
						GameObject hitFX = Instantiate(wallHitFX, shots[s].hits[c].hitPoint, Quaternion.identity) as GameObject;
							hitFX.transform.forward = shots[s].hits[c].hitNormal;

                        AudioManager.Inst.playPriorityGameSound(1, shots[s].hits[c].hitPoint.z);
						CameraManager.Inst.triggerShake(0);
                        CameraManager.Inst.triggerJink(-1);
                    }

                    else if(shots[s].hits[c].hitType == hitTypes.voxel)
                    {
						VoxelManager.Inst.hitChunk(shots[s].hits[c].hitCollider, shots[s].hits[c].hitPoint, shots[s].hits[c].hitNormal);

						GameObject hitFX = Instantiate(wallHitFX, shots[s].hits[c].hitPoint, Quaternion.identity) as GameObject;
							hitFX.transform.forward = shots[s].hits[c].hitNormal;

                        AudioManager.Inst.playPriorityGameSound(1, shots[s].hits[c].hitPoint.z);
						CameraManager.Inst.triggerShake(0);
                        CameraManager.Inst.triggerJink(1);
                    }

                    else if(shots[s].hits[c].hitType == hitTypes.stop)
                    {
                        missiles[s].ren.enabled = false;

                        for(int sp = 0; sp < missiles[s].shotParticles.Length; sp++)
                        {
                            missiles[s].shotParticles[sp].Stop();
                        }

                        shots[s].active = false;
                        headGoal = Quaternion.identity;

                        AudioManager.Inst.playPriorityGameSound(1, shots[s].hits[c].hitPoint.z);
                    }

                    else if(shots[s].hits[c].hitType == hitTypes.enemy || shots[s].hits[c].hitType == hitTypes.bonus)
                    {
						bool fxComplete = false;

                        EnemyManager.deathTypes deathType = EnemyManager.deathTypes.shot;

						// firstTarget was reset by prepShot, so the skill effects land on the same
						// first target the prediction chose.
						if(firstTarget && skillShot)
						{
							if(weapon == weaponTypes.scigun)
							{
								deathType = EnemyManager.deathTypes.scienceExplosion;
								
								Vector3 sciFXpos = shots[s].hits[c].hitObj.transform.position;
								Instantiate(scienceXplodFX, sciFXpos, Quaternion.identity);
								CameraManager.Inst.triggerShake(4);
								markExplosion(sciFXpos, Random.Range(scienceMarkSizeMin, scienceMarkSizeMax));
								AudioManager.Inst.playPriorityGameSound(15, shots[s].hits[c].hitPoint.z);
								fxComplete = true;
							}
							
							else if(weapon == weaponTypes.shotgun)
							{
								// Finds up to two spread area hits and draws a spreadFX toward
								// each; their hitIDs index activeBonuses or activeEnemies. Only
								// the first line triggers shake and sound.
								int splitHit1 = -1;
								int splitHit2 = -1;

								for(int s2 = 0; s2 < shots[s].hits[c].sHits.Count; s2++)
								{
									if(splitHit1 == -1 && shots[s].hits[c].sHits[s2].aoeType == aoeTypes.shotgunSpread)
									{
										splitHit1 = s2;
									}

									else if(splitHit2 == -1 && shots[s].hits[c].sHits[s2].aoeType == aoeTypes.shotgunSpread)
									{
										splitHit2 = s2;
									}
								}

								if(splitHit1 != -1)
								{
									Vector3 emitPos = shots[s].hits[c].hitPoint;
									Vector3 splitTarget = Vector3.zero;

									if(shots[s].hits[c].sHits[splitHit1].hitType == hitTypes.bonus)
									{
										splitTarget = BonusManager.Inst.activeBonuses[shots[s].hits[c].sHits[splitHit1].hitID].xform.position;
									}
									
									else if(shots[s].hits[c].sHits[splitHit1].hitType == hitTypes.enemy)
									{
										splitTarget = EnemyManager.Inst.activeEnemies[shots[s].hits[c].sHits[splitHit1].hitID].xform.position;
									}

										emitPos.y = lineFXHeight;
										splitTarget.y = lineFXHeight;

									GameObject lineFX = Instantiate(spreadFX, emitPos, Quaternion.identity) as GameObject;
										lineFX.transform.LookAt(splitTarget);
										
										CameraManager.Inst.triggerShake(3);
                            			AudioManager.Inst.playPriorityGameSound(27, shots[s].hits[c].hitPoint.z);
                            			fxComplete = true;
								}

								if(splitHit2 != -1)
								{
									Vector3 emitPos = shots[s].hits[c].hitPoint;
									Vector3 splitTarget = Vector3.zero;

									if(shots[s].hits[c].sHits[splitHit2].hitType == hitTypes.bonus)
									{
										splitTarget = BonusManager.Inst.activeBonuses[shots[s].hits[c].sHits[splitHit2].hitID].xform.position;
									}
									
									else if(shots[s].hits[c].sHits[splitHit2].hitType == hitTypes.enemy)
									{
										splitTarget = EnemyManager.Inst.activeEnemies[shots[s].hits[c].sHits[splitHit2].hitID].xform.position;
									}

										emitPos.y = lineFXHeight;
										splitTarget.y = lineFXHeight;

									GameObject lineFX = Instantiate(spreadFX, emitPos, Quaternion.identity) as GameObject;
										lineFX.transform.LookAt(splitTarget);
								}
							}

							else if(weapon == weaponTypes.autoRifle)
							{
								// Finds the first non-passthrough contact from here on and, if it
								// lies beyond this one, draws the passthrough line between them.
								Vector3 lineStart = shots[s].hits[c].hitPoint;
									lineStart.y = lineFXHeight;

								int firstSolidHit = -1;

								for(int h = c; h < shots[s].hits.Count; h++)
								{
									if(firstSolidHit == -1 && shots[s].hits[h].passthrough == false)
									{
										firstSolidHit = h;
									}
								}

								if(firstSolidHit != -1 && firstSolidHit > c)
								{
									Vector3 lineEnd = shots[s].hits[firstSolidHit].hitPoint;
										lineEnd.y = lineFXHeight;

									lineFXMat.SetColor("_Color", lineFXCol);

									passthroughLine.SetPositions(new Vector3[]{lineStart, lineEnd});
									passthroughLineON = true;

									CameraManager.Inst.triggerShake(3);
                            		AudioManager.Inst.playPriorityGameSound(28, shots[s].hits[c].hitPoint.z);
                            		fxComplete = true;
								}
							}
						}

						if(shots[s].hits[c].hitType == hitTypes.enemy)
						{
							EnemyManager.Inst.hitEnemy(shots[s].hits[c], firstTarget, deathType);
						}     

						else if(shots[s].hits[c].hitType == hitTypes.bonus)
						{
							BonusManager.Inst.hitBonus(shots[s].hits[c].hitID);
						}

						aoeTypes playerAOEDeath = aoeTypes.none;

						// Area hits are applied after the direct hit; enemies get a built kill hit
						// whose death type follows the area type, and a player hit is only noted
						// so the instant death happens after the loop.
						for(int sH = 0; sH < shots[s].hits[c].sHits.Count; sH++)
						{
							if(shots[s].hits[c].sHits[sH].hitID != shots[s].hits[c].hitID)
							{
								if(playerAOEKill && shots[s].hits[c].sHits[sH].hitType == hitTypes.player)
								{
									playerAOEDeath = shots[s].hits[c].sHits[sH].aoeType;
								}

								else if(shots[s].hits[c].sHits[sH].hitType == hitTypes.bonus)
								{
									BonusManager.Inst.hitBonus(shots[s].hits[c].sHits[sH].hitID);
								}

								else if(shots[s].hits[c].sHits[sH].hitType == hitTypes.enemy)
								{
									if(shots[s].hits[c].sHits[sH].aoeType == aoeTypes.scigunExplosion)
									{
										deathType = EnemyManager.deathTypes.scienceExplosion;
									}

									else if(shots[s].hits[c].sHits[sH].aoeType == aoeTypes.barrelExplosion)
									{
										deathType = EnemyManager.deathTypes.barrelExplosion;
									}

									else if(shots[s].hits[c].sHits[sH].aoeType == aoeTypes.shotgunSpread)
									{
										deathType = EnemyManager.deathTypes.shot;
									}

									hitData secondaryHit = new hitData();
										secondaryHit.dist = 0;
										secondaryHit.passthrough = false;
										secondaryHit.reflectedVector = Vector3.zero;
										secondaryHit.hitPoint = Vector3.zero;
										secondaryHit.hitNormal = shots[s].hits[c].sHits[sH].hitNormal;
										secondaryHit.hitCollider = null;
										secondaryHit.hitObj = null;
										secondaryHit.shieldHit = false;
										secondaryHit.helmetHit = false;
										secondaryHit.kill = true;
										secondaryHit.hitType = hitTypes.enemy;
										secondaryHit.hitID = shots[s].hits[c].sHits[sH].hitID;
										secondaryHit.sHits = new List<sHitData>();
									
									EnemyManager.Inst.hitEnemy(secondaryHit, false, deathType);
								}
							}
						}

						if(playerAOEDeath != aoeTypes.none)
						{
							playerInstaDeath(playerAOEDeath);
						}

						if(!fxComplete)
						{
							CameraManager.Inst.triggerShake(1);
						}

						firstTarget = false;
                    }

					// Head yaw goal follows the next stored point, taken as a direction from the
					// world origin.
					if(shots[s].hits[c].hitType != hitTypes.start && shots[s].hits[c].hitType != hitTypes.stop)
					{
						headGoal = Quaternion.LookRotation(shots[s].hits[shots[s].actionCount].hitPoint);
						headGoal = Quaternion.Euler(0f, headGoal.eulerAngles.y, 0f);
					}

					if(shotEndOnNoHit)
					{
						bool hitDetected = false;
						for(int h = shots[s].actionCount; h < shots[s].hits.Count; h++)
						{
							if(shots[s].hits[h].hitType == hitTypes.enemy || shots[s].hits[h].hitType == hitTypes.bonus)
							{
								hitDetected = true;
							}
						}

						if(!hitDetected)
						{
							missiles[s].ren.enabled = false;

							for(int sp = 0; sp < missiles[s].shotParticles.Length; sp++)
							{
								missiles[s].shotParticles[sp].Stop();
							}

							shots[s].active = false;
							headGoal = Quaternion.identity;

							shots[s].active = false;
						}
					}
                }      
            }
        }
    }

    /// <summary>
    /// Continue blast: gathers enemies whose collider is within resEffectRadius, plus living
    /// enemies at boardZ up to resEffectRowRange, without duplicates. It kills each with an axis
    /// normal worked out as in predictAOE, then revives the player and clears the death effects.
    /// </summary>
    void resExplosion()
    {
		List<int> inRange = new List<int>();

		Collider[] nearby = Physics.OverlapSphere(playerXform.position, resEffectRadius);
		for(int c = 0; c < nearby.Length; c++)
		{
			int objMask = 1 << nearby[c].gameObject.layer;

			if((enemyLayer.value & objMask) > 0)
			{
				for(int e = 0; e < EnemyManager.Inst.activeEnemies.Count; e++)
				{
					if(EnemyManager.Inst.activeEnemies[e].col == nearby[c])
					{
						inRange.Add(e);
					}
				}
			}
		}

		for(int r = 0; r < EnemyManager.Inst.activeEnemies.Count; r++)
		{
			if(EnemyManager.Inst.activeEnemies[r].boardZ <= resEffectRowRange && !EnemyManager.Inst.activeEnemies[r].dead)
			{
				if(!inRange.Contains(r))
				{
					inRange.Add(r);
				}
			}
		}

		for(int i = 0; i < inRange.Count; i++)
		{
			hitData resTarget = new hitData();
			resTarget.hitPoint = playerXform.position;
			resTarget.hitID = inRange[i];
			resTarget.hitObj = EnemyManager.Inst.activeEnemies[inRange[i]].obj;

			float tZ = resTarget.hitObj.transform.position.z - playerXform.position.z;
			float tX = resTarget.hitObj.transform.position.x - playerXform.position.x;

			if(tX > tZ && tX > 0)
			{
				resTarget.hitNormal = new Vector3(-1,0,0);
			}

			else if(tX > tZ && tX <= 0)
			{
				resTarget.hitNormal = new Vector3(1,0,0);
			}

			else if(tZ >= tX && tZ > 0)
			{
				resTarget.hitNormal = new Vector3(0,0,-1);
			}

			else if(tZ >= tX && tZ <= 0)
			{
				resTarget.hitNormal = new Vector3(0,0,1);
			}

			resTarget.kill = true;

			resTarget.helmetHit = false;
			resTarget.shieldHit = false;

			EnemyManager.Inst.hitEnemy(resTarget, false, EnemyManager.deathTypes.resExplosion);
		}

		CameraManager.Inst.triggerShake(4);   

		playerAnim.SetBool(ac_playerRise, true);

		markExplosion(new Vector3(playerXform.position.x, 0, playerXform.position.z), resMarkSize);

		particleReport = 0;

		if(deathFXform != null)
		{
			Destroy(deathFXform.gameObject);
		}

		deathMark.position = hidePos;

		playerDead = false;
		thisKiller = -1;
    }

	/// <summary>
	/// Stamps an explosion mark with random yaw and uniform scale; it is tracked so wrappingPhase
	/// can shift or cull it.
	/// </summary>
	public void markExplosion(Vector3 impactPoint, float scale)
	{
		Quaternion rot = Quaternion.Euler(new Vector3(0, Random.Range(0, 360f), 0));
		GameObject exploClone = Instantiate(exploMarkMaster, impactPoint, rot) as GameObject;
			exploClone.transform.localScale = new Vector3(scale, scale, scale);
			explosionMarkers.Add(exploClone);
			exploClone.transform.SetParent(gizmosGrp);
            exploClone.name = "explosionMarkerClone";
	}

    /// <summary>
    /// Serialises the run as space-separated tokens: seed, playerID, layoutScheme, two literal null
    /// fields, then a triple per entry of count, angle*replayAccuracy rounded, and info. Angle 23.5
    /// with accuracy 10 writes 235. It is always saved as lastReplay, and as bestReplay on a new
    /// high score unless quitting.
    /// </summary>
    void recordReplay()
    {
        string replayData = string.Empty;
            replayData += GameFlowManager.Inst.seed + " ";
            replayData += playerID + " ";
            replayData += GameFlowManager.Inst.layoutScheme + " ";
			replayData += "null" + " ";
			replayData += "null" + " ";

        for(int s = 0; s < replayShots.Count; s++)
        {
            replayData += replayShots[s].num + " ";
            replayData += Mathf.RoundToInt(replayShots[s].angle * replayAccuracy) + " ";
            replayData += replayShots[s].info + " ";
        }

        PlayerPrefs.SetString("lastReplay", replayData);

		if(GameFlowManager.Inst.currentScore > GameFlowManager.Inst.highScore &&
			!UIManager.Inst.isQuit)
		{
			UIManager.Inst.newHighScore = true;
			PlayerPrefs.SetString("bestReplay", replayData);
			GameFlowManager.Inst.highScore = GameFlowManager.Inst.currentScore;
		}

		if(GameFlowManager.Inst.currentBestCombo > GameFlowManager.Inst.bestCombo &&
			!UIManager.Inst.isQuit)
		{
			UIManager.Inst.newBestCombo = true;
			GameFlowManager.Inst.bestCombo = GameFlowManager.Inst.currentBestCombo;
		}

        replayShots.Clear();
    }

    /// <summary>
    /// Loads the best or last replay, or the attract-mode text when none is stored, and returns the
    /// seed token or noReplay. Triples start at index 5 and s &lt; Length-2 keeps s+2 in range. The
    /// trailing space makes an empty last token, so seed 2 1 null null 0 0 0 1 235 0 gives 12
    /// tokens and triples at 5 and 8. Continue entries only set replayRes.
    /// </summary>
    public string loadReplay(bool best)
    {
        replayRes = false;

        replayShots.Clear();

        string result = "noReplay";
        string replayKey = "lastReplay";

        if(best)
        {
            replayKey = "bestReplay";
        }

        string[] splits = new string[0];
        if(PlayerPrefs.HasKey(replayKey))
        {
            splits = PlayerPrefs.GetString(replayKey).Split(' ');
        }

        else
        {
            splits = GameFlowManager.Inst.attractMode.text.Split(' ');
        }

        if(splits.Length > 6)
        {
            result = splits[0];
            playerID = int.Parse(splits[1]);
            GameFlowManager.Inst.layoutScheme = int.Parse(splits[2]);
			
			for(int s = 5; s < splits.Length-2; s+=3)
			{
				replayShotData newShot = new replayShotData();
					newShot.num = int.Parse(splits[s]);

				if(newShot.num == -1)
				{
					replayRes = true;
				}

				else
				{
                    newShot.angle = (float)int.Parse(splits[s+1]) / replayAccuracy;
					newShot.info = int.Parse(splits[s+2]);

					replayShots.Add(newShot);
				}
			}
		}

		return result;
    }

    /// <summary>
    /// Plays one replay entry over several frames: loads the count and angle and turns the torso,
    /// then skips placeholder 0 entries, runs a reload when more than one shot needs it, and fires
    /// with the same steps as a live release.
    /// </summary>
    void replayShot()
    {
		if(!shotReady)
		{
			numShots = replayShots[replayCount].num;

			resetShot();

            shotArrow.localEulerAngles = new Vector3(0, replayShots[replayCount].angle, 0);

            firePointAnchor.rotation = shotArrow.rotation;

			torsoGoal = shotArrow.rotation * Quaternion.Euler(new Vector3(0f, torsoRestRot, 0f));
			turning = true;

			shotReady = true;
		}

		if(!turning)
		{
			if(numShots == 0)
			{
				replayCount++;
				shotReady = false;
			}

			else
			{
				bool reloadStarted = false;

				//begin having to reload after the first shot
				if((numShots > 1 && (!skillShot || weapon != weaponTypes.dual)) || (skillShot && weapon == weaponTypes.dual && numShots > 2))
				{
					if(!replayReload)
					{
						playerAnim.SetBool(ac_playerReload, true);

						replayReload = true;

						switch(weapon)
						{
							case weaponTypes.shotgun:
							AudioManager.Inst.playPriorityGameSound(3, playerXform.position.z);
							break;
							case weaponTypes.rifle:
							AudioManager.Inst.playPriorityGameSound(7, playerXform.position.z);
							break;
							case weaponTypes.dual:
							AudioManager.Inst.playPriorityGameSound(5, playerXform.position.z);
							break;
							case weaponTypes.autoRifle:
							AudioManager.Inst.playPriorityGameSound(11, playerXform.position.z);
							break;
							case weaponTypes.scigun:
							AudioManager.Inst.playPriorityGameSound(9, playerXform.position.z);
							break;
						}

						reloadStarted = true;
					}
				}

				//if finished reload sequence or just fire
				if(!reloadStarted && (numShots == 1 || (numShots == 2 && skillShot && weapon == weaponTypes.dual) || !playerAnim.GetBool(ac_playerReload)))
				{
					predictionComplete = false;
					EnemyManager.Inst.enableEnemies();
					BonusManager.Inst.enableBonuses();
					
					resetHits();
					
					StartCoroutine("predictShot");
					
					shotReady = false;
					allFired = false;
					shotPrepped = false;
					
					replayReload = false;
					
					replayCount++;
					
					GameFlowManager.Inst.playingState = GameFlowManager.playingStates.shooting;
				}
			}
		}

		if(replayCount == replayShots.Count)
		{
			replayOver = true;
		}
    }

	/// <summary>
	/// Picks the X to slide to after the shot. Board columns 0..7 come from checkBonusX, and the
	/// player's column is floor(x/tileSize)+4, so x -5 with tileSize 10 is column 3. The nearest
	/// flagged column on each side narrows the range; if the player's own column is flagged with
	/// the left neighbour flagged or the left edge, the player moves to the centre of the nearest
	/// unflagged column. Otherwise a random X is drawn near the current one.
	/// </summary>
	void getPlayerPosX()
	{
		float maxX = playerMaxX;
		float minX = -playerMaxX;

		bool[] sectionCheck = BonusManager.Inst.checkBonusX();

		int playerTile = Mathf.FloorToInt(playerXform.position.x/tileSize)+4;

		int firstL = -1;
		int firstR = -1;

		int emptyL = -1;
		int emptyR = -1;

		for(int t = playerTile; t < 8; t++)
		{
			if(firstR == -1 && sectionCheck[t])
			{
				firstR = t;
			}

			if(emptyR == -1 && !sectionCheck[t])
			{
				emptyR = t;
			}
		}

		for(int t = playerTile-1; t >= 0; t--)
		{
			if(firstL == -1 && sectionCheck[t])
			{
				firstL = t;
			}

			if(emptyL == -1 && !sectionCheck[t])
			{
				emptyL = t;
			}
		}

		if(firstL != -1)
		{
			minX += (firstL+1)*tileSize;
		}

		if(firstR != -1)
		{
			maxX -= (8-firstR)*tileSize;
		}

        if((firstL+1 == firstR))
		{
			if(emptyL != -1 || emptyR != -1)
			{
				if((emptyL == -1 && emptyR != -1) || (emptyR != -1 && emptyL != -1 && playerTile-emptyL > emptyR-playerTile))
				{
					// Column centre: with tileSize 10, column 5 gives (5-3)*10 - 10/2 = 15, the
					// middle of x 10 to 20.
					playerResultX = (emptyR-3)*tileSize - tileSize/2;
				}

				else if((emptyR == -1 && emptyL != -1) || (emptyR != -1 && emptyL != -1 && playerTile-emptyL < emptyR-playerTile))
				{
					playerResultX = (emptyL-3)*tileSize - tileSize/2;
				}
				
                else
                {
                    // Equal distances to both free columns are settled by a playerRandom draw.
                    int lr = GameFlowManager.Inst.playerRandom.Next(0,2);

                    if(lr == 0)
                    {
                        playerResultX = (emptyR-3)*tileSize - tileSize/2;
                    }

                    else
                    {
                        playerResultX = (emptyL-3)*tileSize - tileSize/2;
                    }
                }
			}

			else if(emptyL == -1 && emptyR == -1)
			{
				playerResultX = playerXform.position.x;
			}
		}

		else
		{
			int centringRoll = GameFlowManager.Inst.playerRandom.Next(0,100);
			
			// Pushing toward the centre lowers maxX by minPush, never below minX; the left edge
			// case mirrors it.
			if((playerXform.position.x > 0 && centringRoll < moveCentring) || playerXform.position.x >= playerMaxX - edgeMargin)
			{
				maxX = Mathf.Max(minX, maxX - minPush);
			}
			
			else if((playerXform.position.x < 0  && centringRoll < moveCentring) || playerXform.position.x <= -playerMaxX + edgeMargin)
			{
				minX = Mathf.Min(maxX, minX + minPush);
			}
			
			float maxLocal = Mathf.Min(playerXform.position.x + maxPush, maxX);
			float minLocal = Mathf.Max(playerXform.position.x - maxPush, minX);
			
			// Draws in hundredths, upper bound exclusive. Example: x 20, playerMaxX 30, maxPush
			// 10, minPush 5, pushed: maxX 25, window 10..25, a draw of 1734 gives 17.34, and
			// snapping with accuracy 10 gives 17.3.
			int resultHundredths = GameFlowManager.Inst.playerRandom.Next(Mathf.RoundToInt(minLocal * 100), Mathf.RoundToInt(maxLocal * 100));
			playerResultX = (float)resultHundredths / 100;
		}

		//Snapping
        int snapX = Mathf.RoundToInt(playerResultX * replayAccuracy);
		playerResultX = (float)snapX / replayAccuracy;


		if(drawDebugEnd)
        {
            endMarker.position = new Vector3(playerResultX, 0.3f, playerXform.position.z);
            endMarker.GetComponent<Renderer>().enabled = true;
        }

        else
        {
            endMarker.position = hidePos;
        }
	}

    /// <summary>
    /// Clears everything from the last run, respawns the character through getPlayer, and resets
    /// pose, movement, skid and combo state. Missiles are destroyed because they may come from a
    /// different missileMaster.
    /// </summary>
    public void resetPlayer()
    {
		if(deathFXform != null)
		{
			Destroy(deathFXform.gameObject);
		}

		deathMark.position = hidePos;

		if(playerActual != null)
		{
			Destroy(playerActual);
		}

		for(int m = missiles.Count - 1; m >= 0; m--)
        {
            Destroy(missiles[m].obj);
            missiles.RemoveAt(m);
        }

		getPlayer();

        for(int c = 0; c < shellCasings.Count; c++)
        {
            Destroy(shellCasings[c]);
        }

        shellCasings.Clear();

        for(int e = 0; e < explosionMarkers.Count; e++)
        {
            Destroy(explosionMarkers[e]);
        }

        explosionMarkers.Clear();

		gunFireParticles.Stop();
            gunFireParticles.Clear();

		secondFireParticles.Stop();
            secondFireParticles.Clear();

		passthroughLine.SetPositions(new Vector3[]{hidePos,hidePos});

        torsoGoal = Quaternion.identity;
		headGoal = Quaternion.identity;

		shotArrow.rotation = Quaternion.identity;

        playerTorso.localRotation = Quaternion.Euler(new Vector3(0f, torsoRestRot, 0f));
		// Head gets the opposite yaw of the torso's rest offset.
		playerHead.localRotation = Quaternion.Euler(new Vector3(0f, 360f-torsoRestRot, 0f));
			playerXform.localPosition = Vector3.zero;

        openSet = false;

        numShots = 1;

        moveGoalSet = false;
        forwardGoal = Vector3.zero;

		moveCount = startMoveCount;

		shotArrowRen.enabled = false;
		arrowTipRen.enabled = false;

        endTimer = 0f;
        
        noTouch = true;

        isEnded = false;

        playerResultX = 0;

        skidSet = false;

        skidAlpha = 1f;
        skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha,1f));

		UIManager.Inst.currentCombo = 0;
		playerDead = false;
		thisKiller = -1;
		skillShot = false;
    }

	/// <summary>
	/// Only at game start does the character come from the UI choice, or a random unlocked one;
	/// otherwise playerID keeps its value, for example the one loadReplay set. Then the character
	/// is spawned, its tagged parts are found, and per-character settings are copied.
	/// </summary>
	void getPlayer()
	{
		if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame)
		{
			playerID = UIManager.Inst.selectedChar;

			//if character is random and not locked, pick a random non-locked character 
			if(UIManager.Inst.randomCharacter)
			{
				List<int> unlocked = new List<int>();

				for(int u = 0; u < UIManager.Inst.characterTable.Length; u++)
				{
					if(!UIManager.Inst.characterTable[u].locked)
					{
						unlocked.Add(u);
					}
				}

				int charPick = Random.Range(0, unlocked.Count);
				playerID = unlocked[charPick];
			}
		}

			scopePoint = null;
		playerActual = Instantiate(UIManager.Inst.characterTable[playerID].player, Vector3.zero, Quaternion.identity) as GameObject;
		playerActual.transform.parent = playerModel;
		playerActual.transform.localPosition = Vector3.zero;

		Transform[] childXforms = playerActual.GetComponentsInChildren<Transform>();
		for(int c = 0; c < childXforms.Length; c++)
		{
			if(childXforms[c].tag == animTag)
			{
				playerAnim = childXforms[c].GetComponent<Animator>();
			}

			if(childXforms[c].tag == scopeTag)
			{
				scopePoint = childXforms[c];
			}

			if(childXforms[c].tag == particleTag)
			{
				playerParticles = childXforms[c].GetComponent<ParticleSystem>();
			}

			if(childXforms[c].tag == headTag)
			{
				playerHead = childXforms[c];
				childXforms[c].GetComponent<Renderer>().sharedMaterial = UIManager.Inst.characterTable[playerID].mat;
			}

			if(childXforms[c].tag == torsoTag)
			{
				playerTorso = childXforms[c];
				childXforms[c].GetComponent<Renderer>().sharedMaterial = UIManager.Inst.characterTable[playerID].mat;
			}

			if(childXforms[c].tag == playerTag)
			{
				childXforms[c].GetComponent<Renderer>().sharedMaterial = UIManager.Inst.characterTable[playerID].mat;
			}
		}

		gunFirePoint.localPosition = UIManager.Inst.characterTable[playerID].firePos;
		shellOffset = UIManager.Inst.characterTable[playerID].shellOffset;
		torsoRestRot = UIManager.Inst.characterTable[playerID].torsoRestRot;
		missileID = UIManager.Inst.characterTable[playerID].missileID;

		if(!overrideWeapon)
		{
			weapon = UIManager.Inst.characterTable[playerID].weapon;
			skillShotChance = UIManager.Inst.characterTable[playerID].skillShotChance;
		}

		else
		{
			skillShotChance = 100;
		}

		gunFireParticles.transform.localPosition = UIManager.Inst.characterTable[playerID].fireParticleOffset;
		gunFireParticles.startColor = UIManager.Inst.characterTable[playerID].fireParticleColour;
	}

	/// <summary>
	/// After enemies advance, every live, unburied enemy on boardZ 1 is moved to -1 and the closest
	/// becomes the killer, aimed at the player's X. The player only dies if
	/// EnemyManager.enemiesKill is set.
	/// </summary>
	void checkForDeath()
	{
		thisKiller = -1;
		float closestDist = Mathf.Infinity;

		for(int a = 0; a < EnemyManager.Inst.activeEnemies.Count; a++)
		{
			if(!EnemyManager.Inst.activeEnemies[a].dead && !EnemyManager.Inst.activeEnemies[a].buried && EnemyManager.Inst.activeEnemies[a].boardZ == 1)
			{
				EnemyManager.Inst.activeEnemies[a].boardZ = -1;

				float dist = Vector3.Distance(playerXform.position, EnemyManager.Inst.activeEnemies[a].xform.position);
			
				if(dist < closestDist)
				{
					closestDist = dist;
					thisKiller = a;
					killerGoalX = playerXform.position.x;
				}

				if(EnemyManager.Inst.enemiesKill)
				{
					playerDead = true;
				}
			}
		}
	}

	/// <summary>
	/// The killer slides sideways to killerGoalX dragging a skid mark. Once it arrives, or with no
	/// killer, the skid fades, and when its alpha reaches 1 the death animation, effects and mark
	/// start and play moves to ending.
	/// </summary>
	void deathSequence()
	{
		if(thisKiller != -1 && EnemyManager.Inst.activeEnemies[thisKiller].xform.position.x != killerGoalX)
		{
			Vector3 killerPos = EnemyManager.Inst.activeEnemies[thisKiller].xform.position;
			
			if(!skidSet)
			{
				EnemyManager.Inst.emergeSpotOrphan = EnemyManager.Inst.activeEnemies[thisKiller].emergeSpot.transform;
				EnemyManager.Inst.emergeSpotOrphan.parent = EnemyManager.Inst.activeGrp;

				skidMarkXform.parent = EnemyManager.Inst.activeEnemies[thisKiller].xform;

				// The skid is placed on the side the killer comes from and turned toward its
				// travel.
				if(killerGoalX < killerPos.x)
				{
					skidMarkXform.localEulerAngles = 				new Vector3(0f, 90f, 0f);
            		skidMarkXform.localPosition = 					new Vector3(3.45f, 0.4f, 0f);
				}

				else if(killerGoalX > killerPos.x)
				{
					skidMarkXform.localEulerAngles = 				new Vector3(0f, 270f, 0f);
            		skidMarkXform.localPosition = 					new Vector3(-3.45f, 0.4f, 0f);
				}

            	skidMarkXform.localScale = 							new Vector3(0.5f, 1f, 0.01f);
            	skidAlpha = skidStartDepth;
            	skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha, 1f));
				playerStartX = killerPos.x;
				skidSet = true;
			}

			float posX = Mathf.MoveTowards(killerPos.x, killerGoalX, playerXSpeed * Time.deltaTime);
			EnemyManager.Inst.activeEnemies[thisKiller].xform.position = 
				new Vector3(posX, killerPos.y, killerPos.z);

			float skidScale = Mathf.Abs(posX - playerStartX) * skidFactor;
			skidMarkXform.localScale = new Vector3(0.5f,1f,skidScale);

			AudioManager.Inst.playPriorityGameSound(24, playerXform.position.z);
		}

		else if(thisKiller == -1 || (thisKiller != -1 && EnemyManager.Inst.activeEnemies[thisKiller].xform.position.x == killerGoalX))
		{
			// Starts priority sound 25 only when its first source is not already holding clip 24
			// or 25, so it is not restarted every frame.
			if(AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[25].sources[0]].clip != 24 && 
				AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[25].sources[0]].clip != 25)
			{
				AudioManager.Inst.playPriorityGameSound(25, playerXform.position.z);
			}

			skidAlpha = Mathf.MoveTowards(skidAlpha, 1f, skidFadeSpeed * Time.deltaTime);
			skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha,1f));

			if(thisKiller == -1 || skidAlpha == 1f)
			{
				skidMarkXform.parent = playerXform;

				if(playerAnim.GetBool(ac_playerWalking))
            	{
            		playerAnim.SetBool(ac_playerWalking, false);
            	}

            	if(!playerAnim.GetBool(ac_playerDeath))
				{
					playerAnim.SetBool(ac_playerDeath, true);

					GameObject fxClone = Instantiate(deathFX, playerHead.position, Quaternion.identity) as GameObject;
					deathFXform = fxClone.transform;

					deathMark.localScale = new Vector3(deathMarkMin, deathMarkMin, deathMarkMin);
					deathMark.rotation = Quaternion.Euler(new Vector3(0, GameFlowManager.Inst.playerRandom.Next(0,360), 0));
					deathMark.position = playerXform.position;
				}

				if(thisKiller != -1)
				{
					EnemyManager.Inst.activeEnemies[thisKiller].anim.SetTrigger("biting");
					EnemyManager.Inst.activeEnemies[thisKiller].poolShadow.enabled = false;

					if(EnemyManager.Inst.emergeSpotOrphan != null)
					{
						EnemyManager.Inst.emergeSpotOrphan.parent = EnemyManager.Inst.activeEnemies[thisKiller].xform;
					}
				}

                AudioManager.Inst.playPriorityGameSound(22, playerXform.position.z);

            	GameFlowManager.Inst.playingState = GameFlowManager.playingStates.ending;
			}
		}
	}

	/// <summary>
	/// Immediate death from the player's own explosion: removes missiles, switches the animator to
	/// death, spawns the burn effect that matches the explosion type, and ends play.
	/// </summary>
	void playerInstaDeath(aoeTypes aoeType)
	{
		for(int m = missiles.Count - 1; m >= 0; m--)
        {
            Destroy(missiles[m].obj);
            missiles.RemoveAt(m);
        }

		if(playerAnim.GetBool(ac_playerWalking))
		{
			playerAnim.SetBool(ac_playerWalking, false);
		}

		if(playerAnim.GetBool(ac_playerFire))
		{
			playerAnim.SetBool(ac_playerFire, false);
		}

		if(!playerAnim.GetBool(ac_playerDeath))
		{
			playerAnim.SetBool(ac_playerDeath, true);
		}

		skidSet = false;

		skidAlpha = 1f;
		skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha, 1f));

		if(aoeType == aoeTypes.barrelExplosion)
		{
			GameObject fxClone = Instantiate(burnFX, playerHead.position, Quaternion.identity) as GameObject;
			deathFXform = fxClone.transform;

			AudioManager.Inst.playPriorityGameSound(26, playerXform.position.z);
		}

		else if(aoeType == aoeTypes.scigunExplosion)
		{
			GameObject fxClone = Instantiate(sciBurnFX, playerHead.position, Quaternion.identity) as GameObject;
			deathFXform = fxClone.transform;

			AudioManager.Inst.playPriorityGameSound(26, playerXform.position.z);
		}

		playerDead = true;
		GameFlowManager.Inst.playingState = GameFlowManager.playingStates.ending;
	}

    /// <summary>
    /// Slides the player to playerResultX, stretching the skid by distance moved times skidFactor:
    /// 6 units at 0.1 gives a Z scale of 0.6. After arrival the skid fades toward 1, and once it is
    /// there and no missile is active, endTurn runs.
    /// </summary>
    void moveOnX(bool shooting)
    {
        if(!skidSet)
		{
			if(playerResultX < playerXform.localPosition.x)
			{
				skidMarkXform.localEulerAngles = 				new Vector3(0f, 90f, 0f);
				skidMarkXform.localPosition = 					new Vector3(3.45f, 0.4f, -3f);
			}

			else if(playerResultX > playerXform.localPosition.x)
			{
				skidMarkXform.localEulerAngles = 				new Vector3(0f, 270f, 0f);
				skidMarkXform.localPosition = 					new Vector3(-3.45f, 0.4f, -3f);
			}

			skidMarkXform.localScale = 							new Vector3(0.5f, 1f, 0.01f);
			skidAlpha = skidStartDepth;
			skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha, 1f));
			playerStartX = playerXform.localPosition.x;
			skidSet = true;
			AudioManager.Inst.playPriorityGameSound(24, playerXform.position.z);
		}

        if(playerXform.localPosition.x != playerResultX)
        {
			if(AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[25].sources[0]].clip != 24 && 
				AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[25].sources[0]].clip != 25)
			{
				AudioManager.Inst.playPriorityGameSound(25, playerXform.position.z);
			}

            float posX = Mathf.MoveTowards(playerXform.localPosition.x, playerResultX, playerXSpeed * Time.deltaTime);

			float skidScale = Mathf.Abs(posX - playerStartX) * skidFactor;
			skidMarkXform.localScale = new Vector3(0.5f,1f,skidScale);
            playerXform.localPosition = new Vector3(posX, 0f, 0f);

            
        }

        else
        {
            skidAlpha = Mathf.MoveTowards(skidAlpha, 1f, skidFadeSpeed * Time.deltaTime);
            skidMarkMat.SetColor("_Color", new Color(skidAlpha, skidAlpha, skidAlpha,1f));
            

			if(skidAlpha == 1f && !shooting)
			{
				endTurn();
            }
        }
    }

    /// <summary>
    /// First frame starts spawning, resets per-run flags, and sets up replay playback or a fresh
    /// replay list seeded with a count-0 placeholder. Later frames walk playerForward from
    /// openPosition to zero, then switch to aiming.
    /// </summary>
    void openingPhase()
    {
        if(!openSet)
        {
            BonusManager.Inst.startBonusSpawn();
            EnemyManager.Inst.startEnemySpawn();

			fogScroll = 0;
			ressing = false;
            gotShotFactors = false;
            gotAutoShot = false;

			laserSiteON = false;

            if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
            {
                replaying = true;
                replayCount = 0;
				replayOver = false;
            }

            else
            {
                replaying = false;
            	replayShots.Clear();
				
				replayShotData newShot = new replayShotData();
					newShot.angle = 0;
				newShot.num = 0;
				replayShots.Add(newShot);
            }

			playerForward.position = new Vector3(0, 0, openPosition);

            openSet = true;
            playerAnim.SetBool(ac_playerWalking, true);
        }

        else
        {
			if(!AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[18].sources[0]].source.isPlaying)
			{
				AudioManager.Inst.playPriorityGameSound(18, playerXform.position.z);
			}

			if(playerForward.position.z != 0)
			{
				playerForward.position = Vector3.MoveTowards(playerForward.position, Vector3.zero, playerEntrySpeed * Time.deltaTime);
			}
			
			else
			{
				GameFlowManager.Inst.playingState = GameFlowManager.playingStates.aiming;
			}
        }

		if(!replaying)
		{
			// Any key skips the walk-in; preventInput stops the press that did it from starting an
			// aim.
			if(Input.anyKeyDown)
			{
				playerForward.position = Vector3.zero;
				GameFlowManager.Inst.playingState = GameFlowManager.playingStates.aiming;
				preventInput = true;
			}
		}
    }

    /// <summary>
    /// Each frame while aiming: refreshes the laser start at the moving scope, then once per turn
    /// rolls the skill shot (only when score is above 1) and picks the slide X. After that it reads
    /// touch input, plays the next replay entry, ends a finished replay, or fires one autoRun shot.
    /// </summary>
    void aimingPhase()
    {
        if(skipShot && !playerDead)
        {
            GameFlowManager.Inst.playingState = GameFlowManager.playingStates.enemySpawn;
            skipShot = false;
        }

        else
        {
            //laser position update
            if(laserSiteON && scopePoint != null && debugLines.Count > 0)
            {
                LineRenderer laserDebugLine = debugLines[0].GetComponent<LineRenderer>();
                    Vector3 endPos = new Vector3(shots[0].hits[1].hitPoint.x, scopePoint.position.y,
                        shots[0].hits[1].hitPoint.z);

                laserDebugLine.SetPositions(new Vector3[]{scopePoint.position, endPos});
            }

            if(playerAnim.GetBool(ac_playerWalking))
            {
                playerAnim.SetBool(ac_playerWalking, false);
            }

            if(worldWrap)
            {
                worldWrap = false;
            }
                
			// These playerRandom draws come before the shot, in the same order every turn; X
			// positions are not stored in the replay string.
			if(!gotShotFactors)
			{
				int skillRoll = GameFlowManager.Inst.playerRandom.Next(0,100);

				if(GameFlowManager.Inst.currentScore > 1 && skillRoll < skillShotChance)
				{
					skillShot = true;
					AudioManager.Inst.playPriorityGameSound(16, playerXform.position.z);
				}

				else
				{
					skillShot = false;
				}

				getPlayerPosX();
				gotShotFactors = true;
			}

            if(skillShot)
            {
                if(!replaying && weapon == weaponTypes.rifle)
                {
                    laserSiteON = true;
                }
            }

            else
            {
                laserSiteON = false;
            }

            if (!GameFlowManager.Inst.autoRun)
            {
                if(!replaying)
                {
                    getAimInput();
                }

                else if (!replayOver)
                {
                    replayShot();
                }

                else if (replaying && replayOver)
                {
                    if (!playerAnim.GetBool(ac_playerDeath))
                    {
                        playerAnim.SetBool(ac_playerDeath, true);
                    }

                    GameFlowManager.Inst.playingState = GameFlowManager.playingStates.ending;
                }
            }

            else if(!gotAutoShot)
            {
                resetShot();

                predictionComplete = false;

				EnemyManager.Inst.enableEnemies();
                BonusManager.Inst.enableBonuses();

                resetHits();

                StartCoroutine("predictShot");

                shotReady = false;
                allFired = false;
                shotPrepped = false;

                replayReload = false;

                replayCount++;

                GameFlowManager.Inst.playingState = GameFlowManager.playingStates.shooting;

                gotAutoShot = true;
            }
        }
    }

    /// <summary>
    /// Clears the once-per-turn flags, then waits for prediction and for the torso to finish
    /// turning before prepShot. After the shot delay it runs shotAction every frame and starts
    /// moveOnX once every shot has fired, passing whether any missile is still flying.
    /// </summary>
    void shootingPhase()
    {
        gotShotFactors = false;
        gotAutoShot = false;

        if(predictionComplete)
        {
            if(!shotPrepped)
            {
                if(!turning)
                {
                    prepShot();

                    shotPrepped = true;
                }
            }

            else
            {
                if(delayTimer < shotDelay)
                {
                    delayTimer += Time.deltaTime;
                }

                else
                {
                    shotAction();

                	bool shootLock = false;

					for(int s = 0; s < numShots; s++)
					{
						if(shots[s].active)
						{
							shootLock = true;
						}
					}
					
                    if(allFired)
                    {
                    	moveOnX(shootLock);
                    }
                }
            }
        }
    }

    /// <summary>
    /// First frame advances enemies and bonuses, checks for a killer, and sets the goal one tile
    /// ahead. The player walks there, then the score and moveCount rise and play moves to wrapping;
    /// a dead player runs deathSequence instead.
    /// </summary>
    void movingPhase()
    {
		if(skillShot)
		{
			skillShot = false;
		}
        
        if(!moveGoalSet)
        {
            EnemyManager.Inst.advanceEnemies();
            BonusManager.Inst.advanceBonuses();

			checkForDeath();

			forwardGoal += new Vector3(0f, 0f, tileSize);

            moveGoalSet = true;
        }

		if(!playerDead)
		{
			if(!AudioManager.Inst.audioMix[AudioManager.Inst.prioritySounds[18].sources[0]].source.isPlaying)
			{
				AudioManager.Inst.playPriorityGameSound(18, playerXform.position.z);
			}

			if(playerForward.position != forwardGoal)
			{
				if(!playerAnim.GetBool(ac_playerWalking))
				{
					playerAnim.SetBool(ac_playerWalking, true);
				}

				playerForward.position = Vector3.MoveTowards(playerForward.position, forwardGoal, playerForwardSpeed * Time.deltaTime);
			}

			else
			{
                GameFlowManager.Inst.currentScore++;
				moveCount++;
				
				GameFlowManager.Inst.playingState = GameFlowManager.playingStates.wrapping;
				moveGoalSet = false;

				EnemyManager.Inst.warnOnEnemies();
			}
		}

		else
		{
			deathSequence();
		}     
    }

    /// <summary>
    /// Culls shells and marks left behind. Every snapMoveCount steps it moves the player, goal,
    /// shells, marks and environment back by tileSize*snapMoveCount, so with tileSize 10 and 5
    /// steps the player goes from z 50 to 0.
    /// </summary>
    void wrappingPhase()
    {
		for(int c = shellCasings.Count - 1; c >= 0; c--)
		{
			if(shellCasings[c].transform.position.z < playerForward.position.z - shellDestroyZ)
			{
				Destroy(shellCasings[c]);
				shellCasings.RemoveAt(c);
			}
		}

		for(int e = explosionMarkers.Count - 1; e >= 0; e--)
		{
			if(explosionMarkers[e].transform.position.z < playerForward.position.z - exploMarkDestroyZ)
			{
				Destroy(explosionMarkers[e]);
				explosionMarkers.RemoveAt(e);
			}
		}

        if(moveCount == snapMoveCount)
        {
            moveCount = 0;
            playerForward.Translate(0, 0, -tileSize * snapMoveCount);
            forwardGoal -= new Vector3(0f, 0f, tileSize * snapMoveCount);
            worldWrap = true;

            for(int c = 0; c < shellCasings.Count; c++)
            {
                shellCasings[c].transform.position += new Vector3(0, 0, -tileSize * snapMoveCount);
            }

            for(int e = 0; e < explosionMarkers.Count; e++)
            {
                explosionMarkers[e].transform.position += new Vector3(0, 0, -tileSize * snapMoveCount);
            }
            
            EnvManager.Inst.cycleEnv();
            EnemyManager.Inst.wrapEnemies();
            BonusManager.Inst.wrapBonuses();
        }

        if(GameFlowManager.Inst.enemiesON)
        {
            GameFlowManager.Inst.playingState = GameFlowManager.playingStates.enemyAction;
        }

        else
        {
            GameFlowManager.Inst.playingState = GameFlowManager.playingStates.aiming;
        }
    }

    /// <summary>
    /// First frame stops clip 22, clears the death animation, spawns the continue effect and, in
    /// live play, records a -1 entry so replays know to continue. The blast fires once the effect
    /// is gone or its pTime reaches 2.6, and play resumes moving after the rise bool clears.
    /// </summary>
    void continuingPhase()
    {
		//effects, first time
		if(!ressing)
		{
			for(int t = 0; t < AudioManager.Inst.audioMix.Length; t++)
			{
				if(AudioManager.Inst.audioMix[t].clip == 22)
				{
					AudioManager.Inst.audioMix[t].source.Stop();
					AudioManager.Inst.audioMix[t].active = false;
					AudioManager.Inst.audioMix[t].clip = -1;
				}
			}

			if(playerAnim.GetBool(ac_playerDeath))
			{
				playerAnim.SetBool(ac_playerDeath, false);
			}

			AudioManager.Inst.playPriorityGameSound(23, playerXform.position.z);

			if(deathMark.localScale.x < deathMarkMax)
			{
				deathMark.localScale = new Vector3(deathMarkMax, deathMarkMax, deathMarkMax);
			}

			if(UIManager.Inst.currentCombo != 0)
			{
				UIManager.Inst.currentCombo = 0;
			}

			thisRes = Instantiate(resFX, new Vector3(playerXform.position.x,0,playerXform.position.z), Quaternion.identity) as GameObject;
			CameraManager.Inst.triggerShake(5);   
			
			if(!replaying)
			{
				replayShotData newShot = new replayShotData();
				newShot.num = -1;
				newShot.angle = 0;
				replayShots.Add(newShot);
			}

			skidSet = false;
			replayRes = false;
			ressing = true;
		}

		//watching death anim
		if(playerDead)
		{
			if(thisRes == null || (thisRes != null && thisRes.GetComponent<EffectParticles>().pTime >= 2.6f))
			{
				resExplosion();
			}
		}

		//watching post-block anim when alive again
		if(!playerDead && !playerAnim.GetBool(ac_playerRise))
		{
			GameFlowManager.Inst.playingState = GameFlowManager.playingStates.moving;
		}
    }

    /// <summary>
    /// Waits endTime (replays then set isEnded), then leaves once no transition is running: replays
    /// go to resetReplay, and live games save the replay, remove missiles, raise adCurrency up to 3
    /// unless quitting, and go to menuMeta.
    /// </summary>
    void notcontinuingPhase()
    {
		if(skillShot)
		{
			skillShot = false;
		}

        if(playerAnim.GetBool(ac_playerWalking))
        {
            playerAnim.SetBool(ac_playerWalking, false);
        }

        resetShot();

        if(endTimer < endTime)
        {
            endTimer += Time.deltaTime;
        }

		else if(replaying)
		{
			isEnded = true;
		}

        if(!UIManager.Inst.transitionON && isEnded)
        {
            if(replaying)
            {
                replaying = false;
                GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.resetReplay;
                UIManager.Inst.doTransition(5, 1f, false, false);
            }

            else
            {
                recordReplay();

                for(int m = missiles.Count - 1; m >= 0; m--)
                {
                    Destroy(missiles[m].obj);
                    missiles.RemoveAt(m);
                }
                
                GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.menuMeta;
                GameFlowManager.Inst.pauseState = GameFlowManager.gameStates.resetReplay;
                GameFlowManager.Inst.gameWrap = true;
                if(UIManager.Inst.isQuit)
                {
                    UIManager.Inst.doTransition(15, 0.5f, false, true);
                }

                else
                {
                    if(GameFlowManager.Inst.adCurrency < 3)
                    {
                        GameFlowManager.Inst.adCurrency++;
                    }

                    UIManager.Inst.doTransition(15, 1f, false, false);
                }
            }
        }
    }

    /// <summary>
    /// The activation frame, the launching frame (which caches camera, layers and tileSize and
    /// builds the shot arrays) and gameplay frames are exclusive branches. During play it resumes
    /// effects paused earlier, runs the current phase, scrolls the fog and fades the passthrough
    /// line. While paused it freezes particles, shells and the animator once.
    /// </summary>
    void Update()
    {
        if(!instActive && GameFlowManager.Inst != null)
        {
            instActive = true;
        }

        else if(instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
        {
            launched = true;
            
            gameCamera = CameraManager.Inst.gameCamera;
			voxelLayer = VoxelManager.Inst.voxelLayer;
            enemyLayer = EnemyManager.Inst.enemyLayer;
            envLayer = EnvManager.Inst.envLayer;
            bonusLayer = BonusManager.Inst.bonusLayer;
            tileSize = EnvManager.Inst.tileSize;

            resetShot();
        }

        else if(instActive)
        {
            //gameplay things
            if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing
                || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
            {
                if(playerPaused)
                {
                    for(int m = 0; m < missiles.Count; m++)
                    {
                        if(shots.Length > m && shots[m].active && missiles[m].particlesPaused)
                        {
                            for(int sp = 0; sp < missiles[m].shotParticles.Length; sp++)
                            {
                                missiles[m].shotParticles[sp].Play();
                            }

                            missiles[m].particlesPaused = false;
                        }
                    }

					if(raining && rainFX.isPaused)
					{
						rainFX.Play();
					}

                    if(gunFireParticles.isPaused)
                    {
                        gunFireParticles.Play();
                    }

                    if(secondFireParticles.isPaused)
                    {
                        secondFireParticles.Play();
                    }

					if(playerParticles != null && playerParticles.isPaused)
					{
						playerParticles.Play();
					}

                    for(int c = 0; c < shellCasings.Count; c++)
                    {
                        shellCasings[c].GetComponent<Rigidbody>().isKinematic = false;
                    }

                    playerAnim.speed = 1;
                    playerPaused = false;
                }

				if(deathFXform != null)
				{
					deathFXform.position = playerHead.position;
				}

				if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.opening)
                {
							openingPhase();
                }
				
				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending)
				{
					// In the ending state the death mark grows; in a replay, once the death bool
					// clears, play goes to continuing if the replay contained a continue.
					if(deathMark.localScale.x < deathMarkMax)
					{
						float markScale = deathMark.localScale.x + (deathMarkGrowSpeed * Time.deltaTime);
						deathMark.localScale = new Vector3(markScale, markScale, markScale);
					}

					if(!playerAnim.GetBool(ac_playerDeath) && replaying)
					{
						if(replayRes)
						{
							GameFlowManager.Inst.playingState = GameFlowManager.playingStates.continuing;
						}

						else
						{
							GameFlowManager.Inst.playingState = GameFlowManager.playingStates.notcontinuing;
						}
					}
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.aiming)
				{
					aimingPhase();
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.shooting)
				{
					shootingPhase();
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.moving)
				{
					movingPhase();
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.wrapping)
				{
					wrappingPhase();
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.enemyAction)
				{
					if(playerAnim.GetBool(ac_playerWalking))
					{
						playerAnim.SetBool(ac_playerWalking, false);
					}

					if(playerDead)
					{
						deathSequence();
					}
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.continuing)
				{
					continuingPhase();
				}

				else if(GameFlowManager.Inst.playingState == GameFlowManager.playingStates.notcontinuing)
				{
					notcontinuingPhase();
				}

				fogScroll += fogScrollSpeed * Time.deltaTime;

				// Keeps the offset in [0,1): 0.98 plus 0.05 gives 0.03.
				if(fogScroll >= 1)
				{
					fogScroll -= 1;
				}

				endShadeMat.SetTextureOffset("_MainTex", new Vector2(fogScroll, fogScroll));

				if(passthroughLineON)
				{
					Color lineCol = lineFXMat.GetColor("_Color");

					// Each channel moves toward 0 by lineFXFadeSpeed*deltaTime; when all three
					// reach 0 the line is parked at hidePos.
					float tR = Mathf.MoveTowards(lineCol.r, 0, lineFXFadeSpeed * Time.deltaTime);
					float tG = Mathf.MoveTowards(lineCol.g, 0, lineFXFadeSpeed * Time.deltaTime);
					float tB = Mathf.MoveTowards(lineCol.b, 0, lineFXFadeSpeed * Time.deltaTime);

					lineFXMat.SetColor("_Color", new Color(tR, tG, tB, 1f));

					if(tR == 0 && tG == 0 && tB == 0)
					{
						passthroughLine.SetPositions(new Vector3[]{hidePos, hidePos});
						passthroughLineON = false;
					}
				}
			}

            //game is paused
            else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused
                || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta))
            {
                if(!playerPaused)
                {
                    for(int m = 0; m < missiles.Count; m++)
                    {
                        if(shots.Length > m && shots[m].active && !missiles[m].particlesPaused)
                        {
                            missiles[m].particlesPaused = true;

                            for(int sp = 0; sp < missiles[m].shotParticles.Length; sp++)
                            {
                                missiles[m].shotParticles[sp].Pause();
                            }
                        }
                    }

					if(raining && rainFX.isPlaying)
					{
						rainFX.Pause();
					}

                    if(gunFireParticles.isPlaying)
                    {
                        gunFireParticles.Pause();
                    }

                    if(secondFireParticles.isPlaying)
                    {
                        secondFireParticles.Pause();
                    }

					if(playerParticles != null && playerParticles.isPlaying)
					{
						playerParticles.Pause();
					}

                    for(int c = 0; c < shellCasings.Count; c++)
                    {
                        shellCasings[c].GetComponent<Rigidbody>().isKinematic = true;
                    }

                    playerAnim.speed = 0;
                    playerPaused = true;
                }
            }
        }
    }

	/// <summary>
	/// Steers the torso toward the arrow while aiming, or back to rest once all shots are fired and
	/// the fire bool is off. The head chases headGoal. Both extra rotations are multiplied onto the
	/// bones' local rotations each frame. In menu replays the torso speed is the remaining angle
	/// times torsoReRotFactor, clamped, so 40 degrees with factor 3 gives 120 before clamping.
	/// </summary>
	void LateUpdate()
	{
		if(instActive)
		{
			if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing
				|| GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
			{
				if(!playerDead)
				{
						if(shotReady)
						{
							torsoGoal = shotArrow.rotation;
						}

						else if(allFired && !playerAnim.GetBool(ac_playerFire))
						{
							torsoGoal = Quaternion.identity;
						}

					if(Quaternion.Angle(torsoActual, torsoGoal) > torsoRotMargin)
					{
						if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
						{
							float torsoReSpeed = Mathf.Clamp(Quaternion.Angle(torsoActual, torsoGoal) * torsoReRotFactor, torsoReMinSpeed, torsoReMaxSpeed);
							torsoActual = Quaternion.RotateTowards(torsoActual, torsoGoal, torsoReSpeed * Time.deltaTime);
						}

						else
						{
							torsoActual = Quaternion.RotateTowards(torsoActual, torsoGoal, torsoRotSpeed * Time.deltaTime);
						}

						turning = true;
					}
					
					else
					{
						// Inside the margin the rotation snaps to the goal and turning clears,
						// which releases replayShot and shootingPhase.
						torsoActual = torsoGoal;
						turning = false;
					}

					if(Quaternion.Angle(headActual, headGoal) > headRotMargin)
					{
						headActual = Quaternion.RotateTowards(headActual, headGoal, headRotSpeed * Time.deltaTime);
					}
					
					else
					{
						headActual = headGoal;
					}

					playerTorso.localRotation *= torsoActual;

					playerHead.localRotation *= headActual;
				}

				else
				{
					headGoal = Quaternion.identity;
					
					headActual = headGoal;

					playerHead.localRotation *= headActual;
				}
			}

			else if(instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused
                || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta))
			{
				// While paused the stored offsets are still applied so the pose holds with the
				// animator stopped.
				if(playerTorso != null)
				{
					playerTorso.localRotation *= torsoActual;
				}

				if(playerHead != null)
				{
					playerHead.localRotation *= headActual;
				}
			}
		}
	}
}
