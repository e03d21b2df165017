/*
 * Produces smooth, time-driven noise from one shared FractalNoise that is created lazily.
 * GetVector3 samples three channels with different second arguments, so its components differ.
 * Get(speed) applies an extra 0.01 scale, so it moves 100 times slower for the same speed.
 */
using UnityEngine;

public class SmoothRandom {
	
	private static FractalNoise s_Noise;
	
	public static Vector3 GetVector3(float speed) {
	
		float s = Time.time * 0.01f * speed;
		
		Vector3 noise = new Vector3(Get().HybridMultifractal(s, 15.73f, 0.58f),
		                            Get().HybridMultifractal(s, 63.94f, 0.58f),
		                            Get().HybridMultifractal(s, 0.2f, 0.58f));
		return noise;
	}
	
	public static float Get(float speed) {
		
		float s = Time.time * 0.01f * speed;
		
		return Get().HybridMultifractal(s*0.01f, 15.7f, 0.65f);
	}
	
	private static FractalNoise Get() {
		
		if(s_Noise == null) {
			s_Noise = new FractalNoise(1.27f, 2.04f, 8.36f);
		}
		return s_Noise;
	}
}
