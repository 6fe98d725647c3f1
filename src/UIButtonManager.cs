/*
 * Public button handlers that check game and UI state on the GameFlowManager, UIManager and
 * PlayerManager singletons, then change that shared state and most often play a UI sound. Awake
 * publishes this instance as Inst. Every handler dereferences the other managers' Inst fields, so
 * those must exist before any button fires. Menu changes go through pendingState plus
 * UIManager.doTransition, while pause and quit write gameState directly. pauseState is shared:
 * pause and the meta menu both store the previous state there, restore it later and reset it to
 * none.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UIButtonManager : MonoBehaviour {

	//public static variables
	public static UIButtonManager Inst = null;

    public bool launched = false;

    bool instActive = false;

    void Awake()
    {
        Inst = this;
      
    }

    /// <summary>
    /// Toggles pause. From playing it stores the current state in pauseState and switches to
    /// paused; from paused it restores pauseState and clears it to none. Both branches are ignored
    /// while PlayerManager reports input held down.
    /// </summary>
    public void pauseButtonPressed()
    {
        if ((!PlayerManager.Inst.inputDown) && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing))
        {
            UIManager.Inst.pauseON = true;
            GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
            GameFlowManager.Inst.gameState = GameFlowManager.gameStates.paused;
            AudioManager.Inst.playUISound(9);
        }
        else if ((!PlayerManager.Inst.inputDown) && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused))
        {
            UIManager.Inst.pauseON = false;
            GameFlowManager.Inst.gameState = GameFlowManager.Inst.pauseState;
            GameFlowManager.Inst.pauseState = GameFlowManager.gameStates.none;
            AudioManager.Inst.playUISound(9);
        }
    }

    /// <summary>
    /// Only works while paused. It restores the state saved in pauseState rather than a fixed one,
    /// marks the run ended through PlayerManager.isEnded and playingState notcontinuing, and resets
    /// collectibleCurrency and both progress values to 0.
    /// </summary>
    public void quitButtonPressed()
    {
        if (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused)
        {
            AudioManager.Inst.playUISound(10);
            AudioManager.Inst.resetGameAudio();
            UIManager.Inst.pauseON = false;
            UIManager.Inst.isQuit = true;
            GameFlowManager.Inst.gameState = GameFlowManager.Inst.pauseState;
            GameFlowManager.Inst.pauseState = GameFlowManager.gameStates.none;
            GameFlowManager.Inst.playingState = GameFlowManager.playingStates.notcontinuing;
            GameFlowManager.Inst.collectibleCurrency = 0;
            GameFlowManager.Inst.gameProgress1 = 0;
            GameFlowManager.Inst.gameProgress2 = 0;
            PlayerManager.Inst.isEnded = true;
        }
    }

    /// <summary>
    /// Only acts while aiming in play with no input held. It turns useShotBonus off, or on only
    /// when currentShotBonus is above 1, so a count of exactly 1 cannot switch it on. The reload
    /// animation and its weapon-specific sound start only if playerReload isn't already set, so
    /// repeated presses don't restart it.
    /// </summary>
    public void shotBonusPress()
    {
        if ((!PlayerManager.Inst.inputDown) && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing) && (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.aiming))
        {
            if (UIManager.Inst.useShotBonus)
            {
                UIManager.Inst.useShotBonus = false;
            }
            else if (UIManager.Inst.currentShotBonus > 1)
            {
                UIManager.Inst.useShotBonus = true;
            }
            if (!PlayerManager.Inst.playerAnim.GetBool("playerReload"))
            {
                PlayerManager.Inst.playerAnim.SetBool("playerReload", true);
                // Weapon types not listed here play no sound but still have the reload flag set.
                switch (PlayerManager.Inst.weapon)
                {
                    case PlayerManager.weaponTypes.shotgun:
                        AudioManager.Inst.playPriorityGameSound(3, PlayerManager.Inst.playerXform.position.z);
                        break;
                    case PlayerManager.weaponTypes.rifle:
                        AudioManager.Inst.playPriorityGameSound(7, PlayerManager.Inst.playerXform.position.z);
                        break;
                    case PlayerManager.weaponTypes.dual:
                        AudioManager.Inst.playPriorityGameSound(5, PlayerManager.Inst.playerXform.position.z);
                        break;
                    case PlayerManager.weaponTypes.autoRifle:
                        AudioManager.Inst.playPriorityGameSound(11, PlayerManager.Inst.playerXform.position.z);
                        break;
                    case PlayerManager.weaponTypes.scigun:
                        AudioManager.Inst.playPriorityGameSound(9, PlayerManager.Inst.playerXform.position.z);
                        break;
                }
            }
            // Disabled after any press that passes the aiming checks.
            if (UIManager.Inst.toggleBonusNUF.enabled)
            {
                UIManager.Inst.toggleBonusNUF.enabled = false;
            }
        }
    }

	/// <summary>
	/// Ignored while already in startGame or during a transition. It clears gotSeed and sets
	/// pendingState rather than gameState directly, then starts the transition and the button
	/// animation.
	/// </summary>
	public void playButtonPressed()
    {
        if ((GameFlowManager.Inst.gameState != GameFlowManager.gameStates.startGame) && (!UIManager.Inst.transitionON))
        {
            GameFlowManager.Inst.gotSeed = false;
            GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.startGame;
            UIManager.Inst.doTransition(15, 1f, true, false);
            UIManager.Inst.playButtonUIA.obj.SetActive(true);
            UIManager.Inst.playButtonUIA.anim.Play();
            AudioManager.Inst.playUISound(1);
        }
    }

    /// <summary>
    /// Opens or closes the meta menu. Opening stores the current state in pauseState and queues
    /// menuMeta; closing saves prefs, clears collections, queues the stored state back and resets
    /// pauseState to none. Either path requires metaButtonCanvas to be disabled and then enables
    /// it, so further presses are ignored until it is disabled again.
    /// </summary>
    public void metaButtonPressed()
    {
        if ((!UIManager.Inst.transitionON) && (GameFlowManager.Inst.gameState != GameFlowManager.gameStates.menuMeta) && (!UIManager.Inst.metaButtonCanvas.enabled))
        {
            AudioManager.Inst.playUISound(11);
            GameFlowManager.Inst.pauseState = GameFlowManager.Inst.gameState;
            GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.menuMeta;
            UIManager.Inst.metaButtonCanvas.enabled = true;
            UIManager.Inst.doTransition(15, 2f, false, false);
            UIManager.Inst.metaButtonUIA.obj.SetActive(true);
            UIManager.Inst.metaButtonUIA.anim.Play();
        }
        else if ((!UIManager.Inst.transitionON) && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta) 
            && (!UIManager.Inst.metaButtonCanvas.enabled) && (!UIManager.Inst.transitionON))
        {
            AudioManager.Inst.playUISound(11);
            GameFlowManager.Inst.setPrefs();
            UIManager.Inst.clearCollections();
            GameFlowManager.Inst.pendingState = GameFlowManager.Inst.pauseState;
            GameFlowManager.Inst.pauseState = GameFlowManager.gameStates.none;
            UIManager.Inst.metaButtonCanvas.enabled = true;
            UIManager.Inst.doTransition(15, 2f, false, false);
            UIManager.Inst.metaButtonUIA.obj.SetActive(true);
            UIManager.Inst.metaButtonUIA.anim.Play();
        }
    }

    /// <summary>
    /// Accepted only once the game-over animation has stopped, playingState is ending and no
    /// transition runs. It marks the run ended without changing gameState.
    /// </summary>
    public void endButtonPressed()
    {
        if ((!UIManager.Inst.gameOverAnim.isPlaying) && (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending) && (!UIManager.Inst.transitionON))
        {
            AudioManager.Inst.playUISound(12);
            AudioManager.Inst.resetGameAudio();
            PlayerManager.Inst.isEnded = true;
            GameFlowManager.Inst.playingState = GameFlowManager.playingStates.notcontinuing;
        }
    }

    /// <summary>
    /// Records the pressed slot number in clickedChar; blocked while a purchase confirmation is
    /// pending or a transition runs.
    /// </summary>
    public void characterSlotDown(int thisSlot)
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON))
        {
            UIManager.Inst.clickedChar = thisSlot;
        }
    }

    public void characterSlotUp(int thisSlot)
    {
    }

    /// <summary>
    /// Gated by canCollect1, which is cleared at the end, so one press pays out once:
    /// progress1Count goes to 0, currency rises by 1 and prefs are saved. currencyAnim is stopped
    /// before Play so it restarts from the beginning.
    /// </summary>
    public void collect1Pressed()
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON) && (UIManager.Inst.canCollect1))
        {
            AudioManager.Inst.playUISound(5);
            GameFlowManager.Inst.progress1Count = 0;
            UIManager.Inst.collectAnim1.Play();
            UIManager.Inst.currencyAnim.Stop();
            UIManager.Inst.currencyAnim.Play();
            UIManager.Inst.calculateProgress();
            GameFlowManager.Inst.currency++;
            GameFlowManager.Inst.setPrefs();
            UIManager.Inst.canCollect1 = false;
        }
    }

    /// <summary>
    /// Same as collect1Pressed but for progress2Count and canCollect2.
    /// </summary>
    public void collect2Pressed()
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON) && (UIManager.Inst.canCollect2))
        {
            AudioManager.Inst.playUISound(5);
            GameFlowManager.Inst.progress2Count = 0;
            UIManager.Inst.collectAnim2.Play();
            UIManager.Inst.currencyAnim.Stop();
            UIManager.Inst.currencyAnim.Play();
            UIManager.Inst.calculateProgress();
            GameFlowManager.Inst.currency++;
            GameFlowManager.Inst.setPrefs();
            UIManager.Inst.canCollect2 = false;
        }
    }

    /// <summary>
    /// Flips aBDDown on each press and sets aBDAnimate either way, only in menuIdle or menuReplay.
    /// </summary>
    public void alsoByDevPressed()
    {
        if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
        {
            AudioManager.Inst.playUISound(6);

            if (UIManager.Inst.aBDDown)
            {
                UIManager.Inst.aBDDown = false;
                UIManager.Inst.aBDAnimate = true;
            }
            else
            {
                UIManager.Inst.aBDDown = true;
                UIManager.Inst.aBDAnimate = true;
            }
        }
    }

    /// <summary>
    /// Opens a fixed store page, only from menuIdle or menuReplay.
    /// </summary>
    public void highriserPressed()
    {
        if ((GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle) || (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
        {
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.WELVOLOR.Highriser");
        }
    }

    /// <summary>
    /// Requires adCurrency above 0 and watchedAd unset. It remembers the current gameState in
    /// afterAdState and queues showingAd through a transition.
    /// </summary>
    public void watchAdPressed()
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON) && (GameFlowManager.Inst.adCurrency > 0) && (!UIManager.Inst.watchedAd))
        {
            GameFlowManager.Inst.afterAdState = GameFlowManager.Inst.gameState;
            GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.showingAd;
            UIManager.Inst.doTransition(15, 1f, true, false);
        }
    }

    /// <summary>
    /// Same ad flow as watchAdPressed, but gated like endButtonPressed and without the adCurrency
    /// or watchedAd checks.
    /// </summary>
    public void continueAdPressed()
    {
        if ((!UIManager.Inst.gameOverAnim.isPlaying) && (GameFlowManager.Inst.playingState == GameFlowManager.playingStates.ending) && (!UIManager.Inst.transitionON))
        {
            GameFlowManager.Inst.afterAdState = GameFlowManager.Inst.gameState;
            GameFlowManager.Inst.pendingState = GameFlowManager.gameStates.showingAd;
            UIManager.Inst.doTransition(15, 1f, true, false);
        }
    }

    /// <summary>
    /// Turning random off re-enables the select image only on displays whose charID matches
    /// selectedChar; turning it on hides every select image. The new value is saved via setPrefs
    /// either way.
    /// </summary>
    public void randomCharacterToggle()
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON))
        {
            if (UIManager.Inst.randomCharacter)
            {
                AudioManager.Inst.playUISound(4);
                UIManager.Inst.randomCharacter = false;
                UIManager.Inst.randomCheck.enabled = false;
                for (int i = 0; i < UIManager.Inst.characterDisplay.Length; i++)
                {
                    if (UIManager.Inst.characterDisplay[i].charID == UIManager.Inst.selectedChar)
                    {
                        UIManager.Inst.characterDisplay[i].selectImg.enabled = true;
                    }
                }
            }
            else
            {
                AudioManager.Inst.playUISound(2);
                UIManager.Inst.randomCharacter = true;
                UIManager.Inst.randomCheck.enabled = true;
                for (int i = 0; i < UIManager.Inst.characterDisplay.Length; i++)
                {
                    UIManager.Inst.characterDisplay[i].selectImg.enabled = false;
                }
            }
            GameFlowManager.Inst.setPrefs();
        }
    }

    /// <summary>
    /// newUser drives both showBonusNUF and showSShotNUF, so all three flags and the check image
    /// end up equal after each toggle.
    /// </summary>
    public void newUserToggle()
    {
        if ((!UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON))
        {
            if (UIManager.Inst.newUser)
            {
                AudioManager.Inst.playUISound(8);
                UIManager.Inst.newUser = false;
                UIManager.Inst.newUserCheck.enabled = false;
                UIManager.Inst.showBonusNUF = false;
                UIManager.Inst.showSShotNUF = false;
            }
            else
            {
                AudioManager.Inst.playUISound(3);
                UIManager.Inst.newUser = true;
                UIManager.Inst.newUserCheck.enabled = true;
                UIManager.Inst.showBonusNUF = true;
                UIManager.Inst.showSShotNUF = true;
            }
            GameFlowManager.Inst.setPrefs();
        }
    }

    /// <summary>
    /// Confirm and cancel both require a pending confirmation; they differ only in the sound and
    /// the bool passed to purchaseCharacter.
    /// </summary>
    public void purchaseConfirmPressed()
    {
        if ((UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON))
        {
            AudioManager.Inst.playUISound(7);
            UIManager.Inst.purchaseCharacter(true);
        }
    }

    public void purchaseCancelPressed()
    {
        if ((UIManager.Inst.requiresConfirm) && (!UIManager.Inst.transitionON))
        {
            AudioManager.Inst.playUISound(8);
            UIManager.Inst.purchaseCharacter(false);
        }
    }

    /// <summary>
    /// Same one-frame delay as TileManager: launched can only become true from the frame after
    /// GameFlowManager.Inst is first seen.
    /// </summary>
    void Update()
    {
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
