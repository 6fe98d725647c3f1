/*
 * Runs the game's top-level state machine and keeps the player's saved progress. Each frame Update
 * runs the entry actions in switchGameStates once whenever gameState differs from the last handled
 * state, then runs the per-frame checks in checkGameStates. Booting waits until every manager
 * singleton exists and reports launched; getPrefs then loads, checks and re-saves the scrambled
 * PlayerPrefs before the title shows. Entering making, resetReplay or startGame reseeds four
 * shared System.Random generators from a replay seed or a play seed. The ad path returns control
 * to the game through afterAdState.
 */
using UnityEngine;

using System;

using UnityEngine.Advertisements;

public class GameFlowManager : MonoBehaviour 
{
	/// <summary>
	/// Singleton reference, set in Awake; other code reaches this manager through it.
	/// </summary>
	public static GameFlowManager Inst;
	
	/// <summary>
	/// Expected version of both saved strings; a decoded version that differs makes getPrefs
	/// discard that string and start it from newPrefs values.
	/// </summary>
	public int saveFileVersion;
	/// <summary>
	/// Copied into layoutScheme only when a real game starts, so changing it mid-menu does not
	/// affect a replay being built.
	/// </summary>
	public int newLayoutScheme;
	
	public bool useAds;
	public bool hasContinued;
	
	public enum gameStates {none, booting, launching, title, making, resetReplay, startGame, menuIdle, menuReplay, menuMeta, showingAd, playing, paused};
	public gameStates gameState;
	/// <summary>
	/// Entry actions only write pendingState. Within this class only checkGameStates writes
	/// gameState, for the booting and launching steps.
	/// </summary>
	public gameStates pendingState;
	public gameStates pauseState;
	/// <summary>
	/// State written to pendingState once an ad ends, whatever its result, or at once when ads are
	/// off.
	/// </summary>
	public gameStates afterAdState;
	
	
	public enum playingStates {opening, aiming, shooting, enemySpawn, moving, wrapping, enemyAction, ending, continuing, notcontinuing};
	public playingStates playingState;
	
	public float timeFirstReplay;
	public float timeNextReplay;
	public float tempAdTime;
	
	public bool showReplay;
	public bool cycleReplay;
	public bool autoRun;
	public bool enemiesON;
	public bool bonusesON;
	public bool floorDecalsON;
	public bool skipToMeta;
	
	public int highScore;
	public int bestCombo;
	public int currentScore;
	public int currentBestCombo;
	
	/// <summary>
	/// Upper bounds used to clamp progress1Count and progress2Count when they are loaded.
	/// </summary>
	public int p1PerCurrency;
	public int p2PerCurrency;
	
	public int collectibleCurrency;
	public int progress1Count;
	public int progress2Count;
	public int gameProgress1;
	public int gameProgress2;
	
	public int adCurrency;
	public int currency;
	
	public string seed;
	public string replaySeed;
	public bool useRandomSeed;
	public int layoutScheme;
	
	/// <summary>
	/// Four generators, each seeded with the same hash, so each yields the same sequence on its
	/// own. Draws made by one system do not shift the values another system sees, which keeps a
	/// replay repeatable.
	/// </summary>
	public System.Random envRandom;
	public System.Random enemyRandom;
	public System.Random playerRandom;
	public System.Random bonusRandom;
	
	public bool gotSeed;
	public TextAsset attractMode;
	
	public bool clearPrefs;
	
	public bool gameWrap;
	
	public int ssSuperSize;
	
	
	/// <summary>
	/// Set true on entering playing and cleared on entering menuReplay. It picks the first-replay
	/// delay and whether the best replay is loaded.
	/// </summary>
	private bool firstReplay;
	/// <summary>
	/// True when loadReplay returned its "noReplay" marker; this stops the menu from starting an
	/// automatic replay.
	/// </summary>
	private bool noReplay;
	private bool takeScreenshot;
	/// <summary>
	/// Counts replay builds since the last real game. Its parity alternates the best and latest
	/// replay when cycleReplay is on.
	/// </summary>
	private int replayPlayTimes;
	private int screenshotNum;
	private int[] prefsNums;
	private int thisVersion1;
	private int thisVersion2;
	
	private float adTimer;
	private float menuTimer;
	private string thisSave;
	private string ssName;
	private string[] prefsContent;
	/// <summary>
	/// Starts as none so that the first Update sees a difference and runs the booting entry
	/// actions.
	/// </summary>
	private gameStates lastGameState;
	private System.Random setRandom;
	
