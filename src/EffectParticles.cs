/*
 * Drives one particle effect through its life, counting time only while the game is neither paused
 * nor in the meta menu. It pauses and resumes its particle systems as the game state changes, and
 * moves itself back 140 units on z when the player's world wraps. It plays its sound once, leaves
 * a coloured splat at half its lifetime, and destroys its GameObject when the lifetime runs out or
 * the game reaches the idle menu.
 */
using UnityEngine;

public class EffectParticles : MonoBehaviour
{
	public bool alive;
	public bool paused;
	public float pTime;
	public bool useLifeTime;
	private bool sounded;
	private bool wrapped;
	private bool splatted;
	private float lifeTime;
	private float halfLife;
	
	public ParticleSystem thisParticles;
	public ParticleSystem secondaryParticles;
	public ParticleSystem tertiaryParticles;
	public int audioClipNum;
	public bool hasSplat;
	public Color splatColour;
	
	private Transform thisXform;

	// Use this for initialization
	void Awake ()
	{
		this.alive = true;
		this.paused = false;
		this.sounded = false;
		this.wrapped = false;
		this.pTime = 0;
		
		this.thisXform = this.transform;
		
		// Without useLifeTime the effect lasts the emission duration plus the start lifetime, e.g.
		// 2 + 1.5 = 3.5 seconds; with it, only the start lifetime.
		if(!this.useLifeTime)
			this.lifeTime = this.thisParticles.duration + this.thisParticles.startLifetime;
		else
			this.lifeTime = this.thisParticles.startLifetime;
		
		this.halfLife = this.lifeTime/2.0f;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(this.alive && GameFlowManager.Inst.gameState != GameFlowManager.gameStates.paused && GameFlowManager.Inst.gameState != GameFlowManager.gameStates.menuMeta)
			this.pTime += Time.deltaTime;
		
		if(this.alive && !this.paused){
			if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.paused || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuMeta){
				this.thisParticles.Pause();
				
				if(this.secondaryParticles != null)
					this.secondaryParticles.Pause();
				
				if(this.tertiaryParticles != null)
					this.tertiaryParticles.Pause();
				
				this.paused = true;
			}
		}
		
		if(this.alive && this.paused){
			if(GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay){
				this.thisParticles.Play();
				
				if(this.secondaryParticles != null)
					this.secondaryParticles.Play();
				
				if(this.tertiaryParticles != null)
					this.tertiaryParticles.Play();
				
				this.paused = false;
			}
		}
		
		// The wrapped latch makes the 140-unit shift happen once per wrap; it clears only after
		// worldWrap goes false again.
		if(this.alive && !this.wrapped && PlayerManager.Inst.worldWrap){
			this.transform.position -= new Vector3(0.0f, 0.0f, 140.0f);
			this.wrapped = true;
		} else if(this.alive && this.wrapped && !PlayerManager.Inst.worldWrap){
			this.wrapped = false;
		}
		
		// An audioClipNum of -1 means the effect has no sound.
		if(this.alive && !this.sounded && this.audioClipNum != -1){
			AudioManager.Inst.playPriorityGameSound(this.audioClipNum, this.thisXform.position.z);
			this.sounded = true;
		}
		
		// Runs once pTime reaches half the lifetime (1.75 s in the example above); the decal sits
		// at height 1 under the effect's x and z.
		if(this.alive && !this.splatted && this.pTime >= this.halfLife){
			if(this.hasSplat)
				DecalManager.Inst.splatHere(new Vector3(this.thisXform.position.x, 1.0f, this.thisXform.position.z), this.splatColour);
			
			this.splatted = true;
		}
		
		if(this.alive)
			if(this.pTime >= this.lifeTime || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuIdle){
				this.alive = false;
				Destroy(this.gameObject);
			}
	}
}
