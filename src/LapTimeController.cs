/*
 * Counts a car's laps and times them with trigger colliders. Checkpoint triggers set flags, and a
 * start-gate crossing counts as a lap only when every flag is set, after which the flags are
 * cleared. The reset gate re-arms the start gate, so one pass through it counts once. Update runs
 * the lap and race timers while start is 1, and stops them once lap reaches totalLaps. For the
 * object tagged Player, the first crossing requests a score row whose id comes back through
 * RetrieveScoreID, and the final crossing uploads the times, with SendToFlash as the callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class LapTimeController : MonoBehaviour {

	private float startTime, start;
	public float lapTime, raceTime, bestTime;
	public List<float> times = new List<float>();
	/// <summary>
	/// -1 means the race has not started; the first counted crossing makes it 0 (race start), so
	/// lap N is recorded on crossing N+1.
	/// </summary>
	public float lap = -1;
	private int cont;
	public float tempLap = -1;

	public GameController raceData;

	public float tempPoints;
	private int totalLaps;

	public Collider startGate;
	public Collider resetGate;
	public Collider[] checkPoints;
	public bool[] checkPointsController;

	private int scoreId;

	private float startLapTime;

	private GameObject externalInterface;

	private void Start() {
		totalLaps = raceData.totalLaps;
		tempPoints = 0;
		start = 0;
		bestTime = float.MaxValue;
		// All flags start true so the very first start-gate crossing counts without any checkpoint
		// being hit.
		checkPointsController = new bool[checkPoints.Length];
		resetCheckPoints(true);
	}

	private bool verifyCheckPoints() {
		for(int i = 0;i < checkPointsController.Length;i++) {
			if(!checkPointsController[i])
				return false;
		}
		return true;
	}

	private void resetCheckPoints(bool value) {
		for(int i = 0;i < checkPointsController.Length;i++) {
			checkPointsController[i] = value;
		}
	}

	private void OnTriggerEnter(Collider other) {
		for(int i = 0;i < checkPoints.Length;i++) {
			if(other == checkPoints[i]) {
				checkPointsController[i] = true;
			}
		}
		// start 2 means the race is finished; cont 1 means the gate fired and waits for the reset
		// gate.
		if(start != 2 && cont == 0) {
			if(other == startGate) {

				if(!verifyCheckPoints()) {
					return;
				}
				resetCheckPoints(false);
				start = 0;
				if(start == 0) {
					tempLap++;
					// lapTime still holds the lap just completed, because Update recomputes it
					// only on the next frame; tempLap > 0 skips the start crossing, where lapTime
					// is still 0.
					if(tempLap > 0 && lapTime < bestTime)
						bestTime = lapTime;
					startLapTime = Time.time;
					start = 1;
					lap = tempLap;
					if(lap > 0) {
						// Appended before Update resets the timer, e.g. a 62.5 s lap is stored as
						// 62.5 at index lap-1.
						times.Add(lapTime);
					}

					if(lap == 0) {
						startTime = Time.time;
						if(tag == "Player") {
							var carController = (CarController)gameObject.GetComponent(typeof(CarController));
							StartCoroutine(ServerConnection.CreateScoreRow(carController.carId, carController.charId, RetrieveScoreID));
							Application.ExternalCall("ga.track", "/brand/nitro/site/game/largada");
						}
					} else if(lap == totalLaps) {
						if(tag == "Player") {
							// Sends lap 1 and laps 1+2 as a sum, e.g. laps 62.5 and 60.1 give 62.5
							// and 122.6; indexing times[1] relies on totalLaps being at least 2.
							StartCoroutine(ServerConnection.UpdateScoreRow(scoreId, times[0], times[1] + times[0], raceTime, raceData.GetPlayerPosition(), SendToFlash));
						}
					}
				}
				cont = 1;
			}
		}

		if(other == resetGate)
			cont = 0;
	}

	private void Update() {

		// Once the last lap is counted, start 2 freezes the timers and blocks further gate
		// handling.
		if(lap == totalLaps)
			start = 2;

		if(start == 1) {
			
			// Adds per frame, not per second, so the total depends on frame rate as well as
			// timeScale.
			tempPoints += 2*Time.timeScale;
			
			lapTime = Time.time - startLapTime;
			
			raceTime = Time.time - startTime;
			
		}
	}

	private void SendToFlash(string rank, string errorRank) {

		if(tag != "Player")
			return;

		// After 4.5 s it creates the external-interface object and registers the play-again event.
		// It then fades raceData.alphaBlackTexture to 1 over 0.5 s, and only then sends the
		// results and leaves full screen.
		Tweener.AddTween(this, 4.5f, delegate {
			
			externalInterface = new GameObject("ExternalInterface");
			externalInterface.AddComponent(typeof(ExternalCommunication));
			ExternalCommunication.Add(new ExternalEventSimple(GameController.OnPlayAgain));
			
			var carController = (CarController)gameObject.GetComponent(typeof(CarController));
			Tweener.AddTween(raceData, "alphaBlackTexture", 1f, 0.5f, delegate {
				
				ExternalCommunication.CallFlashFunction("exchangeRaceData", Loader.flashId, carController.carId, carController.charId, GameController.FormatTime(raceTime), raceData.GetPlayerPosition(), rank, scoreId, ServerConnection.GenerateSecretHash(Convert.ToString(scoreId, CultureInfo.InvariantCulture)));
				
				SelectionGUI.fullScreenState = Screen.fullScreen;
				GameController.SetFullScreen(false);
				
				// Outside the editor the game is effectively paused: muted, 1 fps, and timeScale
				// 0.
				if(!Application.isEditor) {
					AudioListener.volume = 0;
					Application.targetFrameRate = 1;
					Time.timeScale = 0;
				}
			});
			
		});
	}

	private void RetrieveScoreID(string scoreId, string errorScore) {
		if(errorScore == null) {
			// On error, scoreId keeps its previous value.
			this.scoreId = Convert.ToInt32(scoreId, CultureInfo.InvariantCulture); 
		}
	}
}