	void Awake()
	{
		// Assigned in Awake so other objects can find this instance from their own Start or
		// Update.
		Inst = this;
		
		Application.targetFrameRate = 30;
		
		gameState = gameStates.booting;
		
		lastGameState = gameStates.none;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		gotSeed = false;
		
		firstReplay = false;
		
		// Wiping here, before getPrefs runs during launching, makes the load find no "L135" key
		// and build fresh values with newPrefs.
		if(clearPrefs)
		{
			PlayerPrefs.DeleteAll();
		}
		
	}
	
	
	//State switching, this determines what happens in the game for each state.
	//Switching is done in Update() but all the class instances MUST be assigned in the 
	//Scene Inspector, regardless of whether or not they are being used.
	bool checkInsts()
	{
		// Checked every frame while booting. Each listed singleton must exist before the game
		// moves to launching, because later states dereference them without null checks.
		bool result = true;
		
		if(AudioManager.Inst == null)
			result = false;
		
		if(BonusManager.Inst == null)
			result = false;
		
		if(CameraManager.Inst == null)
			result = false;
		
		if(EnemyManager.Inst == null)
			result = false;
		
		if(EnvManager.Inst == null)
			result = false;
		
		if(PlayerManager.Inst == null)
			result = false;
		
		if(UIManager.Inst == null)
			result = false;
		
		if(UIButtonManager.Inst == null)
			result = false;
		
		if(VoxelManager.Inst == null)
			result = false;
		
		if(DecalManager.Inst == null)
			result = false;
		
		if(VoxelHandler.Inst == null)
			result = false;
		
		return result;
		
	}
	
	bool checkLaunched()
	{
		// Polled every frame during launching. getPrefs runs only after this returns true, because
		// it writes into UIManager's character table and UI checkmarks.
		bool result = true;
		
		if(AudioManager.Inst.launched == false)
			result = false;
		
		if(BonusManager.Inst.launched == false)
			result = false;
		
		if(CameraManager.Inst.launched == false)
			result = false;
		
		if(EnemyManager.Inst.launched == false)
			result = false;
		
		if(EnvManager.Inst.launched == false)
			result = false;
		
		if(PlayerManager.Inst.launched == false)
			result = false;
		
		if(UIManager.Inst.launched == false)
			result = false;
		
		if(UIButtonManager.Inst.launched == false)
			result = false;
		
		if(VoxelManager.Inst.launched == false)
			result = false;
		
		return result;
	}
	
