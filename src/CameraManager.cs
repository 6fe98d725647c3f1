/*
 * Moves the camera through three nested transforms while in play or replay: a decaying random
 * shake, a sideways jink offset that springs back, and a yaw aim that eases toward aimGoal.
 * triggerShake and triggerJink only set state, and Update applies the motion each frame once
 * GameFlowManager.Inst has been seen.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour 
{
	public static CameraManager Inst;
	public bool launched = false;

	public Transform cameraXform;
	public Transform cameraShake;
	public Transform cameraJink;
	public float jinkAmount;
	public float jinkReturn;

	bool instActive = false;

	public Camera gameCamera;

	public Transform cameraAim;
	public float aimSpeed;
	public float aimGoal;

	[System.Serializable]
	public class shakeData
	{
		public string name;
		public float duration;
		public float positionalStrength;
		public float rotationalStrength;
		public float positionalSpeed;
		public float rotationalSpeed;
	}
	/// <summary>
	/// Shake presets picked by index in triggerShake.
	/// </summary>
	public shakeData[] shakes;

	float shakeTime = 0;
	float shakeTimer;

	float shakePosStrength;
	float shakePosStrDecay;
	float shakeRotStrength;
	float shakeRotStrDecay;

	float shakePosSpeed;
	float shakePosSpdDecay;
	float shakeRotSpeed;
	float shakeRotSpdDecay;

	Vector3 shakeGoalPos;
	Quaternion shakeGoalRot = Quaternion.identity;

	bool shaking = false;
	bool jinked = false;

	void Awake()
	{
		Inst = this;
	}

	/// <summary>
	/// Each decay rate is the start value divided by duration, so strength and speed fall linearly
	/// to zero when the shake ends. For example, positionalStrength 0.5 over a duration of 0.25
	/// decays at 2 per second. A new trigger replaces any shake in progress.
	/// </summary>
	public void triggerShake(int shakeID)
	{
		shakeTimer = 0;

		shakeTime = shakes [shakeID].duration;

		shakePosStrength = shakes [shakeID].positionalStrength;
		shakeRotStrength = shakes [shakeID].rotationalStrength;

		shakePosSpeed = shakes [shakeID].positionalSpeed;
		shakeRotSpeed = shakes [shakeID].rotationalSpeed;

		shakePosStrDecay = shakes [shakeID].positionalStrength / shakes [shakeID].duration;
		shakeRotStrDecay = shakes [shakeID].rotationalStrength / shakes [shakeID].duration;

		shakePosSpdDecay = shakes [shakeID].positionalSpeed / shakes[shakeID].duration;
		shakeRotSpdDecay = shakes [shakeID].rotationalSpeed / shakes[shakeID].duration;

		shaking = true;
	}

	void doShakeMotion()
	{
		if (shakeTimer < shakeTime)
		{
			shakeTimer += Time.deltaTime;

			// A new random target is chosen only after the previous one is reached, so the shake
			// moves in straight hops between points within the current strength.
			if (cameraShake.localPosition == shakeGoalPos)
			{
				shakeGoalPos = Random.insideUnitSphere * shakePosStrength;
			}
			if (cameraShake.localRotation == shakeGoalRot)
			{
				float x = Random.Range (-shakeRotStrength, shakeRotStrength);
				float y = Random.Range (-shakeRotStrength, shakeRotStrength);
				float z = Random.Range (-shakeRotStrength, shakeRotStrength);
				shakeGoalRot = Quaternion.Euler (new Vector3 (x, y, z));
			}

			cameraShake.localPosition = Vector3.MoveTowards (cameraShake.localPosition, shakeGoalPos, shakePosSpeed * Time.deltaTime);
			cameraShake.localRotation = Quaternion.RotateTowards (cameraShake.localRotation, shakeGoalRot, shakeRotSpeed * Time.deltaTime);

			shakePosStrength -= shakePosStrDecay * Time.deltaTime;
			shakeRotStrength -= shakeRotStrDecay * Time.deltaTime;

			shakePosSpeed -= shakePosSpdDecay * Time.deltaTime;
			shakeRotSpeed -= shakeRotSpdDecay * Time.deltaTime;
		}
		else
		{
			shakeGoalPos = Vector3.zero;
			shakeGoalRot = Quaternion.identity;
			cameraShake.localPosition = shakeGoalPos;
			cameraShake.localRotation = shakeGoalRot;
			shaking = false;
		}
	}

	public void triggerJink(int dir)
	{
		// The offset adds to any jink still in progress, so two quick jinks in the same direction
		// stack.
		cameraJink.localPosition = new Vector3(cameraJink.localPosition.x + (dir * jinkAmount), 0, 0);
		jinked = true;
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
		}
		else if (instActive && (GameFlowManager.Inst.gameState == GameFlowManager.gameStates.playing || GameFlowManager.Inst.gameState == GameFlowManager.gameStates.menuReplay))
		{
			if (shaking)
			{
				doShakeMotion ();
			}

			if (jinked)
			{
				// The offset returns to zero at jinkReturn units per second. The flag clears on
				// the frame after x reaches zero.
				if (cameraJink.localPosition.x != 0)
				{
					float newX = Mathf.MoveTowards (cameraJink.localPosition.x, 0, jinkReturn * Time.deltaTime);
					cameraJink.localPosition = new Vector3 (newX, 0, 0);
				}
				else if (cameraJink.localPosition.x == 0)
				{
					jinked = false;
				}
			}

			// LerpAngle covers aimSpeed*deltaTime of the remaining angle each frame, so the turn
			// slows as it nears aimGoal and takes the short way across 0/360 degrees.
			if (cameraAim.localEulerAngles.y != aimGoal)
			{
				float newChange = Mathf.LerpAngle (cameraAim.localEulerAngles.y, aimGoal, aimSpeed*Time.deltaTime);
				cameraAim.localEulerAngles = new Vector3 (0, newChange, 0);
			}
		}
	}
}
