// Stand-in for the engine's Skidmarks script: it keeps the marks in a fixed-size ring and draws
// nothing.
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
	public int maxMarks = 1024;
	/// <summary>Marks added so far; the ring keeps the last maxMarks of them.</summary>
	public int numMarks;

	private class MarkSection
	{
		public Vector3 pos, normal;
		public float intensity;
		public int lastIndex;
	}

	private MarkSection[] marks;

	/// <summary>Adds a mark linked to lastIndex (-1 starts a new strip) and returns its index.</summary>
	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex) {
		if(marks == null)
			marks = new MarkSection[maxMarks];
		int index = numMarks % maxMarks;
		marks[index] = new MarkSection { pos = pos, normal = normal, intensity = Mathf.Clamp01(intensity), lastIndex = lastIndex };
		numMarks++;
		return index;
	}
}