	/// <summary>
	/// Decodes the two saved strings into scores, currency, progress and character state. It falls
	/// back to newPrefs for either string that is missing or whose version does not match. Each
	/// entry is stored as value times the matching draw. For example, a high score of 120 with draw
	/// 500 is saved as 60000, and 60000 / 500 gives 120 back. A zero draw, or a remainder that is
	/// not zero, reads as 0.
	/// </summary>
	void getPrefs()
	{
		//"L135" holds the seed used to scramble the saved prefs.
		if(PlayerPrefs.HasKey("L135"))
		{
			//Each stored number is multiplied by a value from a Random object built from the saved seed.
			//Recreating the Random object with the same seed gives the same values, which reverses it.
			
			int oldVersion = PlayerPrefs.GetInt("L135");
			setRandom = new System.Random(oldVersion);


			if(PlayerPrefs.HasKey("content1"))
			{
				//The random generator can only be used once before it's outputs change, so I recreate it
				//whenever I want to decrypt another number using this method.

				setRandom = new System.Random(oldVersion);
				prefsContent = PlayerPrefs.GetString("content1").Split(' ');
				int prefsLength = prefsContent.Length;
				prefsNums = new int[prefsLength];
				
				for(int i = 0; i < prefsLength; i++)
				{
					// Draws must be taken in the same order setPrefs took them. Index i here pairs
					// with the i-th draw there.
					int newNum = setRandom.Next (0,65536);
					
					if(newNum == 0 || int.Parse(prefsContent[i]) % newNum != 0)
					{
						prefsNums[i] = 0;
					}
					else
					{
						prefsNums[i] = int.Parse(prefsContent[i])/ newNum;
					}
				}
				
				if(prefsLength>0)
				{
					thisVersion1 = prefsNums[0];
				}
				
				//Check the version. If the code version doesn't match the decrypted version, create new
				//data starting from 0.
				if(thisVersion1 == saveFileVersion)
				{
					if(prefsLength > 1)
					{
						highScore = prefsNums[1];
					}
					else
					{
						highScore = 0;
					}
					
					if(prefsLength > 2)
					{
						progress1Count = prefsNums[2];
					}
					else
					{
						progress1Count = 0;
					}
					
					// Clamped so a stored count can never exceed the amount needed for one unit of
					// currency.
					if(progress1Count > p1PerCurrency)
					{
						progress1Count = p1PerCurrency;
					}
					
					if(prefsLength > 3)
					{
						progress2Count = prefsNums[3];
					}
					else
					{
						progress2Count = 0;
					}
					
					if(progress2Count > p2PerCurrency)
					{
						progress2Count = p2PerCurrency;
					}
					
					if(prefsLength > 4)
					{
						currency = prefsNums[4];
					}
					else
					{
						currency = 0;
					}
					
					if(prefsLength > 5)
					{
						UIManager.Inst.selectedChar = prefsNums[5];
						UIManager.Inst.characterTable[prefsNums[5]].selected = true;
					}
					else
					{
						UIManager.Inst.selectedChar = 0;
						UIManager.Inst.characterTable[0].selected = true;
					}

					if(prefsLength > 6)
					{
						UIManager.Inst.leftChar = prefsNums[6];
					}
					else
					{
						// With no stored value, the left neighbour defaults to the last table
						// index, as newPrefs also does.
						UIManager.Inst.leftChar = UIManager.Inst.characterTable.Length-1;
					}
					
					if(prefsLength > 7)
					{
						adCurrency = prefsNums[7];
					}
					else
					{
						adCurrency = 0;
					}
					
					// Flags are saved as draw × 256 when true and as the bare draw when false, so
					// they decode to 256 or 1. Only an exact 256 counts as true.
					if(prefsLength > 8 && prefsNums[8] == 256)
					{
						UIManager.Inst.randomCharacter = true;
						UIManager.Inst.randomCheck.enabled = true;
					}
					else
					{
						UIManager.Inst.randomCharacter = false;
						UIManager.Inst.randomCheck.enabled = false;
					}

					if(prefsLength > 9 && prefsNums[9] == 256)
					{
						UIManager.Inst.newUser = true;
						UIManager.Inst.newUserCheck.enabled = true;
					}
					else
					{
						UIManager.Inst.newUser = false;
						UIManager.Inst.newUserCheck.enabled = false;
					}

					if(prefsLength > 10)
					{
						bestCombo = prefsNums[10];
					}
					else
					{
						bestCombo = 0;
					}

					if(prefsLength > 11 && prefsNums[11] == 256)
					{
						UIManager.Inst.showBonusNUF = true;
					}
					else
					{
						UIManager.Inst.showBonusNUF = false;
					}
					
					if(prefsLength > 12 && prefsNums[12] == 256)
					{
						UIManager.Inst.showSShotNUF = true;
					}
					else
					{
						UIManager.Inst.showSShotNUF = false;
					}
				}
				else
				{
					newPrefs(1);
				}
			}
			else
			{
				newPrefs(1);
			}

			if(PlayerPrefs.HasKey("content2"))
			{
				setRandom = new System.Random(oldVersion);
				
				prefsContent = PlayerPrefs.GetString("content2").Split(' ');
				int prefsLength = prefsContent.Length;
				prefsNums = new int[prefsLength];
				
				for(int i = 0; i < prefsLength; i++)
				{
					int newNum = setRandom.Next (0,65536);
					
					if(newNum == 0 || int.Parse(prefsContent[i]) % newNum != 0)
					{
						prefsNums[i] = 0;
					}
					else
					{
						prefsNums[i] = int.Parse(prefsContent[i])/ newNum;
					}
				}

				if(prefsLength>0)
				{
					thisVersion2 = prefsNums[0];
				}
				
				if(thisVersion2 == saveFileVersion)
				{
					// Index i in content2 holds character i-1, because index 0 holds the version.
					// Characters past the end of the stored list decode as locked.
					for(int i = 1; i < UIManager.Inst.characterTable.Length + 1; i++)
					{
						if(i < prefsLength && prefsNums[i] == 256)
						{
							UIManager.Inst.characterTable[i-1].locked = false;
						}
						else
						{
							UIManager.Inst.characterTable[i-1].locked = true;
						}
					}
					
					//Default character is always unlocked.
					UIManager.Inst.characterTable[0].locked = false;
				}
				else
				{
					newPrefs(2);
				}
			}
			else
			{
				newPrefs(2);
			}
		}
		else
		{
			newPrefs(1);
			newPrefs(2);

		}
		
		//Re-save prefs for next game launch.
		setPrefs();
		//Calculate % for collectibles screen.
		UIManager.Inst.calculateProgress();
		//Update the collectible texts.
		UIManager.Inst.clearCollections();

	}
	
