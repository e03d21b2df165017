/*
 * Keeps a nitro reserve. Update spends it while the Nitro axis is fully held with forward input,
 * and broadcasts NitroCharge every frame: maxNitroPower when boosting, otherwise 1. Each pickup
 * tagged Nitro adds valueNitro over one second, capped at maxNitros*valueNitro.
 */
using UnityEngine;
using System.Collections;

public class Nitro : MonoBehaviour {

	public float nitro;
	public float maxNitros = 3;
	public float maxNitroPower = 2;
	public float valueNitro = 10;

	public AudioSource audioPick;

	private bool usingNitro = false;
	public bool UsingNitro { get { return usingNitro; } }

	void Update() {
		float t;
        if(Input.GetAxis("Nitro") == 1 && Input.GetAxis("Vertical") > 0) {
		   if(nitro > 0) {
               nitro -= 0.01f * Time.deltaTime;
               // The floor to tenths dominates the tiny subtraction: 10 − 0.01·0.016 = 9.99984,
               // then floor(99.9984)/10 = 9.9, so each boosting frame costs about 0.1.
               nitro = Mathf.Floor(nitro*10)/10;
               t = maxNitroPower;
               usingNitro = true;
               
               BroadcastMessage("NitroCharge", t);
           } else {
               t = 1;
               usingNitro = false;
               BroadcastMessage("NitroCharge", t);
           }
        } else {
            usingNitro = false;
            t = 1;
            BroadcastMessage("NitroCharge", t);
        }
    }
    
    void OnTriggerEnter(Collider other) {
    
    	// A pickup is refused, and not destroyed, when the reserve is already full.
    	if(other.tag == "Nitro" && nitro < maxNitros*valueNitro) {
    		audioPick.Play();
    		Destroy(other.gameObject);
    		StartCoroutine(RaiseNitro(valueNitro, 1));
    	}
    }
    
    IEnumerator RaiseNitro(float value, float time) {
    
    	float startTime, valueHelper, total;
    	startTime = Time.time;
    	valueHelper = 0;
    	total = 0;
    
    	while(total < value) {
			
			// Computes the amount due by now minus the amount already given. For value 10 and time
			// 1, after 0.3 s the due amount is 3; if total is 2, this step adds 1. The clamp stops
			// total at value, so the loop ends after about one second.
			valueHelper = Mathf.Clamp(value * (Time.time - startTime) / time, 0, value) - total;
			total += valueHelper;
			
			// Near the cap the excess is dropped, but total still advances, so the coroutine ends
			// on time.
			nitro = Mathf.Clamp(nitro + valueHelper, 0, maxNitros*valueNitro);
			yield return 0;
		}
    }
}
