/*
 * Exercises the loader and selection screens through simulated clicks, key presses and axis
 * values. It covers boot and level loading, the page bridge, quality changes sent from the page,
 * car and character choice, and the orbit camera. It also checks fullscreen, exit and restart, and
 * the motion blur effect. Clicks use fixed screen pixels where the GUI is expected to lay out its
 * controls; CarInList, Next and Back hold those positions.
 */
using System;
using UnityEngine;
using Xunit;

public class SelectionTests
{
	/// <summary>
	/// Centre of car list entry i: rows are 38 pixels apart from y 196, plus half a row. Entries
	/// from 5 on are drawn three rows higher, and x follows 0.439 of y, shifted by 2 in the first
	/// group and by -50 in the second. For example, i = 7 gives y = 367 and x ≈ 111.1.
	/// </summary>
	static Vector2 CarInList(int i) {
		float y = 196 + 38 * (i + (i >= 5 ? -3 : 0)) + 19;
		return new Vector2(0.4390244f * y + (i >= 5 ? -50 : 2), y);
	}

	static readonly Vector2 Next = new Vector2(782, 277), Back = new Vector2(690, 321);

	/// <summary>
	/// Every click runs one frame so the GUI handles it, then any extra frames let transitions
	/// finish.
	/// </summary>
	static void Click(Vector2 at, int thenFrames = 0) {
		Engine.Click(at.x, at.y);
		Engine.Frames(1 + thenFrames);
	}

	static SelectionCamera Camera() { return Play.Find<SelectionCamera>(); }

	[Fact]
	public void Job01_BootAndLoading() {
		Levels.Boot();
		Assert.Equal("Loader", Application.loadedLevelName);
		Engine.Frames(12);
		// The page gets progress calls starting at 0.x before completion, and after 12 frames the
		// Selection level is active.
		int completion = Engine.PageCalls.IndexOf("completion(flash)");
		Assert.True(completion > 0);
		Assert.StartsWith("progress(flash, 0.", Engine.PageCalls[0]);
		Assert.Equal("Selection", Application.loadedLevelName);

		SelectionGUI gui = Play.Find<SelectionGUI>();
		// Reloading Selection destroys the old GUI and builds a new one.
		Loader.LoadLevel("Selection");
		Engine.Frames(1);
		Assert.False(gui);
		Assert.NotNull(Play.Find<SelectionGUI>());

		Loader.LoadLevel("Race");
		// A Loader object exists while Race is loading, and the level is active three frames
		// later.
		Assert.NotNull(Play.Find<Loader>());
		Engine.Frames(3);
		Assert.Equal("Race", Application.loadedLevelName);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job02_PageBridgeCallsThePageAndHandsEachEventOnce() {
		Play.Boot();
		int heard = 0;
		string data = null;
		ExternalEventSimple handler = delegate(string evt, string d) { if(evt == "Ping") { heard++; data = d; } };
		// The same handler is added twice, yet "Ping|42" reaches it once, split at "|" into event
		// name and data.
		ExternalCommunication.Add(handler);
		ExternalCommunication.Add(handler);
		new GameObject("ExternalInterface").AddComponent(typeof(ExternalCommunication));
		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "Ping|42");
		Assert.Equal(1, heard);
		Assert.Equal("42", data);

		// A one-element array holding null shows up as "null" in the page call.
		ExternalCommunication.CallFlashFunction("hideUnity", Loader.flashId, new object[1]);
		Assert.Equal("hideUnity(flash, null)", Engine.PageCalls[Engine.PageCalls.Count - 1]);
	}

