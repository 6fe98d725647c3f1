/*
 * Runs the game's sound playback from a per-frame state machine driven by
 * GameFlowManager.Inst.gameState. One-shot game sounds are routed into a fixed pool of AudioSource
 * slots (audioMix), and a slot is replaced by least recent use. Ambient clips fill whichever slots
 * are idle during play. UI sounds use two dedicated sources, and menu music fades in and out as
 * the game state changes. The play methods do nothing until Update has seen GameFlowManager.Inst,
 * which sets instActive.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake; other managers such as BonusManager call the play methods through it.
	/// </summary>
	public static AudioManager Inst;
	public bool launched = false;

	public bool audioON = true;
	public bool gameAudioON = true;
	public bool audioOnReplay = false;
	/// <summary>
	/// Divisor that turns a z distance from the player into lost volume: with 10, a sound 5 units
	/// ahead loses 0.5 of its random volume.
	/// </summary>
	public float distanceFactor = 10;

	[System.Serializable]
	public class audioClass
	{
		public int priority = 0;
		public bool active = false;
		public bool ambient = false;
		public bool dominant = false;
		public int clip = -1;
		public AudioSource source = null;
	}
	public audioClass[] audioMix;
	public audioClass UIAudio;
	public audioClass UISubSource;
	public AudioSource UIMusic;
	public AudioSource rainSource;
	public float fadeMusicSpeed;
	public float fadeOutFactor;

	[System.Serializable]
	public class clipClass
	{
		public string name;
		public AudioClip clip;
		public int[] sources;
		public bool dominant;
		public float minVolume;
		public float maxVolume;
		public float minPitch;
		public float maxPitch;
	}
	public clipClass[] prioritySounds;
	public clipClass[] UISounds;
	[System.Serializable]
	public class ambientAudio
	{
		public string name;
		/// <summary>
		/// Number of copies of this clip put into the ambient draw bag, so a higher value makes the
		/// clip come up more often.
		/// </summary>
		public int frequency;
		public AudioClip clip;
		public float minVolume;
		public float maxVolume;
		public float minPitch;
		public float maxPitch;
	}
	public ambientAudio[] ambientSounds;

	bool instActive = false;
	/// <summary>
	/// soundPaused makes pause and resume run once per transition. soundStopped, set by
	/// resetGameAudio and cleared on the menu, blocks rain and ambient sounds.
	/// </summary>
	bool soundPaused = false;
	bool soundStopped = false;

	float musicVol;
	/// <summary>
	/// Bag of ambientSounds indices that is drawn without replacement and refilled when empty.
	/// </summary>
	List<int> ambientMix;

	void Awake()
	{
		Inst= this;
		ambientMix = new List<int> ();
	}

	/// <summary>
	/// Refills the bag with each index repeated by its frequency. Frequencies 2 and 1 give [0, 0,
	/// 1], so clip 0 plays twice per cycle of three.
	/// </summary>
	void shuffleAmbient()
	{
		ambientMix.Clear ();
		for (int i = 0; i < ambientSounds.Length; i++)
		{
			for (int j = 0; j < ambientSounds [i].frequency; j++)
			{
				ambientMix.Add (i);
			}
		}
	}

	/// <summary>
	/// Plays a clip on the allowed, non-dominant slot with the lowest priority. If every allowed
	/// slot is dominant, or the clip lists no sources, nothing plays.
	/// </summary>
	public void playPriorityGameSound(int clipNum, float zPos)
	{
		if (instActive && audioON && gameAudioON)
		{
			int lowest = int.MaxValue;
			int lowSpot = -1;
			for (int i = 0; i < audioMix.Length; i++)
			{
				// The strict comparison makes ties go to the lowest index. Starting from all
				// priorities at 0 with sources {1, 2}, slot 1 wins.
				if (audioMix[i].priority < lowest)
				{
					for (int j = 0; j < prioritySounds [clipNum].sources.Length; j++)
					{
						if (j < audioMix.Length && i == prioritySounds [clipNum].sources [j] && !audioMix [i].dominant)
						{
							lowest = audioMix [i].priority;
							lowSpot = i;
						}
					}
				}
			}
			if (lowSpot != -1)
			{
				audioMix [lowSpot].source.Stop ();

				audioMix [lowSpot].source.clip = prioritySounds [clipNum].clip;
				audioMix [lowSpot].clip = clipNum;
				audioMix [lowSpot].source.pitch = Random.Range (prioritySounds [clipNum].minPitch, prioritySounds [clipNum].maxPitch);
				float vol = Random.Range (prioritySounds [clipNum].minVolume, prioritySounds [clipNum].maxVolume);
				// Sounds farther ahead of the player in z lose more volume, while a zPos behind
				// the player gives a negative drop and adds volume.
				float distanceDrop = (zPos - PlayerManager.Inst.playerXform.position.z) / distanceFactor;
				audioMix [lowSpot].source.volume = vol - distanceDrop;
				audioMix [lowSpot].active = true;
				audioMix [lowSpot].ambient = false;
				audioMix [lowSpot].dominant = prioritySounds [clipNum].dominant;
				audioMix [lowSpot].source.Play ();
				// The used slot jumps to the top and every other slot drops by one, so the least
				// recently used slot has the lowest value. With four slots at 0, playing on slot 1
				// gives [-1, 4, -1, -1], and the next clip allowed on {1, 2} takes slot 2.
				audioMix [lowSpot].priority = audioMix.Length;
				for (int i = 0; i < audioMix.Length; i++)
				{
					if (i != lowSpot)
					{
						audioMix [i].priority -= 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Called every frame while playing, it starts one ambient clip in the first inactive slot, if
	/// there is one. Ambient slots stay non-dominant, so priority sounds can replace them.
	/// </summary>
	void playAmbientSound()
	{
		if (audioON)
		{
            if (ambientMix.Count <= 0)
            {
                shuffleAmbient();
            }

            bool foundSource = false;
            int availableSpot = -1;

			for (int i = 0; i < audioMix.Length; i++)
			{
				if (!foundSource && !audioMix [i].active)
				{
					foundSource = true;
					availableSpot = i;
				}
			}

			if (foundSource)
			{
				// Drawing an index from the bag and then removing it makes frequent clips likelier
				// without repeating a clip beyond its share before the bag is refilled.
				int randNum = Random.Range (0, ambientMix.Count);
				int newClip = ambientMix [randNum];
				audioMix [availableSpot].source.Stop ();
				audioMix [availableSpot].source.clip = ambientSounds [newClip].clip;
				audioMix [availableSpot].source.pitch = Random.Range (ambientSounds [newClip].minPitch, ambientSounds [newClip].maxPitch);
				audioMix [availableSpot].source.volume = Random.Range (ambientSounds [newClip].minVolume, ambientSounds [newClip].maxVolume);
				audioMix [availableSpot].active = true;
				audioMix [availableSpot].ambient = true;
				audioMix [availableSpot].source.Play ();
				ambientMix.RemoveAt (randNum);
			}
		}
	}

	/// <summary>
	/// Dominant UI clips go to UIAudio and all other UI clips go to UISubSource. Each new clip
	/// stops whatever its source was playing.
	/// </summary>
	public void playUISound(int clipNum)
	{
		if (instActive && audioON)
		{
			if (UISounds[clipNum].dominant)
			{
				UIAudio.source.Stop ();

				UIAudio.source.clip = UISounds [clipNum].clip;
				UIAudio.clip = clipNum;
				UIAudio.source.pitch = Random.Range (UISounds [clipNum].minPitch, UISounds [clipNum].maxPitch);
				float vol = Random.Range (UISounds [clipNum].minVolume, UISounds [clipNum].maxVolume);
				UIAudio.source.volume = vol;
				UIAudio.active = true;
				UIAudio.ambient = false;
				UIAudio.source.Play ();
			}
			else 
			{
				UISubSource.source.Stop ();

				UISubSource.source.clip = UISounds [clipNum].clip;
				UISubSource.clip = clipNum;
				UISubSource.source.pitch = Random.Range (UISounds [clipNum].minPitch, UISounds [clipNum].maxPitch);
				float vol = Random.Range (UISounds [clipNum].minVolume, UISounds [clipNum].maxVolume);
				UISubSource.source.volume = vol;
				UISubSource.active = true;
				UISubSource.ambient = false;
				UISubSource.source.Play ();
			}
		}
	}

	/// <summary>
	/// Frees slots whose source has finished, so playAmbientSound can reuse them and priority
	/// sounds stop treating them as dominant.
	/// </summary>
	void checkSources()
	{
		for (int i = 0; i < audioMix.Length; i++)
		{
			if (audioMix [i].active && !audioMix [i].source.isPlaying)
			{
				audioMix [i].active = false;
				audioMix [i].dominant = false;
				audioMix [i].ambient = false;
				audioMix [i].source.volume = 0;
				audioMix [i].clip = -1;
			}
		}
	}

	/// <summary>
	/// Silences and frees every slot. soundStopped stays set until Update sees a menu state, which
	/// keeps rain and ambient sounds off in the meantime.
	/// </summary>
	public void resetGameAudio()
	{
		soundStopped = true;

		if (PlayerManager.Inst.raining)
		{
			rainSource.Stop ();
		}
		for (int i = 0; i < audioMix.Length; i++)
		{
			audioMix [i].source.volume = 0;
			audioMix [i].source.Stop ();
			audioMix [i].active = false;
			audioMix [i].dominant = false;
			audioMix [i].ambient = false;
			audioMix [i].clip = -1;
		}
		soundPaused = false;
	}

	void Update()
	{
		// Once audioOnReplay is set, gameAudioON is forced back on every frame.
		if (!gameAudioON && audioOnReplay)
		{
			gameAudioON = true;
		}
		if (UIAudio.clip != -1 && !UIAudio.source.isPlaying)
		{
			UIAudio.clip = -1;
			UIAudio.dominant = false;
		}
		if (UISubSource.clip != -1 && !UISubSource.source.isPlaying)
		{
			UISubSource.clip = -1;
			UISubSource.dominant = false;
		}
		

		// The frame that first finds GameFlowManager.Inst only sets the flag; the state handling
		// starts on the next frame.
		if (!instActive && GameFlowManager.Inst != null)
		{
			instActive = true;
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.launching)
		{

			launched = true;
			UIMusic.volume = 0;

		}
		else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta))
		{
			if (!UIMusic.isPlaying)
			{
				UIMusic.Play ();
			}
			if (soundStopped)
			{
				soundStopped = false;
			}

			// MoveTowards fades the music toward full volume at fadeMusicSpeed per second.
			if (UIMusic.volume != 1.0f)
			{
				float newVol = Mathf.MoveTowards (UIMusic.volume, 1.0f, fadeMusicSpeed * Time.deltaTime);
				UIMusic.volume= newVol;
			}
            // Emptying the bag on the menu means the next play session starts with a fresh draw.
            if (ambientMix.Count > 0)
            {
                ambientMix.Clear ();
            }
		}
		else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || audioOnReplay && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
		{
			if (UIMusic.volume != 0.0f)
			{
				// Music fades out fadeOutFactor times faster than it fades in, and it is paused
				// only after it reaches exactly zero.
				float newVol = Mathf.MoveTowards(UIMusic.volume, 0.0f, fadeMusicSpeed * Time.deltaTime * fadeOutFactor);
				UIMusic.volume = newVol;
			}
			else if (UIMusic.isPlaying)
			{
				UIMusic.Pause ();
			}
			if (!soundStopped && PlayerManager.Inst.raining && !rainSource.isPlaying)
			{
				rainSource.Play ();
			}

			// Resumes all slots after a pause, idle ones included. Those idle slots are then
			// cleared again by checkSources.
			if (soundPaused)
			{
				for (int i = 0; i < audioMix.Length; i++)
				{
					audioMix [i].source.Play ();
				}
				soundPaused = false;
			}
			checkSources ();
			if (!soundStopped)
			{
				playAmbientSound ();
			}
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused)
		{
			// The paused and showingAd branches pause the slots and the rain only once, and the
			// showingAd branch also pauses the menu music.
			if (!soundPaused)
			{
				for (int i = 0; i < audioMix.Length; i++)
				{
					audioMix [i].source.Pause ();
				}
				if (PlayerManager.Inst.raining)
				{
					rainSource.Pause ();
				}
				soundPaused = true;
			}
		}
		else if (instActive && GameFlowManager.Inst.gameState == GameFlowManager.gameStates.showingAd)
		{
			if (UIMusic.isPlaying)
			{
				UIMusic.Pause ();
			}
			if (!soundPaused)
			{
				for (int i = 0; i < audioMix.Length; i++)
				{
					audioMix [i].source.Pause ();
				}
				if (PlayerManager.Inst.raining)
				{
					rainSource.Pause ();
				}
				soundPaused = true;
			}
		}
	}
}
