/*
 * Checks small game parts in isolation: the shield material's scrolling offset, the Tweener's
 * easing, callback, pause, resume and removal across several member kinds, SmoothRandom's bounded
 * and continuous output, and ServerConnection's hashing. The first four tests boot to the
 * selection level through Play.Boot and advance time only with Engine.Frames, so their
 * expectations are counts of frames. The hashing test needs no scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PartsTests
{
	/// <summary>
	/// Tween target holding an int, a string and a Quaternion field, a float field and a float
	/// property, so one instance covers each member kind handed to the Tweener.
	/// </summary>
	class Tweened
	{
		public float value;
		public int count;
		public string text = "";
		public Quaternion turn = Quaternion.identity;
		public float Volume { get; set; }
	}

	[Fact]
	public void Job18_ShieldOffsetScrolls() {
		Play.Boot();
		ShieldUvAnimation shield = Play.Find<ShieldUvAnimation>();
		Material material = shield.shield.renderer.material;
		Engine.Frames(10);
		float first = material.GetFloat("_Offset");
		Assert.InRange(first, 0.01f, 0.99f);
		Engine.Frames(80);
		// Eighty more frames must add exactly 0.8 to the offset, wrapped into [0,1) by
		// Mathf.Repeat; for example, a first reading of 0.5 must become 0.3.
		Assert.Equal(Mathf.Repeat(first + 0.8f, 1), material.GetFloat("_Offset"), 3);
	}

	[Fact]
	public void Job19_TweenerEasesAFieldCallsBackPausesAndRemoves() {
		Play.Boot();
		Tweened t = new Tweened();
		int called = 0;
		Tweener.AddTween(t, "value", 10f, 1f, Equations.EaseInOutQuad, delegate { called++; });
		Engine.Frames(25);
		// The test treats twenty-five frames as half of the one-second tween, and an ease-in-out
		// curve is at its midpoint there, so value sits near 5 of 10.
		Assert.Equal(5, t.value, 1);
		Engine.Frames(10);
		Assert.True(t.value > 8);
		Engine.Frames(20);
		// After 55 frames the tween has landed exactly on 10, and the completion delegate ran once
		// rather than once per frame.
		Assert.Equal(10, t.value);
		Assert.Equal(1, called);

		Tweener.AddTween(t, "value", 20f, 1f);
		Engine.Frames(10);
		float held = t.value;
		// Pausing by target and member name freezes value for 20 frames; ResumeTweens, keyed on
		// the target alone, lets it move on.
		Tweener.PauseTween(t, "value");
		Engine.Frames(20);
		Assert.Equal(held, t.value);
		Tweener.ResumeTweens(t);
		Engine.Frames(5);
		Assert.True(t.value > held);
		// Removal stops the tween where it stands: value neither jumps to 20 nor moves further.
		Tweener.RemoveTween(t, "value");
		held = t.value;
		Engine.Frames(40);
		Assert.Equal(held, t.value);
	}

	[Fact]
	public void TweenerInterpolatesEveryKindOfMember() {
		Play.Boot();
		Tweened t = new Tweened { Volume = 1 };
		Tweener.AddTween(t, "Volume", 0, 1f, Equations.EaseOutExpo);
		Tweener.AddTween(t, "count", 49, 1f);
		Tweener.AddTween(t, "text", "GO!!", 1f);
		Tweener.AddTween(t, "turn", Quaternion.Euler(0, 90, 0), 1f);
		Engine.Frames(25);
		// EaseOutExpo from 1 to 0 falls fast, so at half time only a few hundredths remain, while
		// the plain int tween sits near half of 49.
		Assert.InRange(t.Volume, 0.02f, 0.05f);
		Assert.InRange(t.count, 24, 26);
		// The string tween reveals characters in proportion to time, so halfway through "GO!!"
		// shows its first two.
		Assert.Equal("GO", t.text);
		// The rotation is interpolated as a rotation, so halfway from identity to 90 degrees of
		// yaw reads 45.
		Assert.Equal(45, t.turn.eulerAngles.y, 0);
		Engine.Frames(30);
		Assert.Equal(0f, t.Volume);
		Assert.Equal(49, t.count);
		Assert.Equal("GO!!", t.text);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void Job21_SmoothRandomMovesSmoothlyWithinItsRange() {
		Play.Boot();
		List<Vector3> samples = new List<Vector3>();
		for(int i = 0; i < 500; i++) {
			Engine.Frame();
			// Samples are taken once per frame, so consecutive samples differ by one frame of
			// time.
			samples.Add(SmoothRandom.GetVector3(20));
		}
		float low = float.MaxValue, high = float.MinValue;
		for(int i = 1; i < samples.Count; i++) {
			// Neighbouring samples lie less than 0.05 apart, so the output moves continuously
			// rather than jumping.
			Assert.True(Vector3.Distance(samples[i], samples[i - 1]) < 0.05f);
			foreach(float f in new[] { samples[i].x, samples[i].y, samples[i].z }) {
				low = Mathf.Min(low, f);
				high = Mathf.Max(high, f);
			}
		}
		// Across all three components the values must cross 0.5 in both directions while staying
		// roughly within -0.2 to 1.2.
		Assert.InRange(low, -0.2f, 0.5f);
		Assert.InRange(high, 0.5f, 1.2f);
		// A second call in the same frame returns the same vector, so the result depends on time,
		// not on how often it is called.
		Assert.Equal(samples[samples.Count - 1], SmoothRandom.GetVector3(20));
		Assert.InRange(SmoothRandom.Get(20), -0.2f, 1.2f);
	}

	[Fact]
	public void Job22_ServerConnectionHashes() {
		Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", ServerConnection.SHA1Sum("abc"));
		Assert.Equal(ServerConnection.SHA1Sum("abc"), ServerConnection.SHA1Sum(new byte[] { 97, 98, 99 }));
		// The private static secretKey is read by reflection so the check can show that
		// GenerateSecretHash is the SHA-1 of the input followed by that key, without the key
		// appearing in the test.
		string key = (string)typeof(ServerConnection).GetField("secretKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		Assert.Equal(ServerConnection.SHA1Sum("7" + key), ServerConnection.GenerateSecretHash("7"));
	}
}
