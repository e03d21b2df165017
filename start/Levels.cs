// The start's levels, built in code from the game's classes in place of the engine's scenes, with
// blank placeholder art: textures, clips, meshes and sounds that only have names and sizes.
using System.Collections.Generic;
using UnityEngine;

public static class Levels
{
	/// <summary>Segments of the ring track; each is two triangles, in order round the lap.</summary>
	public const int Segments = 128;
	/// <summary>
	/// The track is 16 units wide and its centre line runs at MidRadius 36; gate widths, grid
	/// offsets and wall radii below are all worked out from these two numbers.
	/// </summary>
	public const float InnerRadius = 28, OuterRadius = 44;
	public static float MidRadius { get { return (InnerRadius + OuterRadius) / 2; } }

	/// <summary>Registers Selection and Race and boots a first level holding a Loader.</summary>
	public static void Boot() {
		// Binds each level name to the method in this class that creates that level's objects.
		Engine.AddLevel("Selection", Selection);
		Engine.AddLevel("Race", Race);
		// Both flags are static fields, so they are set once here, before any level exists, and no
		// builder touches them.
		GameController.fullScreenState = false;
		SelectionGUI.fullScreenState = false;
		// The boot level is named Loader and its delegate asks for Selection by name, which is why
		// both registrations above come first.
		Engine.Boot("Loader", delegate { Loader.LoadLevel("Selection"); });
	}

	/// <summary>
	/// Only a named texture of the given size in pixels; no pixels are written, so the name is what
	/// tells one piece of art from another.
	/// </summary>
	static Texture Tex(string name, int width, int height) {
		Texture2D t = new Texture2D(width, height);
		t.name = name;
		return t;
	}

	/// <summary>
	/// The index is appended to the name, so Texs("machine", 10, 60, 38) yields machine0 to
	/// machine9.
	/// </summary>
	static Texture[] Texs(string name, int count, int width, int height) {
		Texture[] list = new Texture[count];
		for(int i = 0; i < count; i++) list[i] = Tex(name + i, width, height);
		return list;
	}

