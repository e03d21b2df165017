using System;
using UnityEngine;

/// <summary>
/// Easing transitions and value interpolations used by <c>Tweener</c> and the cameras.
/// </summary>
public class Equations {

	/// <summary>
	/// Easing of elapsed time t from begin b by change c over duration d.
	/// </summary>
	public delegate float Transition(float t, float b, float c, float d);

	/// <summary>
	/// Value between start and end at the fraction p.
	/// </summary>
	public delegate object ObjectInterpolation(object start, object end, float p);

	#region Transitions
	public static float EaseNone(float t, float b, float c, float d) {
		return c * t / d + b;
	}

	public static float EaseInOutQuad(float t, float b, float c, float d) {
		t /= d / 2;
		if(t < 1)
			return c / 2 * t * t + b;
		t--;
		return -c / 2 * (t * (t - 2) - 1) + b;
	}

	public static float EaseInExpo(float t, float b, float c, float d) {
		return (t == 0) ? b : c * Mathf.Pow(2, 10 * (t / d - 1)) + b;
	}

	public static float EaseOutExpo(float t, float b, float c, float d) {
		return (t == d) ? b + c : c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
	}
	#endregion

	#region Interpolations
	/// <summary>
	/// Numbers may come boxed as any numeric type, so they are converted before use.
	/// </summary>
	public static object IntInterpolation(object start, object end, float p) {
		return (int)Math.Round((float)FloatInterpolation(start, end, p));
	}

	public static object FloatInterpolation(object start, object end, float p) {
		float s = Convert.ToSingle(start), e = Convert.ToSingle(end);
		return s + (e - s) * p;
	}

	public static object ColorInterpolation(object start, object end, float p) {
		Color s = (Color)start, e = (Color)end;
		return new Color(s.r + (e.r - s.r) * p, s.g + (e.g - s.g) * p, s.b + (e.b - s.b) * p, s.a + (e.a - s.a) * p);
	}

	public static object RectInterpolation(object start, object end, float p) {
		Rect s = (Rect)start, e = (Rect)end;
		return new Rect(s.x + (e.x - s.x) * p, s.y + (e.y - s.y) * p, s.width + (e.width - s.width) * p, s.height + (e.height - s.height) * p);
	}

	public static object Vector3Interpolation(object start, object end, float p) {
		Vector3 s = (Vector3)start;
		return s + ((Vector3)end - s) * p;
	}

	public static object Vector4Interpolation(object start, object end, float p) {
		Vector4 s = (Vector4)start, e = (Vector4)end;
		return new Vector4(s.x + (e.x - s.x) * p, s.y + (e.y - s.y) * p, s.z + (e.z - s.z) * p, s.w + (e.w - s.w) * p);
	}

	public static object QuaternionInterpolation(object start, object end, float p) {
		return Quaternion.Slerp((Quaternion)start, (Quaternion)end, p);
	}

	/// <summary>
	/// A material can't be blended, so the start holds for the first half and the end after it.
	/// </summary>
	public static object MaterialInterpolation(object start, object end, float p) {
		return p < 0.5f ? start : end;
	}

	/// <summary>
	/// The end text is typed over the start text, one character after another.
	/// </summary>
	public static object StringInterpolation(object start, object end, float p) {
		string s = start == null ? "" : start.ToString(), e = end == null ? "" : end.ToString();
		int typed = Mathf.Clamp((int)Math.Round(Mathf.Max(s.Length, e.Length) * p), 0, Mathf.Max(s.Length, e.Length));
		return e.Substring(0, Mathf.Min(typed, e.Length)) + (typed < s.Length ? s.Substring(typed) : "");
	}
	#endregion

	/// <summary>
	/// Brings the angle into -360..360, then clamps it between min and max.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max) {
		while(angle < -360)
			angle += 360;
		while(angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}
}
