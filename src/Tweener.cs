using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Interface for interacting with <c>Tweener</c> objects.
/// </summary>
public sealed class Tweener : MonoBehaviour {
	#region Private Properties
	/// <summary>
	/// Matches public and non-public, instance and static members. FlattenHierarchy only adds
	/// public and protected statics from base types, so a private field declared on a base class is
	/// not found through target.GetType(). Name lookups are case-sensitive.
	/// </summary>
	private const BindingFlags defaultBindings = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
	private static Tweener instance;
	/// <summary>
	/// Holds one entry per target and field name. Adding a tween for a pair already present
	/// replaces the old entry without firing its callbacks. Callback-only entries use a null field,
	/// so a target holds at most one of them.
	/// </summary>
	private Dictionary<TweenReference, TweenObject> tweenList;
	#endregion

	#region Static Properties
	/// <summary>
	/// Singleton instance of the <c>Tweener</c> object.
	/// </summary>
	private static Tweener Instance {
		// Builds the component lazily on first use, so any static call, even PauseAllTweens,
		// creates the Tweener GameObject. Returns null while working is false or while a level is
		// loading.
		get {
			// The static type is Tweener, so Unity's overloaded == treats a destroyed component as
			// null. Once its GameObject is destroyed, for example by a level load, a new component
			// with an empty tweenList is built and earlier tweens are gone. This outer check also
			// skips the lock on the common path.
			if(instance == null) {
				lock(syncRoot) {
					// Checked again under the lock so two racing callers cannot both create an
					// instance.
					if(instance == null && Tweener.working && !Application.isLoadingLevel) {
						instance = new GameObject("Tweener").AddComponent(typeof(Tweener)) as Tweener;
						// tweenList must be assigned before StartCoroutine, because the coroutine
						// runs up to its first yield inside that call and enumerates tweenList at
						// once.
						instance.tweenList = new Dictionary<TweenReference, TweenObject>();
						instance.StartCoroutine(instance.UpdateTweens());
					}
				}
			}
			return instance;
		}
	}
	#endregion
	private static object syncRoot = new object();
	/// <summary>
	/// Cleared by OnApplicationQuit and set again by OnLevelWasLoaded. While it is false, Instance
	/// never creates a component.
	/// </summary>
	private static bool working = true;
	#region Messages
	/// <summary>
	/// Called before the component is to be shutdown. 
	/// <para>Keeps the singleton from being recreated while the application quits.</para>
	/// </summary>
	private void OnApplicationQuit() {
		working = false;
	}

	/// <summary>
	/// Turns creation back on after a level loads. Only OnApplicationQuit turns it off.
	/// </summary>
	private void OnLevelWasLoaded() {
		working = true;
	}
	#endregion