	/// <summary>
	/// Content 1 resets scores, currency, selection and first-use hints. Content 2 relocks every
	/// character except index 0. getPrefs calls each part on its own, so a bad string resets only
	/// its own data.
	/// </summary>
	void newPrefs(int content)
	{
		//Set all prefs to starting values.
		if(content == 1)
		{
			thisVersion1 = saveFileVersion;
			highScore = 0;
			progress1Count = 0;
			progress2Count = 0;
			currency = 0;
			UIManager.Inst.selectedChar = 0;
			UIManager.Inst.characterTable[0].selected = true;
			UIManager.Inst.leftChar =  UIManager.Inst.characterTable.Length-1;
			adCurrency = 0;
			UIManager.Inst.randomCharacter = false;
			UIManager.Inst.randomCheck.enabled = false;
			UIManager.Inst.newUser = true;
			UIManager.Inst.newUserCheck.enabled = true;
			UIManager.Inst.showBonusNUF  = true;
			UIManager.Inst.showSShotNUF = true;

			bestCombo = 0;
		}
		else if(content == 2)
		{
			thisVersion2 = saveFileVersion;
			
			for(int i = 0; i < UIManager.Inst.characterTable.Length; i++)
			{
				UIManager.Inst.characterTable[i].locked = true;
			}
			
			//Default character is always unlocked.
			UIManager.Inst.characterTable[0].locked = false;
		}
	}

	//Set prefs.
	public void setPrefs()
	{
		// Range(0, 65536) with ints excludes 65536. A new seed is picked on every save, so the
		// stored strings change even when the data does not.
		int randomSeed = UnityEngine.Random.Range(0, 65536);

		//Store the seed used to scramble the prefs, which is read by getPrefs.
		PlayerPrefs.SetInt("L135", randomSeed);
		setRandom = new System.Random (randomSeed);
		// Thirteen slots matching the indices getPrefs reads from content1. Adding a field means
		// extending both methods in the same order.
		int prefsLength = 13;
		
		prefsNums = new int[prefsLength];
		
		for(int i = 0; i < prefsLength; i++)
		{
			// All thirteen draws are taken before any multiplication, so slot i always uses the
			// i-th draw from this seed.
			prefsNums[i] = setRandom.Next (0,65536);
		}
		
		prefsNums[0] = prefsNums[0]*thisVersion1;
		prefsNums[1] = prefsNums[1]*highScore;
		prefsNums[2] = prefsNums[2]*progress1Count;
		prefsNums[3] = prefsNums[3]*progress2Count;
		prefsNums[4] = prefsNums[4]*currency;
		prefsNums[5] = prefsNums[5]*UIManager.Inst.selectedChar;
		prefsNums[6] = prefsNums[6]*UIManager.Inst.leftChar;
		prefsNums[7] = prefsNums[7]*adCurrency;
		
		if(UIManager.Inst.randomCharacter)
		{
			prefsNums[8] = prefsNums[8]*256;
		}

		if(UIManager.Inst.newUser)
		{
			prefsNums[9] = prefsNums[9]*256;
		}

		prefsNums[10] = prefsNums[10]*bestCombo;

		if(UIManager.Inst.showBonusNUF)
		{
			prefsNums[11] = prefsNums[11]*256;
		}

		if(UIManager.Inst.showSShotNUF)
		{
			prefsNums[12] = prefsNums[12]*256;
		}
		
		thisSave = string.Empty;
		
		for(int i = 0; i < prefsLength; i++)
		{
			// Entries are joined by single spaces, which matches the Split(' ') in getPrefs.
			thisSave = thisSave + string.Empty + prefsNums[i]; 

			if(i < prefsLength-1)
			{
				thisSave = thisSave + " ";
			}
		}
		
		PlayerPrefs.SetString("content1", thisSave);
		
		// Restarted with the same seed, because getPrefs also restarts its generator before
		// reading content2.
		setRandom = new System.Random (randomSeed);
		int characterNum = UIManager.Inst.characterTable.Length;
		
		prefsNums = new int[characterNum];
		
		// The version takes the first draw, so character i uses draw i+1, matching the i-1 offset
		// when loading.
		int thisNum = setRandom.Next (0,65536)*thisVersion2;
		
		thisSave = thisNum + string.Empty + " ";
		
		for(int i = 0; i < characterNum; i++)
		{
			if(!UIManager.Inst.characterTable[i].locked)
			{
				prefsNums[i] = setRandom.Next (0,65536)*256;
			}
			else
			{
				prefsNums[i] = setRandom.Next (0,65536);
			}
			
			thisSave = thisSave + string.Empty + prefsNums[i]; 
			
			if(i < characterNum-1)
			{
				thisSave = thisSave + " ";
			}
		}

		PlayerPrefs.SetString("content2", thisSave);
	}




