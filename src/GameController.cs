/*
 * Runs one race scene. Awake builds the track colliders and spawns one car per start position. It
 * gives the AI cars random, distinct car kits and characters, makes the last car the player, and
 * stores each checkpoint's track triangle counted from the start gate. Update releases queued
 * respawns, starts the race when the countdown ends, flashes the lap time, detects the player's
 * finish and ranks all cars through ControlRacePositions. OnGUI draws the HUD: minimap, labels,
 * fullscreen and exit buttons, nitro gauge and animations, countdown and a fading black cover.
 * Static fields carry the chosen car, character and fullscreen state across scene loads.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class GameController : MonoBehaviour {

	/// <summary>
	/// Lap count at which the player's finish is triggered; racersLaps is also sized from it, with
	/// two extra buckets.
	/// </summary>
	public int totalLaps = 3;
	/// <summary>
	/// The first smartCount racers are retagged "Smart", so it must not exceed the number of start
	/// positions.
	/// </summary>
	public int smartCount = 2;
	public float wrongWayTime = 0.5f;
	
	/// <summary>
	/// Set to positions.Length: one racer per start position.
	/// </summary>
	private int racersNumbers;
	private float startTime;
	private GameObject[] racers;
	public Transform[] positions;
	
	/// <summary>
	/// Index into characterPrefab for the player; it also shifts the AI character draw in Awake.
	/// </summary>
	public static int playerCharacter;
	/// <summary>
	/// Index into carKits and carMaterials for the player; it is seeded into orderedRacers so no AI
	/// car draws the same id.
	/// </summary>
	public static int playerCarIndex;
	/// <summary>
	/// Start reapplies this when it differs from the current screen mode, and the "r" key stores it
	/// before reloading.
	/// </summary>
	public static bool fullScreenState;
	
	public GameObject carPrefab;
	public GameObject[] characterPrefab;
	public Material[] carMaterials;
	public GameObject[] carKits;
	public Cubemap reflectionCubemap;
	
	public GameObject track;
	public GameObject collisionTrack;
	public GameObject[] colliders;
	public PhysicMaterial collidersMaterial;
	public CarCamera cam;
	
	public Collider startGate, resetGate;
	public Collider[] checkPoints;
	/// <summary>
	/// Stays true until the player reaches totalLaps; after that Update stops ranking and
	/// refreshing the labels.
	/// </summary>
	private bool startFinish = true;
	/// <summary>
	/// Duration passed to the hold step of the lap-time flash.
	/// </summary>
	private float timeLapTime = 2.0f;
	/// <summary>
	/// Starts at -1 so a lap change is noticed; Update only flashes when the lap is non-zero.
	/// </summary>
	private int lastLap = -1;
	/// <summary>
	/// Track triangle under each checkpoint, rotated so the start gate's triangle counts as zero.
	/// </summary>
	private int[] checkPointsTriangle;
	
	public float nitroExplosionFPS;
	public Texture[] nitroExplosionTexture;
	
	public float nitroPackFPS;
	/// <summary>
	/// Number of animation ticks the nitro pack animation holds after each loop wrap; 0 disables
	/// the hold.
	/// </summary>
	public int repeatPackFrames;
	public Texture[] nitroPackTexture;
	/// <summary>
	/// Frame boundaries in nitroPackTexture: animation k loops over frames nitroPackFrames[k] up to
	/// nitroPackFrames[k+1]-1. currentAnimation reaches 2 at full nitro, so this needs at least
	/// four entries.
	/// </summary>
	public int[] nitroPackFrames;
	
	public float countDownFPS;
	public Texture[] countDownTexture;
	
	public Texture wrongWayTexture;
	public Texture minimapCircle;
	public Texture minimapLogo;
	public Texture minimapCarTexture;
	public Texture minimapTexture;
	public Texture fullBar;
	public Texture emptyBar;
	public Texture logoTexture;
	
	public Texture fullScreenTexture;
	public Texture exitTexture;
	public Texture blackTexture;
	
	public GUIStyle positionStyle;
	public GUIStyle slashStyle;
	public GUIStyle totalRacersStyle;
	public GUIStyle lapCounterStyle;
	public GUIStyle totalLapStyle;
	public GUIStyle totalTimeStyle;
	
	public AudioSource audioCount;
	public AudioSource audioNitroPick;
	public AudioSource audioNitroStart;
	public AudioSource audioNitroUsing;
	public AudioSource audioNitroEnd;
	
	private string lapCounter;
	private string racePosition;
	
	private GameObject playerCar;
	
	//racePosition
	private int startState;
	private List<int> racersPositions;
	private List<int> racersPositionsSorted;
	private int racersLap;
	private int racersLapSorted;
	private float playerLap;
	private string raceTime;
	
	private bool startRace;
	private float totalTime;
	private float startRaceTime;
	private float lap;
	/// <summary>
	/// Player's 1-based rank; before the start it shows racers.Length+1.
	/// </summary>
	private int positionPrint;
	/// <summary>
	/// Time.time after which the position and lap labels are refreshed again, once per second.
	/// </summary>
	private float refreshPositionTime;
	
	private float interpolatorTime;
	private bool showCountDown;
	/// <summary>
	/// Seconds accumulated across OnGUI calls; it drives the countdown frame and the nitro
	/// animation ticks, and is reset to 0 when the countdown ends.
	/// </summary>
	private float timeAmount;
	private float lastTime;
	
	/// <summary>
	/// Nitro pack animation chosen from the nitro amount, or -1 when nitro is empty; computed at
	/// the end of OnGUI for the next call.
	/// </summary>
	private int currentAnimation;
	private int lastAnimation;
	private int repeatedPackFrames;
	/// <summary>
	/// True while the pack animation holds on its first frame after wrapping.
	/// </summary>
	private bool delayPack;
	private int currentNitroPack;
	private int lastNitroPack;
	
	private int currentNitroExplosion;
	private bool usingNitro;
	private bool stopExplosion;
	
	private LapTimeController playerLTC;
	/// <summary>
	/// Tweened opacity of the lap-time label; the label is drawn only while this is non-zero.
	/// </summary>
	private float alphaLapTime;
	/// <summary>
	/// Opacity of the full-screen black cover; tweened to 0.5 when the player finishes.
	/// </summary>
	public float alphaBlackTexture = 0.0f;
	private GameObject externalInterface;
	
	private Nitro playerNitro;
	
	/// <summary>
	/// Buckets indexed by totalLaps minus a car's corrected lap, so bucket 0 holds cars on the
	/// highest lap.
	/// </summary>
	private List<List<PositionsCars>> racersLaps;
	
	/// <summary>
	/// One racer index paired with its track triangle position, sorted within a lap bucket.
	/// </summary>
	private class PositionsCars {
		public int car;
		public int position;
	}
	
	/// <summary>
	/// A respawn request: the car, the spot to put it and the time it carries, which SendRespawn
	/// compares between requests.
	/// </summary>
	private class RespawnCarData {
		public CarController respawnCar;
		public Vector3 respawnPos;
		public float respawnTime;
		public float respawnDelay;
	}
	
	/// <summary>
	/// Respawns already performed, kept to block near-duplicate requests.
	/// </summary>
	private List<RespawnCarData> respawnedCars;
	/// <summary>
	/// Requests queued by RespawnCar and not yet performed.
	/// </summary>
	private List<RespawnCarData> standByCars;
	
	public int GetPlayerPosition() {
		return positionPrint;
	}
	public GameObject[] GetRacers() {
		return racers;
	}
	public int GetRacersNumbers() {
		return racersNumbers;
	}
	
	void Awake() {
		// Each extra collider object gets a mesh collider that shares collidersMaterial.
		foreach(GameObject cl in colliders) {
			cl.AddComponent(typeof(MeshCollider));
			cl.collider.material = collidersMaterial;
		}
		collisionTrack.AddComponent(typeof(MeshCollider));
		((Collider) track.AddComponent(typeof(MeshCollider))).isTrigger = true;
		
		// The first StartRaceAll broadcast below sends false, so cars wait for the countdown.
		startRace = false;
		
		racersNumbers = positions.Length;
		racers = new GameObject[racersNumbers];
		List<int> orderedRacers = new List<int>();
		// The player's car id goes in first so the AI draw below skips it.
		orderedRacers.Add(playerCarIndex);
		
		// A ray is cast straight down from the start gate; the last hit on the track mesh gives
		// the triangle, or 0 if none hits.
		int startGateTriangle = 0;
		var startRaycastHits = Physics.RaycastAll(startGate.transform.position, Vector3.up*-1);
		for(int i=0; i<startRaycastHits.Length; i++) {
			if(startRaycastHits[i].collider.gameObject == track.gameObject) {
				startGateTriangle = startRaycastHits[i].triangleIndex;
			}
		}
		
		Mesh trackMesh = ((MeshFilter) track.GetComponent(typeof(MeshFilter))).mesh;
		checkPointsTriangle = new int[checkPoints.Length];
		for(int i=0; i<checkPoints.Length; i++) {
			
			var raycastHits = Physics.RaycastAll(checkPoints[i].transform.position, Vector3.up*-1);
			for(int j=0; j<raycastHits.Length; j++) {
				if(raycastHits[j].collider.gameObject == track.gameObject) {
					checkPointsTriangle[i] = raycastHits[j].triangleIndex;
					// Rotates the index so the start gate becomes 0. Example: triangles.Length
					// 1001 and start triangle 100: a hit on 300 gives (300+1000-100)%1000 = 200,
					// and a hit on 50 wraps to 950.
					checkPointsTriangle[i] = (checkPointsTriangle[i] + trackMesh.triangles.Length-1-startGateTriangle) % (trackMesh.triangles.Length-1);
				}
			}
		}
		
		for(int i=0; i<racersNumbers; i++) {
			racers[i] = (GameObject) Object.Instantiate(carPrefab);
			racers[i].name = "Player" + i;
			// Default tag; smart racers and the player are retagged after the loop.
			racers[i].tag = "Dumb";
			
			racers[i].transform.position = positions[i].transform.position;
			racers[i].transform.rotation = positions[i].transform.rotation;
			racers[i].transform.localScale = positions[i].transform.localScale;
			
			CarController carController = (CarController) racers[i].GetComponent(typeof(CarController));
			carController.track = track;
			carController.collisionTrack = collisionTrack.collider;
			carController.gameController = this;
			carController.wrongWayTexture = wrongWayTexture;
			carController.wrongWayTime = wrongWayTime;
			carController.startGateTriangle = startGateTriangle;
			
			LapTimeController ltc = (LapTimeController) racers[i].GetComponent(typeof(LapTimeController));
			ltc.raceData = this;
			ltc.startGate = startGate;
			ltc.resetGate = resetGate;
			ltc.checkPoints = checkPoints;
			
			// Random.value*2 usually gives 0 or 1. That value is shifted past the player's
			// character when it is 0 or 1. For example, with playerCharacter 1, 0 stays 0 and 1
			// becomes 2.
			int charId = (int) (Random.value * 2);
			if(playerCharacter == 0)
				charId++;
			else if(playerCharacter == 1)
				charId = charId==0? charId: charId+1;

			GameObject newKit; Material newMaterial; GameObject newCharacter;
			// Every racer except the last is an AI car; the last one becomes the player.
			if(i != racersNumbers-1) {
				int carId = 0;
				// Redraws ids 0 to 9 until one is unused. This keeps AI cars distinct from each
				// other and from the player, but the loop can only end while racersNumbers is at
				// most 10.
				do {
					carId = (int) (Random.value*10);
				} while(orderedRacers.Contains(carId));
				orderedRacers.Add(carId);
				carController.carId = carId; 
				carController.charId = charId;
			
				newKit = carKits[carId]; newMaterial = carMaterials[carId];
				newCharacter = (GameObject) Object.Instantiate(characterPrefab[charId]);
			}
			else {
				carController.carId = playerCarIndex;
				carController.charId = playerCharacter;
				
				newKit = carKits[playerCarIndex];
				newMaterial = carMaterials[playerCarIndex];
				newCharacter = (GameObject) Object.Instantiate(characterPrefab[playerCharacter]);
			}
			carController.AddKit(newKit, newMaterial);
			carController.AddCharacter(newCharacter);
			carController.SetLayerRecursively(8);//dont render in real time reflections
		}
		
		// The player tag is set after this loop, so the last racer is always "Player" even if
		// smartCount reaches it.
		for (var i = 0; i < smartCount; i++)
		{
			racers[i].tag = "Smart";
		}
		racers[racersNumbers-1].tag = "Player";
		playerCar = racers[racersNumbers-1];
		((CarController) playerCar.GetComponent(typeof(CarController))).MakeReflective(reflectionCubemap);
		((CarController) playerCar.GetComponent(typeof(CarController))).SetLayerRecursively(11);//render in real time reflection
		
		// Only the player gets a Nitro component; the HUD and camera noise read it.
		playerNitro = (Nitro) playerCar.AddComponent(typeof(Nitro));
		playerNitro.audioPick = audioNitroPick;
		
		playerLTC = (LapTimeController) playerCar.GetComponent(typeof(LapTimeController));
		
		//Camera setup
		cam.target = playerCar.transform;
		
		// Sends startRace, still false here, so every car waits for the countdown.
		foreach(GameObject racer in racers) {
			racer.BroadcastMessage("StartRaceAll", startRace);
		}
		
		startState = 0;
		racersPositions = new List<int>();
		racersPositionsSorted = new List<int>();
		
		// Countdown length is frames divided by FPS; for example, 4 textures at 1 FPS start the
		// race 4 seconds after Awake.
		startTime = countDownTexture.Length / countDownFPS;
		startRaceTime = Time.time + startTime;
		
		lapCounter = "0";
		refreshPositionTime = 0;
		
		racersLaps = new List<List<PositionsCars>>();
		// Enough buckets for corrected laps from totalLaps down to -1 (indices 0 to totalLaps+1).
		for(int i=0; i<totalLaps+2; i++) {
			racersLaps.Add(new List<PositionsCars>());
		}
	}
	
	void Start() {
		QualityManager.SetQuality(QualitySettings.currentLevel);
		QualityManager.ListenToQuality();
	
		respawnedCars = new List<RespawnCarData>();
		standByCars = new List<RespawnCarData>();
	
		alphaBlackTexture = 0.0f;
		
		//Check if is Full screen
		if(fullScreenState != Screen.fullScreen) {
			SetFullScreen(fullScreenState);
		}
			
		// Negative until ControlRacePositions first runs, so the lap label shows 0.
		lap = -1;
		showCountDown = true;
		timeAmount = 0;
		// Sets the base for the first OnGUI time delta; the countdown sound starts together with
		// the countdown drawing.
		lastTime = Time.time;
		audioCount.Play();
	}
	
	void Update() {
		// Queued respawns are settled first in each frame.
		SendRespawn();
		
		cam.noise = playerNitro.UsingNitro;
		
		//racePosition
		if(startState == 0) {
			positionPrint = racers.Length+1;
			// Once the countdown time passes, cars get StartRaceAll(true) a single time, because
			// startState moves to 1.
			if(Time.time > startRaceTime) {
				startRace = true;
				
				foreach(GameObject racer in racers) {
					racer.BroadcastMessage("StartRaceAll", startRace);
				}
				
				startState = 1;
			}
		}
		
		playerLap = playerLTC.lap;
		
		// Fires on each change to a non-zero lap. The label fades in over 0.5 s, then a step of
		// timeLapTime runs, then alternating 0.2 s fades end at 0.
		if(lastLap!=playerLap && playerLap!=0) {
			Tweener.AddTween(this, "alphaLapTime", 1f, 0.5f, delegate() {
			Tweener.AddTween(playerLap, timeLapTime, delegate() {
				Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f, delegate() {
					 Tweener.AddTween(this, "alphaLapTime", 1f, 0.2f, delegate() {
						 Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f, delegate() {
							Tweener.AddTween(this, "alphaLapTime", 1f, 0.2f, delegate() {
								Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f, delegate() {
									Tweener.AddTween(this, "alphaLapTime", 1f, 0.2f, delegate() {
										Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f, delegate() {
											Tweener.AddTween(this, "alphaLapTime", 1f, 0.2f, delegate() {
												Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f, delegate() {
													Tweener.AddTween(this, "alphaLapTime", 1f, 0.2f, delegate() {
														Tweener.AddTween(this, "alphaLapTime", 0f, 0.2f);
													});
												});
											});
										});
									});
								});
							});
						});
					 });
				});
			});
			});
		}
	
		lastLap = (int) playerLap;
		
		if(startFinish) {
			// Runs once: finishing is broadcast, the position label is frozen and the black cover
			// fades to 0.5 over 1 second.
			if(playerLap == totalLaps) {
				foreach(GameObject racer in racers) {
					racer.BroadcastMessage("FinishRaceAll", startRace);
				}
				racePosition = positionPrint.ToString();
				Tweener.AddTween(this, "alphaBlackTexture", 0.5f, 1f);
				startFinish = false;
			}
			else {
				// Ranking runs every frame, but the label strings change at most once per second.
				ControlRacePositions();
				raceTime = FormatTime(totalTime);
				
				//refresh position and lap
				if(Time.time > refreshPositionTime) {
					refreshPositionTime = Time.time + 1;
					racePosition = positionPrint.ToString();
					// lap ends as the last racer's lap in ControlRacePositions, which is the
					// player's; the label shows the lap in progress, 1-based.
					if(lap < 0)
						lapCounter = "0";
					else
						lapCounter = ((int)playerLap+1).ToString();
				}
			}
		}
		

		// Keys are ignored while time is stopped after the exit button.
		if(Input.GetKeyDown("f") && Time.timeScale != 0)
		  SetFullScreen(!Screen.fullScreen);
		  
		// Reloads the current scene, storing the screen mode so Start can restore it.
		if(Input.GetKey("r") && Time.timeScale != 0)
		{
		  fullScreenState = Screen.fullScreen;
		  Loader.LoadLevel(Application.loadedLevelName);
		}
	}
	
	/// <summary>
	/// Ranks all racers: each car's lap is corrected by its unchecked checkpoints, and the car goes
	/// into a lap bucket. Each bucket is sorted by track triangle, and the flattened order gives
	/// the player's rank in positionPrint. It also copies the player's race time into totalTime.
	/// </summary>
	void ControlRacePositions() {
		racersPositions.Clear();
		racersPositionsSorted.Clear();
			
		totalTime = playerLTC.raceTime;
			
		for(int i=0; i<totalLaps+2; i++) {
			racersLaps[i].Clear();
		}
			
		int sortPosition = 0;
		for(int i=0; i<racers.Length; i++) {
				
			LapTimeController ltc = (LapTimeController) racers[i].GetComponent(typeof(LapTimeController));
				
			float currentLap = ltc.lap;
			lap = ltc.lap;
			int currentPosition = 0;
			currentPosition = ((CarController) racers[i].GetComponent(typeof(CarController))).GetRacePosition();
				
			// If a checkpoint the car has not checked has a smaller triangle than the car's
			// current one, the car counts one lap lower. break caps the drop at one lap. Example:
			// checkpoints at 200 and 600, car at 700 with 600 unchecked: lap minus 1.
			for(int j=0; j<checkPoints.Length; j++) {
				if(!ltc.checkPointsController[j]) { //not checked
					if(currentPosition > checkPointsTriangle[j]) { //if is between checkpoint and finish line or if is between start line
						currentLap-=1;
						break;
					}
				}
			}
			
			PositionsCars pos = new PositionsCars();
			pos.car = i;
			pos.position = currentPosition;
			
			// Example: totalLaps 3, corrected lap 2 gives bucket 1; lap -1 gives bucket 4.
			racersLaps[(int)(totalLaps - currentLap)].Add(pos);

			sortPosition++;
		}
			
		//racersLaps
		racersPositionsSorted.Clear();
		for(int i=0; i<totalLaps+2; i++) {
			// Sorts ascending by triangle, then reads each bucket backwards, so the car furthest
			// along comes first, and higher-lap buckets come before lower ones.
			racersLaps[i].Sort(delegate(PositionsCars a, PositionsCars b) {
				if(a.position > b.position) {
					return 1;
				}
				if(a.position < b.position) {
					return -1;
				}
				return 0;
			});
			for(int j=racersLaps[i].Count-1; j>=0; j--) {
				racersPositionsSorted.Add(racersLaps[i][j].car);
			}
		}
		
		// The player is racers.Length-1. Example: sorted [3,1,0,2] with four racers puts the
		// player first, rank 1.
		for(int i=0; i<racersPositionsSorted.Count; i++) {
			if(racersPositionsSorted[i] == racers.Length-1) {
				positionPrint = i + 1;
			}
		}
		
		// Both lists are refilled from scratch on the next call.
		racersPositions.Clear();
		racersPositionsSorted.Clear();
	}

	void OnGUI() {
		//Minimap
		Rect pos = new Rect();
		// The minimap ring and map image sit at fixed pixel offsets from the bottom-right corner.
		pos.x = Screen.width - 185;
		pos.y = Screen.height - 191;
		pos.width = minimapCircle.width;
		pos.height = minimapCircle.height;
		GUI.DrawTexture(pos, minimapCircle);
		
		pos.x = Screen.width - 221;
		pos.y = Screen.height - 167;
		pos.width = minimapTexture.width;
		pos.height = minimapTexture.height;
		GUI.DrawTexture(pos, minimapTexture);
		
		Texture minimapTex;
		
		foreach(GameObject racer in racers) {
			CarController carController = (CarController) racer.GetComponent(typeof(CarController));
	
			// Fixed scale and offsets from the bottom-right corner: larger x moves the icon left,
			// and larger z moves it down.
			pos.x = Screen.width - (carController.trackPosition.x/1.845f+91);
			pos.y = Screen.height - (-carController.trackPosition.z/1.845f+89);
			
			// The player's logo is centred on its spot; other cars are drawn from their top-left
			// corner.
			if(racer.tag != "Player") {
				minimapTex = minimapCarTexture;
			}
			else {
				minimapTex = minimapLogo;
				pos.x -= minimapTex.width/2; 
				pos.y -= minimapTex.height/2; 
			}
			pos.width = minimapTex.width;
			pos.height = minimapTex.height;
			GUI.DrawTexture(pos, minimapTex);
		}
		
		//Labels
		pos.x = 10;
		pos.y = 16;
		pos.width = 80;
		pos.height = 62;
		GUI.Label(pos, racePosition, positionStyle);
		
		pos.x = 72;
		pos.y = 21;
		pos.width = 50;
		float slashScale = 1.2f;
		// Scales the slash around its own centre, then applies the inverse so later drawing keeps
		// the normal matrix.
		GUIUtility.ScaleAroundPivot(new Vector2(slashScale, slashScale), new Vector2(pos.x + pos.width/2, pos.y + pos.height/2));
		GUI.Label(pos, " /", slashStyle);
		GUIUtility.ScaleAroundPivot(new Vector2(1.0f/slashScale, 1.0f/slashScale), new Vector2(pos.x + pos.width/2, pos.y + pos.height/2));
		
		//number  of  racers
		pos.x = 95;
		pos.y = 50;
		pos.width = 60;
		pos.height = 95;
		GUI.Label(pos, racersNumbers.ToString(), totalRacersStyle);
		
		//lap counter
		pos.x = Screen.width - 198;
		pos.y = Screen.height - 77;
		pos.width = 25;
		pos.height = 90;
		GUI.Label(pos, lapCounter, lapCounterStyle);
		
		//Lap
		pos.x = Screen.width - 170;
		pos.y = Screen.height - 77;
		pos.width = 50;
		pos.height = 90;
		GUI.Label(pos, totalLaps.ToString() + " LAP" + (totalLaps<=1? "": "S"), totalLapStyle);
		
		//Time
		pos.x = Screen.width - 248;
		pos.y = 28;
		pos.width = 150;
		pos.height = 25;
		GUI.Label(pos, raceTime, totalTimeStyle);
		
		//laptime
		if(alphaLapTime != 0) {
			pos.x = Screen.width - 248;
			pos.y = 58;
			pos.width = 150;
			pos.height = 25;
			
			// GUI.color is restored afterwards so the alpha does not leak into later drawing.
			Color prevColor = GUI.color;
			Color newColor = prevColor;
			newColor.a = alphaLapTime;
			GUI.color = newColor;
			GUI.Label(pos, FormatTime(playerLTC.times[(int) playerLTC.lap-1]), totalTimeStyle);
			GUI.color = prevColor;
		}
		
		//fullscreen icon
		pos.x = Screen.width - 88;
		pos.y = 61;
		pos.width = fullScreenTexture.width;
		pos.height = fullScreenTexture.height;
		// Hit-testing uses a fixed 38x23 box. The icon is tinted grey while hovered, and mouse-up
		// with the main button toggles the screen mode.
		Vector2 c = Event.current.mousePosition;
		bool clickedFullScreenButton = false;
			if(c.x > pos.x && c.y > pos.y && c.x < (pos.x + 38) && c.y < (pos.y + 23)) { //pointer & button click
				clickedFullScreenButton = true;
				if(isMainButton() && Event.current.type == EventType.MouseUp)
					SetFullScreen(!Screen.fullScreen);
			}
			Color guiColor = GUI.color;
			if(clickedFullScreenButton) {
				GUI.color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
			}
			GUI.DrawTexture(pos, fullScreenTexture);
			if(clickedFullScreenButton) {
				GUI.color = guiColor;
			}

		//Back icon
		pos.x = Screen.width - 88;
		pos.y = 31;
		pos.width = exitTexture.width;
		pos.height = exitTexture.height;
		c = Event.current.mousePosition;
		bool clickedExitButton = false;
			if(c.x > pos.x && c.y > pos.y && c.x < (pos.x + 38) && c.y < (pos.y + 23)) { //pointer & button click
				clickedExitButton = true;
				// Exit calls the external hideUnity function and registers OnPlayAgain as the
				// listener. It saves the screen mode for SelectionGUI, leaves fullscreen and,
				// outside the editor, mutes audio, drops to 1 frame per second and stops time;
				// OnPlayAgain undoes these.
				if(isMainButton() && Event.current.type == EventType.MouseUp) 
				{
					ExternalCommunication.CallFlashFunction("hideUnity", Loader.flashId, new object[1]);
					externalInterface = new GameObject("ExternalInterface");
					externalInterface.AddComponent(typeof(ExternalCommunication));
					ExternalCommunication.Add(new ExternalEventSimple(OnPlayAgain));
					SelectionGUI.fullScreenState = Screen.fullScreen;
					SetFullScreen(false);
					if (!Application.isEditor)
					{
						AudioListener.volume = 0.0f;
						Application.targetFrameRate = 1;
						Time.timeScale = 0;
					}
				}
			}
			guiColor = GUI.color;
			if(clickedExitButton) {
				GUI.color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
			}
			GUI.DrawTexture(pos, exitTexture);
			if(clickedExitButton) {
				GUI.color = guiColor;
			}
			
		//NITRO BAR
		float gt = Time.time - lastTime;
		timeAmount += gt;
		lastTime = Time.time;
		
		pos.x = 46;
		pos.y = Screen.height - 248;
		pos.width = emptyBar.width;
		pos.height = emptyBar.height;
		GUI.DrawTexture(pos, emptyBar);
		
		// Maps nitro to an angle from -42 to +42 degrees; for example, half of
		// maxNitros*valueNitro gives 0.
		float rotation = (84 * playerNitro.nitro / (playerNitro.maxNitros * playerNitro.valueNitro));
		rotation -= 42;
		
		Color a = new Color();
		a.r = (float) 54/255;
		a.g = (float) 152/255;
		a.b = (float) 38/255;
		a.a = 1.0f;
		
		Color b = new Color();
		b.r = 0;
		b.g = 1;
		b.b = (float) 153/255;
		b.a = 1.0f;

		if(rotation != -42) {
			// Draws copies of the bar rotated around its bottom centre in steps of up to 5
			// degrees, coloured by angle. Example: rotation 0 draws at -42, -37, ..., -2, then 0,
			// and stops.
			for(float i=-42; i<=rotation; ) {
				Rect fullBarArea = new Rect(46 + emptyBar.width/2 - fullBar.width/2, Screen.height - 248, fullBar.width, fullBar.height);
				GUI.BeginGroup(fullBarArea);
					GUIUtility.RotateAroundPivot(i, new Vector2(fullBar.width/2, fullBar.height));
					
					pos.x = 0;
					pos.y = 0;
					pos.width = fullBar.width;
					pos.height = fullBar.height;
					guiColor = GUI.color;
					GUI.color = Color.Lerp(a, b, (i+42)/84);
					GUI.DrawTexture(pos, fullBar);
					GUI.color = guiColor;
					
					GUIUtility.RotateAroundPivot(-i, new Vector2(fullBar.width/2, fullBar.height));
				GUI.EndGroup();
				i += ((rotation-i>5)? 5: ((rotation-i==0)? 1: (rotation-i)));
			}
		}
		
		// One tick happens whenever the whole-frame count timeAmount*nitroPackFPS increases. A
		// tick advances the frame inside the current animation's range, or counts one held tick
		// while delayPack is set.
		if(currentAnimation >= 0) {
			if((int) (timeAmount * nitroPackFPS) > (int) ((timeAmount - gt) * nitroPackFPS)) {
				if(!delayPack) {
					// Example: frames [0,4,8,12], animation 1, current frame 7: (7-4+1)%4+4 = 4,
					// back to the range start.
					currentNitroPack = ((currentNitroPack-nitroPackFrames[currentAnimation])+1) % (nitroPackFrames[currentAnimation+1]-nitroPackFrames[currentAnimation]) + nitroPackFrames[currentAnimation];
				}
				else {
					repeatedPackFrames++;
				}
				
				if(repeatedPackFrames > repeatPackFrames-1) {
					repeatedPackFrames = 0;
					delayPack = false;
				}
			}
			
			// A frame number lower than the last one means the loop wrapped, so the hold starts.
			if(repeatPackFrames>0 && lastNitroPack>currentNitroPack)
				delayPack = true;
				
			lastNitroPack = currentNitroPack;
		}
		else {
			currentNitroPack = 0;
		}
		//Change Nitro Pack Texture Frame END
		
		//Change Nitro Explosion Texture Frame START
		if(usingNitro) {
			// Ticks advance the explosion frame, except while it is 5. Reaching the texture count
			// ends the effect: the end sound plays and the nitro sound fades out over the end
			// clip's length.
			if((int) (timeAmount * nitroExplosionFPS) > (int) ((timeAmount - gt) * nitroExplosionFPS)) {
				if(currentNitroExplosion != 5) {
					currentNitroExplosion = (currentNitroExplosion+1) % (nitroExplosionTexture.Length+1);
				}
				if(currentNitroExplosion == nitroExplosionTexture.Length) {
					usingNitro = false;
					stopExplosion = false;
					currentNitroExplosion = 0;
					audioNitroEnd.Play();
					Tweener.AddTween(audioNitroUsing, "volume", 0, audioNitroEnd.clip.length, Equations.EaseOutExpo);
				}
			}
			
			// When the player stops using nitro, the frame jumps to 6 once; stopExplosion prevents
			// repeating the jump.
			if(!playerNitro.UsingNitro && !stopExplosion && usingNitro) {
				currentNitroExplosion = 6;
				stopExplosion = true;
			}
		}
		else if(playerNitro.UsingNitro) {
			stopExplosion = false;
			usingNitro = true;
			audioNitroStart.Play();
			Tweener.AddTween(audioNitroUsing, "volume", 1, audioNitroStart.clip.length, Equations.EaseInExpo);
		}
		//Change Nitro Explosion Texture Frame END
	
		if(!usingNitro) {
			pos.x = 0;
			pos.y = Screen.height - nitroPackTexture[currentNitroPack].height;
			pos.width = nitroPackTexture[currentNitroPack].width;
			pos.height = nitroPackTexture[currentNitroPack].height;
			GUI.DrawTexture(pos, nitroPackTexture[currentNitroPack]);
		}
		else {
			pos.x = 0;
			pos.y = Screen.height - nitroExplosionTexture[currentNitroExplosion].height;
			pos.width = nitroExplosionTexture[currentNitroExplosion].width;
			pos.height = nitroExplosionTexture[currentNitroExplosion].height;
			GUI.DrawTexture(pos, nitroExplosionTexture[currentNitroExplosion]);
		}
		
		//COUNT DOWN
		if(showCountDown) {
			// Frame index is timeAmount*countDownFPS. The last frame is stretched over the whole
			// screen and earlier ones are centred. Past the last frame the countdown ends and
			// timeAmount resets to 0.
			int poz = (int) (timeAmount*countDownFPS);
			if(poz >= 0 && poz < countDownTexture.Length) {
				if(poz != countDownTexture.Length-1) {
					pos.x = (Screen.width-countDownTexture[poz].width)/2;
					pos.y = (Screen.height-countDownTexture[poz].height)/2;
					pos.width = countDownTexture[poz].width;
					pos.height = countDownTexture[poz].height;
				}
				else {
					pos.x = 0;
					pos.y = 0;
					pos.width = Screen.width;
					pos.height = Screen.height;
				}
			}
	
			if(poz < countDownTexture.Length && poz >= 0)
				GUI.DrawTexture(pos, countDownTexture[poz]);
			else if(poz>=countDownTexture.Length) {
					timeAmount = 0;
					showCountDown = false;
			}
		}
		
		// The logo is drawn only in windowed mode.
		if(!Screen.fullScreen) {
			//logo
			pos.x = ((Screen.width - 900)/2);
			pos.y = Screen.height - logoTexture.height;
			pos.width = logoTexture.width;
			pos.height = logoTexture.height;
			GUI.DrawTexture(pos, logoTexture);
		}
		
		//cover screen
		if(alphaBlackTexture > 0) {
			pos.x = 0;
			pos.y = 0;
			pos.width = Screen.width;
			pos.height = Screen.height;
			guiColor = GUI.color;
			GUI.color = new Color(guiColor.r, guiColor.g, guiColor.b, alphaBlackTexture);
			GUI.DrawTexture(pos, blackTexture);
			GUI.color = guiColor;
		}
		
		
		//nitroPackTexture
		currentAnimation = (int) (3 * (playerNitro.nitro-0.001f) / (playerNitro.maxNitros*playerNitro.valueNitro));
		
		if(playerNitro.nitro == 0) {
			currentAnimation = -1;
		}
		else {
			// A new animation starts on its first frame. lastNitroPack is set one below it so the
			// start is not taken as a wrap.
			if(currentAnimation != lastAnimation) {
				repeatedPackFrames = 0;
				delayPack = false;
				currentNitroPack = nitroPackFrames[currentAnimation];
				lastNitroPack = currentNitroPack-1;
			}
		}
		
		lastAnimation = currentAnimation;
	}
	
	/// <summary>
	/// Formats seconds as mm:ss.fff, with minutes uncapped. Example: 75.5 gives 01:15.500, and a
	/// fraction of 7 is padded to .007.
	/// </summary>
	public static string FormatTime(float time) {
		int minutes = (int) time / 60;
		int seconds = (int) time % 60;
		int fraction = (int) (time * 1000);
		fraction = fraction%1000;
		
		string formatedTime = (minutes<10? "0": "") + System.Convert.ToString(minutes, CultureInfo.InvariantCulture) + ":";
		formatedTime += (seconds<10? "0": "") + System.Convert.ToString(seconds, CultureInfo.InvariantCulture);
		string aux = "";
		for(int i=0; i<3-System.Convert.ToString(fraction, CultureInfo.InvariantCulture).Length; i++) {
			aux += "0";
		}
		formatedTime += "." + aux + System.Convert.ToString(fraction, CultureInfo.InvariantCulture); 
		return formatedTime;
	}
	
	public static void SetFullScreen(bool state) {
		// Windowed mode uses 900x500; fullscreen requests 2560x1600.
		Screen.SetResolution(state? 2560: 900, state? 1600: 500, state);
		Screen.fullScreen = state;
	}
	
	/// <summary>
	/// On the Mac web player in fullscreen, button 1 counts as the main button; everywhere else it
	/// is button 0.
	/// </summary>
	public static bool isMainButton() {
		bool isMacWebPlayer = (Application.platform == RuntimePlatform.OSXWebPlayer);
		if(isMacWebPlayer) {
			if(Event.current.button == (!Screen.fullScreen? 0: 1)) {
				return true;
			}
		}
		else if(Event.current.button == 0) {
			return true;
		}
			
		return false;
	}
	
	/// <summary>
	/// Listener registered by the exit button. On "PlayAgain" it restores audio, the default frame
	/// rate and normal time, then loads the Selection scene.
	/// </summary>
	public static void OnPlayAgain(string flashEvent, string flashData)
	{
		if(flashEvent == "PlayAgain") {
			AudioListener.volume = 1.0f;
			Application.targetFrameRate = -1;
			Time.timeScale = 1.0f;
			Loader.LoadLevel("Selection");
		}
	}
	
	/// <summary>
	/// Requests are only queued here; SendRespawn performs them on a later Update.
	/// </summary>
	public void RespawnCar(CarController respawnCar, Vector3 respawnPos, float respawnTime) {
		RespawnCarData rcd = new RespawnCarData();
		rcd.respawnCar = respawnCar;
		rcd.respawnPos = respawnPos;
		rcd.respawnTime = respawnTime;
		standByCars.Add(rcd);
	}
	
	/// <summary>
	/// A queued request waits if some performed respawn has a time less than 0.9 below the
	/// request's and lies within 1 unit of its spot (sqrMagnitude below 1). Example: a respawn at
	/// time 10 at the origin holds a request at 10.5 for (0.5,0,0). Otherwise the car respawns and
	/// moves into the history.
	/// </summary>
	private void SendRespawn() {
		List<RespawnCarData> rcdRemove = new List<RespawnCarData>();
		bool respawnStandBy = true;
		foreach(RespawnCarData standByCar in standByCars) {
			bool respawnItNow = true;
			foreach(RespawnCarData respawnedCar in respawnedCars) {
				if(standByCar.respawnTime - respawnedCar.respawnTime < 0.9f) {
					if((standByCar.respawnPos-respawnedCar.respawnPos).sqrMagnitude < 1) {
						respawnItNow = false;
						respawnStandBy = false;
					}
				}
			}
			
			if(respawnItNow) {
				standByCar.respawnCar.Respawn(standByCar.respawnPos);
				respawnedCars.Add(standByCar);
				rcdRemove.Add(standByCar);
			}
		}
		
		// Removal happens after the loop because a list cannot be changed while it is being
		// enumerated.
		foreach(RespawnCarData respawnCar in rcdRemove) {
			standByCars.Remove(respawnCar);
		}
		
		// Entries 0.9 seconds old or more can block no later request, so the history drops them,
		// but only when nothing was blocked this frame, so blocked cars are retried against it on
		// the next frame.
		if(respawnStandBy) {
			respawnedCars.RemoveAll(delegate(RespawnCarData respawnedCar) { return Time.time - respawnedCar.respawnTime >= 0.9f; });
		}
	}
}
