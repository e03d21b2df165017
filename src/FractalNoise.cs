using UnityEngine;

/// <summary>
/// Fractal noise over a gradient noise of its own: a hybrid multifractal sums octaves of noise,
/// each weighted by the octaves before it, so it is smooth where low and rough where high.
/// </summary>
public class FractalNoise {

	private float[] exponents;
	private float lacunarity;
	private float octaves;

	/// <summary>
	/// h sets how fast the octaves fade, lacunarity the gap between their frequencies, octaves
	/// how many are summed; a fractional part adds a share of one more.
	/// </summary>
	public FractalNoise(float h, float lacunarity, float octaves) {
		this.lacunarity = lacunarity;
		this.octaves = octaves;
		exponents = new float[(int)octaves + 1];
		float frequency = 1;
		for(int i = 0; i < exponents.Length; i++) {
			exponents[i] = Mathf.Pow(frequency, -h);
			frequency *= lacunarity;
		}
	}

	/// <summary>
	/// About 0..1 around 0.5 for the offsets SmoothRandom passes; it varies smoothly with x and y,
	/// and the same inputs give the same result.
	/// </summary>
	public float HybridMultifractal(float x, float y, float offset) {
		float result = (Noise(x, y) + offset) * exponents[0];
		float weight = result;
		x *= lacunarity;
		y *= lacunarity;
		int i;
		for(i = 1; weight > 0.001f && i < (int)octaves; i++) {
			if(weight > 1)
				weight = 1;
			float signal = (Noise(x, y) + offset) * exponents[i];
			result += weight * signal;
			weight *= signal;
			x *= lacunarity;
			y *= lacunarity;
		}
		float remainder = octaves - (int)octaves;
		if(remainder > 0 && i < exponents.Length)
			result += remainder * Noise(x, y) * exponents[i];
		return result * 0.7f;
	}

	/// <summary>
	/// Gradient noise in about -1..1: a pseudo-random unit gradient at each lattice point, blended
	/// with a quintic fade.
	/// </summary>
	private static float Noise(float x, float y) {
		int x0 = (int)Mathf.Floor(x), y0 = (int)Mathf.Floor(y);
		float fx = x - x0, fy = y - y0;
		float u = Fade(fx), v = Fade(fy);
		float a = Mathf.Lerp(Gradient(x0, y0, fx, fy), Gradient(x0 + 1, y0, fx - 1, fy), u);
		float b = Mathf.Lerp(Gradient(x0, y0 + 1, fx, fy - 1), Gradient(x0 + 1, y0 + 1, fx - 1, fy - 1), u);
		return Mathf.Lerp(a, b, v) * 1.4142f;
	}

	private static float Fade(float t) {
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	private static float Gradient(int ix, int iy, float dx, float dy) {
		uint hash = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
		hash ^= hash >> 13;
		hash *= 0x5bd1e995u;
		hash ^= hash >> 15;
		float angle = (hash & 0xffff) / 65536f * 2 * Mathf.PI;
		return Mathf.Cos(angle) * dx + Mathf.Sin(angle) * dy;
	}
}
