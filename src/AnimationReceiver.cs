/*
 * Each public method resets one of the player animator's bool parameters (fire, reload, rise or
 * death) to false, through the shared PlayerManager instance.
 */
using UnityEngine;

/// <summary>
/// Because everything's better with dumb names
/// </summary>
public class AnimationReceiver : MonoBehaviour 
{
	public void fireOverFrame()
	{
		PlayerManager.Inst.playerAnim.SetBool("playerFire", false);
	}
	
	public void reloadOverFrame()
	{
		PlayerManager.Inst.playerAnim.SetBool("playerReload", false);
	}
	
	public void riseOverFrame()
	{
		PlayerManager.Inst.playerAnim.SetBool("playerRise", false);
	}
	
	public void deathOverFrame()
	{
		PlayerManager.Inst.playerAnim.SetBool("playerDeath", false);
	}
}
