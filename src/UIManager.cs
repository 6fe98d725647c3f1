/*
 * Drives the game's screen-space interface from one scene object: which canvases show in each game
 * state, fade transitions, digit-sprite numbers for score, combo and currency, the shot-bonus
 * dial, a fold-out panel, and a swipeable character strip with unlock purchases and currency
 * collection. GameFlowManager.Inst.gameState is the hub. switchUI does one-off canvas setup for
 * the current state when invoked, while Update and LateUpdate poll the same state each frame to
 * animate the active screen. Currency, progress counts and saving live on GameFlowManager, so most
 * methods read and write its fields directly and then call setPrefs. Strip input is split:
 * getCharInput tracks the touch, and LateUpdate settles the strip and refreshes slots through the
 * swapChars flag.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, and other components reach the UI through it; a second UIManager would
    /// overwrite it with itself when its own Awake runs.
    /// </summary>
    public static UIManager Inst = null;

    /// <summary>
    /// Becomes true once Update sees the launching state; nothing in this class sets it back to
    /// false.
    /// </summary>
    public bool launched = false;

    //UI Canvas Groups
    public Canvas titleCanvas;
    public Canvas transitionCanvas;
    public Canvas mainBGCanvas;
    public Canvas frameCanvas;
    public Canvas mainUICanvas;
    public Canvas metaUICanvas;
    public Canvas metaButtonCanvas;
    public Canvas inGameCanvas;
    public Canvas buttonAnimCanvas;

    //Transitions
    bool instActive = false;
    /// <summary>
    /// Set by doTransition and cleared when the fade ends, or at the midpoint for an in-only fade;
    /// while it is true, Update and LateUpdate skip menu input and collection.
    /// </summary>
    public bool transitionON = false;
    /// <summary>
    /// Guards the midpoint action in checkTransition, so the state switch and time-scale reset run
    /// once per transition.
    /// </summary>
    bool faded = false;
    public float fadeSpeed;
    /// <summary>
    /// When true, the fade stops at its midpoint and the transition canvas stays enabled, leaving
    /// the screen covered.
    /// </summary>
    bool fadeOnlyIn = false;

    //UI Images and Animations
    public UIAnim transitionUIA;

    public UIAnim loadRingUIA;
    public UIAnim playButtonUIA;
    public UIAnim metaButtonUIA;
    public UIAnim newHighScoreUIA;
    public UIAnim newBestComboUIA;

    //Main Screen
    public UINumber mainHighScore;
    public Image mainBGImg;

    public bool aBDDown = false;
    public int aBDItems;
    public float aBDSpeed;
    public float aBDDistPerItem;
    /// <summary>
    /// Computed once in Awake as aBDDistPerItem * aBDItems, so later changes to either field do not
    /// move the open position. Example: 4 items at 60 units gives 240, and the panel slides to y =
    /// -240.
    /// </summary>
    float aBDDistDown;
    public Animation aBDAnim;
    public RectTransform aBDFoldout;
    /// <summary>
    /// Request flag: the next updateAlsoByDev call snaps the fold-out shut and plays the arrow's
    /// down flip.
    /// </summary>
    bool aBDShut = false;
    /// <summary>
    /// One-shot flag that updateAlsoByDev consumes to play the arrow flip once the fold-out comes
    /// to rest.
    /// </summary>
    public bool aBDAnimate;

    //Meta Bar 1: New User Feature (NUF), Return to Main Menu
    [Header("Meta")]
    public bool newUser = false;
    public Image newUserCheck;
    /// <summary>
    /// True while a purchase waits for confirm or cancel; it blocks strip input and the live
    /// currency refresh in Update.
    /// </summary>
    public bool requiresConfirm = false;
    public Image returnMsg;

    //Meta Bar 2: Currency, Confirm Character Purchase
    public float currencySpeed;
    /// <summary>
    /// The currency value on display during a pending purchase; Update animates it toward currency
    /// minus the price.
    /// </summary>
    float purchaseCurrency;

    public Animation confirmAnim;
    public Animation cancelAnim;

    public Image confirmNUF;

    //Meta Text
    public Image randomCheck;

    //Meta 1.Currency
    public Animation currencyAnim;

    //Meta 2.Random/Selected Character
    public bool randomCharacter;

    //Meta 3.Characters - Vehicle Display
    public int selectedChar = 0;
    /// <summary>
    /// Index into characterDisplay of the slot being touched, or -1 for none; getCharInput runs
    /// only while it is not -1, and sets it back to -1 on release.
    /// </summary>
    public int clickedChar;
    /// <summary>
    /// The charTable.order value shown in the leftmost slot; getDisplayChars wraps it by a single
    /// step into 0..characterTable.Length-1.
    /// </summary>
    public int leftChar = 0;

    public bool scrolling = false;
    public RectTransform slotsXform;
    /// <summary>
    /// Touch phases for the strip: inputDown after the press is recorded, inputRelease once no
    /// touch remains, and inputUp while LateUpdate eases the strip back to rest.
    /// </summary>
    bool inputDown = false;
    bool inputUp = false;
    bool inputRelease = false;
    /// <summary>
    /// Requests a slot refresh; LateUpdate calls getDisplayChars and then clears it.
    /// </summary>
    bool swapChars = false;
    /// <summary>
    /// Stays true while the drag remains within selectThreshold, so the release counts as a tap.
    /// </summary>
    bool selectChar;

    Vector2 startPos;
    Vector2 currentPos;
    Vector2 endPos;
    float swipeForce;
    /// <summary>
    /// Canvas scale factor captured during launching; dividing touch pixels by it gives canvas
    /// units.
    /// </summary>
    float screenXScale;
    /// <summary>
    /// Strip x at the start of the touch, so a drag continues from any offset an unfinished settle
    /// left behind.
    /// </summary>
    float charScrollStart;
    public float scrollSpeed;
    public int selectThreshold;
    /// <summary>
    /// Snap target for the strip after release: -200, 0 or 200.
    /// </summary>
    float charRestGoal;
    float xDiff;
    /// <summary>
    /// Net whole slots the strip has shifted during this touch; it is positive when leftChar has
    /// been advanced.
    /// </summary>
    int slotsScrolled;

    /// <summary>
    /// Fixed in Awake from characterDisplay.Length.
    /// </summary>
    int numSlots;

    //Meta 4.Score
    public UINumber currencyNumber;

    public UINumber highScoreNumber;

    //Meta 5.Characters - Data
    public charDisplay[] characterDisplay;
    /// <summary>
    /// Indexed by charDisplay.charID; the display order comes from each entry's order field, not
    /// from its array position.
    /// </summary>
    public charTable[] characterTable;

    //Meta 6.Currency Bars
    public float progressBarSpeed;
    public float progressEmptySpeed;

    public bool canCollect1 = false;
    public Animation collectAnim1;
    public RectTransform progressBarXform1;
    public Image collectImg1;
    public Image collectNUF1;

    public bool canCollect2 = false;
    public Animation collectAnim2;
    public RectTransform progressBarXform2;
    public Image collectImg2;
    public Image collectNUF2;
    /// <summary>
    /// Target fill for each bar in 0..1, set by calculateProgress; moveProgressBars eases the bar
    /// transforms toward these values.
    /// </summary>
    public float progressBarXScale1;
    public float progressBarXScale2;

    public UIAnim[] collectibles;

    //Meta 7.Game Over
    public bool newHighScore = false;
    public bool newBestCombo = false;

    public bool watchedAd = false;
    public Image adImage;
    public UIAnim[] adCurrencys;
    /// <summary>
    /// Index of the ad-currency icon that just appeared and should play its acquire animation, or
    /// -1 for none.
    /// </summary>
    int adCurAcquire = -1;
    /// <summary>
    /// Ad currency count seen on the previous meta visit. Launching sets it to -1, so on the first
    /// visit no icon matches and none is marked as newly acquired.
    /// </summary>
    int lastAdCurrency = 0;
    public Image collectNUFAd;

    public Color invalidColour;
    public Color lockAvailableColour;

    //Meta 8.Best Combo
    public UIComboNum bestComboNumber;

    //Game Bar 1: Best Bonus NUF, Combo Number
    [Header("InGame")]
    public bool showBonusNUF;
    public Image toggleBonusNUF;

    //Game Bar 2: Skill Shot NUF, Ball Bonus (no more numbers here)
    public bool showSShotNUF;
    public Image skillShotNUF;
    public UIAnim skillShotUIA;

    //Centre: Game Over/Continue, Quit
    public Image gameOverImg;
    public Animation gameOverAnim;
    public Image continueImg;
    public Animation continueAnim;
    public Image endImg;

    public bool isQuit = false;

    //Bottom Bar: Pause, Shot Bonus
    public Image quitButtonImg;

    public bool pauseON = false;
    public Image pauseButtonImg;
    Color fullWhite = new Color(1, 1, 1, 1.0f);
    public Color pauseUnselected;
    public Color buttonSelected;
    public float highlightSpeed;

    /// <summary>
    /// Written by other components; updateShotBonus caps it at 6, the number of 60-degree sectors
    /// on the dial.
    /// </summary>
    public int currentShotBonus;
    /// <summary>
    /// The last target for which spinFactor was computed.
    /// </summary>
    int lastShotBonus;
    /// <summary>
    /// Dial sector currently shown, counted from 1; updateShotBonus steps it one sector at a time
    /// toward currentShotBonus.
    /// </summary>
    int rotSector;
    public bool useShotBonus = false;
    public Image shotBonusImg;
    /// <summary>
    /// Rotation the dial is easing toward; a new 60-degree goal is set only after the previous goal
    /// has been reached.
    /// </summary>
    Quaternion shotBonusGoal;
    public CanvasGroup shotBonusCG;
    public float shotBonusInactive;
    public float shotBonusRotSpeed;
    public float spinMultiplier;
    /// <summary>
    /// Speed multiplier for the dial, recomputed whenever the target sector changes.
    /// </summary>
    float spinFactor;
    public RectTransform shotBonusXform;
    public Image[] shotImgs;
    /// <summary>
    /// Set by other code; once the dial settles on its target, it becomes a one-time reminder
    /// animation.
    /// </summary>
    public bool gotShotBonus = false;
    public UIAnim useShotBonusUIA;
    /// <summary>
    /// While set, updateShotBonus shows the reminder clip and clears the flag when the clip ends.
    /// </summary>
    bool remindShotBonus = false;

    //Rest: Queue Collectibles, Multiplier NUMBER
    public UIAnim[] gameCollectibles;

    /// <summary>
    /// Horizontal gap between digit sprites in canvas units; oneSpacing replaces it beside a digit
    /// 1. Both are ints, so halving or quartering them truncates.
    /// </summary>
    public int numberSpacing;
    public int oneSpacing;

    public UINumber inGameSNumber;

    public UINumber inGameHSNumber;

    /// <summary>
    /// Written by other components; Update redraws comboNum only when this differs from lastCombo.
    /// </summary>
    public int currentCombo;
    int lastCombo;
    public UIComboNum comboNum;

    //Misc
    public Sprite[] largeNumberSprites;
    /// <summary>
    /// Both sprite arrays are indexed by digit value, so each needs entries for 0 through 9.
    /// </summary>
    public Sprite[] smallNumberSprites;
    /// <summary>
    /// Currency last drawn on the meta screen; a mismatch triggers a redraw and a lock refresh.
    /// </summary>
    int lastCurrency;
    /// <summary>
    /// Price of the pending purchase. While nonzero it drives the currency countdown in Update;
    /// purchaseCharacter and clearCollections reset it to 0.
    /// </summary>
    int purchaseAmount = 0;
    int purchasingChar = 0;

    int lastScore = 0;
    bool skillShotON = false;

    float menuBGTopPos;
    float menuBGMidPos;
    float menuBGBasePos;

    int lastProgress1;
    int lastProgress2;

    /// <summary>
    /// Four-digit sprite readout drawn by updateNumbers; each digit has an image and a transform,
    /// so unused leading digits can be hidden and the rest repositioned.
    /// </summary>
    [System.Serializable]
    public class UINumber
    {
        /// <summary>
        /// centred moves the ones digit so shorter numbers stay centred; smallNums picks the small
        /// sprite set and halves the spacing.
        /// </summary>
        public bool centred = false;
        public bool smallNums = false;
        public Image onesImg;
        public RectTransform onesXform;
        public Image tensImg;
        public RectTransform tensXform;
        public Image hunsImg;
        public RectTransform hunsXform;
        public Image thosImg;
        public RectTransform thosXform;
    }

    /// <summary>
    /// Two-digit combo readout drawn by updateCombo, which uses only large sprites.
    /// </summary>
    [System.Serializable]
    public class UIComboNum
    {
        public Image onesImg;
        public RectTransform onesXform;
        public Image tensImg;
        public RectTransform tensXform;
    }

    /// <summary>
    /// Pairs a GameObject with its Animation. The usual pattern here is to activate obj and play
    /// anim, then let Update or a collection loop deactivate obj once anim stops.
    /// </summary>
    [System.Serializable]
    public class UIAnim
    {
        public GameObject obj;
        public Animation anim;
    }

    /// <summary>
    /// Per-character entry; this class reads locked, price, selected, order and pic.
    /// </summary>
    [System.Serializable]
    public class charTable
    {
        public string name;
        public bool locked;
        public bool selected = false;
        public GameObject player;
        public Material mat;
        public Vector3 firePos;
        public Vector3 fireParticleOffset = Vector3.zero;
        public Color fireParticleColour;
        public Vector3 shellOffset = Vector3.zero;
        /// <summary>
        /// Compared with GameFlowManager currency to decide whether a locked character is
        /// affordable, and deducted on a confirmed purchase.
        /// </summary>
        public int price;
        /// <summary>
        /// Position in the strip sequence; getDisplayChars matches slot positions against it, and a
        /// position with no matching order leaves its slot unchanged.
        /// </summary>
        public int order;
        public int missileID = 0;
        public PlayerManager.weaponTypes weapon;
        public int skillShotChance;
        public float torsoRestRot = 0.0f;

        public Sprite pic;
    }

    /// <summary>
    /// One visible slot in the character strip.
    /// </summary>
    [System.Serializable]
    public class charDisplay
    {
        public RectTransform xform;
        public Image charImg;
        public Image lockImg;
        public Image purchaseImg;
        public Image selectImg;

        /// <summary>
        /// Index into characterTable of the character now shown in this slot, set by
        /// getDisplayChars.
        /// </summary>
        public int charID = 0;
        public UINumber priceNumber;
    }

    /// <summary>
    /// Publishes the singleton and puts canvases and one-shot animation objects into their
    /// title-screen state before any Update runs. The dial's starting rotation becomes its first
    /// goal, so updateShotBonus does not turn it until a sector change occurs.
    /// </summary>
    private void Awake()
    {
        Inst = this;

        titleCanvas.enabled = true;

        transitionCanvas.enabled = false;
        mainBGCanvas.enabled = true;
        mainBGImg.enabled = false;
        frameCanvas.enabled = false;
        mainUICanvas.enabled = false;
        inGameCanvas.enabled = false;
        metaUICanvas.enabled = false;
        metaButtonCanvas.enabled = false;
        buttonAnimCanvas.enabled = true;

        //Animations Off
        gameOverImg.enabled = false;
        continueImg.enabled = false;
        endImg.enabled = false;

        playButtonUIA.obj.SetActive(false);
        metaButtonUIA.obj.SetActive(false);
        newHighScoreUIA.obj.SetActive(false);
        newBestComboUIA.obj.SetActive(false);
        loadRingUIA.obj.SetActive(false);

        shotBonusGoal = shotBonusXform.rotation;

        pauseButtonImg.color = pauseUnselected;

        numSlots = characterDisplay.Length;

        aBDDown = false;
        // The fold-out starts closed at y = 0, matching aBDDown false.
        aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, 0);

        aBDDistDown = aBDDistPerItem * aBDItems;
    }

    /// <summary>
    /// Starts the transitionFade clip on the transition canvas at sortingOrder depth, from the
    /// beginning or, when onlyOut is set, from its midpoint. Playback speed is fadeSpeed *
    /// speedFactor; for example, fadeSpeed 2 and speedFactor 0.5 give speed 1. checkTransition then
    /// treats clip time 0.5 as the moment the screen is fully covered.
    /// </summary>
    public void doTransition(int depth, float speedFactor, bool onlyIn, bool onlyOut)
    {
        // Stopping first lets a call made during a running fade restart it from the chosen point.
        transitionUIA.anim.Stop();

        transitionCanvas.sortingOrder = depth;
        transitionCanvas.enabled = true;
        transitionUIA.anim.enabled = true;
        transitionUIA.anim["transitionFade"].time = 0;

        if(onlyOut == true)
        {
            // Skips the first half of the clip so only the reveal plays; checkTransition's
            // midpoint test passes on the first frame the time exceeds 0.5.
            transitionUIA.anim["transitionFade"].time = 0.5f;
        }

        transitionUIA.anim["transitionFade"].speed = fadeSpeed * speedFactor;
        transitionUIA.anim.Play("transitionFade");

        // Resetting faded lets checkTransition run the midpoint action for this transition.
        fadeOnlyIn = onlyIn;
        transitionON = true;
        faded = false;
    }

    /// <summary>
    /// Called from Update while transitionON is true. When the clip time first passes 0.5, it
    /// restores Time.timeScale to 1 and commits GameFlowManager's pendingState, so the state change
    /// happens while the screen is covered. When the clip finishes, it hides the canvas and ends
    /// the transition.
    /// </summary>
    void checkTransition()
    {
        if (faded == false)
        {
            if (transitionUIA.anim["transitionFade"].time > 0.5f)
            {
                Time.timeScale = 1;
                faded = true;

                if (fadeOnlyIn == true)
                {
                    // For an in-only fade the Animation is disabled here, so the end-of-clip
                    // branch below never runs and the canvas stays up until the next doTransition.
                    transitionUIA.anim.enabled = false;
                    transitionON = false;
                }

                GameFlowManager.Inst.gameState = GameFlowManager.Inst.pendingState;
            }
        }

        if (transitionUIA.anim.enabled == true)
        {
            if (transitionUIA.anim.IsPlaying("transitionFade") == false)
            {
                transitionCanvas.enabled = false;
                transitionUIA.anim.Stop();
                transitionUIA.anim.enabled = false;
                transitionON = false;

                // The meta button canvas is also hidden when a transition finishes.
                if (metaButtonCanvas.enabled == true)
                {
                    metaButtonCanvas.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Sets canvas visibility and resets per-state UI for GameFlowManager's current gameState. This
    /// is one-off setup, while per-frame work stays in Update. The making, resetReplay and
    /// startGame states share a full reset of score, dial and collectibles before each picks its
    /// loading-screen layout.
    /// </summary>
    public void switchUI()
    {
        if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.title)
        {
            AudioManager.Inst.gameAudioON = false;

            gameOverImg.enabled = false;
            continueImg.enabled = false;
            endImg.enabled = false;

            newHighScoreUIA.obj.SetActive(false);
            newBestComboUIA.obj.SetActive(false);

            titleCanvas.enabled = true;
            mainBGCanvas.enabled = true;
            mainBGImg.enabled = false;
            frameCanvas.enabled = false;
            loadRingUIA.obj.SetActive(false);
            skillShotUIA.obj.SetActive(false);
            mainUICanvas.enabled = false;
            metaUICanvas.enabled = false;
            metaButtonCanvas.enabled = false;
            inGameCanvas.enabled = false;
        }
        else if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.resetReplay) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame))
        {
            // This single call applies any pending aBDShut, snapping the fold-out closed before
            // the new run.
            updateAlsoByDev();

            //Reset
            lastScore = -1;
            // Puts the dial back on sector 1 with only the first sector's image left lit.
            lastShotBonus = 1;
            currentShotBonus = 1;
            rotSector = 1;

            isQuit = false;
            // Starts at 1 because index 0 is the image for sector 1, which stays on.
            for (int i = 1; i < shotImgs.Length; i++)
            {
                shotImgs[i].enabled = false;
            }
            // Rotation and goal are both identity, so updateShotBonus starts with no spin pending.
            shotBonusXform.rotation = Quaternion.identity;
            shotBonusGoal = Quaternion.identity;
            useShotBonus = false;
            shotBonusImg.color = fullWhite;

            GameFlowManager.Inst.currentScore = 0;
            updateNumbers(GameFlowManager.Inst.currentScore, inGameSNumber);
            lastScore = GameFlowManager.Inst.currentScore;

            updateNumbers(GameFlowManager.Inst.highScore, inGameHSNumber);
            updateNumbers(GameFlowManager.Inst.highScore, mainHighScore);

            gameOverImg.enabled = false;
            continueImg.enabled = false;
            endImg.enabled = false;

            toggleBonusNUF.enabled = false;
            skillShotNUF.enabled = false;

            metaUICanvas.enabled = false;
            inGameCanvas.enabled = false;
            
            skillShotUIA.obj.SetActive(false);

            // Touches three entries, matching the cap of three in addCollectible.
            for (int i = 0; i < 3; i++)
            {
                gameCollectibles[i].obj.SetActive(false);
            }

            // Clears the in-run collectible count so addCollectible starts again from slot 0.
            GameFlowManager.Inst.collectibleCurrency = 0;
            quitButtonImg.enabled = false;

            //Only on Loading Screen - Set UI Frames
            if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making)
            {
                titleCanvas.enabled = true;
                mainBGCanvas.enabled = true;
                mainBGImg.enabled = false;
                frameCanvas.enabled = false;
                loadRingUIA.obj.SetActive(true);
                loadRingUIA.anim.Play();
                mainUICanvas.enabled = false;
            }
            else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.resetReplay)
            {
                titleCanvas.enabled = true;
                mainBGCanvas.enabled = true;
                mainBGImg.enabled = false;
                frameCanvas.enabled = false;
                loadRingUIA.obj.SetActive(false);
                mainUICanvas.enabled = true;
            }
            if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.startGame)
            {
                titleCanvas.enabled = true;
                mainBGCanvas.enabled = true;
                mainBGImg.enabled = false;
                frameCanvas.enabled = false;
                loadRingUIA.obj.SetActive(false);
                mainUICanvas.enabled = false;
            }
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle)
        {
            titleCanvas.enabled = true;
            mainBGCanvas.enabled = true;
            mainBGImg.enabled = true;
            frameCanvas.enabled = true;

            loadRingUIA.obj.SetActive(false);
            mainUICanvas.enabled = true;
            metaUICanvas.enabled = false;
            inGameCanvas.enabled = false;

            loadRingUIA.anim.Stop();

            returnMsg.enabled = false;
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay)
        {
            titleCanvas.enabled = true;
            mainBGCanvas.enabled = false;
            frameCanvas.enabled = true;
            mainUICanvas.enabled = true;
            metaUICanvas.enabled = false;
            returnMsg.enabled = false;
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta)
        {
            // Meta screen entry: refreshes the slots, readouts and currency icons; after a run, it
            // also performs the end-of-run wrap-up.
            AudioManager.Inst.gameAudioON = false;
            aBDShut = true;

            updateAlsoByDev();

            // Refreshes the slots so lock and price state reflect the current currency.
            getDisplayChars();

            updateNumbers(GameFlowManager.Inst.highScore, highScoreNumber);
            updateNumbers(GameFlowManager.Inst.currency, currencyNumber);

            updateCombo(GameFlowManager.Inst.bestCombo, bestComboNumber);

            titleCanvas.enabled = false;
            metaUICanvas.enabled = true;
            returnMsg.enabled = true;

            //Ad Currency
            int adCurrency = GameFlowManager.Inst.adCurrency;

            if (adCurrency > 0)
            {
                if (lastAdCurrency == 0)
                {
                    adCurAcquire = 0;
                }

                adCurrencys[0].obj.SetActive(true);
            }
            else
            {
                adCurrencys[0].obj.SetActive(false);
            }

            if (adCurrency > 1)
            {
                if (lastAdCurrency == 1)
                {
                    adCurAcquire = 1;
                }
                adCurrencys[1].obj.SetActive(true);
            }
            else
            {
                adCurrencys[1].obj.SetActive(false);
            }

            if (adCurrency > 2)
            {
                if (lastAdCurrency == 2)
                {
                    adCurAcquire = 2;
                }
                adCurrencys[2].obj.SetActive(true);
            }
            else
            {
                adCurrencys[2].obj.SetActive(false);
            }

            lastAdCurrency = adCurrency;

            // The ad button is full white only while ad currency is waiting to be banked.
            if (GameFlowManager.Inst.adCurrency > 0)
            {
                adImage.color = Color.white;
                collectNUFAd.enabled = true;
            }
            else
            {
                adImage.color = invalidColour;
                collectNUFAd.enabled = false;
            }

            // gameWrap hands off from the finished run. This block runs on the first meta visit
            // afterwards and then clears the flag, so progress is banked and the celebrations play
            // once.
            if (GameFlowManager.Inst.gameWrap == true)
            {
                // Progress from a quit run is not added to the bar totals here.
                if (isQuit == false)
                {
                    calculateProgress();
                }

                gameOverImg.enabled = false;
                continueImg.enabled = false;
                endImg.enabled = false;
                inGameCanvas.enabled = false;

                // Shows one icon per unbanked collectible, up to three, ready for collectGameWrap
                // to bank.
                int collectibleCurrency = GameFlowManager.Inst.collectibleCurrency;
                if (collectibleCurrency > 0)
                {
                    collectibles[0].obj.SetActive(true);
                }
                else
                {
                    collectibles[0].obj.SetActive(false);
                }
                if (collectibleCurrency > 1)
                {
                    collectibles[1].obj.SetActive(true);
                }
                else
                {
                    collectibles[1].obj.SetActive(false);
                }
                if (collectibleCurrency > 2)
                {
                    collectibles[2].obj.SetActive(true);
                }
                else
                {
                    collectibles[2].obj.SetActive(false);
                }

                // Both flags are consumed here, so each celebration plays on a single meta visit.
                if (newHighScore)
                {
                    newHighScoreUIA.obj.SetActive(true);
                    newHighScoreUIA.anim.Play();
                    newHighScore = false;
                }

                if (newBestCombo)
                {
                    newBestComboUIA.obj.SetActive(true);
                    newBestComboUIA.anim.Play();
                    newBestCombo = false;
                }

                GameFlowManager.Inst.setPrefs();
                GameFlowManager.Inst.gameWrap = false;
            }
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
        {
            // Shows only the in-game canvas and stops any celebration clips still running from the
            // menu.
            AudioManager.Inst.gameAudioON = true;
            aBDShut = true;

            updateCombo(currentCombo, comboNum);
            // The combo is drawn once here; Update then redraws only when currentCombo differs
            // from lastCombo.
            lastCombo = 0;

            quitButtonImg.enabled = false;

            titleCanvas.enabled = false;
            mainBGCanvas.enabled = false;
            loadRingUIA.obj.SetActive(false);
            frameCanvas.enabled = false;
            mainUICanvas.enabled = false;
            metaUICanvas.enabled = false;
            inGameCanvas.enabled = true;

            useShotBonusUIA.obj.SetActive(false);
            remindShotBonus = false;

            newHighScoreUIA.anim.Stop();
            newHighScoreUIA.obj.SetActive(false);
            newBestComboUIA.anim.Stop();
            newBestComboUIA.obj.SetActive(false);
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused)
        {
            // Pausing reveals the quit button and cancels any shot-bonus reminder.
            quitButtonImg.enabled = true;

            useShotBonusUIA.obj.SetActive(false);
            remindShotBonus = false;
        }
        else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.showingAd)
        {
            // Hides every gameplay and menu layer, leaving only the bare background canvas.
            gameOverImg.enabled = false;
            continueImg.enabled = false;
            endImg.enabled = false;

            mainBGImg.enabled = false;
            frameCanvas.enabled = false;
            mainBGCanvas.enabled = true;

            mainUICanvas.enabled = false;
            metaUICanvas.enabled = false;
            metaButtonCanvas.enabled = false;
            inGameCanvas.enabled = false;
        }
    }

    /// <summary>
    /// Draws a value on a four-digit readout. It clamps the value to 0..9999, shows one image per
    /// digit, assigns a sprite to each digit, then lays the digits out right to left from the ones
    /// position. Each digit sits numberSpacing to the left of the digit on its right, or oneSpacing
    /// if that digit is a 1; small sprites use half of each. Example, large and not centred, with
    /// ones at x 0, numberSpacing 40 and oneSpacing 24, value 512: tens sits at -40 because ones is
    /// 2, and hundreds at -64 because tens is 1.
    /// </summary>
    void updateNumbers(int thisValue, UINumber thisNumber)
    {
        if (thisValue >= 9999)
        {
            thisValue = 9999;
        }
        else if (thisValue < 0)
        {
            thisValue = 0;
        }

        // Digit count taken from the decimal string; after clamping it is 1 to 4, and 0 counts as
        // one digit.
        int digits = thisValue.ToString().Length;

        thisNumber.onesImg.enabled = true;
        if (digits > 1)
        {
            thisNumber.tensImg.enabled = true;
        }
        else
        {
            thisNumber.tensImg.enabled = false;
        }
        if (digits > 2)
        {
            thisNumber.hunsImg.enabled = true;
        }
        else
        {
            thisNumber.hunsImg.enabled = false;
        }
        if (digits > 3)
        {
            thisNumber.thosImg.enabled = true;
        }
        else
        {
            thisNumber.thosImg.enabled = false;
        }

        // Example: 1234 splits into ones 4, tens 3, huns 2, thos 1.
        int ones = thisValue % 10;
        int tens = (thisValue / 10) % 10;
        int huns = (thisValue / 100) % 10;
        int thos = (thisValue / 1000) % 10;

        // Hidden leading places still receive sprite 0, so every index stays within 0..9.
        if (thisNumber.smallNums == true)
        {
            thisNumber.onesImg.sprite = smallNumberSprites[ones];
            thisNumber.tensImg.sprite = smallNumberSprites[tens];
            thisNumber.hunsImg.sprite = smallNumberSprites[huns];
            thisNumber.thosImg.sprite = smallNumberSprites[thos];
        }
        else
        {
            thisNumber.onesImg.sprite = largeNumberSprites[ones];
            thisNumber.tensImg.sprite = largeNumberSprites[tens];
            thisNumber.hunsImg.sprite = largeNumberSprites[huns];
            thisNumber.thosImg.sprite = largeNumberSprites[thos];
        }

        if (thisNumber.smallNums == true)
        {
            if (thisNumber.centred == true)
            {
                // A centred number is shifted left for every unused digit place. Example: 2
                // digits with numberSpacing 40 shifts it by -(4-2)*10 = -20 for small sprites, or
                // -(4-2)*20 = -40 for large ones.
                thisNumber.onesXform.anchoredPosition = new Vector2(-(4 - digits) * (numberSpacing / 4), 0);
            }
            if (ones == 1)
            {
                thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - (oneSpacing / 2), 0);
            }
            else
            {
                thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - (numberSpacing / 2), 0);
            }

            if (tens == 1)
            {
                thisNumber.hunsXform.anchoredPosition = new Vector2(thisNumber.tensXform.anchoredPosition.x - (oneSpacing / 2), 0);
            }
            else
            {
                thisNumber.hunsXform.anchoredPosition = new Vector2(thisNumber.tensXform.anchoredPosition.x - (numberSpacing / 2), 0);
            }

            if (huns == 1)
            {
                thisNumber.thosXform.anchoredPosition = new Vector2(thisNumber.hunsXform.anchoredPosition.x - (oneSpacing / 2), 0);
            }
            else
            {
                thisNumber.thosXform.anchoredPosition = new Vector2(thisNumber.hunsXform.anchoredPosition.x - (numberSpacing / 2), 0);
            }
        }
        else
        {
            // A non-centred readout keeps its ones digit where the scene placed it.
            if(thisNumber.centred == true)
            {
                thisNumber.onesXform.anchoredPosition = new Vector2(-(4 - digits) * (numberSpacing / 2), 0);
            }
            if (ones == 1)
            {
                thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - oneSpacing, 0);
            }
            else
            {
                thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - numberSpacing, 0);
            }

            if (tens == 1)
            {
                thisNumber.hunsXform.anchoredPosition = new Vector2(thisNumber.tensXform.anchoredPosition.x - oneSpacing, 0);
            }
            else
            {
                thisNumber.hunsXform.anchoredPosition = new Vector2(thisNumber.tensXform.anchoredPosition.x - numberSpacing, 0);
            }

            if (huns == 1)
            {
                thisNumber.thosXform.anchoredPosition = new Vector2(thisNumber.hunsXform.anchoredPosition.x - oneSpacing, 0);
            }
            else
            {
                thisNumber.thosXform.anchoredPosition = new Vector2(thisNumber.hunsXform.anchoredPosition.x - numberSpacing, 0);
            }
        }
    }

    /// <summary>
    /// Two-digit combo version: clamps to 0..99 and always uses large sprites. The ones digit's x
    /// gets a -30 offset when either digit is 1, otherwise -10, plus a left shift of
    /// numberSpacing/2 when only one digit shows. Example with numberSpacing 40: value 7 puts ones
    /// at -20-10 = -30; value 21 puts ones at -30 and tens oneSpacing further left.
    /// </summary>
    void updateCombo(int thisValue, UIComboNum thisNumber)
    {
        if (thisValue >= 99)
        {
            thisValue = 99;
        }
        else if(thisValue < 0)
        {
            thisValue = 0;
        }

        int digits = thisValue.ToString().Length;

        thisNumber.onesImg.enabled = true;
        if (digits > 1)
        {
            thisNumber.tensImg.enabled = true;
        }
        else
        {
            thisNumber.tensImg.enabled = false;
        }

        int ones = thisValue % 10;
        int tens = (thisValue / 10) % 10;

        thisNumber.onesImg.sprite = largeNumberSprites[ones];
        thisNumber.tensImg.sprite = largeNumberSprites[tens];

        if (ones == 1)
        {
            thisNumber.onesXform.anchoredPosition = new Vector2(-(2 - digits) * (numberSpacing / 2) - 30, 0);
            thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - oneSpacing, 0);
        }
        else if(tens == 1)
        {
            thisNumber.onesXform.anchoredPosition = new Vector2(-(2 - digits) * (numberSpacing / 2) - 30, 0);
            thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - numberSpacing, 0);
        }
        else
        {
            thisNumber.onesXform.anchoredPosition = new Vector2(-(2 - digits) * (numberSpacing / 2) - 10, 0);
            thisNumber.tensXform.anchoredPosition = new Vector2(thisNumber.onesXform.anchoredPosition.x - numberSpacing, 0);
        }
    }

    /// <summary>
    /// Runs each frame during play. It fades the dial group in and out with aiming, plays the
    /// reminder, tints the button for useShotBonus, and turns the dial toward currentShotBonus one
    /// 60-degree sector at a time, lighting or hiding sector images as it goes. A sector step
    /// starts only after the previous rotation has reached its goal.
    /// </summary>
    void updateShotBonus()
    {
        if(currentShotBonus > 6)
        {
            currentShotBonus = 6;
        }

        // The dial is fully opaque only while aiming; the alpha checks avoid rewriting it every
        // frame.
        if ((shotBonusCG.alpha != shotBonusInactive) && (GameFlowManager.Inst.playingState != GameFlowManager.playingStates.aiming))
        {
            shotBonusCG.alpha = shotBonusInactive;
        }
        else if ((shotBonusCG.alpha == shotBonusInactive) && (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.aiming))
        {
            shotBonusCG.alpha = 1.0f;
        }

        // First frame: activates the reminder and plays it with sound. Later, once the clip has
        // stopped, it hides the reminder and clears the flag.
        if((remindShotBonus == true) && (useShotBonusUIA.obj.activeSelf == false))
        {
            useShotBonusUIA.obj.SetActive(true);
            useShotBonusUIA.anim.Play();
            AudioManager.Inst.playPriorityGameSound(17, PlayerManager.Inst.playerXform.position.z);
        }
        else if ((remindShotBonus == true) && (useShotBonusUIA.anim.isPlaying == false))
        {
            useShotBonusUIA.obj.SetActive(false);
            remindShotBonus = false;
        }

        // Only r, g and b ease, at highlightSpeed per second each; alpha jumps straight to the
        // target.
        if((useShotBonus == true) && (shotBonusImg.color != buttonSelected))
        {
            float r = Mathf.MoveTowards(shotBonusImg.color.r, buttonSelected.r, highlightSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(shotBonusImg.color.g, buttonSelected.g, highlightSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(shotBonusImg.color.b, buttonSelected.b, highlightSpeed * Time.deltaTime);

            shotBonusImg.color = new Color(r, g, b, buttonSelected.a);
        }
        else if ((useShotBonus == false) && (shotBonusImg.color != fullWhite))
        {
            float r = Mathf.MoveTowards(shotBonusImg.color.r, fullWhite.r, highlightSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(shotBonusImg.color.g, fullWhite.g, highlightSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(shotBonusImg.color.b, fullWhite.b, highlightSpeed * Time.deltaTime);

            shotBonusImg.color = new Color(r, g, b, fullWhite.a);
        }

        // Recomputed only when the target changes, from how many sectors remain. Example:
        // rotSector 2, currentShotBonus 5 and spinMultiplier 0.5 give 3 * 0.5 + 1 = 2.5, so the
        // dial turns 2.5 times shotBonusRotSpeed until the next change.
        if (currentShotBonus != lastShotBonus)
        {
            spinFactor = (Mathf.Abs(currentShotBonus - rotSector) * spinMultiplier) + 1;
            lastShotBonus = currentShotBonus;
        }

        if(shotBonusXform.rotation != shotBonusGoal)
        {
            shotBonusXform.rotation = Quaternion.RotateTowards(shotBonusXform.rotation, shotBonusGoal, shotBonusRotSpeed * spinFactor * Time.deltaTime);
        }
        else if(rotSector < currentShotBonus)
        {
            shotImgs[rotSector - 1].enabled = true;
            rotSector += 1;
            shotBonusGoal = shotBonusXform.rotation * Quaternion.Euler(new Vector3(0, 0, 60));
        }
        else if(rotSector > currentShotBonus)
        {
            shotImgs[rotSector - 1].enabled = false;
            rotSector -= 1;
            shotBonusGoal = shotBonusXform.rotation * Quaternion.Euler(new Vector3(0, 0, -60));
        }
        else if(rotSector == currentShotBonus)
        {
            if(shotImgs[rotSector - 1].enabled == false)
            {
                shotImgs[rotSector - 1].enabled = true;
            }

            // gotShotBonus becomes a reminder only after the dial has settled on its target.
            if(gotShotBonus == true)
            {
                remindShotBonus = true;
                gotShotBonus = false;
            }
        }

        // New users see the bonus NUF once, when the bonus first rises above 1; showBonusNUF is
        // then cleared and saved.
        if ((currentShotBonus > 1) && (newUser == true) && (toggleBonusNUF.enabled == false) && (showBonusNUF == true))
        {
            toggleBonusNUF.enabled = true;
            showBonusNUF = false;
            GameFlowManager.Inst.setPrefs();
        }
    }
    
    /// <summary>
    /// Eases all four channels of the pause icon toward buttonSelected or pauseUnselected at
    /// highlightSpeed per second; Update calls it in the playing and paused states.
    /// </summary>
    void updatePauseButton()
    {
        if((pauseON == true) && (pauseButtonImg.color != buttonSelected))
        {
            float r = Mathf.MoveTowards(pauseButtonImg.color.r, buttonSelected.r, highlightSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(pauseButtonImg.color.g, buttonSelected.g, highlightSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(pauseButtonImg.color.b, buttonSelected.b, highlightSpeed * Time.deltaTime);
            float a = Mathf.MoveTowards(pauseButtonImg.color.a, buttonSelected.a, highlightSpeed * Time.deltaTime);

            pauseButtonImg.color = new Color(r, g, b, a);
        }
        else if ((pauseON == false) && (pauseButtonImg.color != pauseUnselected))
        {
            float r = Mathf.MoveTowards(pauseButtonImg.color.r, pauseUnselected.r, highlightSpeed * Time.deltaTime);
            float g = Mathf.MoveTowards(pauseButtonImg.color.g, pauseUnselected.g, highlightSpeed * Time.deltaTime);
            float b = Mathf.MoveTowards(pauseButtonImg.color.b, pauseUnselected.b, highlightSpeed * Time.deltaTime);
            float a = Mathf.MoveTowards(pauseButtonImg.color.a, pauseUnselected.a, highlightSpeed * Time.deltaTime);

            pauseButtonImg.color = new Color(r, g, b, a);
        }
    }

    /// <summary>
    /// Reveals the next in-run collectible slot and counts it, up to three; the count doubles as
    /// the slot index. Example: with a count of 1, slot 1 animates and the count becomes 2; a call
    /// at a count of 3 does nothing.
    /// </summary>
    public void addCollectible()
    {
        int collectedCount = GameFlowManager.Inst.collectibleCurrency;

        if (collectedCount < 3)
        {
            gameCollectibles[collectedCount].obj.SetActive(true);
            gameCollectibles[collectedCount].anim.Play();
            GameFlowManager.Inst.collectibleCurrency += 1;
        }
    }

    /// <summary>
    /// Edge-triggered on PlayerManager's skillShot flag through skillShotON, so the banner plays
    /// once when the flag rises and hides once when it falls. The skill-shot NUF shows on a rising
    /// edge while showSShotNUF holds, and hides with the banner.
    /// </summary>
    void updateSkillShot()
    {
        if((PlayerManager.Inst.skillShot == true) && (skillShotON == false))
        {
            skillShotUIA.obj.SetActive(true);
            skillShotUIA.anim.Play();
            skillShotON = true;

            if((showSShotNUF == true) && (skillShotNUF.enabled == false))
            {
                skillShotNUF.enabled = true;
                showSShotNUF = false;
                GameFlowManager.Inst.setPrefs();
            }
        }
        else if((PlayerManager.Inst.skillShot == false) && (skillShotON == true))
        {
            skillShotUIA.obj.SetActive(false);
            skillShotON = false;

            if(skillShotNUF.enabled == true)
            {
                skillShotNUF.enabled = false;
            }
        }
    }

    /// <summary>
    /// Slides aBDFoldout between y 0 (closed) and -aBDDistDown (open) at aBDSpeed per second,
    /// depending on aBDDown. The else-if chain gives one action per frame: move, snap exactly to
    /// the end, then play the arrow flip if aBDAnimate asks for it. Update calls it each frame in
    /// menuIdle and menuReplay; switchUI also calls it once.
    /// </summary>
    void updateAlsoByDev()
    {
        if(aBDShut == true)
        {
            aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, 0);
            aBDDown = false;
            aBDShut = false;
            aBDAnim.Play("arrowFlipDown");
        }

        if ((aBDDown == true) && (aBDFoldout.anchoredPosition.y > -aBDDistDown))
        {
            float boxPos = aBDFoldout.anchoredPosition.y - (aBDSpeed * Time.deltaTime);
            // Clamping stops the slide from overshooting the open position.
            boxPos = Mathf.Max(-aBDDistDown, boxPos);
            aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, boxPos);
        }
        else if ((aBDDown == true) && (aBDFoldout.anchoredPosition.y != -aBDDistDown))
        {
            aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, -aBDDistDown);
        }
        else if ((aBDDown == true) && (aBDFoldout.anchoredPosition.y == -aBDDistDown) && (aBDAnimate == true))
        {
            aBDAnim.Play("arrowFlipUp");
            aBDAnimate = false;
        }
        else if ((aBDDown == false) && (aBDFoldout.anchoredPosition.y < 0))
        {
            float boxPos = aBDFoldout.anchoredPosition.y + (aBDSpeed * Time.deltaTime);
            boxPos = Mathf.Min(0, boxPos);
            aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, boxPos);
        }
        else if ((aBDDown == false) && (aBDFoldout.anchoredPosition.y != 0))
        {
            aBDFoldout.anchoredPosition = new Vector2(aBDFoldout.anchoredPosition.x, 0);
        }
        else if ((aBDDown == false) && (aBDFoldout.anchoredPosition.y == 0) && (aBDAnimate == true))
        {
            aBDAnim.Play("arrowFlipDown");
            aBDAnimate = false;
        }
    }

    /// <summary>
    /// Fills each strip slot, left to right, with the character whose order equals leftChar plus
    /// the slot index, wrapping past the end of the table. Example: five characters, three slots
    /// and leftChar 4 give orders 4, 0 and 1. For each slot it sets the sprite, lock image and
    /// tint, the price readout (hidden when unlocked), the selection mark and charID.
    /// </summary>
    void getDisplayChars()
    {
        // leftChar wraps by one step only, which covers the single increments and decrements the
        // strip code makes.
        if(leftChar >= characterTable.Length)
        {
            leftChar = 0;
        }
        else if(leftChar < 0)
        {
            leftChar = characterTable.Length - 1;
        }

        for (int i = 0; i < numSlots; i++)
        {
            int charOrder = leftChar + i;
            if(charOrder >= characterTable.Length)
            {
                // Example: with Length 5 and charOrder 6, wraps is 1, giving order 1.
                int wraps = charOrder / characterTable.Length;
                charOrder -= (characterTable.Length * wraps);
            }

            bool targetFound = false;

            // Linear search, where targetFound stops a later duplicate from overwriting the first
            // match; a slot with no matching order keeps its previous contents.
            for (int n = 0; n < characterTable.Length; n++)
            {
                if (targetFound == false)
                {
                    if (charOrder == characterTable[n].order)
                    {
                        if (characterTable[n].locked == true)
                        {
                            updateNumbers(characterTable[n].price, characterDisplay[i].priceNumber);

                            if (characterTable[n].price > GameFlowManager.Inst.currency)
                            {
                                characterDisplay[i].lockImg.enabled = true;
                                characterDisplay[i].charImg.color = Color.white;
                            }
                            else
                            {
                                characterDisplay[i].lockImg.enabled = false;
                                characterDisplay[i].charImg.color = invalidColour;
                            }
                        }
                        else
                        {
                            characterDisplay[i].lockImg.enabled = false;
                            characterDisplay[i].charImg.color = Color.white;

                            characterDisplay[i].priceNumber.onesImg.enabled = false;
                            characterDisplay[i].priceNumber.tensImg.enabled = false;
                            characterDisplay[i].priceNumber.hunsImg.enabled = false;
                            characterDisplay[i].priceNumber.thosImg.enabled = false;
                        }

                        // The selection mark is hidden on every slot while random mode is on.
                        if ((randomCharacter == false) && (characterTable[n].selected == true))
                        {
                            characterDisplay[i].selectImg.enabled = true;
                        }
                        else
                        {
                            characterDisplay[i].selectImg.enabled = false;
                        }

                        characterDisplay[i].charID = n;
                        characterDisplay[i].charImg.sprite = characterTable[n].pic;

                        targetFound = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the lock image and tint for locked characters already in the slots, using the same
    /// rule as getDisplayChars but without re-resolving slots; Update calls it when currency
    /// changes. Slots showing unlocked characters are left as they are.
    /// </summary>
    void checkCharPrice()
    {
        for (int i = 0; i < characterDisplay.Length; i++)
        {
            int id = characterDisplay[i].charID;

            if (characterTable[id].locked == true)
            {
                if (characterTable[id].price > GameFlowManager.Inst.currency)
                {
                    characterDisplay[i].lockImg.enabled = true;
                    characterDisplay[i].charImg.color = Color.white;
                }
                else
                {
                    characterDisplay[i].lockImg.enabled = false;
                    characterDisplay[i].charImg.color = invalidColour;
                }
            }
        }
    }

    /// <summary>
    /// Touch handler for the strip, run while clickedChar is set. The first call records the start
    /// point. Later calls drag the strip and move leftChar one slot whenever the strip passes ±200.
    /// Once no touch remains, the release branch treats a short drag as a tap, then picks a snap
    /// goal for LateUpdate. Update and LateUpdate both call it in the meta state.
    /// </summary>
    void getCharInput()
    {
        if (inputRelease == false)
        {
            if (inputDown == false)
            {
                // Reads touch 0, so a touch must exist on the call that starts the drag.
                startPos = Input.GetTouch(0).position;

                slotsScrolled = 0;
                charScrollStart = slotsXform.anchoredPosition.x;

                selectChar = true;
                inputUp = false;
                inputDown = true;
            }
            else
            {
                if (Input.touchCount > 0)
                {
                    currentPos = Input.GetTouch(0).position;
                }
                else if (Input.touchCount <= 0)
                {
                    // With no touch, currentPos keeps its last value, and the release branch runs
                    // on the next call.
                    inputRelease = true; //just in case missed
                }

                // Converts pixels to canvas units. Example: scale factor 2 and a 460-pixel drag
                // give 230; with selectThreshold 20, that counts as a drag, not a tap.
                xDiff = (currentPos.x - startPos.x) / screenXScale;
                if ((xDiff < -selectThreshold) || (xDiff > selectThreshold))
                {
                    selectChar = false;
                }

                // Each whole 200-unit step already scrolled is added back so the strip keeps
                // following the finger after the slots are reshuffled. Example: xDiff -230 with
                // slotsScrolled 0 gives -230, so leftChar and slotsScrolled go up by 1; next frame
                // the same xDiff gives -30.
                float stripX = xDiff + (slotsScrolled * 200) + charScrollStart;
                if (stripX <= -200) //NOTE: these values might need change with different screens
                {
                    leftChar += 1;
                    slotsScrolled += 1;
                    swapChars = true;
                }
                else if (stripX >= 200)
                {
                    leftChar -= 1;
                    slotsScrolled -= 1;
                    swapChars = true;
                }

                slotsXform.anchoredPosition = new Vector2(stripX, 0);
            }
        }
        else if (inputRelease == true)
        {
            // A tap selects an unlocked character exclusively: every selected flag is cleared, the
            // tapped one is set, and random mode is turned off.
            if ((selectChar == true) && (characterTable[characterDisplay[clickedChar].charID].locked == false)) 
            {
                AudioManager.Inst.playUISound(4);

                if (randomCharacter == true)
                {
                    randomCharacter = false;
                    randomCheck.enabled = false;
                }

                for (int i = 0; i < characterTable.Length; i++)
                {
                    characterTable[i].selected = false;
                }
                selectedChar = characterDisplay[clickedChar].charID;
                characterTable[selectedChar].selected = true;
                swapChars = true;
            }
            else if ((selectChar == true) && (characterTable[characterDisplay[clickedChar].charID].locked == true) && (GameFlowManager.Inst.currency >= characterTable[characterDisplay[clickedChar].charID].price))
            {
                AudioManager.Inst.playUISound(14);

                purchasingChar = clickedChar;
                requiresConfirm = true;
                characterDisplay[clickedChar].purchaseImg.enabled = true;
                purchaseCurrency = GameFlowManager.Inst.currency;
                purchaseAmount = characterTable[characterDisplay[clickedChar].charID].price;

                confirmAnim.Play("cCFadeIn");
                cancelAnim.Play("cCFadeIn");
                confirmNUF.enabled = true;
            }

            // Stops further calls until another slot is touched.
            clickedChar = -1;

            // The snap goal moves one slot once the strip is past 150 units. Example: release at x
            // -170 gives goal -200, and LateUpdate slides there, advances leftChar and resets x to
            // 0.
            if (slotsXform.anchoredPosition.x < -150)
            {
                charRestGoal = -200f;
            }
            else if(slotsXform.anchoredPosition.x > 150)
            {
                charRestGoal = 200f;
            }
            else
            {
                charRestGoal = 0;
            }

            inputUp = true;
            inputDown = false;
            inputRelease = false;

            // Saves after every release, so a new selection persists.
            GameFlowManager.Inst.setPrefs();
        }
    }

    /// <summary>
    /// Ends a pending purchase started by getCharInput. On confirm it deducts the price, unlocks
    /// and exclusively selects the character, and saves. Either way, the confirm and cancel buttons
    /// fade at opposite speeds, and the readout is redrawn from the real total, replacing the
    /// countdown.
    /// </summary>
    public void purchaseCharacter(bool confirmed)
    {
        requiresConfirm = false;
        // purchasingChar is a slot index, so the character is found through that slot's current
        // charID.
        characterDisplay[purchasingChar].purchaseImg.enabled = false;

        if (confirmed == true)
        {
            int target = characterDisplay[purchasingChar].charID;

            GameFlowManager.Inst.currency -= characterTable[target].price;
            characterTable[target].locked = false;

            confirmAnim.Play("cCSlowFade");
            cancelAnim.Play("cCQuickFade");
            confirmNUF.enabled = false;

            if (randomCharacter == true)
            {
                randomCharacter = false;
                randomCheck.enabled = false;
            }

            for (int i = 0; i < characterTable.Length; i++)
            {
                characterTable[i].selected = false;
            }
            selectedChar = characterDisplay[purchasingChar].charID;
            characterTable[target].selected = true;
            swapChars = true;

            GameFlowManager.Inst.setPrefs();
        }
        else
        {
            confirmAnim.Play("cCQuickFade");
            cancelAnim.Play("cCSlowFade");
            confirmNUF.enabled = false;
        }

        // Zeroing this stops the countdown in Update.
        purchaseAmount = 0;
        updateNumbers(GameFlowManager.Inst.currency, currencyNumber);
    }

    /// <summary>
    /// Banks the last run's two progress counters into running totals, zeroes the per-run values,
    /// and sets each bar's target to total divided by the per-currency amount, capped at 1.
    /// Example: progress1Count 30 with p1PerCurrency 120 gives 0.25; a total of 150 would give
    /// 1.25, capped to 1, which lets moveProgressBars enable collection.
    /// </summary>
    public void calculateProgress()
    {
        GameFlowManager.Inst.progress1Count += GameFlowManager.Inst.gameProgress1;
        GameFlowManager.Inst.gameProgress1 = 0;

        GameFlowManager.Inst.progress2Count += GameFlowManager.Inst.gameProgress2;
        GameFlowManager.Inst.gameProgress2 = 0;

        if (GameFlowManager.Inst.progress1Count != 0)
        {
            // The float casts avoid integer division, which would give 0 for any partially filled
            // bar.
            progressBarXScale1 = (float)GameFlowManager.Inst.progress1Count / (float)GameFlowManager.Inst.p1PerCurrency;
        }
        else
        {
            progressBarXScale1 = 0;
        }
        if (progressBarXScale1 >= 1)
        {
            progressBarXScale1 = 1;
        }

        if (GameFlowManager.Inst.progress2Count != 0)
        {
            progressBarXScale2 = (float)GameFlowManager.Inst.progress2Count / (float)GameFlowManager.Inst.p2PerCurrency;
        }
        else
        {
            progressBarXScale2 = 0;
        }
        if (progressBarXScale2 >= 1)
        {
            progressBarXScale2 = 1;
        }
    }

    /// <summary>
    /// Eases both bars toward their targets, filling at progressBarSpeed and emptying at
    /// progressEmptySpeed per second. While a bar moves it requests UI sound 0, skipped when the
    /// sub source's clip already equals 0. A bar at scale 1 or more enables collection, turns its
    /// button white and shows its NUF; below that, all three revert.
    /// </summary>
    void moveProgressBars()
    {
        //1.
        if (progressBarXform1.localScale.x != progressBarXScale1)
        {
            if(AudioManager.Inst.UISubSource.clip != 0)
            {
                AudioManager.Inst.playUISound(0);
            }

            float newXScale = Mathf.MoveTowards(progressBarXform1.localScale.x, progressBarXScale1, progressBarSpeed * Time.deltaTime);
            // Emptying uses its own speed, so a bar reset after collection can drain at a
            // different rate than it fills.
            if (progressBarXform1.localScale.x > progressBarXScale1)
            {
                newXScale = Mathf.MoveTowards(progressBarXform1.localScale.x, progressBarXScale1, progressEmptySpeed * Time.deltaTime);
            }

            progressBarXform1.localScale = new Vector3(newXScale, 1, 1);
        }

        if (progressBarXform1.localScale.x >= 1)
        {
            canCollect1 = true;
            collectImg1.color = Color.white;
            
            collectNUF1.enabled = true;
        }
        else
        {
            canCollect1 = false;
            collectImg1.color = invalidColour;
            
            collectNUF1.enabled = false;
        }

        //2.
        if (progressBarXform2.localScale.x != progressBarXScale2)
        {
            if (AudioManager.Inst.UISubSource.clip != 0)
            {
                AudioManager.Inst.playUISound(0);
            }

            float newXScale = Mathf.MoveTowards(progressBarXform2.localScale.x, progressBarXScale2, progressBarSpeed * Time.deltaTime);
            if (progressBarXform2.localScale.x > progressBarXScale2)
            {
                newXScale = Mathf.MoveTowards(progressBarXform2.localScale.x, progressBarXScale2, progressEmptySpeed * Time.deltaTime);
            }

            progressBarXform2.localScale = new Vector3(newXScale, 1, 1);
        }

        if (progressBarXform2.localScale.x >= 1)
        {
            canCollect2 = true;
            collectImg2.color = Color.white;
            
            collectNUF2.enabled = true;
        }
        else
        {
            canCollect2 = false;
            collectImg2.color = invalidColour;
            
            collectNUF2.enabled = false;
        }
    }

    /// <summary>
    /// Runs each meta frame and turns in-run collectibles into currency one at a time, from the
    /// highest index down. The topmost icon's collect clip plays; at two thirds of its length
    /// (length / 1.5), one unit moves into currency and is saved, and the next icon starts on the
    /// following frame. Example: a count of 3 plays collectibles[2]; at two thirds, currency rises
    /// by 1 and the count drops to 2, then collectibles[1] begins. Icons at or above the count hide
    /// once their clip stops.
    /// </summary>
    void collectGameWrap()
    {
        // The acquire clip that switchUI marked plays once here.
        if (adCurAcquire != -1)
        {
            adCurrencys[adCurAcquire].anim.Play("currencyAcquire");
            adCurAcquire = -1;
        }

        int counter = GameFlowManager.Inst.collectibleCurrency;

        if (counter > 0)
        {
            int n = counter - 1;

            if (collectibles[n].anim.isPlaying == false)
            {
                collectibles[n].anim.Play();

                currencyAnim.Stop();
                currencyAnim.Play();
            }

            // The count drops on the same frame, so the next call targets the icon below and this
            // one is not counted again.
            if (collectibles[n].anim["currencyCollect"].time >= (collectibles[n].anim["currencyCollect"].length / 1.5f))
            {
                //No CurrencySound
                AudioManager.Inst.playUISound(13);

                GameFlowManager.Inst.currency += 1;
                GameFlowManager.Inst.collectibleCurrency -= 1;

                GameFlowManager.Inst.setPrefs();
            }
        }

        for (int i = 0; i < collectibles.Length; i++)
        {
            if ((counter <= i) && (collectibles[i].obj.activeSelf == true) && (collectibles[i].anim.isPlaying == false))
            {
                collectibles[i].obj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The same one-at-a-time transfer as collectGameWrap, but for ad currency, run while watchedAd
    /// is set. When icon 0 finally hides, watchedAd is cleared and the ad button greys out, ending
    /// the sequence.
    /// </summary>
    void collectAdCurrency()
    {
        int counter = GameFlowManager.Inst.adCurrency;

        if (counter > 0)
        {
            int n = counter - 1;

            if (adCurrencys[n].anim.isPlaying == false)
            {
                adCurrencys[n].anim.Play("currencyCollect");

                currencyAnim.Stop();
                currencyAnim.Play();
            }

            if (adCurrencys[n].anim["currencyCollect"].time >= (adCurrencys[n].anim["currencyCollect"].length / 1.5f))
            {
                //No CurrencySound
                AudioManager.Inst.playUISound(13);

                GameFlowManager.Inst.currency += 1;
                GameFlowManager.Inst.adCurrency -= 1;

                GameFlowManager.Inst.setPrefs();
            }
        }

        for (int i = 0; i < adCurrencys.Length; i++)
        {
            if ((counter <= i) && (adCurrencys[i].obj.activeSelf == true) && (adCurrencys[i].anim.isPlaying == false))
            {
                adCurrencys[i].obj.SetActive(false);
                if(i == 0)
                {
                    watchedAd = false;
                    adImage.color = invalidColour;
                    collectNUFAd.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Finishes all meta-screen activity at once. It banks collectibles, plus ad currency when
    /// watchedAd is set, snaps the bars to their targets, cancels any pending purchase and acquire
    /// animation, then redraws currency and saves. Ad icons are rebuilt from the remaining count,
    /// so unbanked ad currency stays visible.
    /// </summary>
    public void clearCollections()
    {
        if(GameFlowManager.Inst.collectibleCurrency > 0)
        {
            GameFlowManager.Inst.currency += GameFlowManager.Inst.collectibleCurrency;
            GameFlowManager.Inst.collectibleCurrency = 0;
        }

        for (int i = 0; i < collectibles.Length; i++)
        {
            collectibles[i].obj.SetActive(false);
        }

        if (watchedAd == true)
        {
            if(GameFlowManager.Inst.adCurrency > 0)
            {
                GameFlowManager.Inst.currency += GameFlowManager.Inst.adCurrency;
                GameFlowManager.Inst.adCurrency = 0;

                watchedAd = false;

                for (int i = 0; i < adCurrencys.Length; i++)
                {
                    adCurrencys[i].obj.SetActive(false);
                }
            }
        }

        int adCurrency = GameFlowManager.Inst.adCurrency;

        if (adCurrency > 0)
        {
            adCurrencys[0].obj.SetActive(true);
        }
        else
        {
            adCurrencys[0].obj.SetActive(false);
        }
        if (adCurrency > 1)
        {
            adCurrencys[1].obj.SetActive(true);
        }
        else
        {
            adCurrencys[1].obj.SetActive(false);
        }
        if (adCurrency > 2)
        {
            adCurrencys[2].obj.SetActive(true);
        }
        else
        {
            adCurrencys[2].obj.SetActive(false);
        }
        lastAdCurrency = adCurrency;

        if (progressBarXform1.localScale.x != progressBarXScale1)
        {
            progressBarXform1.localScale = new Vector3(progressBarXScale1, 1, 1);
        }

        if (progressBarXform2.localScale.x != progressBarXScale2)
        {
            progressBarXform2.localScale = new Vector3(progressBarXScale2, 1, 1);
        }

        if (progressBarXform1.localScale.x >= 1)
        {
            canCollect1 = true;
            collectImg1.color = Color.white;
           
            collectNUF1.enabled = true;
        }
        else
        {
            canCollect1 = false;
            collectImg1.color = invalidColour;

            collectNUF1.enabled = false;
        }

        if (progressBarXform2.localScale.x >= 1)
        {
            canCollect2 = true;
            collectImg2.color = Color.white;

            collectNUF2.enabled = true;
        }
        else
        {
            canCollect2 = false;
            collectImg2.color = invalidColour;

            collectNUF2.enabled = false;
        }

        // Selection marks stay only on slots that show selectedChar.
        for (int i = 0; i < characterDisplay.Length; i++)
        {
            if (characterDisplay[i].charID != selectedChar)
            {
                characterDisplay[i].selectImg.enabled = false;
            }

            characterDisplay[i].purchaseImg.enabled = false;
        }

        // The fades play only if a confirmation was open or is still fading, so idle buttons are
        // not replayed.
        if ((requiresConfirm == true) || (confirmAnim.isPlaying == true))
        {
            confirmAnim.Play("cCQuickFade");
        }
        if ((requiresConfirm == true) || (cancelAnim.isPlaying == true))
        {
            cancelAnim.Play("cCQuickFade");
        }
        confirmNUF.enabled = false;

        requiresConfirm = false;
        purchaseAmount = 0;
        adCurAcquire = -1;

        updateNumbers(GameFlowManager.Inst.currency, currencyNumber);
        GameFlowManager.Inst.setPrefs();
    }

    /// <summary>
    /// Per-frame driver. It advances transitions, hides finished one-shot animation objects, then,
    /// once GameFlowManager.Inst exists, runs the work for the current gameState.
    /// </summary>
    void Update()
    {
        //Transition
        if (transitionON == true)
        {
            checkTransition();
        }

        if ((newHighScoreUIA.obj.activeSelf == true) && (newHighScoreUIA.anim.isPlaying == false))
        {
            newHighScoreUIA.obj.SetActive(false);
        }

        if ((newBestComboUIA.obj.activeSelf == true) && (newBestComboUIA.anim.isPlaying == false))
        {
            newBestComboUIA.obj.SetActive(false);
        }

        if ((playButtonUIA.obj.activeSelf == true) && (playButtonUIA.anim.isPlaying == false))
        {
            playButtonUIA.obj.SetActive(false);
        }

        if ((metaButtonUIA.obj.activeSelf == true) && (metaButtonUIA.anim.isPlaying == false))
        {
            metaButtonUIA.obj.SetActive(false);
        }

        // The frame on which GameFlowManager.Inst is first seen only latches instActive; state
        // work begins on the next frame.
        if ((instActive == false) && (GameFlowManager.Inst != null))
        {
            instActive = true;
        }
        else if (instActive == true)
        {
            if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused))
            {
                updatePauseButton();
            }

            // Runs every frame during launching, capturing the canvas scale for swipe maths and
            // clearing any purchase or ad-acquire state.
            if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
            {
                launched = true;
                screenXScale = titleCanvas.scaleFactor;

                clickedChar = -1;
                confirmAnim.Play("cCQuickFade");
                cancelAnim.Play("cCQuickFade");
                confirmNUF.enabled = false;
                requiresConfirm = false;

                lastAdCurrency = -1;
                adCurAcquire = -1;
            }
            else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.making)
            {
                //Loads by script until 'Making' complete
            }
            else if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
            {
                updateAlsoByDev();
            }
            else if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing)
            {
                updateShotBonus();
                updateSkillShot();

                //Combo
                if (currentCombo != lastCombo)
                {
                    updateCombo(currentCombo, comboNum);
                    lastCombo = currentCombo;
                }

                //Score
                if (GameFlowManager.Inst.currentScore != lastScore)
                {
                    updateNumbers(GameFlowManager.Inst.currentScore, inGameSNumber);
                    lastScore = GameFlowManager.Inst.currentScore;
                }

                if (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending)
                {
                    // Game over shows once per run and is suppressed by isQuit; the continue
                    // prompt appears only if the run has not already continued.
                    if ((gameOverImg.enabled == false) && (isQuit == false))
                    {
                        gameOverImg.enabled = true;
                        gameOverAnim.Play();
                        endImg.enabled = true;

                        if (GameFlowManager.Inst.hasContinued == false)
                        {
                            continueImg.enabled = true;
                            continueAnim.Play();
                        }
                    }

                    // The first run to reach its ending clears new-user status and saves it.
                    if (newUser == true)
                    {
                        newUser = false;
                        newUserCheck.enabled = false;
                        GameFlowManager.Inst.setPrefs();
                    }
                }
            }
            else if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta) && (transitionON == false))
            {
                if ((clickedChar != -1) && (requiresConfirm == false))
                {
                    getCharInput();
                }

                // Skipped during a confirmation, so the countdown keeps control of the readout.
                if ((requiresConfirm == false) && (lastCurrency != GameFlowManager.Inst.currency))
                {
                    updateNumbers(GameFlowManager.Inst.currency, currencyNumber);
                    checkCharPrice();
                    lastCurrency = GameFlowManager.Inst.currency;
                }

                if(transitionON == false)
                {
                    moveProgressBars();
                }

                if (transitionON == false)
                {
                    collectGameWrap();
                }

                if(watchedAd == true)
                {
                    collectAdCurrency();
                }

                // The countdown moves at currencySpeed * price per second, so it takes about 1 /
                // currencySpeed seconds whatever the price. Example: price 50 and currencySpeed 2
                // move 100 per second and reach currency - 50 in 0.5 s.
                if (purchaseAmount != 0)
                {
                    purchaseCurrency = Mathf.MoveTowards(purchaseCurrency, GameFlowManager.Inst.currency - (float)purchaseAmount, currencySpeed * purchaseAmount * Time.deltaTime);

                    updateNumbers(Mathf.RoundToInt(purchaseCurrency), currencyNumber);
                }
            }
        }
    }

    /// <summary>
    /// Settles the meta strip after Update. While inputUp is set, the strip slides to charRestGoal
    /// at scrollSpeed; on arrival it shifts leftChar by the goal's slot, resets x to 0 and requests
    /// a refresh. Any pending swapChars refresh runs last, so it sees this frame's leftChar.
    /// </summary>
    private void LateUpdate()
    {
        if ((instActive == true) && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta) && (transitionON == false))
        {
            if((clickedChar != -1) && (requiresConfirm == false))
            {
                getCharInput();
            }

            if(inputUp == true)
            {
                if(slotsXform.anchoredPosition.x != charRestGoal)
                {
                    float newPos = Mathf.MoveTowards(slotsXform.anchoredPosition.x, charRestGoal, scrollSpeed * Time.deltaTime);
                    slotsXform.anchoredPosition = new Vector2(newPos, 0);
                }
                else
                {
                    if(charRestGoal == -200)
                    {
                        leftChar += 1;
                        swapChars = true;
                    }
                    else if(charRestGoal == 200)
                    {
                        leftChar -= 1;
                        swapChars = true;
                    }

                    // Resetting x together with the leftChar shift keeps the same characters in
                    // view after the slots are refilled.
                    slotsXform.anchoredPosition = new Vector2(0, 0);
                    inputUp = false;
                }
            }

            if(swapChars == true)
            {
                getDisplayChars();
                swapChars = false;
            }
        }
    }
}