	[Fact]
	public void Job03_QualityFromThePage() {
		Play.Race();
		Engine.Frames(2);
		Projector projector = Play.Find<Projector>();
		GameObject skids = Play.Find<Skidmarks>().gameObject;
		GameObject sparks = GameObject.Find("Sparks");

		// Quality "m" disables the projector, keeps the sparks, and leaves no Diffuse or Bumped
		// Specular material.
		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "SetQuality|m");
		Assert.Equal("m", QualityManager.Quality);
		Assert.False(projector.enabled);
		Assert.True(sparks.active);
		Assert.DoesNotContain((Material[])UnityEngine.Object.FindObjectsOfType(typeof(Material)), m => m.shader.name == "Diffuse" || m.shader.name == "Bumped Specular");

		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "SetQuality|L");
		// An upper-case "L" is stored as "l"; low quality also turns off the sparks and the
		// skidmarks.
		Assert.Equal("l", QualityManager.Quality);
		Assert.False(sparks.active);
		Assert.False(skids.active);

		GameController game = Play.Find<GameController>();
		// The unknown "x" leaves quality at "l", and the race keeps its GameController.
		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "SetQuality|x");
		Engine.Frames(1);
		Assert.Equal("l", QualityManager.Quality);
		Assert.True(game);

		// Switching to "h" destroys the current GameController a frame later and brings Diffuse
		// materials back.
		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "SetQuality|h");
		Assert.Equal("h", QualityManager.Quality);
		Engine.Frames(1);
		Assert.False(game);
		Assert.Contains((Material[])UnityEngine.Object.FindObjectsOfType(typeof(Material)), m => m.shader.name == "Diffuse");
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job04_CarChoice() {
		Play.Boot();
		Engine.Frames(30);
		SelectionCamera cam = Camera();
		MotionBlur blur = Play.Find<MotionBlur>();
		// Ten cars, so the right key wraps from 9 to 0.
		int next = (cam.cameraSpots[0].currentTarget + 1) % 10;

		Engine.PressKey("right");
		Engine.Frames(2);
		Assert.Equal(next, cam.cameraSpots[0].currentTarget);
		// Blur is on while the camera moves to the next car and off again within 40 frames.
		Assert.True(blur.enabled);
		Engine.Frames(40);
		Assert.False(blur.enabled);
		Assert.True(Play.Drew("team" + next));
		Assert.True(Vector3.Distance(cam.transform.position, cam.cameraSpots[0].targets[next].position) < 20);

		// Clicking list entry 7 selects car 7 directly; the left key then steps back to 6.
		Click(CarInList(7), 40);
		Assert.Equal(7, cam.cameraSpots[0].currentTarget);
		Assert.True(Play.Drew("team7"));
		Engine.PressKey("left");
		Engine.Frames(40);
		Assert.True(Play.Drew("team6"));

		// Next commits car 6 and shows the character stage with the current character active.
		Click(Next, 60);
		Assert.Equal(6, GameController.playerCarIndex);
		Assert.True(Play.Drew("selectCharacters"));
		Assert.True(cam.cameraSpots[1].GetCurrentTarget().gameObject.active);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job05_CharacterChoice() {
		Play.Boot();
		Engine.Frames(30);
		Click(Next, 60);
		SelectionCamera cam = Camera();
		// Three characters, so the index wraps from 2 to 0.
		int next = (cam.cameraSpots[1].currentTarget + 1) % 3;
		Engine.PressKey("right");
		Engine.Frames(40);
		Assert.Equal(next, cam.cameraSpots[1].currentTarget);
		Animation anim = cam.cameraSpots[1].targets[next].animation;
		// The chosen character plays "enter", then "pose", then "idle", and stays in idle.
		Assert.True(anim["enter"].enabled);
		Engine.Frames(80);
		Assert.True(anim["pose"].enabled);
		Engine.Frames(80);
		Assert.True(anim["idle"].enabled);
		Engine.Frames(100);
		Assert.True(anim["idle"].enabled);

		// Clicking at x 100 picks character 0 when 2 is current; otherwise x 209 picks character
		// 2.
		Click(new Vector2(next == 2 ? 100 : 209, 250), 40);
		Assert.Equal(next == 2 ? 0 : 2, cam.cameraSpots[1].currentTarget);

		// Back returns to car selection, and two Next clicks then start the race with the
		// character picked by click.
		Click(Back, 60);
		Assert.True(Play.Drew("selectMachine"));
		Click(Next, 60);
		Click(Next, 5);
		Assert.Equal(next == 2 ? 0 : 2, GameController.playerCharacter);
		Assert.Equal("Race", Application.loadedLevelName);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job06_OrbitCamera() {
		Play.Boot();
		Engine.Frames(30);
		OrbitCamera orbit = Play.Find<OrbitCamera>();
		Transform target = orbit.parameters.target;
		float yaw = orbit.transform.eulerAngles.y;
		// Holding Grab while moving the mouse turns the orbit yaw.
		Engine.SetAxis("Grab", 1);
		Engine.SetAxis("Mouse X", 2);
		Engine.Frames(5);
		Assert.NotEqual(yaw, orbit.transform.eulerAngles.y, 1);
		Engine.SetAxis("Mouse X", 0);
		Engine.SetAxis("Mouse Y", -1);
		// Two hundred frames of downward Mouse Y and zoom in clamp the pitch at yMaxLimit and the
		// distance at zMinLimit.
		Engine.SetAxis("Zoom", 100);
		Engine.Frames(200);
		Assert.Equal(orbit.parameters.yMaxLimit, orbit.transform.eulerAngles.x, 0);
		Assert.Equal(orbit.parameters.zMinLimit, Vector3.Distance(orbit.transform.position, target.position + orbit.parameters.targetOffset), 1);
		Engine.SetAxis("Mouse Y", 1);
		Engine.Frames(200);
		// Pitch is read back in 0 to 360, so the negative yMinLimit shows as 360 plus it.
		Assert.Equal(360 + orbit.parameters.yMinLimit, orbit.transform.eulerAngles.x, 0);

		Engine.SetAxis("Grab", 0);
		Engine.SetAxis("Mouse Y", 0);
		orbit.autoRotate = true;
		yaw = orbit.transform.eulerAngles.y;
		Engine.Frames(20);
		Assert.NotEqual(yaw, orbit.transform.eulerAngles.y, 1);
		orbit.autoRotate = false;

		Click(Next, 60);
		// The character stage orbits in cylindrical mode: dragging raises the camera instead of
		// tilting it, so pitch stays 0.
		Assert.Equal(OrbitCamera.OrbitMode.Cylindrical, orbit.parameters.mode);
		float height = orbit.transform.position.y;
		Engine.SetAxis("Grab", 1);
		Engine.SetAxis("Mouse Y", -0.05f);
		Engine.Frames(30);
		Assert.True(orbit.transform.position.y > height + 0.1f);
		Assert.Equal(0, orbit.transform.eulerAngles.x, 1);
	}

	[Fact]
	public void Job07_FullscreenExitAndRestart() {
		Play.Boot();
		Engine.PressKey("f");
		Engine.Frames(1);
		Assert.True(Screen.fullScreen);
		// Fullscreen is 2560 wide and windowed is 900; a click 70 pixels in from the right edge at
		// y 72 leaves fullscreen.
		Assert.Equal(2560, Screen.width);
		Click(new Vector2(Screen.width - 70, 72));
		Assert.False(Screen.fullScreen);
		Assert.Equal(900, Screen.width);

		// The exit button calls hideUnity and sets timeScale to 0, so Time.time stays frozen. The
		// page's PlayAgain restores timeScale and returns to Selection.
		Click(new Vector2(831, 42));
		Assert.Contains("hideUnity(flash)", Engine.PageCalls);
		Assert.Equal(0, Time.timeScale);
		float frozen = Time.time;
		Engine.Frames(10);
		Assert.Equal(frozen, Time.time);
		Engine.SendMessage("ExternalInterface", "OnExternalEvent", "PlayAgain");
		Engine.Frames(3);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal("Selection", Application.loadedLevelName);

		GameController game = Play.Race();
		// The "r" key restarts the race: the old GameController is destroyed and a new one exists.
		Engine.PressKey("r");
		Engine.Frames(1);
		Assert.False(game);
		Assert.NotNull(Play.Find<GameController>());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job20_ImageEffectMakesItsHiddenMaterialOnUseAndDropsItOnDisable() {
		Play.Boot();
		Engine.Frames(30);
		MotionBlur blur = Play.Find<MotionBlur>();
		Engine.PressKey("right");
		Engine.Frames(2);
		// The private m_Material is read by reflection. It exists once the blur has run and
		// carries HideAndDontSave, and it is destroyed when the blur disables itself.
		Material material = (Material)Play.Get(blur, "m_Material");
		Assert.NotNull(material);
		Assert.Equal(HideFlags.HideAndDontSave, material.hideFlags);
		Engine.Frames(40);
		Assert.False(blur.enabled);
		Assert.False(material);

		// Without image effect support, a fresh boot leaves MotionBlur disabled. The flag is
		// restored in finally so later tests see support again.
		SystemInfo.supportsImageEffects = false;
		try {
			Levels.Boot();
			Engine.Frames(12);
			Assert.False(Play.Find<MotionBlur>().enabled);
		} finally {
			SystemInfo.supportsImageEffects = true;
		}
	}
}