	#region Pausing Methods
	/// <summary>
	/// Pauses all the active <c>TweenObjects</c> associated with <c>target</c> 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to pause the tweens of.
	/// </param>
	public static void PauseTweens(object target) {
		// Both sides are typed object, so targets are compared by reference and Unity's ==
		// overload does not apply. A boxed value type matches only the same box. Paused entries
		// stop accumulating time, so any remaining delay is held as well.
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target)
                {
                        to.paused=true;
                }
		}
	}
	/// <summary>
	/// Pauses the tween associated with <c>target</c> and specified to move <c>field</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to pause the tweens of.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> reference that specifies which <c>TweenObject</c> for which to pause the animation.
	/// </param>
	public static void PauseTween(object target, string field) {
		// Passing null as field pauses the callback-only entry of target, whose field is null.
		PauseTweens(target, new string[] { field } );
	}
	/// <summary>
	/// Pauses all the active <c>TweenObjects</c> associated with <c>target</c>. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to pause the tweens of.
	/// </param>
	/// <param name="fields">
	/// An array of <c>string</c> objects that specify which <c>TweenObjects</c> to pause.
	/// </param>
	public static void PauseTweens(object target, string[] fields) {
		// An entry matches only when both its target and its field match. Names with no entry are
		// ignored, and duplicate names change nothing.
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target) {
				foreach(string field in fields) {
					if(to.field == field) {
						to.paused = true;
					}
				}
			}
		}
	}
	/// <summary>
	/// Pauses all the active <c>TweenObjects</c>.
	/// </summary>
	public static void PauseAllTweens() {
		// Also holds callback-only entries, which keep their remaining delay until resumed.
		foreach(TweenObject to in Instance.tweenList.Values) {
			to.paused = true;
		}
	}
	#endregion

	#region Resuming Methods
	/// <summary>
	/// Resumes all the active <c>TweenObjects</c> with the parent <c>target</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to resume the tweens of.
	/// </param>
	public static void ResumeTweens(object target) {
		// No time accumulates while paused, so a resumed tween continues from where it stopped.
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target) {
				to.paused = false;
			}
		}
	}
	/// <summary>
	/// Resumes the tween associated with <c>target</c> and specified to move <c>field</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to resume the tween of.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> reference that specifies which <c>TweenObject</c> for which to resume the animation.
	/// </param>
	public static void ResumeTween(object target, string field) {
		ResumeTweens(target, new string[] { field } );
	}
	/// <summary>
	/// Resumes all the active <c>TweenObjects</c> associated with <c>target</c>. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to resume the tweens of.
	/// </param>
	/// <param name="fields">
	/// An array of <c>string</c> objects that specify which <c>TweenObjects</c> to resume.
	/// </param>
	public static void ResumeTweens(object target, string[] fields) {
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target) {
				foreach(string field in fields) {
					if(to.field == field) {
						to.paused = false;
					}
				}
			}
		}
	}
	/// <summary>
	/// Resumes all the active <c>TweenObjects</c>.
	/// </summary>
	public static void ResumeAllTweens() {
		foreach(TweenObject to in Instance.tweenList.Values) {
			to.paused = false;
		}
	}
	#endregion

	#region Removal Methods
	/// <summary>
	/// Removes all active <c>TweenObjects</c> that are associated with <c>target</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to remove the tweens of.
	/// </param>
	public static void RemoveTweens(object target) {
		// Keys are collected first because removing from tweenList while enumerating its Values
		// throws InvalidOperationException. A fresh TweenReference finds the stored key because
		// Equals compares target and field. Removed entries never fire their callbacks, and the
		// member keeps the last value it was given.
		List<TweenReference> removeKeys = new List<TweenReference>();
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target) {
				removeKeys.Add(new TweenReference(to.target, to.field));
			}
		}
		foreach(TweenReference key in removeKeys) {
			Instance.tweenList.Remove(key);
		}
		removeKeys.Clear();
	}
	/// <summary>
	/// Removes the tween associated with <c>target</c> and specified to move <c>field</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to remove the tweens of.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> reference that specifies which <c>TweenObject</c> for which to remove the animation.
	/// </param>
	public static void RemoveTween(object target, string field) {
		RemoveTweens(target, new string[] { field } );
	}
	/// <summary>
	/// Removes all the active <c>TweenObjects</c> associated with <c>target</c>. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference for specifying the instance to remove the tween of.
	/// </param>
	/// <param name="fields">
	/// An array of <c>string</c> objects that specify which <c>TweenObjects</c> to remove.
	/// </param>
	public static void RemoveTweens(object target, string[] fields) {
		// A null in fields removes the callback-only entry of target. Duplicate names add the same
		// key twice, and the second Remove simply returns false.
		List<TweenReference> removeKeys = new List<TweenReference>();
		foreach(TweenObject to in Instance.tweenList.Values) {
			if(to.target == target) {
				foreach(string field in fields) {
					if(to.field == field) {
						removeKeys.Add(new TweenReference(to.target, to.field));
					}
				}
			}
		}
		foreach(TweenReference key in removeKeys) {
			Instance.tweenList.Remove(key);
		}
		removeKeys.Clear();
	}
	/// <summary>
	/// Removes all active <c>TweenObjects</c>.
	/// </summary>
	public static void RemoveAllTweens() {
		// Drops every entry, including delayed callbacks, without invoking any of them.
		Instance.tweenList.Clear();
	}
	#endregion

	#region Tweening
	/// <summary>
	/// Coroutine used to handle tween logic.
	/// </summary>
	private IEnumerator UpdateTweens() {
		// Runs once per frame on the singleton until play stops. Time advances by Time.deltaTime,
		// so Time.timeScale scales every tween and a timeScale of 0 freezes them.
		while(Application.isPlaying) {
			List<TweenReference> removeKeys = new List<TweenReference>();
			float p = 0;

			// Property setters, transitions and interpolations run inside this enumeration, so
			// they must not add or remove tweens, or the next step throws
			// InvalidOperationException. Completion callbacks run after the enumeration and may do
			// both. Time is added before the range checks, so the first written value is already
			// one frame in: with delay 0, time 1 and deltaTime 0.02, the first p is computed at
			// 0.02.
			foreach(TweenObject to in tweenList.Values) {
				// do not update paused tweens
				if(!to.paused) {
					// increment time
					to.timeAmount += Time.deltaTime;

					// do not update tween until start time is reached
					if(to.timeAmount >= 0 && to.timeAmount < to.time) {
						// update tween

						p = to.transition(to.timeAmount, 0, 1, to.time);

						// The transition receives elapsed time, begin 0, change 1 and duration
						// time, and its result p is the fraction passed to the interpolation from
						// start to value. A field wins over a property, matching the lookup order
						// in the TweenObject constructor.
						if(to.fieldInfo != null) {
							to.fieldInfo.SetValue(to.target, to.interpolation(to.start, to.value, p));
						} else if(to.propertyInfo != null) {
							to.propertyInfo.SetValue(to.target, to.interpolation(to.start, to.value, p), null);
						}
					} else if(to.timeAmount >= to.time) {
						// end tween 
						if(to.fieldInfo != null) {
							// The end value is written directly rather than through the
							// interpolation, so the member always ends exactly on value, even when
							// the last frame overshoots time.
							to.fieldInfo.SetValue(to.target, to.value);
						} else if(to.propertyInfo != null) {
							to.propertyInfo.SetValue(to.target, to.value, null);
						}

						// A tween with time 0 reaches this point on the first frame its timeAmount
						// is at least 0. Callback-only entries take this path with nothing to
						// write.
						removeKeys.Add(new TweenReference(to.target, to.field));
					}
				}
			}

			// Entries are removed before their callbacks run, so a callback can add a new tween
			// for the same target and field without it being dropped. ContainsKey skips a key
			// already removed by an earlier callback in this loop.
			foreach(TweenReference key in removeKeys) {
				if(tweenList.ContainsKey(key)) {
					TweenObject to = tweenList[key];
					tweenList.Remove(key);
					if(to.onComplete != null) {
						to.onComplete();
					}
					if(to.onCompleteParameterized != null) {
						to.onCompleteParameterized(to.onCompleteParams);
					}
				}
			}

			removeKeys.Clear();

			// Suspends until the next frame.
			yield return 0;
		}
	}

	/// <summary>
	/// Returns a <c>ObjectInterpolation</c> profile for each <c>field</c> specified in <c>fields</c>.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference that specifies the originating instance.
	/// </param>
	/// <param name="fields">
	/// An array of <c>string</c> objects that specify variables within <c>target</c>.
	/// </param>
	/// <returns>Returns an array of <c>ObjectInterpolation</c>objects.</returns>
	public static Equations.ObjectInterpolation[] InterpolationsByFieldName(object target, string[] fields) {
		// Chooses an interpolation from the declared type of each named member, preferring a field
		// over a property of the same name. Every name must resolve to one of the two on the
		// runtime type of target.
		Equations.ObjectInterpolation[] interpolations = new Equations.ObjectInterpolation[ fields.Length ];
		for(int i = 0; i < fields.Length; i++) {
			Type type = null;
			FieldInfo fieldInfo = target.GetType().GetField(fields[i], defaultBindings);
			if(fieldInfo != null) {
				type = fieldInfo.FieldType;
			} else {
				PropertyInfo propertyInfo = target.GetType().GetProperty(fields[i], defaultBindings);
				type = propertyInfo.PropertyType;
			}

			if(type == typeof(int)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.IntInterpolation);
			} else if(type == typeof(float)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.FloatInterpolation);
			} else if(type == typeof(Color)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.ColorInterpolation);
			} else if(type == typeof(Rect)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.RectInterpolation);
			} else if(type == typeof(Vector3)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.Vector3Interpolation);
			} else if(type == typeof(Vector4)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.Vector4Interpolation);
			} else if(type == typeof(Quaternion)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.QuaternionInterpolation);
			} else if(type == typeof(Material)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.MaterialInterpolation);
			} else if (type == typeof(string)) {
				interpolations[i] = new Equations.ObjectInterpolation(Equations.StringInterpolation);
			} else {
				// Any type not listed above, such as double or Vector2, gets FloatInterpolation.
				interpolations[i] = new Equations.ObjectInterpolation(Equations.FloatInterpolation);
			}
		}
		return interpolations;
	}

	/// <summary>
	/// Completion callback with no arguments. It is invoked after its entry has been removed from
	/// tweenList.
	/// </summary>
	public delegate void OnComplete();

	/// <summary>
	/// Receives the onCompleteParams array stored with the tween, the same reference the caller
	/// passed in, so later changes the caller makes to its elements are seen.
	/// </summary>
	public delegate void OnCompleteParameterized(object[] parameters);

	#region AddTween Methods
	/// <summary>
	/// Allows a callback to be utilized after a given delay.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference of the instance that owns the callback.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> in seconds that specifies the amount of time to wait before calling the callback.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, float delay, OnComplete onComplete) {
		// Callback-only entry with a null field, time 0 and timeAmount -delay. It fires on the
		// first frame after delay seconds of unpaused time: a delay of 0.5 at 60 fps fires around
		// frame 30, and a delay of 0 or less fires next frame. Its key is (target, null), so it
		// replaces any other pending callback-only entry on target.
		Instance.tweenList[new TweenReference(target, null)] = new TweenObject(target, null, null, delay, 0, -delay, null, null, onComplete, null, null);
	}

	/// <summary>
	/// Allows a callback with arguments to be utilized after a given delay.
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> reference of the instance that owns the callback.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> in seconds that specifies the amount of time to wait before calling the callback.
	/// </param>
	/// <param name="onCompleteParameterized">
	/// An <c>OnCompleteParameterized</c> reference to the callback function.
	/// </param>
	/// <param name="onCompleteParams">
	/// A collection of arguments to pass to the <c>OnCompleteParameterized</c> reference.
	/// </param>
	public static void AddTween(object target, float delay, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		// Uses the same timing and key as the parameterless form, so it also replaces a pending
		// parameterless callback on target.
		Instance.tweenList[new TweenReference(target, null)] = new TweenObject(target, null, null, delay, 0, -delay, null, null, null, onCompleteParameterized, onCompleteParams);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the ending value of the field.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	public static void AddTween(object target, string field, object value, float time) {
		// Single-field overloads wrap their arguments in one-element arrays and defer to
		// AddTweens.
		AddTweens(target, new string[] { field }, new object[] { value }, time);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated value.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	public static void AddTween(object target, string field, object value, float time, Equations.Transition transition) {
		AddTweens(target, new string[] { field }, new object[] { value }, time, transition);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated value.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time, Equations.Transition transition) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time, transition);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	public static void AddTween(object target, string field, object value, float delay, float time) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated value.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	public static void AddTween(object target, string field, object value, float delay, float time, Equations.Transition transition) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time, transition);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated values.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time, Equations.Transition transition) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time, transition);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, float time, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, time, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated value.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, time, transition, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated values.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time, transition, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, float delay, float time, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated value.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, float delay, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time, transition, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated values.
	/// </param>
	/// <param name="delay">
	/// A <c>float</c> to represent the amount of time to delay the start of the tween by.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onComplete">
	/// An <c>OnComplete</c> reference to the callback function.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time, transition, onComplete);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onCompleteParameterized">
	/// An <c>OnCompleteParameterized</c> reference to the callback function.
	/// </param>
	/// <param name="onCompleteParams">
	/// A collection of arguments to pass to the <c>OnCompleteParameterized</c> reference.
	/// </param>
	public static void AddTween(object target, string field, object value, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, time, onCompleteParameterized, onCompleteParams);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated values.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="onCompleteParameterized">
	/// An <c>OnCompleteParameterized</c> reference to the callback function.
	/// </param>
	/// <param name="onCompleteParams">
	/// A collection of arguments to pass to the <c>OnCompleteParameterized</c> reference.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time, onCompleteParameterized, onCompleteParams);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onCompleteParameterized">
	/// An <c>OnCompleteParameterized</c> reference to the callback function.
	/// </param>
	/// <param name="onCompleteParams">
	/// A collection of arguments to pass to the <c>OnCompleteParameterized</c> reference.
	/// </param>
	public static void AddTween(object target, string field, object value, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, time, transition, onCompleteParameterized, onCompleteParams);
	}

	/// <summary>
	/// Add a tween to the cue. 
	/// </summary>
	/// <param name="target">
	/// An <c>object</c> to tween on.
	/// </param>
	/// <param name="field">
	/// A <c>string</c> to represent a field on the object to tween on.
	/// </param>
	/// <param name="value">
	/// An <c>object</c> to represent the value to end on.
	/// </param>
	/// <param name="interpolation">
	/// An <c>Equations.ObjectInterpolation</c> to manage how the start and end values of a tween should be combined to yield an animated values.
	/// </param>
	/// <param name="time">
	/// A <c>float</c> to represent the amount of time to tween the field.
	/// </param>
	/// <param name="transition">
	/// A <c>Equations.Transtion</c> reference of that represents a transition equation to yield a time continuous from 0 to 1.
	/// </param>
	/// <param name="onCompleteParameterized">
	/// An <c>OnCompleteParameterized</c> reference to the callback function.
	/// </param>
	/// <param name="onCompleteParams">
	/// A collection of arguments to pass to the <c>OnCompleteParameterized</c> reference.
	/// </param>
	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTween(object target, string field, object value, float delay, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTween(object target, string field, object value, float delay, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, delay, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTween(object target, string field, object value, Equations.ObjectInterpolation interpolation, float delay, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, new string[] { field }, new object[] { value }, new Equations.ObjectInterpolation[] { interpolation }, delay, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time) {
		// The cast selects the OnComplete overload. A bare null would be ambiguous between the
		// Transition and OnComplete overloads.
		AddTweens(target, fields, values, time, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time) {
		AddTweens(target, fields, values, interpolations, time, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time, Equations.Transition transition) {
		AddTweens(target, fields, values, time, transition, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time, Equations.Transition transition) {
		AddTweens(target, fields, values, interpolations, time, transition, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time) {
		AddTweens(target, fields, values, delay, time, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time) {
		AddTweens(target, fields, values, interpolations, delay, time, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time, Equations.Transition transition) {
		AddTweens(target, fields, values, delay, time, transition, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time, Equations.Transition transition) {
		AddTweens(target, fields, values, interpolations, delay, time, transition, (OnComplete)null);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time, OnComplete onComplete) {
		// Without a delay, 0 is used.
		AddTweens(target, fields, values, 0, time, onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time, OnComplete onComplete) {
		AddTweens(target, fields, values, interpolations, 0, time, onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, fields, values, 0, time, transition, onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time, Equations.Transition transition, OnComplete onComplete) {
		AddTweens(target, fields, values, interpolations, 0, time, transition, onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time, OnComplete onComplete) {
		// Without a transition, EaseNone is used.
		AddTweens(target, fields, values, delay, time, new Equations.Transition(Equations.EaseNone), onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time, OnComplete onComplete) {
		AddTweens(target, fields, values, interpolations, delay, time, new Equations.Transition(Equations.EaseNone), onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time, Equations.Transition transition, OnComplete onComplete) {
		// Without interpolations, each one is chosen from its member's declared type, so every
		// name must resolve to a field or property of target.
		AddTweens(target, fields, values, InterpolationsByFieldName(target, fields), delay, time, transition, onComplete);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time, Equations.Transition transition, OnComplete onComplete) {
		for(int i = 0; i < fields.Length; i++) {
			// fields, values and interpolations are parallel arrays, so values and interpolations
			// need at least fields.Length elements. The start value is read now, not when the
			// delay ends, so changes to the member during the delay are overwritten once the tween
			// begins. For example, delay 1 and time 2 start at timeAmount -1, interpolate while
			// timeAmount is in [0, 2), and complete 3 s of unpaused time after this call. Every
			// entry carries onComplete, so three fields run it three times.
			Instance.tweenList[new TweenReference(target, fields[i])] = new TweenObject(target, fields[i], values[i], delay, time, -delay, transition, interpolations[i], onComplete, null, null);
		}
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, 0, time, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, interpolations, 0, time, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, 0, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, interpolations, 0, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, delay, time, new Equations.Transition(Equations.EaseNone), onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, interpolations, delay, time, new Equations.Transition(Equations.EaseNone), onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, float delay, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		AddTweens(target, fields, values, InterpolationsByFieldName(target, fields), delay, time, transition, onCompleteParameterized, onCompleteParams);
	}

	public static void AddTweens(object target, string[] fields, object[] values, Equations.ObjectInterpolation[] interpolations, float delay, float time, Equations.Transition transition, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
		for(int i = 0; i < fields.Length; i++) {
			// Each entry carries the parameterized callback and shares the same onCompleteParams
			// array, so the callback fires once per field.
			Instance.tweenList[new TweenReference(target, fields[i])] = new TweenObject(target, fields[i], values[i], delay, time, -delay, transition, interpolations[i], null, onCompleteParameterized, onCompleteParams);
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// State of one scheduled tween or delayed callback, keyed in tweenList by its target and
	/// field.
	/// </summary>
	private class TweenObject {
		public object target;
		public string field;
		/// <summary>
		/// Member value read when the entry was built. The interpolation runs from here to value.
		/// </summary>
		public object start;
		public object value;
		public float delay;
		public float time;
		/// <summary>
		/// Seconds of unpaused time since the tween began, negative while a delay remains.
		/// </summary>
		public float timeAmount;
		public Equations.Transition transition;
		public Equations.ObjectInterpolation interpolation;
		public OnComplete onComplete;
		public OnCompleteParameterized onCompleteParameterized;
		public object[] onCompleteParams;
		public bool paused;

		/// <summary>
		/// Both stay null for callback-only entries, and at most one of them is set.
		/// </summary>
		public FieldInfo fieldInfo;
		public PropertyInfo propertyInfo;

		public TweenObject(object target, string field, object value, float delay, float time, float timeAmount, Equations.Transition transition, Equations.ObjectInterpolation interpolation, OnComplete onComplete, OnCompleteParameterized onCompleteParameterized, object[] onCompleteParams) {
			this.target = target;
			this.field = field;
			this.value = value;
			this.delay = delay;
			this.time = time;
			this.timeAmount = timeAmount;
			this.transition = transition;
			this.interpolation = interpolation;
			this.onComplete = onComplete;
			this.onCompleteParameterized = onCompleteParameterized;
			this.onCompleteParams = onCompleteParams;
			this.paused = false;

			// Callback-only entries pass a null field and skip reflection.
			if(field != null) {
				// Looked up on the runtime type of target. A property is tried only when no field
				// has this name; it needs a getter here and a setter for the update loop.
				fieldInfo = target.GetType().GetField(field, defaultBindings);
				if(fieldInfo != null) {
					start = fieldInfo.GetValue(target);
				} else {
					propertyInfo = target.GetType().GetProperty(field, defaultBindings);
					start = propertyInfo.GetValue(target, null);
				}
			}
		}
	}

	/// <summary>
	/// Dictionary key for tweenList. Equals compares target by reference and field by string value,
	/// so a freshly built key finds an existing entry.
	/// </summary>
	private class TweenReference {
		public object target;
		public string field;

		public TweenReference(object target, string field) {
			this.target = target;
			this.field = field;
		}

		public override bool Equals(object o) {
			return (target == (o as TweenReference).target) && (field == (o as TweenReference).field);
		}

		/// <summary>
		/// Hashes field only, which keeps it consistent with Equals. Entries for the same field on
		/// different targets share a hash, and all callback-only entries hash to 0.
		/// </summary>
		public override int GetHashCode () {
			return field == null ? 0 : field.GetHashCode();
		}

		/// <summary>
		/// Dictionary lookups use Equals and GetHashCode, not these operators.
		/// </summary>
		public static bool operator ==(TweenReference x, TweenReference y) {
			return (x.target == y.target) && (x.field == y.field);
		}

		public static bool operator !=(TweenReference x, TweenReference y) {
			return (x.target != y.target) || (x.field != y.field);
		}
	}
}