	/// <summary>
	/// Runs once per state change. It resets the UI first, then does the entry work for the new
	/// state. In most states this ends by setting pendingState.
	/// </summary>
	void switchGameStates()
	{
		//Switch the actions performed based on the game state that's switched to.
		UIManager.Inst.switchUI();

		if(gameState == gameStates.booting)
		{
			pendingState = gameStates.launching;
		}
		else if(gameState == gameStates.launching)
		{
			pendingState = gameStates.title;
		}
		
		else if(gameState == gameStates.title)
		{
			//Stay in Title screen as long as player wants.
			
			pendingState = gameStates.making;
		}
		
		else if(gameState == gameStates.making || gameState == gameStates.resetReplay)
		{
			replayPlayTimes++;
			
			if(bonusesON)
			{
				BonusManager.Inst.destroyBonuses();
			}
			
			if(enemiesON)
			{
				EnemyManager.Inst.destroyEnemies();
			}
			
			bool loadBest = false;

			// Without cycling, the best replay loads only when no game was just played, that is
			// when firstReplay is false. With cycling, the choice follows parity: after a game the
			// counter is 0, so the next build makes it 1 (not best), then 2 (best).
			if(!cycleReplay && !firstReplay) 
			{ 
				loadBest = true; 
			}
			else if(cycleReplay && replayPlayTimes % 2 == 0)
			{
				loadBest = true;
			}

			replaySeed = PlayerManager.Inst.loadReplay(loadBest);
			
			
			if(replaySeed != "noReplay" )
			{
				// Seeding from the replay's seed string makes the four generators repeat the
				// recorded game's random sequences.
				envRandom = new System.Random(replaySeed.GetHashCode ());
				enemyRandom = new System.Random(replaySeed.GetHashCode ());
				playerRandom = new System.Random(replaySeed.GetHashCode ());
				bonusRandom = new System.Random(replaySeed.GetHashCode ());
				
				noReplay = false;
			}
			else
			{
				noReplay = true;
				
				if(useRandomSeed)
				{
					// With useRandomSeed, the seed is built from the current UTC time to the
					// second, so games started in different seconds get different seeds.
					seed = System.DateTime.UtcNow.ToString("yyyyddMHHmmss");
				}
				
				envRandom = new System.Random(seed.GetHashCode ());
				enemyRandom = new System.Random(seed.GetHashCode ());
				playerRandom = new System.Random(seed.GetHashCode ());
				bonusRandom = new System.Random(seed.GetHashCode ());
				
				
			}
			
			gotSeed = true;
			
		
			PlayerManager.Inst.resetPlayer();
			
			pendingState = gameStates.menuIdle;
			
			// Goes straight to the meta menu instead of the idle menu, while still preparing the
			// replay first.
			if(skipToMeta)
			{
				pendingState = gameStates.menuMeta;
			}
			
			playingState = playingStates.opening;
		}
		else if(gameState == gameStates.startGame)
		{
			layoutScheme = newLayoutScheme;
			
			
			if(bonusesON)
			{
				BonusManager.Inst.destroyBonuses();
			}
			
			if(enemiesON)
			{
				EnemyManager.Inst.destroyEnemies();
			}
			
			if(useRandomSeed)
			{
				seed = System.DateTime.UtcNow.ToString("yyyyddMHHmmss");
			}
			
			envRandom = new System.Random(seed.GetHashCode ());
			enemyRandom = new System.Random(seed.GetHashCode ());
			playerRandom = new System.Random(seed.GetHashCode ());
			bonusRandom = new System.Random(seed.GetHashCode ());
			
			gotSeed = true;
			
		
			PlayerManager.Inst.resetPlayer();
			
			pendingState = gameStates.playing;
			playingState = playingStates.opening;
			
			hasContinued = false;
			
			// Starts the run's combo baseline at the saved best.
			currentBestCombo = bestCombo;
		}
		else if(gameState == gameStates.menuIdle)
		{
			// Restarts the idle countdown each time the idle menu is entered, including on return
			// from a replay.
			menuTimer = 0;
		}
		else if(gameState == gameStates.menuReplay)
		{
			firstReplay = false;
			gotSeed = false;
		}
		else if(gameState == gameStates.menuMeta)
		{
		}
		else if(gameState == gameStates.playing)
		{
			gotSeed = false;
			
			firstReplay = true;
			
			replayPlayTimes = 0;
		}
		else if(gameState == gameStates.paused)
		{
		}
		else if(gameState == gameStates.showingAd)
		{
			ShowAd();
		}

		
		lastGameState = gameState;
	}
	
