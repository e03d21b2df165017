using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the game through the start's levels, as a player and the page would.</summary>
public static class Play
{
	public static void Boot() {
		Levels.Boot();
		Engine.Frames(12);
		Assert.Equal("Selection", Application.loadedLevelName);
	}

	/// <summary>Boots and goes straight to the race with the given car and character.</summary>
	public static GameController Race(int car = 0, int character = 0) {
		Boot();
		GameController.playerCarIndex = car;
		GameController.playerCharacter = character;
		Loader.LoadLevel("Race");
		Engine.Frames(3);
		Assert.Equal("Race", Application.loadedLevelName);
		return Find<GameController>();
	}

	public static T Find<T>() where T : UnityEngine.Object { return (T)UnityEngine.Object.FindObjectOfType(typeof(T)); }

	public static object Get(object target, string field) {
		for(Type t = target.GetType(); ; t = t.BaseType) {
			FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if(f != null) return f.GetValue(target);
		}
	}

	public static CarController Car(GameObject racer) { return (CarController)racer.GetComponent(typeof(CarController)); }

	public static bool Drew(string texture) { return Engine.LastDrawn.Exists(d => d.texture != null && d.texture.name == texture); }
}

public static class Drive
{
	/// <summary>Runs frames until the condition holds, letting real time pass for the score server.</summary>
	public static bool Until(Func<bool> condition, int maxFrames = 3000, int sleepMs = 0) {
		for(int i = 0; i < maxFrames; i++) {
			if(condition()) return true;
			Engine.Frame();
			System.Threading.Thread.Sleep(sleepMs);
		}
		return condition();
	}

	/// <summary>Sets the car down at a collider, facing along the lap, and lets the physics see it.</summary>
	public static void To(GameObject car, Component place, int frames = 2) {
		car.rigidbody.velocity = Vector3.zero;
		car.transform.position = new Vector3(place.transform.position.x, 0.35f, place.transform.position.z);
		car.transform.rotation = place.transform.rotation;
		Engine.Frames(frames);
	}

	/// <summary>One lap through the gates: start, reset, then every checkpoint.</summary>
	public static void Lap(GameController game, GameObject car) {
		To(car, game.startGate);
		To(car, game.resetGate);
		foreach(Collider checkPoint in game.checkPoints) To(car, checkPoint);
	}
}
