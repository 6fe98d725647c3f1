/*
 * Creates the whole scene the game runs in, in code. Build makes each manager as its own
 * GameObject and fills its fields with child objects, colliders, materials, animations, sounds and
 * numbers. The helpers at the top create those pieces, and Template passes finished objects to
 * EngineLoop.MakeTemplate so managers can hold them as prefabs. The layer constants set the
 * objects' layers and, through Mask, the layer masks stored on the managers. Three text files are
 * read from the data folder, and a missing one throws out of Build.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the main scene in code: every manager on its GameObject with the objects, prefab
/// templates, layers and numbers its fields point at. Art is blank: images, sprites, materials,
/// sounds and particles are empty placeholders.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Layer numbers for the objects made here. Mask turns a set of them into a bit mask; for
    /// example, EnemyLayer and PlayerLayer give 1024 + 16384 = 17408. Objects created without a
    /// layer stay on 0, which no mask below includes.
    /// </summary>
    public const int InputLayer = 8, EnvLayer = 9, EnemyLayer = 10, BonusLayer = 11, VoxelLayer = 12, BoundsLayer = 13, PlayerLayer = 14, FloorLayer = 15;
    /// <summary>
    /// One tile is TileSize * 10 = 140 units long, so the four tiles start at z -140, 0, 140 and
    /// 280 and cover -140 to 420. The board is 2 * BoardEdge = 112 wide, which equals TileManager's
    /// 8 columns of 14.
    /// </summary>
    public const int TileSize = 14, Tiles = 4;
    /// <summary>
    /// BoardEdge is the half-width: floors run from x -56 to 56, and the side wall colliders sit at
    /// ±57.
    /// </summary>
    public const float FirstTileZ = -140f, BoardEdge = 56f;


    public static void Build(string dataDir)
    {
        // Every object and template below is created between BeginScene and EndScene.
        EngineLoop.BeginScene();
        BuildFlow(Manager<GameFlowManager>(), dataDir);
        BuildUI(Manager<UIManager>());
        Manager<UIButtonManager>();
        PlayerManager pm = Manager<PlayerManager>();
        BuildPlayer(pm);
        BuildEnemies(Manager<EnemyManager>());
        BuildBonuses(Manager<BonusManager>());
        EnvManager em = Manager<EnvManager>();
        BuildEnv(em, Manager<DecalManager>());
        BuildVoxels(Manager<VoxelManager>());
        Manager<VoxelHandler>().modelFiles = new[] { Text(dataDir, "facade_a.txt"), Text(dataDir, "facade_b.txt") };
        BuildAudio(Manager<AudioManager>());
        // Comes after BuildPlayer because the camera rig is parented to the forward point that
        // BuildPlayer creates.
        BuildCamera(Manager<CameraManager>(), pm.playerForward);
        TileManager tm = Manager<TileManager>();
        // 8 columns by 14 rows. The boards array gets a single entry, left at its default value.
        tm.boardXDim = 8;
        tm.boardZDim = 14;
        tm.boards = new TileManager.boardData[1];
        EngineLoop.EndScene();
    }

    // ---- helpers -------------------------------------------------------------------------

    // A manager: its own GameObject, named after its type.
    static T Manager<T>() where T : MonoBehaviour => Obj(typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// SetParent with worldPositionStays false keeps the child's local values, so local is an
    /// offset from the parent. Without a parent, local is a world position.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, Vector3 local = default(Vector3), int layer = 0)
    {
        GameObject g = new GameObject(name);
        g.layer = layer;
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = local;
        return g;
    }

    static Transform Xform(string name, Transform parent = null, Vector3 local = default(Vector3)) => Obj(name, parent, local).transform;

    /// <summary>
    /// A GameObject created with a RectTransform uses it as its transform, which is why the cast
    /// holds. These rects, like the Img and Anim objects, get no parent.
    /// </summary>
    static RectTransform Rect(string name) => (RectTransform)new GameObject(name, typeof(RectTransform)).transform;

    /// <summary>
    /// Each renderer gets a new white material named after its object, so no two renderers share
    /// one. The tag is set only when given; Character and Enemy use tags to mark parts.
    /// </summary>
    static Renderer Ren(string name, Transform parent = null, string tag = null)
    {
        GameObject g = Obj(name, parent);
        if (tag != null) g.tag = tag;
        MeshRenderer r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat(name);
        return r;
    }

    static Material Mat(string name)
    {
        Material m = new Material { name = name };
        m.SetColor("_Color", Color.white);
        return m;
    }

    static Image Img(string name) => new GameObject(name, typeof(RectTransform)).AddComponent<Image>();

    static Canvas Canv(string name) => Obj(name).AddComponent<Canvas>();

    static AnimationClip Clip(string name, float length, bool loop = false) =>
        new AnimationClip { name = name, length = length, wrapMode = loop ? WrapMode.Loop : WrapMode.Once };

    /// <summary>
    /// Every clip is one second long, plays once and is added under its own name.
    /// </summary>
    static Animation Anim(string name, params string[] clips)
    {
        Animation a = new GameObject(name, typeof(RectTransform)).AddComponent<Animation>();
        foreach (string c in clips) a.AddClip(Clip(c, 1f), c);
        return a;
    }

    static UIManager.UIAnim UIA(string name, params string[] clips)
    {
        // With no clip names, the animation gets a single clip named after the object:
        // UIA("loadRing") holds a clip called "loadRing".
        Animation a = Anim(name, clips.Length == 0 ? new[] { name } : clips);
        return new UIManager.UIAnim { obj = a.gameObject, anim = a };
    }

    /// <summary>
    /// Four digit places, ones to thousands, each with an image and its own rect. small is set only
    /// for the character price numbers.
    /// </summary>
    static UIManager.UINumber Num(string name, bool small = false) => new UIManager.UINumber
    {
        smallNums = small,
        onesImg = Img(name + "_1"), onesXform = Rect(name + "_1x"),
        tensImg = Img(name + "_10"), tensXform = Rect(name + "_10x"),
        hunsImg = Img(name + "_100"), hunsXform = Rect(name + "_100x"),
        thosImg = Img(name + "_1000"), thosXform = Rect(name + "_1000x"),
    };

    /// <summary>
    /// Only two digit places: ones and tens.
    /// </summary>
    static UIManager.UIComboNum Combo(string name) => new UIManager.UIComboNum
    {
        onesImg = Img(name + "_1"), onesXform = Rect(name + "_1x"),
        tensImg = Img(name + "_10"), tensXform = Rect(name + "_10x"),
    };

    /// <summary>
    /// Each empty sprite is named by its index; BuildUI asks for ten per number table, indices 0 to
    /// 9.
    /// </summary>
    static Sprite[] Sprites(int n)
    {
        Sprite[] s = new Sprite[n];
        for (int i = 0; i < n; i++) s[i] = new Sprite { name = "sprite" + i };
        return s;
    }

    /// <summary>
    /// Mono clips at 1000 samples a second, so the length in samples is seconds * 1000. For
    /// example, 0.5 s gives 500 samples and the 30 s menu music gives 30000. The cast drops any
    /// fraction of a sample.
    /// </summary>
    static AudioClip Sound(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    static AudioSource Source(string name, Transform parent)
    {
        return Obj(name, parent).AddComponent<AudioSource>();
    }

    static ParticleSystem Particles(string name, Transform parent = null, bool loop = false)
    {
        ParticleSystem p = Obj(name, parent).AddComponent<ParticleSystem>();
        p.loop = loop;
        return p;
    }

    /// <summary>
    /// Registers g as a template with the engine loop and returns it unchanged, so a finished
    /// object can be wrapped inline.
    /// </summary>
    static GameObject Template(GameObject g)
    {
        EngineLoop.MakeTemplate(g);
        return g;
    }

    // An effect prefab: particles that expire after duration + lifetime, an optional sound and
    // an optional floor splat.
    static GameObject Effect(string name, float duration, int sound = -1, bool splat = false, Color colour = default(Color))
    {
        // startLifetime is 0.5 for every effect, so deathFX with duration 2 lasts 2.5 and spreadFX
        // lasts 1. sound stays -1 unless given, and only emergeFX passes another number (19). The
        // colour is passed along only when splat is also set.
        GameObject g = Obj(name);
        ParticleSystem p = g.AddComponent<ParticleSystem>();
        p.duration = duration;
        p.startLifetime = 0.5f;
        EffectParticles e = g.AddComponent<EffectParticles>();
        e.thisParticles = p;
        e.audioClipNum = sound;
        e.hasSplat = splat;
        e.splatColour = colour;
        return Template(g);
    }

    static BoxCollider Box(GameObject g, Vector3 center, Vector3 size)
    {
        BoxCollider b = g.AddComponent<BoxCollider>();
        b.center = center;
        b.size = size;
        return b;
    }

    /// <summary>
    /// A flat rectangle at y 0 in the x-z plane, made of two triangles over four corners. Its UVs
    /// run 0 to 1, so a texture stretches over the whole quad. The floors and the enemy emerge spot
    /// use it.
    /// </summary>
    static Mesh Quad(float x0, float x1, float z0, float z1)
    {
        return new Mesh
        {
            vertices = new[] { new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, 0, z0) },
            uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) },
            triangles = new[] { 0, 1, 2, 0, 2, 3 },
        };
    }

    /// <summary>
    /// The asset is named after the file without its extension, so attract.txt becomes attract.
    /// File.ReadAllText throws if the file is missing, and nothing here catches it.
    /// </summary>
    static TextAsset Text(string dataDir, string file) =>
        new TextAsset(File.ReadAllText(Path.Combine(dataDir, file))) { name = Path.GetFileNameWithoutExtension(file) };

    /// <summary>
    /// Sets one bit per layer. Mask(InputLayer) is 1 &lt;&lt; 8 = 256, and a repeated layer changes
    /// nothing.
    /// </summary>
    static int Mask(params int[] layers)
    {
        int m = 0;
        foreach (int l in layers) m |= 1 << l;
        return m;
    }

    // ---- managers ------------------------------------------------------------------------

    static void BuildFlow(GameFlowManager g, string dataDir)
    {
        // Default flow settings. GameHost replaces seed and turns useRandomSeed off when started
        // with --seed.
        g.saveFileVersion = 1;
        g.useAds = true;
        g.timeFirstReplay = 4f;
        g.timeNextReplay = 6f;
        g.showReplay = true;
        g.cycleReplay = true;
        g.enemiesON = true;
        g.bonusesON = true;
        g.floorDecalsON = true;
        g.p1PerCurrency = 5;
        g.p2PerCurrency = 3;
        g.seed = "street";
        g.useRandomSeed = true;
        g.attractMode = Text(dataDir, "attract.txt");
    }

    static void BuildUI(UIManager u)
    {
        u.titleCanvas = Canv("titleCanvas");
        u.transitionCanvas = Canv("transitionCanvas");
        u.mainBGCanvas = Canv("mainBGCanvas");
        u.frameCanvas = Canv("frameCanvas");
        u.mainUICanvas = Canv("mainUICanvas");
        u.metaUICanvas = Canv("metaUICanvas");
        u.metaButtonCanvas = Canv("metaButtonCanvas");
        u.inGameCanvas = Canv("inGameCanvas");
        u.buttonAnimCanvas = Canv("buttonAnimCanvas");
        u.fadeSpeed = 2f;
        u.transitionUIA = UIA("transition", "transitionFade");
        u.loadRingUIA = UIA("loadRing");
        u.playButtonUIA = UIA("playButton");
        u.metaButtonUIA = UIA("metaButton");
        u.newHighScoreUIA = UIA("newHighScore");
        u.newBestComboUIA = UIA("newBestCombo");
        u.mainHighScore = Num("mainHighScore");
        u.mainBGImg = Img("mainBG");
        u.aBDItems = 3;
        u.aBDSpeed = 600f;
        u.aBDDistPerItem = 100f;
        u.aBDAnim = Anim("aBDArrow", "arrowFlipDown", "arrowFlipUp");
        u.aBDFoldout = Rect("aBDFoldout");
        u.newUserCheck = Img("newUserCheck");
        u.returnMsg = Img("returnMsg");
        u.currencySpeed = 1f;
        u.confirmAnim = Anim("confirm", "cCQuickFade", "cCFadeIn", "cCSlowFade");
        u.cancelAnim = Anim("cancel", "cCQuickFade", "cCFadeIn", "cCSlowFade");
        u.confirmNUF = Img("confirmNUF");
        u.randomCheck = Img("randomCheck");
        u.currencyAnim = Anim("currency", "currencyBump");
        u.slotsXform = Rect("slots");
        u.scrollSpeed = 1000f;
        u.selectThreshold = 20;
        u.currencyNumber = Num("currencyNumber");
        u.highScoreNumber = Num("highScoreNumber");
        // Three character slots, each with its own price number in the small style.
        u.characterDisplay = new UIManager.charDisplay[3];
        for (int i = 0; i < 3; i++)
            u.characterDisplay[i] = new UIManager.charDisplay
            {
                xform = Rect("slot" + i), charImg = Img("slotChar" + i), lockImg = Img("slotLock" + i),
                purchaseImg = Img("slotPurchase" + i), selectImg = Img("slotSelect" + i), priceNumber = Num("slotPrice" + i, true),
            };
        u.characterTable = Characters();
        u.progressBarSpeed = 1f;
        u.progressEmptySpeed = 2f;
        u.collectAnim1 = Anim("collect1", "collect");
        u.progressBarXform1 = Rect("progressBar1");
        u.collectImg1 = Img("collectImg1");
        u.collectNUF1 = Img("collectNUF1");
        u.collectAnim2 = Anim("collect2", "collect");
        u.progressBarXform2 = Rect("progressBar2");
        u.collectImg2 = Img("collectImg2");
        u.collectNUF2 = Img("collectNUF2");
        // Both bars start with an x scale of 0, which Show prints as "bars: 0 0".
        u.progressBarXform1.localScale = new Vector3(0, 1, 1);
        u.progressBarXform2.localScale = new Vector3(0, 1, 1);
        u.collectibles = new[] { UIA("collectible0", "currencyCollect"), UIA("collectible1", "currencyCollect"), UIA("collectible2", "currencyCollect") };
        u.adImage = Img("adImage");
        u.adCurrencys = new[] { UIA("adCurrency0", "currencyCollect", "currencyAcquire"), UIA("adCurrency1", "currencyCollect", "currencyAcquire"), UIA("adCurrency2", "currencyCollect", "currencyAcquire") };
        u.collectNUFAd = Img("collectNUFAd");
        u.invalidColour = new Color(0.5f, 0.5f, 0.5f, 1f);
        u.bestComboNumber = Combo("bestCombo");
        u.toggleBonusNUF = Img("toggleBonusNUF");
        u.skillShotNUF = Img("skillShotNUF");
        u.skillShotUIA = UIA("skillShot");
        u.gameOverImg = Img("gameOver");
        u.gameOverAnim = Anim("gameOverAnim", "gameOver");
        u.continueImg = Img("continue");
        u.continueAnim = Anim("continueAnim", "continue");
        u.endImg = Img("end");
        u.quitButtonImg = Img("quitButton");
        u.pauseButtonImg = Img("pauseButton");
        u.pauseUnselected = new Color(1f, 1f, 1f, 0.6f);
        u.buttonSelected = new Color(1f, 0.8f, 0.2f, 1f);
        u.highlightSpeed = 4f;
        u.shotBonusImg = Img("shotBonus");
        u.shotBonusCG = Obj("shotBonusGroup").AddComponent<CanvasGroup>();
        u.shotBonusInactive = 0.5f;
        u.shotBonusRotSpeed = 360f;
        u.spinMultiplier = 0.5f;
        u.shotBonusXform = Rect("shotBonusDial");
        u.shotImgs = new Image[6];
        for (int i = 0; i < 6; i++) u.shotImgs[i] = Img("shotImg" + i);
        u.useShotBonusUIA = UIA("useShotBonus");
        u.gameCollectibles = new[] { UIA("gameCollectible0"), UIA("gameCollectible1"), UIA("gameCollectible2") };
        u.numberSpacing = 40;
        u.oneSpacing = 20;
        u.inGameSNumber = Num("inGameScore");
        u.inGameHSNumber = Num("inGameHighScore");
        u.comboNum = Combo("combo");
        u.largeNumberSprites = Sprites(10);
        u.smallNumberSprites = Sprites(10);
    }

    // One free default character, then one per weapon at rising prices.
    static UIManager.charTable[] Characters()
    {
        // names, weapons and prices are parallel arrays read by the same index, so all three need
        // names.Length entries. Entry 1 is marksman with the rifle for 3, and that is the only
        // character with a scope. order is simply the array index.
        string[] names = { "rookie", "marksman", "twins", "gunner", "scientist" };
        PlayerManager.weaponTypes[] weapons = { PlayerManager.weaponTypes.shotgun, PlayerManager.weaponTypes.rifle, PlayerManager.weaponTypes.dual, PlayerManager.weaponTypes.autoRifle, PlayerManager.weaponTypes.scigun };
        int[] prices = { 0, 3, 5, 8, 10 };
        UIManager.charTable[] table = new UIManager.charTable[names.Length];
        for (int i = 0; i < names.Length; i++)
            table[i] = new UIManager.charTable
            {
                name = names[i], price = prices[i], order = i, weapon = weapons[i], skillShotChance = 20,
                player = Character(names[i], weapons[i] == PlayerManager.weaponTypes.rifle),
                mat = Mat(names[i]), firePos = new Vector3(0, 3, 2), fireParticleColour = Color.white,
                pic = new Sprite { name = names[i] },
            };
        return table;
    }

    // A character prefab with the tagged parts PlayerManager.getPlayer looks for, and an Animator
    // whose clips end with the events AnimationReceiver handles.
    static GameObject Character(string name, bool scope)
    {
        // The rig tagged playerAnim carries both the Animator and the AnimationReceiver, so the
        // clips' events go to the object that handles them. The head is a child of the torso and
        // follows its rotation. The walking clip loops and has no end event.
        GameObject c = Obj(name);
        GameObject rig = Obj("rig", c.transform);
        rig.tag = "playerAnim";
        Animator a = rig.AddComponent<Animator>();
        a.runtimeAnimatorController = new RuntimeAnimatorController(
            PlayerClip("playerFire", 0.4f, "fireOverFrame"), PlayerClip("playerReload", 0.6f, "reloadOverFrame"),
            PlayerClip("playerRise", 1f, "riseOverFrame"), PlayerClip("playerDeath", 1.2f, "deathOverFrame"),
            Clip("playerWalking", 0.8f, true));
        rig.AddComponent<AnimationReceiver>();
        Transform torso = Ren("torso", rig.transform, "playerTorso").transform;
        Ren("head", torso, "playerHead");
        Ren("body", rig.transform, "playerMesh");
        Particles("aura", rig.transform, true).gameObject.tag = "playerParticles";
        if (scope) Obj("scope", torso, new Vector3(0, 4, 2)).tag = "playerScope";
        return Template(c);
    }

    static AnimationClip PlayerClip(string name, float length, string endEvent)
    {
        // The event sits at time = length, the clip's last instant, so it fires once the clip has
        // played through; for example, playerFire calls fireOverFrame at 0.4 s.
        AnimationClip clip = Clip(name, length);
        clip.AddEvent(new AnimationEvent { time = length, functionName = endEvent });
        return clip;
    }

    static void BuildPlayer(PlayerManager p)
    {
        p.minPush = 7f; p.maxPush = 28f; p.moveCentring = 30; p.edgeMargin = 14;
        p.replayAccuracy = 10;
        p.playerForward = Xform("playerForward");
        // The body sits on PlayerLayer under playerForward. Its box is 18 high with its centre at
        // y 9, so its base rests at y 0.
        GameObject body = Obj("player", p.playerForward, default(Vector3), PlayerLayer);
        Box(body, new Vector3(0, 9, 0), new Vector3(6, 18, 6));
        p.playerXform = body.transform;
        p.playerModel = Xform("playerModel", p.playerXform);
        p.playerTorso = Xform("torsoRest", p.playerModel);
        p.playerHead = Xform("headRest", p.playerModel);
        p.torsoRotSpeed = 720f; p.torsoRotMargin = 1f; p.torsoReRotFactor = 5f; p.torsoReMinSpeed = 90f; p.torsoReMaxSpeed = 720f;
        p.headRotSpeed = 360f; p.headRotMargin = 1f;
        p.openPosition = -42f; p.playerXSpeed = 40f; p.playerMaxX = 49f; p.playerForwardSpeed = 42f; p.playerEntrySpeed = 42f;
        GameObject rear = Obj("rearStop", p.playerForward, default(Vector3), BoundsLayer);
        // The bounds walls are 2 * 56 + 10 = 122 wide, 5 units past each board edge. rearStop sits
        // 10 behind playerForward and topWall 201 ahead, and both move with it.
        p.rearStop = Box(rear, new Vector3(0, 5, -10), new Vector3(2 * BoardEdge + 10, 20, 2));
        GameObject top = Obj("topWall", p.playerForward, default(Vector3), BoundsLayer);
        p.topWall = Box(top, new Vector3(0, 5, 201), new Vector3(2 * BoardEdge + 10, 20, 2));
        GameObject input = Obj("inputPlane", p.playerForward, default(Vector3), InputLayer);
        // The input plane is 112 wide, the board width. In z it spans 96.5 - 103.5 = -7 to 96.5 +
        // 103.5 = 200 relative to playerForward. It is on InputLayer, which p.inputLayer masks.
        Box(input, new Vector3(0, 0, 96.5f), new Vector3(2 * BoardEdge, 0.2f, 207));
        p.startMoveCount = 0; p.snapMoveCount = 10; p.endTime = 1f;
        p.skidMarkXform = Ren("skidMark", p.playerXform).transform;
        p.skidMarkMat = Mat("skid");
        p.skidFadeSpeed = 2f; p.skidStartDepth = 0f; p.skidFactor = 0.1f;
        p.fogScrollSpeed = 0.05f;
        p.endShadeMat = Mat("endShade");
        p.deathFX = Effect("deathFX", 2f);
        p.burnFX = Effect("burnFX", 2f);
        p.sciBurnFX = Effect("sciBurnFX", 2f);
        p.deathMark = Xform("deathMark");
        p.deathMarkGrowSpeed = 2f; p.deathMarkMin = 0.5f; p.deathMarkMax = 3f;
        p.resFX = Effect("resFX", 3f);
        p.resEffectRowRange = 3; p.resEffectRadius = 30; p.resMarkSize = 4f;
        p.rainFX = Particles("rain", null, true);
        p.inputLayer = Mask(InputLayer);
        p.minShotZ = 7f; p.arrowLength = 20f;
        p.shotArrow = Ren("shotArrow").transform;
        p.arrowTip = Ren("arrowTip").transform;
        p.arrowHeight = 1f; p.aimEdgeX = BoardEdge; p.minHitY = 2f; p.maxHitY = 4f; p.camAimFactor = 10f;
        GameObject line = Obj("passthroughLine");
        p.passthroughLine = line.AddComponent<LineRenderer>();
        p.lineFXMat = Mat("lineFX");
        p.lineFXCol = Color.white; p.lineFXFadeSpeed = 2f; p.lineFXHeight = 3f;
        p.spreadFX = Effect("spreadFX", 0.5f);
        GameObject missile = Obj("missile");
        Ren("missileBody", missile.transform);
        Particles("trail", missile.transform, true);
        p.missileMasters = new[] { Template(missile) };
        p.laserMaxDist = 200f; p.laserStartCol = Color.white;
        p.scienceXplodFX = Effect("scienceXplodFX", 1f);
        p.scienceXplodRange = 20f; p.scienceMarkSizeMin = 4f; p.scienceMarkSizeMax = 6f;
        p.shotDelay = 0.3f; p.shotSeperation = 6f;
        p.firePointAnchor = Xform("firePointAnchor", p.playerXform);
        p.gunFirePoint = Xform("gunFirePoint", p.firePointAnchor, new Vector3(0, 3, 2));
        p.gunFireParticles = Particles("gunFire", p.gunFirePoint);
        p.secondFireParticles = Particles("secondFire", p.gunFirePoint);
        p.wallHitFX = Effect("wallHitFX", 0.5f);
        p.maxMissileRayLength = 1000f;
        GameObject shell = Obj("shellCasing");
        shell.AddComponent<Rigidbody>();
        p.shellCasingMaster = Template(shell);
        GameObject mark = Obj("explosionMark");
        mark.AddComponent<MeshRenderer>();
        p.exploMarkMaster = Template(mark);
        p.predictorXform = Xform("predictor");
        p.endMarker = Ren("endMarker").transform;
        p.missileSpeed = 300f;
        p.shellForce = new Vector3(2, 3, 0); p.shellTorque = new Vector3(0, 5, 0); p.shellForceVariance = 1f;
        p.shellDestroyZ = 50f; p.exploMarkDestroyZ = 100f;
        // hitLayers is 512 + 1024 + 2048 + 4096 + 8192 = 15872. It leaves out the input plane,
        // floor and player layers.
        p.hitLayers = Mask(EnvLayer, EnemyLayer, BonusLayer, VoxelLayer, BoundsLayer);
        p.playerLayer = Mask(PlayerLayer);
        p.maxRayYield = 200; p.yieldOnWhile = 0.01f;
        p.gizmosGrp = Xform("gizmos");
        GameObject debugLine = Obj("debugLine");
        debugLine.AddComponent<LineRenderer>();
        p.debugLineMaster = Template(debugLine);
        p.hidePos = new Vector3(0, -100, 0);
    }

    static void BuildEnemies(EnemyManager e)
    {
        e.enemiesKill = true; e.friendlyFire = true;
        e.startSpawnRows = 6; e.startMaxRowSpawns = 3; e.maxMaxRowSpawn = 5; e.rowSpawnsUpPer = 4; e.columnFactor = 1f;
        e.startMaxSpawns = 20; e.noProgressPercent = 50;
        e.startEmergeSpawnMin = 3; e.startEmergeSpawnMax = 6; e.chanceForEmerge = 20;
        e.startHelmetSpawnMin = 2; e.startHelmetSpawnMax = 5; e.chanceForHelmet = 25;
        e.startShieldSpawnMin = 4; e.startShieldSpawnMax = 8; e.chanceForShield = 20;
        e.progressionFactor = 1f; e.progressionIncrease = 1f; e.progressionCap = 20;
        e.emergeSpeedRange = new Vector2(0.8f, 1.2f); e.shieldMargin = 1f; e.warningTime = 0.5f;
        e.enemyLayer = Mask(EnemyLayer);
        e.spawnZ = 14; e.clearZ = 2; e.emergeFirstZ = 4; e.emergeLastZ = 9; e.removeOnZ = 0;
        e.enemyMissileSpeed = 100f; e.enemyMissileRange = 42f;
        // Unlike the player's hitLayers, enemyHitLayers includes PlayerLayer and EnemyLayer but
        // not BonusLayer.
        e.enemyHitLayers = Mask(EnemyLayer, PlayerLayer, EnvLayer, VoxelLayer, BoundsLayer);
        e.debugRedMat = Mat("debugRed");
        e.extrasMat = Mat("extras"); e.extrasWarnMat = Mat("extrasWarn");
        e.deathTime = 1f; e.consumeMat = Mat("consume");
        e.deathColours = new[] { new Color(0.6f, 0, 0), new Color(0, 0.6f, 0.2f), new Color(0.6f, 0.3f, 0), new Color(0.8f, 0.8f, 1f), new Color(0.3f, 0.1f, 0) };
        e.activeGrp = Xform("activeEnemies");
        // Two enemy types: walker with frequency 3 and archer with 1. Only the archer sets archery
        // and gets a missile, a dart template. Show looks the type names up here by index. Both
        // hit effects leave a coloured splat.
        e.baseEnemies = new[]
        {
            new EnemyManager.baseEnemyData { name = "walker", inUse = true, frequency = 3, obj = Enemy("walker"), mat = Mat("walker"), warnMat = Mat("walkerWarn"), baseHitPoints = 1, hitFX = Effect("walkerHit", 1f, -1, true, new Color(0.5f, 0f, 0f)) },
            new EnemyManager.baseEnemyData { name = "archer", inUse = true, frequency = 1, archery = true, obj = Enemy("archer"), missile = Template(Ren("dart").gameObject), mat = Mat("archer"), warnMat = Mat("archerWarn"), baseHitPoints = 1, hitFX = Effect("archerHit", 1f, -1, true, new Color(0.4f, 0f, 0.2f)) },
        };
        e.bestMarker = Xform("bestMarker");
        e.emergeFX = Effect("emergeFX", 0.5f, 19);
        e.helmetFX = Effect("helmetFX", 0.5f);
        e.shieldFX = Effect("shieldFX", 0.5f);
        e.dudShieldFX = Effect("dudShieldFX", 0.5f);
        e.hidePos = new Vector3(0, -100, 0);
    }

    // An enemy prefab: a collider on the enemy layer, an Animator with an idle clip, and the tagged
    // renderers EnemyManager.spawnEnemy sorts.
    static GameObject Enemy(string name)
    {
        // The root is on EnemyLayer with an 8 by 18 by 8 box standing on the ground. The idle clip
        // is named after the enemy (walker_idle01, for example) and loops; emerging plays once.
        GameObject g = Obj(name, null, default(Vector3), EnemyLayer);
        Box(g, new Vector3(0, 9, 0), new Vector3(8, 18, 8));
        Animator a = g.AddComponent<Animator>();
        a.runtimeAnimatorController = new RuntimeAnimatorController(Clip(name + "_idle01", 2f, true), Clip("emerging", 1f));
        Ren("body", g.transform);
        Renderer emerge = Ren("emergeSpot", g.transform, "enemyEmerge");
        // Only the emerge spot gets a mesh: an 8 by 8 quad centred on the enemy.
        emerge.gameObject.AddComponent<MeshFilter>().sharedMesh = Quad(-4, 4, -4, 4);
        Ren("shadow", g.transform, "enemyShadow");
        Ren("helmet", g.transform, "enemyHelmet");
        Ren("blankArm", g.transform, "enemyBlankArm");
        Ren("shieldArm", g.transform, "enemyShieldArm");
        Ren("shield", g.transform, "enemyShield");
        return Template(g);
    }

    static void BuildBonuses(BonusManager b)
    {
        b.bonusLayer = Mask(BonusLayer);
        // One base bonus per type, in the order currency, ammo, barrel.
        b.baseBonuses = new[]
        {
            Bonus("currency", BonusManager.bonusTypes.currency),
            Bonus("ammo", BonusManager.bonusTypes.ammo),
            Bonus("barrel", BonusManager.bonusTypes.barrel),
        };
        // Starts as an empty list, so Show prints no bonus lines until bonuses are added.
        b.activeBonuses = new System.Collections.Generic.List<BonusManager.activeBonusData>();
        b.activeGrp = Xform("activeBonuses");
        b.hidePos = new Vector3(0, -100, 0);
        b.bonusStartMin = 1; b.bonusStartMax = 4; b.nextBonusMin = 3; b.nextBonusMax = 6;
        b.firstCurrencyAt = 2; b.secondCurrencyAt = 5; b.thirdCurrencyAt = 9;
        b.barrelsStartAt = 3; b.barrelChance = 40; b.progressPer = 3;
        b.barrelExplosionRange = 20f; b.barrelMarkSizeMin = 5f; b.barrelMarkSizeMax = 8f;
    }

    static BonusManager.baseBonusData Bonus(string name, BonusManager.bonusTypes type)
    {
        GameObject g = Obj(name, null, default(Vector3), BonusLayer);
        Box(g, new Vector3(0, 5, 0), new Vector3(6, 10, 6));
        Material m = Mat(name);
        // The same material instance goes on the renderer and into mat.
        g.AddComponent<MeshRenderer>().sharedMaterial = m;
        Particles("sparkle", g.transform, true);
        return new BonusManager.baseBonusData { name = name, obj = Template(g), type = type, mat = m, startHP = 1, hitFX = Effect(name + "Hit", 0.5f) };
    }

    static void BuildEnv(EnvManager e, DecalManager d)
    {
        e.voxelLeftWall = true;
        e.tileSize = TileSize;
        e.firstTileZ = FirstTileZ;
        // facadeX is 57, the same x as the right wall colliders built below.
        e.facadeX = BoardEdge + 1;
        e.entranceXform = Xform("entrance");
        Ren("gate", e.entranceXform);
        e.aimNUF = Ren("aimNUF");
        e.bounceNUF = Ren("bounceNUF");
        e.entHousePos = new Vector3(70, 0, 0);
        e.carParticles = Particles("cars", e.entranceXform, true);
        e.carMat = Mat("car");
        e.carSaturation = 50; e.carBrightRange = 100; e.carBaseBright = 0.5f;
        e.flickerSpeed = 2f; e.flickerFrequency = 5; e.flickerStutter = 0.3f;
        e.streetLightMat = Mat("streetLight");
        e.envLayer = Mask(EnvLayer);
        // Tiles + 1 = 5 road materials, and below, 2 * Tiles + 4 = 12 house transforms under the
        // houses group.
        e.roadMats = new Material[Tiles + 1];
        for (int i = 0; i < e.roadMats.Length; i++) e.roadMats[i] = Mat("road" + i);
        e.housesGrp = Xform("houses");
        e.houses = new Transform[2 * Tiles + 4];
        for (int i = 0; i < e.houses.Length; i++) e.houses[i] = Xform("house" + i, e.housesGrp);
        e.rESwapChanceStart = 90; e.rESwapChanceDecay = 10;
        e.envDiscard = new Vector3(0, -200, 0);
        Animation sign = Obj("sign").AddComponent<Animation>();
        sign.AddClip(Clip("signSwing", 2f, true), "signSwing");
        // The sign's looping swing starts playing at build time.
        sign.Play();
        e.envAnims = new[] { sign };
        e.rainChance = 30;
        e.rightSideEnvs = new EnvManager.rightSideEnv[2];
        for (int t = 0; t < 2; t++)
        {
            Transform grp = Xform("rightSide" + t);
            // Every tile may hold a middle piece when the next one is drawn, so one more is needed.
            Transform[] mid = new Transform[Tiles + 1];
            for (int m = 0; m < mid.Length; m++) mid[m] = Xform("mid" + m, grp);
            e.rightSideEnvs[t] = new EnvManager.rightSideEnv { name = "rightSide" + t, grp = grp, start = Xform("start", grp), end = Xform("end", grp), mid = mid };
        }

        // Tiles: a floor with UVs for decals, the left collider the voxel facades replace and
        // the wall on the right.
        e.tiles = new EnvManager.tileData[Tiles];
        d.baseTexCol = new Color(0.3f, 0.3f, 0.3f, 1f);
        d.baseTex = new Texture2D[Tiles];
        d.floorMColl = new MeshCollider[Tiles];
        for (int i = 0; i < Tiles; i++)
        {
            // Tile i starts at z -140 + 140 * i, and its floor quad runs from 0 to 140 in local z
            // from there.
            Transform tile = Xform("tile" + i, null, new Vector3(0, 0, FirstTileZ + TileSize * 10 * i));
            GameObject floor = Obj("floor", tile, default(Vector3), FloorLayer);
            Mesh quad = Quad(-BoardEdge, BoardEdge, 0, TileSize * 10);
            floor.AddComponent<MeshFilter>().sharedMesh = quad;
            Renderer floorRen = floor.AddComponent<MeshRenderer>();
            // The mesh collider uses the same quad as the drawn floor, so its surface and UVs line
            // up with the texture.
            d.floorMColl[i] = floor.AddComponent<MeshCollider>();
            d.floorMColl[i].sharedMesh = quad;
            // A 32 by 40 texture has the same 4:5 ratio as the 112 by 140 floor, which makes 3.5
            // world units per pixel both ways. Fill sets every pixel to baseTexCol, the colour
            // Show counts as unpainted.
            d.baseTex[i] = new Texture2D(32, 40) { name = "floor" + i };
            Fill(d.baseTex[i], d.baseTexCol);
            GameObject left = Obj("leftSide", tile, default(Vector3), EnvLayer);
            GameObject right = Obj("rightWall", tile, default(Vector3), EnvLayer);
            // Both side colliders are 2 thick and 20 high, and span the tile's 140 length centred
            // at local z 70. Only the left one is stored on the tile.
            Box(right, new Vector3(BoardEdge + 1, 10, TileSize * 5), new Vector3(2, 20, TileSize * 10));
            e.tiles[i] = new EnvManager.tileData { xform = tile, tileRen = floorRen, leftSideCol = Box(left, new Vector3(-BoardEdge - 1, 10, TileSize * 5), new Vector3(2, 20, TileSize * 10)) };
        }
        // splatLayer is FloorLayer alone, so among the objects built here only the floor quads
        // match it.
        d.splatLayer = Mask(FloorLayer);
        d.splatTex = new Texture2D(8, 8) { name = "splat" };
        Fill(d.splatTex, Color.white);
        d.shadeChange = 0.1f;
        d.alphaFactor = 0.8f;
    }

    static void Fill(Texture2D t, Color c)
    {
        for (int y = 0; y < t.height; y++)
            for (int x = 0; x < t.width; x++) t.SetPixel(x, y, c);
    }

    static void BuildVoxels(VoxelManager v)
    {
        v.colourModRange = 0.1f;
        v.explodeXDecay = 25; v.explodeYDecay = 25; v.explodeZDecay = 25;
        v.randomHitY = 0.3f;
        // The chunk template is on VoxelLayer with an empty mesh filter, a renderer and a box
        // collider.
        GameObject chunk = Obj("chunk", null, default(Vector3), VoxelLayer);
        chunk.AddComponent<MeshFilter>();
        chunk.AddComponent<MeshRenderer>();
        chunk.AddComponent<BoxCollider>();
        v.baseChunk = Template(chunk);
        v.blockSize = 1f;
        v.voxelLayer = Mask(VoxelLayer);
    }

    static void BuildAudio(AudioManager a)
    {
        Transform grp = Xform("audio");
        a.audioMix = new AudioManager.audioClass[6];
        // all lists every mix slot, 0 to 5. Each game sound other than the footsteps and skids
        // gets this list.
        int[] all = new int[a.audioMix.Length];
        for (int i = 0; i < a.audioMix.Length; i++)
        {
            a.audioMix[i] = new AudioManager.audioClass { source = Source("mix" + i, grp) };
            all[i] = i;
        }
        a.UIAudio = new AudioManager.audioClass { source = Source("ui", grp) };
        a.UISubSource = new AudioManager.audioClass { source = Source("uiSub", grp) };
        a.UIMusic = Source("music", grp);
        a.UIMusic.clip = Sound("menuMusic", 30f);
        a.UIMusic.loop = true;
        a.rainSource = Source("rain", grp);
        a.rainSource.clip = Sound("rain", 10f);
        a.rainSource.loop = true;
        a.fadeMusicSpeed = 1f;
        a.fadeOutFactor = 2f;
        a.distanceFactor = 100f;
        // Game sounds may take any mix slot, but the footsteps (18) have slot 0 and the skids
        // (24, 25) slot 1 of their own: PlayerManager checks a clip's first slot before playing
        // it. Ambient clips fill every free slot, so they are short and the footsteps find slot
        // 0 quiet during a walk. Death and revive are dominant and kept.
        a.prioritySounds = new AudioManager.clipClass[29];
        for (int i = 0; i < 29; i++)
            a.prioritySounds[i] = new AudioManager.clipClass
            {
                name = "game" + i, clip = Sound("game" + i, 0.5f), dominant = i == 22 || i == 23,
                sources = i == 18 ? new[] { 0 } : i == 24 || i == 25 ? new[] { 1 } : all,
                minVolume = 0.8f, maxVolume = 1f, minPitch = 0.95f, maxPitch = 1.05f,
            };
        // UI sounds get an empty slot list; sounds 1, 9, 11 and 12 are dominant.
        a.UISounds = new AudioManager.clipClass[15];
        for (int i = 0; i < 15; i++)
            a.UISounds[i] = new AudioManager.clipClass
            {
                name = "ui" + i, clip = Sound("ui" + i, 0.3f), sources = new int[0], dominant = i == 1 || i == 9 || i == 11 || i == 12,
                minVolume = 1f, maxVolume = 1f, minPitch = 1f, maxPitch = 1f,
            };
        // Ambient frequency rises with index: 1, 2 and 3.
        a.ambientSounds = new AudioManager.ambientAudio[3];
        for (int i = 0; i < 3; i++)
            a.ambientSounds[i] = new AudioManager.ambientAudio
            {
                name = "ambient" + i, frequency = i + 1, clip = Sound("ambient" + i, 0.5f), minVolume = 0.3f, maxVolume = 0.5f, minPitch = 0.9f, maxPitch = 1.1f,
            };
    }

    // A top-down orthographic camera over the board, following the player's forward point.
    static void BuildCamera(CameraManager c, Transform playerForward)
    {
        // The chain runs rig, aim, shake, jink, camera, and each level adds its own local offset
        // and rotation. The rig sits 100 up and 80 ahead of playerForward.
        c.cameraAim = Xform("cameraAim", Xform("cameraRig", playerForward, new Vector3(0, 100, 80)));
        c.cameraShake = Xform("cameraShake", c.cameraAim);
        c.cameraJink = Xform("cameraJink", c.cameraShake);
        c.gameCamera = Obj("camera", c.cameraJink).AddComponent<Camera>();
        // Euler(90, 0, 0) turns the camera's forward from +z to straight down, -y.
        c.gameCamera.transform.localRotation = Quaternion.Euler(90, 0, 0);
        c.gameCamera.orthographicSize = 110f;
        c.gameCamera.farClipPlane = 1000f;
        c.jinkAmount = 1f; c.jinkReturn = 5f;
        c.aimSpeed = 5f;
        c.shakes = new CameraManager.shakeData[6];
        // Shake i grows longer and stronger with i. shake0 lasts 0.2 with strengths 0.5 and 1;
        // shake5 lasts 0.7 with strengths 2 and 6.
        for (int i = 0; i < 6; i++)
            c.shakes[i] = new CameraManager.shakeData { name = "shake" + i, duration = 0.2f + 0.1f * i, positionalStrength = 0.5f + 0.3f * i, rotationalStrength = 1f + i, positionalSpeed = 20f, rotationalSpeed = 60f };
    }
}