	/// <summary>
	/// Per-frame work for the current state. booting and launching advance gameState directly; the
	/// title keeps starting its transition, and the idle menu times the automatic replay.
	/// </summary>
	void checkGameStates()
	{
		//If not a transition state run the current state's function.
		if(gameState == gameStates.booting)
		{
			
			if(checkInsts())
			{
				gameState = gameStates.launching;
			}
		}
		else if(gameState == gameStates.launching)
		{
			if(checkLaunched())
			{
				getPrefs();
				
				gameState = gameStates.title;
			}
		}
		else if(gameState == gameStates.title)
		{
			//Stay in Title screen as long as player wants.
			if(!UIManager.Inst.transitionON)
			{
				// Started only when no transition is running, so it is not restarted every frame.
				UIManager.Inst.doTransition(10,1,false,false);
			}
		}
		else if(gameState == gameStates.making)
		{

		}
		else if(gameState == gameStates.menuIdle)
		{
			menuTimer += Time.deltaTime;
			
			if(!UIManager.Inst.transitionON && showReplay && !noReplay)
			{
				// Right after a game the timeFirstReplay delay applies; otherwise timeNextReplay
				// applies.
				if((firstReplay && menuTimer > timeFirstReplay) || (!firstReplay && menuTimer > timeNextReplay))
				{
					pendingState = gameStates.menuReplay;
					UIManager.Inst.doTransition(5,1,false,false);
				}
			}
		}
		else if(gameState == gameStates.playing)
		{

			
		}
		else if(gameState == gameStates.paused)
		{

		}
		else if(gameState == gameStates.showingAd)
		{
			
			
		}
		
	}



	/// <summary>
	/// When ads are off, the game goes straight to afterAdState and grants the same reward a
	/// finished ad gives: a continue in play, or watchedAd in the meta menu.
	/// </summary>
	void ShowAd()
	{
		if(useAds)
		{
			ShowOptions options = new ShowOptions ();
			
			options.resultCallback = AdCallbackhandler;
			
			// If no ad is ready nothing is shown, and play returns as from a failed ad.
			if (Advertisement.IsReady(null)) 
			{
				Advertisement.Show(null, options);
			}
			else
			{
				AdCallbackhandler(ShowResult.Failed);
			}
		}
		else
		{
			pendingState = afterAdState;
			UIManager.Inst.doTransition(15,1,false,true);
			
			
			
			if(pendingState == gameStates.playing)
			{
				playingState = playingStates.continuing;
				hasContinued = true;
			}
			else if(pendingState == gameStates.menuMeta)
			{
				UIManager.Inst.watchedAd = true;
			}
			
		}
	}
	
	void AdCallbackhandler (ShowResult result) 
	{
			// Set before the result is checked, so skipped and failed ads also return to
			// afterAdState, only without the reward.
			pendingState = afterAdState;
			UIManager.Inst.doTransition(15,1,false,true);
			
			switch (result) 
		{
			case ShowResult.Finished:

				if(pendingState == gameStates.playing)
				{
					playingState = playingStates.continuing;
					hasContinued = true;
				}
				else if(pendingState == gameStates.menuMeta)
				{
					UIManager.Inst.watchedAd = true;
				}

				break;
			case ShowResult.Skipped:
				
				break;
			case ShowResult.Failed:
				
				break;
		}
		
	}


	
	void Update()
	{
		// Entry actions come before this frame's checks, so a state first handled here runs its
		// entry work before its per-frame work.
		if(lastGameState != gameState)
		{
			switchGameStates();
		}
		
		checkGameStates();
	}	
	
	
	
	

}
