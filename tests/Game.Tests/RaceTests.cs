/*
 * Drives whole races through Play.Race and checks race behaviour end to end: grid setup, the
 * countdown, driving input, opponents' laps, wrong-way and respawn handling, lap counting through
 * checkpoints, race positions and the HUD, nitro, score reporting to a local ScoreServer, and the
 * following camera. Most tests first run 110 frames so the countdown has released the cars.
 * Drive.To then sets a car straight onto a gate so that its trigger fires without real driving.
 * What the HUD drew is read back from Engine.LastDrawn, either by texture name or by label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// GetRacers lists the three opponents first and the player last, as Job08 asserts.
	/// </summary>
	static GameObject Player(GameController game) { return game.GetRacers()[3]; }
	static LapTimeController Laps(GameObject car) { return (LapTimeController)car.GetComponent(typeof(LapTimeController)); }
	/// <summary>
	/// Matches a drawn label only when its text is exactly equal.
	/// </summary>
	static bool Labelled(string text) { return Engine.LastDrawn.Exists(d => d.text == text); }

	[Fact]
	public void Job08_RaceSetup() {
		// Car 4 and character 1 are chosen so the test can see them reach the player and be kept
		// off every opponent.
		GameController game = Play.Race(4, 1);
		GameObject[] racers = game.GetRacers();
		Assert.Equal(4, racers.Length);
		CarController player = Play.Car(racers[3]);
		Assert.Equal("Player", racers[3].tag);
		Assert.Equal(4, player.carId);
		Assert.Equal(1, player.charId);
		Assert.Equal(new[] { "Smart", "Smart", "Dumb" }, racers.Take(3).Select(r => r.tag));
		List<int> cars = racers.Select(r => Play.Car(r).carId).ToList();
		// Four distinct car ids: no opponent shares the player's car or another opponent's car.
		Assert.Equal(4, cars.Distinct().Count());
		Assert.All(racers.Take(3), r => Assert.NotEqual(1, Play.Car(r).charId));
		Assert.Equal(0, Vector3.Distance(game.positions[3].position, racers[3].transform.position), 1);
		// Only the player's car gets the reflective shader and the Nitro component; opponents get
		// plain VertexLit and no nitro.
		Assert.Equal("Reflective/VertexLit", player.carRenderer.sharedMaterials[0].shader.name);
		Assert.Equal("VertexLit", Play.Car(racers[0]).carRenderer.sharedMaterials[0].shader.name);
		Assert.NotNull(racers[3].GetComponent(typeof(Nitro)));
		Assert.Null(racers[0].GetComponent(typeof(Nitro)));
		Assert.Same(racers[3].transform, game.cam.target);
		int[] checkPoints = (int[])Play.Get(game, "checkPointsTriangle");
		// Each checkpoint triangle index, plus 4 and integer-divided by 64, must give 1, 2 and 3
		// in order; for example, 60 gives 1 and 124 gives 2.
		Assert.Equal(new[] { 1, 2, 3 }, checkPoints.Select(t => (t + 4) / 64));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job09_CountdownHoldsTheCarsThenStartsThem() {
		GameController game = Play.Race();
		// Throttle is held from the first frame, so any movement before the countdown ends would
		// show.
		Engine.SetAxis("Vertical", 1);
		Engine.Frames(2);
		Assert.True(Play.Drew("countdown3"));
		Engine.Frames(28);
		Assert.True(Play.Drew("countdown2"));
		Vector3 grid = Player(game).transform.position;
		// Thirty frames in, no racer has moved despite the held throttle.
		Assert.All(game.GetRacers(), r => Assert.True(r.rigidbody.velocity.magnitude < 0.01f));
		Engine.Frames(80);
		// By about 110 frames every CarController has its private startRace flag set, and 30
		// frames later the cars are moving.
		Assert.All(game.GetRacers(), r => Assert.True((bool)Play.Get(Play.Car(r), "startRace")));
		Engine.Frames(30);
		Assert.True(Vector3.Distance(grid, Player(game).transform.position) > 1);
		Assert.All(game.GetRacers().Take(3), r => Assert.True(r.rigidbody.velocity.magnitude > 1));
	}

	[Fact]
	public void Job10_Driving() {
		GameController game = Play.Race();
		GameObject car = Player(game);
		CarController c = Play.Car(car);
		Engine.Frames(110);
		// Wheel and engine rotations and the engine pitch are captured at idle after the
		// countdown, to be compared once throttle is applied.
		Quaternion wheel = c.wheelFL.localRotation, engine = c.engine.localRotation;
		float pitch = car.audio.pitch;
		Engine.SetAxis("Vertical", 1);
		Engine.Frames(50);
		Assert.True(c.velo > 2);
		Assert.True(car.audio.isPlaying);
		Assert.True(car.audio.pitch > pitch);
		Assert.NotEqual(wheel, c.wheelFL.localRotation);
		Assert.NotEqual(engine, c.engine.localRotation);
		// Drive torque goes to the rear colliders only; the front-left collider gets none.
		Assert.True(c.collBL.motorTorque > 0);
		Assert.Equal(0, c.collFL.motorTorque);
		float heading = car.transform.eulerAngles.y;
		Engine.SetAxis("Horizontal", -1);
		Engine.Frames(50);
		// A horizontal axis of -1 turns the car left: the signed change from the old heading is
		// below -5 degrees.
		Assert.True(Mathf.DeltaAngle(heading, car.transform.eulerAngles.y) < -5);
		Engine.SetAxis("HandBrake", 1);
		Engine.Frames(1);
		// The handbrake sets the rear brake torque to 10000 within a single frame.
		Assert.Equal(10000, c.collBL.brakeTorque);
		Engine.SetAxis("HandBrake", 0);
		Engine.SetAxis("Horizontal", 0);

		Skidmarks skids = Play.Find<Skidmarks>();
		ParticleEmitter dust = c.groundDustEffect.particleEmitter;
		// A sideways speed of 12 makes the car slide, which must lay skidmarks, emit ground dust
		// and play the screech above 0.1 volume.
		car.rigidbody.velocity = car.transform.right * 12;
		Engine.Frames(2);
		Assert.True(skids.numMarks > 0);
		Assert.True(dust.emitted > 0);
		Assert.True(c.screech.volume > 0.1f && c.screech.isPlaying);

		GameObject other = game.GetRacers()[0];
		// With zero frames after placing the car on the opponent, the next frame at speed 20 is
		// the collision, and the crash sound must start.
		Drive.To(car, other.transform, 0);
		car.rigidbody.velocity = car.transform.forward * 20;
		Engine.Frames(1);
		Assert.True(c.crash.isPlaying);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job11_OpponentsDriveTheirLapsAndDumbOnesAreSlower() {
		GameController game = Play.Race();
		// Up to 4000 frames are allowed for the first smart opponent to finish every lap.
		Assert.True(Drive.Until(() => Laps(game.GetRacers()[0]).lap >= game.totalLaps, 4000));
		Assert.True(Laps(game.GetRacers()[1]).lap >= game.totalLaps - 1);
		// The dumb opponent at index 2 trails the smart one but has done at least one lap, while
		// smart opponent 1 is at most one lap behind.
		Assert.True(Laps(game.GetRacers()[2]).lap < Laps(game.GetRacers()[0]).lap);
		Assert.True(Laps(game.GetRacers()[2]).lap >= 1);
	}

	[Fact]
	public void Job12_WrongWayAndRespawn() {
		GameController game = Play.Race();
		GameObject player = Player(game), opponent = game.GetRacers()[2];
		Engine.Frames(110);
		// Turning the player 180 degrees about the vertical shows the wrong-way sign within 20
		// frames, and turning back clears it within 40.
		player.transform.rotation = Quaternion.AngleAxis(180, Vector3.up) * player.transform.rotation;
		Engine.Frames(20);
		Assert.True(Play.Drew("wrongWay"));
		player.transform.rotation = Quaternion.AngleAxis(180, Vector3.up) * player.transform.rotation;
		Engine.Frames(40);
		Assert.False(Play.Drew("wrongWay"));

		// The ring's centre is off the track, so within 80 frames the opponent must be put back on
		// the road: its horizontal distance from the origin falls between the inner and outer
		// radius, and it faces within 30 degrees of the tangent (-z, 0, x) at that point.
		opponent.transform.position = new Vector3(0, 0.35f, 0);
		Engine.Frames(80);
		Vector3 back = opponent.transform.position;
		float radius = new Vector2(back.x, back.z).magnitude();
		Assert.InRange(radius, Levels.InnerRadius, Levels.OuterRadius);
		Assert.True(Vector3.Angle(opponent.transform.forward, new Vector3(-back.z, 0, back.x)) < 30);

		// Rolling the opponent upside down about its own forward axis must be undone within 80
		// frames.
		opponent.transform.rotation = Quaternion.AngleAxis(180, opponent.transform.forward) * opponent.transform.rotation;
		Engine.Frames(80);
		Assert.True(Vector3.Angle(opponent.transform.up, Vector3.up) < 10);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void RespawnsOnOneSpotAreQueued() {
		GameController game = Play.Race();
		Engine.Frames(110);
		CarController a = Play.Car(game.GetRacers()[0]), b = Play.Car(game.GetRacers()[1]), c = Play.Car(game.GetRacers()[2]);
		Vector3 spot = Levels.RingPoint(20, Levels.MidRadius) + Vector3.up, next = Levels.RingPoint(40, Levels.MidRadius) + Vector3.up;
		// Car c takes the spot named next, so car a, sent there one frame later with the same
		// time, stays more than 5 units away.
		game.RespawnCar(c, next, Time.time);
		Engine.Frames(1);
		game.RespawnCar(a, next, Time.time);
		Engine.Frames(1);
		Assert.True(Vector3.Distance(c.transform.position, next) < 1);
		Assert.True(Vector3.Distance(a.transform.position, next) > 5);
		// Two cars sent to one spot in the same frame: the first request wins and b is held off,
		// and still is five frames later.
		game.RespawnCar(a, spot, Time.time);
		game.RespawnCar(b, spot, Time.time);
		Engine.Frames(1);
		Assert.True(Vector3.Distance(a.transform.position, spot) < 1);
		Assert.True(Vector3.Distance(b.transform.position, spot) > 5);
		Engine.Frames(5);
		Assert.True(Vector3.Distance(b.transform.position, spot) > 5);
		// The same request carrying a time one second later does place b on the spot.
		game.RespawnCar(b, spot, Time.time + 1);
		Engine.Frames(1);
		Assert.True(Vector3.Distance(b.transform.position, spot) < 1);
	}

	[Fact]
	public void Job13_LapsCountOnlyAfterEveryCheckpoint() {
		GameController game = Play.Race();
		GameObject car = Player(game);
		LapTimeController laps = Laps(car);
		Engine.Frames(110);
		// The first crossing of the start gate counts no lap.
		Drive.To(car, game.startGate);
		Assert.Equal(0, laps.lap);
		Engine.Frames(50);
		Drive.To(car, game.resetGate);
		Drive.To(car, game.checkPoints[0]);
		// Checkpoints 0 and 2 only, so crossing the start counts nothing yet.
		Drive.To(car, game.checkPoints[2]);
		Drive.To(car, game.startGate);
		Assert.Equal(0, laps.lap);
		Drive.To(car, game.resetGate);
		// Checkpoints 0 and 2, passed before this reset gate, still count, so adding checkpoint 1
		// completes the lap.
		Drive.To(car, game.checkPoints[1]);
		Drive.To(car, game.startGate);
		Assert.Equal(1, laps.lap);
		Assert.Single(laps.times);
		// The first lap time includes the 50 frames waited after the start, so it exceeds one
		// second.
		Assert.True(laps.times[0] > 1);
		Drive.To(car, game.resetGate);
		Drive.Lap(game, car);
		Drive.To(car, game.startGate);
		Assert.Equal(2, laps.lap);
		// The best time is the smaller of the two lap times.
		Assert.Equal(Mathf.Min(laps.times[0], laps.times[1]), laps.bestTime);
		Drive.To(car, game.resetGate);
		Drive.Lap(game, car);
		Drive.To(car, game.startGate);
		Assert.Equal(3, laps.lap);
		// After the third lap the race time stops advancing, even though frames keep running.
		float raceTime = laps.raceTime;
		Engine.Frames(20);
		Assert.Equal(raceTime, laps.raceTime);
	}

	[Fact]
	public void Job14_PositionsAndHud() {
		GameController game = Play.Race();
		Engine.Frames(110);
		GameObject car = Player(game);
		// At race start the HUD shows the minimap with player and car markers, an empty nitro bar,
		// the logo, the player's position of 4, and "3 LAPS".
		Assert.True(Play.Drew("minimapCircle") && Play.Drew("minimap") && Play.Drew("minimapPlayer") && Play.Drew("minimapCar"));
		Assert.True(Play.Drew("nitroBarEmpty") && Play.Drew("nitroPack0") && Play.Drew("logo"));
		Assert.True(Labelled("4") && Labelled(" /") && Labelled("3 LAPS"));
		Drive.To(car, game.startGate);
		Drive.To(car, game.resetGate);
		Drive.To(car, game.checkPoints[0]);
		Drive.To(car, game.checkPoints[1]);
		Engine.Frames(60);
		// After two checkpoints and 60 frames the player ranks first, and a running time beginning
		// "00:0" is drawn.
		Assert.Equal(1, game.GetPlayerPosition());
		Assert.True(Labelled("1"));
		Assert.Contains(Engine.LastDrawn, d => d.text != null && d.text.StartsWith("00:0"));

		Drive.To(car, game.checkPoints[2]);
		Drive.To(car, game.startGate);
		Engine.Frames(60);
		// After the start gate, the label "2" is drawn along with the first lap's time as
		// formatted by GameController.FormatTime.
		Assert.True(Labelled("2"));
		Assert.Contains(Engine.LastDrawn, d => d.text == GameController.FormatTime(Laps(car).times[0]));

		// The "f" key switches to fullscreen, where the logo is no longer drawn.
		Engine.PressKey("f");
		Engine.Frames(1);
		Assert.False(Play.Drew("logo"));
	}

	[Fact]
	public void RacePositionRanksTheCarAheadOnTheSameLapHigher() {
		GameController game = Play.Race();
		Engine.Frames(110);
		GameObject player = Player(game), rival = game.GetRacers()[0];
		foreach(GameObject car in new[] { player, rival }) {
			Drive.To(car, game.startGate);
			Drive.To(car, game.resetGate);
		}
		Drive.To(rival, game.checkPoints[0]);
		Drive.To(rival, game.checkPoints[1]);
		Drive.To(player, game.checkPoints[0]);
		Engine.Frames(60);
		// Both cars begin the lap together; the rival then passes two checkpoints and the player
		// one, so the rival's race position value is larger and the player ranks second.
		Assert.True(Play.Car(rival).GetRacePosition() > Play.Car(player).GetRacePosition());
		Assert.Equal(2, game.GetPlayerPosition());
	}

	[Fact]
	public void Job15_Nitro() {
		GameController game = Play.Race();
		GameObject car = Player(game);
		Nitro nitro = (Nitro)car.GetComponent(typeof(Nitro));
		Engine.Frames(110);
		GameObject pickup = GameObject.Find("NitroPickup0");
		// One frame on pickup 0 plays the pickup sound; the pickup object is destroyed a frame
		// later, and the store then fills over about 60 frames to 10.
		Drive.To(car, pickup.transform, 1);
		Assert.True(nitro.audioPick.isPlaying);
		Engine.Frames(1);
		Assert.False(pickup);
		Assert.InRange(nitro.nitro, 0.01f, 5);
		Engine.Frames(60);
		Assert.Equal(10, nitro.nitro, 1);

		Engine.SetAxis("Vertical", 1);
		Engine.SetAxis("Nitro", 1);
		Engine.Frames(3);
		Assert.True(nitro.UsingNitro);
		// Nitro with throttle sets the car's nitro value to 2, turns on camera noise, drains the
		// store and plays the start sound; once the store is empty it drops back to 1.
		Assert.Equal(2, Play.Car(car).nitro);
		Assert.True(game.cam.noise);
		Assert.True(nitro.nitro < 10);
		Assert.True(game.audioNitroStart.isPlaying);
		Engine.Frames(10);
		Assert.True(Engine.LastDrawn.Exists(d => d.texture != null && d.texture.name.StartsWith("nitroExplosion")));
		Engine.Frames(120);
		Assert.Equal(0, nitro.nitro);
		Assert.False(nitro.UsingNitro);
		Assert.Equal(1, Play.Car(car).nitro);

		// With the store full (maxNitros times valueNitro, 30 here), driving over pickup 1 leaves
		// it in place and the store stays at 30.
		nitro.nitro = nitro.maxNitros * nitro.valueNitro;
		Engine.SetAxis("Nitro", 0);
		GameObject full = GameObject.Find("NitroPickup1");
		Drive.To(car, full.transform, 3);
		Assert.True(full);
		Assert.Equal(30, nitro.nitro);
	}

	[Fact]
	public void Job16_ScoreRowIsCreatedAtTheStartAndUpdatedAtTheFinish() {
		List<string> requests = new List<string>();
		// ScoreServer on port 0 reports each request with its reply. The servlet is pointed at its
		// Url so that ServerConnection's requests go to it.
		using(ScoreServer server = new ScoreServer(0)) {
			server.Answered += (request, reply) => { lock(requests) requests.Add(request + " -> " + reply); };
			ServerConnection.servlet = server.Url;
			GameController game = Play.Race(5, 2);
			GameObject car = Player(game);
			Engine.Frames(110);
			Drive.Lap(game, car);
			// After the first lap the private scoreId becomes 1. Each polled frame sleeps 5 ms so
			// the HTTP reply has real time to arrive.
			Assert.True(Drive.Until(() => (int)Play.Get(Laps(car), "scoreId") == 1, 1000, 5));
			// The create request carries the car, the character and the quality "h" used for this
			// race.
			Assert.Contains("action=createScoreRow&carId=5&charId=2&quality=h", requests[0]);
			for(int lap = 0; lap < game.totalLaps; lap++) {
				Drive.To(car, game.startGate);
				Drive.Lap(game, car);
			}
			// At the finish the update request for score 1 is answered 200 with "1", and the page
			// then gets exchangeRaceData.
			Assert.True(Drive.Until(() => Engine.PageCalls.Exists(p => p.StartsWith("exchangeRaceData")), 1000, 2));
			Assert.Contains("action=updateScoreRow&scoreId=1", requests[1]);
			Assert.EndsWith("-> 200 1", requests[1]);
			string results = Engine.PageCalls.Find(p => p.StartsWith("exchangeRaceData"));
			Assert.StartsWith("exchangeRaceData(flash, 5, 2, 00:", results);
			// The page call ends with 1, 1 and the secret hash of "1".
			Assert.Contains(", 1, 1, " + ServerConnection.GenerateSecretHash("1") + ")", results);
			// Finishing pauses the game with timeScale 0 and draws the black texture.
			Assert.Equal(0, Time.timeScale);
			Assert.True(Play.Drew("black"));
		}
		// With the servlet set to a local port with no ScoreServer, the race still finishes and
		// calls the page, with empty score fields, a 0, and a 40-hex-digit hash.
		ServerConnection.servlet = "http://127.0.0.1:9/";
		GameController again = Play.Race();
		Engine.Frames(110);
		// The first pass of the start gate only begins timing, so totalLaps plus one trips are
		// driven.
		for(int lap = 0; lap <= again.totalLaps; lap++) {
			Drive.Lap(again, Player(again));
		}
		Drive.To(Player(again), again.startGate);
		Assert.True(Drive.Until(() => Engine.PageCalls.Exists(p => p.StartsWith("exchangeRaceData")), 1000, 2));
		Assert.Matches(@", , 0, [0-9a-f]{40}\)$", Engine.PageCalls.Find(p => p.StartsWith("exchangeRaceData")));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job17_CamerasFollowAndWiden() {
		GameController game = Play.Race();
		GameObject car = Player(game);
		Camera cam = game.cam.camera;
		Engine.Frames(110);
		// The field of view is 50 at rest; at speed it widens past 52 but never beyond 90.
		Assert.Equal(50, cam.fieldOfView, 1);
		Engine.SetAxis("Vertical", 1);
		Engine.Frames(100);
		// Seen from above, the camera stays within 3 units of the point one follow distance behind
		// the car.
		Vector3 behind = car.transform.position - car.transform.forward * game.cam.distance;
		Assert.True(Vector3.Distance(new Vector3(behind.x, 0, behind.z), new Vector3(cam.transform.position.x, 0, cam.transform.position.z)) < 3);
		Assert.True(cam.fieldOfView > 52);
		Assert.True(cam.fieldOfView <= 90);

		Quaternion calm = cam.transform.rotation;
		game.cam.noise = true;
		// LateUpdate is sent directly, so the noise shake shows up without running a frame.
		game.cam.SendMessage("LateUpdate", null);
		Assert.NotEqual(calm, cam.transform.rotation);
	}
}

/// <summary>
/// Vector2 magnitude as an extension method, used by the respawn radius check.
/// </summary>
static class VectorExtensions
{
	public static float magnitude(this Vector2 v) { return (float)Math.Sqrt(v.x * v.x + v.y * v.y); }
}