	/// <summary>
	/// The parent is set before the local position, so the position is measured from the parent; a
	/// null parent leaves the object at the root, where local and world position agree.
	/// </summary>
	static GameObject Child(GameObject parent, string name, Vector3 localPosition) {
		GameObject go = new GameObject(name);
		if(parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	static AudioSource Sound(GameObject parent, string name, float length) {
		AudioSource a = (AudioSource)Child(parent, name, Vector3.zero).AddComponent(typeof(AudioSource));
		a.clip = new AudioClip(name, length);
		// Turned off so the source stays silent until played; CarPrefab turns it back on for the
		// screech.
		a.playOnAwake = false;
		return a;
	}

	/// <summary>
	/// Corner i takes its x side from bit 0, its height (0 or height) from bit 1 and its z side
	/// from bit 2, so the box stands on y = 0; corner 5 (binary 101) is (+width/2, 0, +depth/2).
	/// </summary>
	static Mesh Box(float width, float height, float depth) {
		Mesh m = new Mesh();
		List<Vector3> v = new List<Vector3>();
		for(int i = 0; i < 8; i++)
			v.Add(new Vector3((i & 1) == 0 ? -width / 2 : width / 2, (i & 2) == 0 ? 0 : height, (i & 4) == 0 ? -depth / 2 : depth / 2));
		m.vertices = v.ToArray();
		// Only two faces are built: corners 0 to 3 at z = -depth/2 and corners 4 to 7 at +depth/2,
		// wound in opposite orders.
		m.triangles = new int[] { 0, 1, 2, 1, 3, 2, 4, 6, 5, 5, 6, 7 };
		return m;
	}

	static Renderer Show(GameObject go, Mesh mesh, params Material[] materials) {
		((MeshFilter)go.AddComponent(typeof(MeshFilter))).mesh = mesh;
		Renderer r = (Renderer)go.AddComponent(typeof(MeshRenderer));
		// One material per slot: the car body passes two, and kitMaterialIndex 1 in CarPrefab
		// names the second.
		r.sharedMaterials = materials;
		return r;
	}

	static Material Mat(string shader) { return new Material(Shader.Find(shader)); }

	static Animation Animated(GameObject go, params string[] clips) {
		Animation a = (Animation)go.AddComponent(typeof(Animation));
		// Each clip is stored under its own name, which is how Selection reads them back through
		// anim.animation["enter"]; every clip gets the length 1.5.
		foreach(string clip in clips) a.AddClip(new AnimationClip(clip, 1.5f), clip);
		return a;
	}

	/// <summary>The car and character choice: a camera orbiting 10 cars on spot 0 and 3 characters
	/// on spot 1, under the selection GUI.</summary>
	static void Selection() {
		GameObject spot0 = Child(null, "CarSpot", new Vector3(0, 0, 0));
		// The character spot sits 40 units along z from the car spot, and the shield at 20 stands
		// halfway between them.
		GameObject spot1 = Child(null, "CharacterSpot", new Vector3(0, 0, 40));
		// Cars are orbited spherically from 7 back and 2 up; characters cylindrically, from closer
		// and lower.
		SelectionCamera.CameraSpot cars = Spot(spot0, new Vector3(0, 2, -7), OrbitCamera.OrbitMode.Spherical);
		SelectionCamera.CameraSpot characters = Spot(spot1, new Vector3(0, 1.5f, -5), OrbitCamera.OrbitMode.Cylindrical);
		cars.targets = new Transform[10];
		for(int i = 0; i < 10; i++) {
			// Cars stand 6 apart along x and alternate between two shaders by index parity; every
			// one starts inactive.
			GameObject car = Child(spot0, "Car" + i, new Vector3(i * 6, 0, 0));
			Show(car, Box(1.8f, 1.2f, 4), Mat(i % 2 == 0 ? "Diffuse" : "Bumped Specular"));
			car.active = false;
			cars.targets[i] = car.transform;
		}
		characters.targets = new Transform[3];
		for(int i = 0; i < 3; i++) {
			GameObject character = Child(spot1, "Character" + i, new Vector3(i * 3, 0, 0));
			SkinnedMeshRenderer skin = (SkinnedMeshRenderer)character.AddComponent(typeof(SkinnedMeshRenderer));
			skin.sharedMesh = Box(0.6f, 1.8f, 0.4f);
			skin.sharedMaterials = new Material[] { Mat("Specular") };
			SelectionCharsAnimation anim = (SelectionCharsAnimation)character.AddComponent(typeof(SelectionCharsAnimation));
			anim.animation = Animated(character, "enter", "pose", "idle");
			// Read back from the Animation, so the array holds the same clip objects, in the order
			// enter, pose, idle.
			anim.clips = new AnimationClip[] { anim.animation["enter"].clip, anim.animation["pose"].clip, anim.animation["idle"].clip };
			character.active = false;
			characters.targets[i] = character.transform;
		}

		GameObject shield = Child(null, "Shield", new Vector3(0, 0, 20));
		Show(shield, Box(2, 2, 0.1f), Mat("Transparent/Diffuse"));
		ShieldUvAnimation shieldAnimation = (ShieldUvAnimation)shield.AddComponent(typeof(ShieldUvAnimation));
		shieldAnimation.shield = shield;
		shieldAnimation.speed = 0.5f;

		GameObject cam = Child(null, "Main Camera", Vector3.zero);
		cam.AddComponent(typeof(Camera));
		SelectionCamera selectionCamera = (SelectionCamera)cam.AddComponent(typeof(SelectionCamera));
		// Order matters: index 0 is the car spot and index 1 the character spot.
		selectionCamera.cameraSpots = new SelectionCamera.CameraSpot[] { cars, characters };
		((MotionBlur)cam.GetComponent(typeof(MotionBlur))).shader = Shader.Find("Hidden/MotionBlur");
		((Light)Child(cam, "Light", new Vector3(0, 3, 0)).AddComponent(typeof(Light))).intensity = 0.8f;

		SelectionGUI gui = (SelectionGUI)cam.AddComponent(typeof(SelectionGUI));
		// OrbitCamera and the AudioSource are fetched, not added, so they must already be on the
		// camera once SelectionCamera and SelectionGUI are added, or the clip assignment below
		// fails.
		gui.orbitCamera = (OrbitCamera)cam.GetComponent(typeof(OrbitCamera));
		gui.selectionCamera = selectionCamera;
		gui.audioNext = (AudioSource)cam.GetComponent(typeof(AudioSource));
		gui.audioNext.clip = new AudioClip("next", 0.3f);
		gui.audioNext.playOnAwake = false;
		gui.fullScreenTexture = Tex("fullScreen", 38, 23);
		gui.exitTexture = Tex("exit", 38, 23);
		gui.selectMachineTexture = Tex("selectMachine", 300, 500);
		gui.nextButtonTexture = Tex("next", 128, 128);
		gui.backButtonTexture = Tex("back", 76, 76);
		// Ten machine icons match the ten cars, and the three character pictures match the three
		// characters.
		gui.machinesTexture = Texs("machine", 10, 60, 38);
		gui.machinesMaskTexture = Tex("machinesMask", 60, 44);
		gui.logoTexture = Tex("logo", 900, 40);
		gui.charactersTexture = Texs("character", 3, 55, 123);
		gui.teamsTexture = Texs("team", 10, 200, 100);
		gui.selectCharactersTexture = Tex("selectCharacters", 300, 500);
		gui.selectionMaskCharactersTexture = Tex("charactersMask", 60, 131);
	}

	static SelectionCamera.CameraSpot Spot(GameObject spot, Vector3 from, OrbitCamera.OrbitMode mode) {
		SelectionCamera.CameraSpot s = new SelectionCamera.CameraSpot();
		GameObject start = Child(spot, spot.name + "Start", from);
		// The start point looks at 0.5 above the spot's origin, the same point the orbit's
		// targetOffset aims at.
		start.transform.LookAt(spot.transform.position + new Vector3(0, 0.5f, 0));
		s.startTransform = start.transform;
		s.parameters.mode = mode;
		s.parameters.targetOffset = new Vector3(0, 0.5f, 0);
		s.parameters.zMinLimit = 3;
		s.parameters.zMaxLimit = 12;
		// Only the cylindrical orbit gets a lower y limit.
		if(mode == OrbitCamera.OrbitMode.Cylindrical) s.parameters.yMinLimit = 0.3f;
		return s;
	}

	/// <summary>A point of the ring at a number of segments (fractions allowed) and a distance from
	/// the centre; segments run round the lap.</summary>
	public static Vector3 RingPoint(float segment, float radius) {
		// Segment 0 lies on +x and segment 32 on +z, a quarter lap on; 128 comes back round to 0,
		// so RingPoint(32, 36) is about (0, 0, 36).
		float angle = segment * 2 * Mathf.PI / Segments;
		return new Vector3(radius * Mathf.Cos(angle), 0, radius * Mathf.Sin(angle));
	}

	/// <summary>The direction of the lap at a segment.</summary>
	public static Quaternion RingHeading(float segment) {
		// Points 0.01 of a segment either side on the centre line give the tangent toward
		// increasing segments; at segment 0 the heading faces +z.
		return Quaternion.LookRotation(RingPoint(segment + 0.01f, MidRadius) - RingPoint(segment - 0.01f, MidRadius));
	}

	static Mesh Ring(float inner, float outer, float innerHeight, float outerHeight) {
		Mesh m = new Mesh();
		// Vertex 2i is the inner edge of segment i and 2i+1 its outer edge.
		Vector3[] v = new Vector3[Segments * 2];
		int[] t = new int[Segments * 6];
		for(int i = 0; i < Segments; i++) {
			v[i * 2] = RingPoint(i, inner) + Vector3.up * innerHeight;
			v[i * 2 + 1] = RingPoint(i, outer) + Vector3.up * outerHeight;
			// j wraps to 0 after the last segment, so segment 127 joins segment 0 and the ring
			// closes.
			int j = (i + 1) % Segments;
			// Triangle 2i is inner i, outer i, inner j, and triangle 2i+1 is outer i, outer j,
			// inner j, so triangle t lies in segment t/2 and stepping a triangle index by 2 moves
			// one segment along the lap.
			int[] quad = { i * 2, i * 2 + 1, j * 2, i * 2 + 1, j * 2 + 1, j * 2 };
			quad.CopyTo(t, i * 6);
		}
		m.vertices = v;
		m.triangles = t;
		return m;
	}

	static BoxCollider Trigger(string name, float segment, Vector3 size, string tag) {
		// Raised by half the height so the box's bottom rests on the track at y = 0.
		GameObject go = Child(null, name, RingPoint(segment, MidRadius) + Vector3.up * size.y / 2);
		// Turned to the lap heading, so size.x spans the track and size.z runs along the lap.
		go.transform.rotation = RingHeading(segment);
		go.tag = tag;
		BoxCollider box = (BoxCollider)go.AddComponent(typeof(BoxCollider));
		box.size = size;
		box.isTrigger = true;
		return box;
	}

	/// <summary>The race: a ring track with gates, checkpoints, nitro pickups and a brake zone, four
	/// grid positions behind the start, the car prefab and the HUD.</summary>
	static void Race() {
		GameObject root = new GameObject("GameController");
		GameController game = (GameController)root.AddComponent(typeof(GameController));

		game.track = Child(null, "Track", Vector3.zero);
		Show(game.track, Ring(InnerRadius, OuterRadius, 0, 0), Mat("Diffuse"));
		game.collisionTrack = Child(null, "CollisionTrack", Vector3.zero);
		// Track and CollisionTrack carry the same ring mesh; only the second is tagged.
		game.collisionTrack.tag = "CollisionTrack";
		Show(game.collisionTrack, Ring(InnerRadius, OuterRadius, 0, 0), Mat("Diffuse"));
		game.colliders = new GameObject[2];
		for(int i = 0; i < 2; i++) {
			float radius = i == 0 ? InnerRadius : OuterRadius;
			game.colliders[i] = Child(null, "Wall" + i, Vector3.zero);
			game.colliders[i].tag = "Colliders";
			// A strip 0.01 wide whose inner edge is 1.5 up and outer edge at 0 stands as a wall
			// 1.5 high along each edge of the track.
			Show(game.colliders[i], Ring(radius, radius + 0.01f, 1.5f, 0), Mat("Bumped Diffuse"));
		}
		game.collidersMaterial = new PhysicMaterial();

		// 18 wide, the 16-unit track plus 1 on each side; 4 high and 1 deep along the lap.
		Vector3 gateSize = new Vector3(OuterRadius - InnerRadius + 2, 4, 1);
		// The start gate sits in the middle of segment 0 and the reset gate two segments further
		// on.
		game.startGate = Trigger("StartGate", 0.5f, gateSize, "Untagged");
		game.resetGate = Trigger("ResetGate", 2.5f, gateSize, "Untagged");
		// Checkpoints at segments 32, 64 and 96 split the lap into quarters.
		game.checkPoints = new Collider[] {
			Trigger("CheckPoint0", Segments / 4, gateSize, "Untagged"),
			Trigger("CheckPoint1", Segments / 2, gateSize, "Untagged"),
			Trigger("CheckPoint2", Segments * 3 / 4, gateSize, "Untagged") };
		// Pickups land at segments 16, 48 and 80, each halfway between a gate or checkpoint and
		// the next one.
		for(int i = 0; i < 3; i++)
			Trigger("NitroPickup" + i, Segments / 8 + i * Segments / 4, new Vector3(OuterRadius - InnerRadius, 2, 2), "Nitro");
		// Segment 48, the same as NitroPickup1; its 12-unit depth covers about 6.8 segments, each
		// about 1.77 long at mid radius (2π·36/128).
		Trigger("BrakeZone", Segments * 3 / 8, new Vector3(OuterRadius - InnerRadius, 2, 12), "BrakeZone");

		game.positions = new Transform[4];
		for(int i = 0; i < 4; i++) {
			// Grids 0 to 3 take segments 125, 122, 119 and 116, just behind the start gate,
			// alternating between radius 33.5 and 38.5; the 0.35 lift equals the wheel radius set
			// in Wheel.
			GameObject grid = Child(null, "Grid" + i, RingPoint(Segments - 3 - 3 * i, MidRadius + (i % 2 == 0 ? -2.5f : 2.5f)) + Vector3.up * 0.35f);
			grid.transform.rotation = RingHeading(Segments - 3 - 3 * i);
			game.positions[i] = grid.transform;
		}

		game.carPrefab = CarPrefab();
		game.carKits = new GameObject[10];
		game.carMaterials = new Material[10];
		string[] shaders = { "Diffuse", "Specular", "Bumped Specular", "Reflective/Diffuse", "Self-Illumin/Specular" };
		// Five shaders cycle over ten cars, so car i and car i + 5 share a shader, but each car
		// has a material of its own.
		for(int i = 0; i < 10; i++) {
			game.carMaterials[i] = Mat(shaders[i % shaders.Length]);
			game.carKits[i] = Engine.MakePrefab(Child(null, "Kit" + i, Vector3.zero));
			Show(game.carKits[i], Box(1.8f, 0.2f, 4), game.carMaterials[i]);
		}
		game.characterPrefab = new GameObject[3];
		for(int i = 0; i < 3; i++) {
			game.characterPrefab[i] = Engine.MakePrefab(Child(null, "Driver" + i, Vector3.zero));
			Animated(game.characterPrefab[i], "steer");
		}
		game.reflectionCubemap = new Cubemap();

		GameObject cam = Child(null, "Main Camera", new Vector3(0, 5, -10));
		cam.AddComponent(typeof(Camera));
		cam.AddComponent(typeof(AudioListener));
		game.cam = (CarCamera)cam.AddComponent(typeof(CarCamera));
		game.cam.targetOffset = new Vector3(0, 1, 0);
		game.cam.distance = 7;
		game.cam.height = 2.5f;
		game.cam.heightDamping = 2;
		game.cam.rotationDamping = 3;
		game.cam.noiseSpeed = 10;
		game.cam.noiseAngularRange = new Vector3(2, 2, 1);
		cam.AddComponent(typeof(DynamicCamera));

		Child(null, "Skidmarks", Vector3.zero).AddComponent(typeof(Skidmarks));
		Child(null, "BlobShadowProjector", new Vector3(0, 10, 0)).AddComponent(typeof(Projector));
		Child(null, "Sparks", Vector3.zero).AddComponent(typeof(ParticleEmitter));

		game.countDownFPS = 2;
		game.countDownTexture = new Texture[] { Tex("countdown3", 200, 200), Tex("countdown2", 200, 200), Tex("countdown1", 200, 200), Tex("countdownGo", 900, 500) };
		game.nitroExplosionFPS = 12;
		game.nitroExplosionTexture = Texs("nitroExplosion", 8, 200, 200);
		game.nitroPackFPS = 12;
		game.repeatPackFrames = 3;
		game.nitroPackTexture = Texs("nitroPack", 12, 200, 200);
		game.nitroPackFrames = new int[] { 0, 4, 8, 12 };
		game.wrongWayTexture = Tex("wrongWay", 300, 100);
		game.minimapCircle = Tex("minimapCircle", 180, 180);
		game.minimapLogo = Tex("minimapPlayer", 12, 12);
		game.minimapCarTexture = Tex("minimapCar", 8, 8);
		game.minimapTexture = Tex("minimap", 160, 160);
		game.fullBar = Tex("nitroBarFull", 20, 100);
		game.emptyBar = Tex("nitroBarEmpty", 120, 120);
		game.logoTexture = Tex("logo", 900, 40);
		game.fullScreenTexture = Tex("fullScreen", 38, 23);
		game.exitTexture = Tex("exit", 38, 23);
		game.blackTexture = Tex("black", 4, 4);
		game.positionStyle = new GUIStyle();
		game.slashStyle = new GUIStyle();
		game.totalRacersStyle = new GUIStyle();
		game.lapCounterStyle = new GUIStyle();
		game.totalLapStyle = new GUIStyle();
		game.totalTimeStyle = new GUIStyle();
		// All race sounds hang under the GameController object, and none plays on awake.
		game.audioCount = Sound(root, "count", 2);
		game.audioNitroPick = Sound(root, "nitroPick", 0.5f);
		game.audioNitroStart = Sound(root, "nitroStart", 0.5f);
		game.audioNitroUsing = Sound(root, "nitroUsing", 3);
		game.audioNitroEnd = Sound(root, "nitroEnd", 0.5f);
	}

	/// <summary>The car: body, four wheels with their colliders, rear suspension, engine, sounds,
	/// dust, and the scripts that drive it.</summary>
	static GameObject CarPrefab() {
		GameObject car = new GameObject("Car");
		Rigidbody body = (Rigidbody)car.AddComponent(typeof(Rigidbody));
		BoxCollider box = (BoxCollider)car.AddComponent(typeof(BoxCollider));
		box.center = new Vector3(0, 0.3f, 0);
		// The collider box is 1.8 wide, 0.8 high and 4 long, centred 0.3 up, with the same width
		// and length as the body mesh.
		box.size = new Vector3(1.8f, 0.8f, 4);
		AudioSource engineSound = (AudioSource)car.AddComponent(typeof(AudioSource));
		engineSound.clip = new AudioClip("engine", 2);
		engineSound.loop = true;
		CarController c = (CarController)car.AddComponent(typeof(CarController));
		car.AddComponent(typeof(LapTimeController));
		c.mass = 1000;
		c.drag = 0.1f;
		c.nitro = 1;

		GameObject baseCar = Child(car, "Base", Vector3.zero);
		c.baseCar = baseCar.transform;
		c.carRenderer = Show(baseCar, Box(1.8f, 1, 4), Mat("VertexLit"), Mat("Diffuse"));
		c.kitMaterialIndex = 1;
		// Wheels sit 0.8 to either side and 1.3 fore and aft: a track of 1.6 and a wheelbase of
		// 2.6.
		c.wheelFL = Child(car, "WheelFL", new Vector3(-0.8f, 0, 1.3f)).transform;
		c.wheelFR = Child(car, "WheelFR", new Vector3(0.8f, 0, 1.3f)).transform;
		c.wheelBL = Child(car, "WheelBL", new Vector3(-0.8f, 0, -1.3f)).transform;
		c.wheelBR = Child(car, "WheelBR", new Vector3(0.8f, 0, -1.3f)).transform;
		// Each collider is a separate child placed at its wheel's local position, so the two start
		// in the same place but are distinct objects.
		c.collFL = Wheel(car, "ColliderFL", c.wheelFL.localPosition);
		c.collFR = Wheel(car, "ColliderFR", c.wheelFR.localPosition);
		c.collBL = Wheel(car, "ColliderBL", c.wheelBL.localPosition);
		c.collBR = Wheel(car, "ColliderBR", c.wheelBR.localPosition);
		// The rear suspension parts hang under Base at the rear wheels' z of -1.3; each spring is
		// a child of its upper damper mount, at that mount's origin.
		c.rearAxel = Child(baseCar, "RearAxel", new Vector3(0, 0, -1.3f)).transform;
		c.dampSupBL = Child(baseCar, "DampSupBL", new Vector3(-0.6f, 0.5f, -1.3f)).transform;
		c.dampInfBL = Child(baseCar, "DampInfBL", new Vector3(-0.6f, 0.1f, -1.3f)).transform;
		c.springBL = Child(c.dampSupBL.gameObject, "SpringBL", Vector3.zero).transform;
		c.dampSupBR = Child(baseCar, "DampSupBR", new Vector3(0.6f, 0.5f, -1.3f)).transform;
		c.dampInfBR = Child(baseCar, "DampInfBR", new Vector3(0.6f, 0.1f, -1.3f)).transform;
		c.springBR = Child(c.dampSupBR.gameObject, "SpringBR", Vector3.zero).transform;
		c.steeringWheel = Child(baseCar, "SteeringWheel", new Vector3(0, 0.8f, 0.3f)).transform;
		c.engine = Child(baseCar, "Engine", new Vector3(0, 0.4f, -1)).transform;
		c.engineShakeSpeed = 20;
		c.engineShakeRange = new Vector3(1, 1, 1);
		c.screech = Sound(car, "screech", 1);
		// Unlike every other sound here, the screech loops and plays on awake.
		c.screech.loop = c.screech.playOnAwake = true;
		c.crash = Sound(car, "crash", 0.8f);
		GameObject dust = Child(car, "Dust", Vector3.zero);
		dust.AddComponent(typeof(ParticleEmitter));
		c.groundDustEffect = dust.transform;
		return Engine.MakePrefab(car);
	}

	static WheelCollider Wheel(GameObject car, string name, Vector3 at) {
		WheelCollider w = (WheelCollider)Child(car, name, at).AddComponent(typeof(WheelCollider));
		// All four wheels share the 0.35 radius and 0.2 of suspension travel.
		w.radius = 0.35f;
		w.suspensionDistance = 0.2f;
		return w;
	}
}
