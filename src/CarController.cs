/*
 * Simulates a four-wheeled race car on WheelColliders, driven by a player or by a computer driver
 * chosen by tag. Each physics step, FixedUpdate reads player input. UpdateWheels then sets
 * friction, torque, wheel and suspension visuals, skidmarks and dust, HandlePhysics sets steering,
 * brakes and downforce, and AutoDrive runs last. Update drives engine sound, engine shake and the
 * driver's steering pose, and LateUpdate asks the game controller to respawn a stuck, flipped or
 * fallen car. OnGUI blinks a wrong-way warning. Race state arrives through StartRaceAll,
 * FinishRaceAll and NitroCharge, and motor torque is scaled by nitro, which starts at 0.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class CarController : MonoBehaviour
{
    /// <summary>
    /// Zero vector used as an unset marker: LateUpdate skips respawn checks while lastPos still
    /// equals it, which is also lastPos's default value.
    /// </summary>
    public static Vector3 NaV = new Vector3(0f, 0f, 0f);
	
	//DEFINE VARIABLES//
	
	public float mass;//CAR MASS//
	public float drag;//CAR DRAG//
	
	/////////////////////
	GameObject[] opRacers;
	
	float cogY;
	float maxTorque;
	float maxSteer;
	

	public Transform wheelFR;
	public Transform wheelFL;
	public Transform wheelBR;
	public Transform wheelBL;
	
	public WheelCollider collFR;
	public WheelCollider collFL;
	public WheelCollider collBR;
	public WheelCollider collBL;
	
	float forwFriction;
	float sideFriction;
	
	float springs;
	float dampers;
	public float velo;
	public Vector3 trackPosition;
	
    Vector3 lastPos;
    int outOftrackTrigger;
    Vector3 lastRot;
    float outOftrackTime;
    public GameObject characterModel;
    public int carId;
    public int charId;
    public Renderer carRenderer;
    public int kitMaterialIndex;

    public Transform baseCar;

    public Transform rearAxel;
    public Transform dampSupBL;
    public Transform springBL;
    public Transform dampInfBL;

    public Transform dampSupBR;
    public Transform springBR;
    public Transform dampInfBR;

    /// <summary>
    /// Rest lengths of the rear dampers, measured in Start; spring scaling in UpdateWheels divides
    /// by them.
    /// </summary>
    float springLengthBL;
    float springLengthBR;

    public Transform steeringWheel;

    public Transform engine;
    public float engineShakeSpeed;
    public Vector3 engineShakeRange;
    /// <summary>
    /// Rest rotation of the engine; Update applies shake relative to it, so offsets never add up.
    /// </summary>
    Quaternion engineBaseRotation;
    
    public AudioSource screech;
    public AudioSource crash;
    //////////////////
	
	//PUBLIC VARIABLES//
	//GENERAL
	public bool queryUserInput;
	
	
	public GameObject track;
	public Collider collisionTrack;

	
	public GameController gameController;
	public int startGateTriangle;
	
	
	//DUST
	public Transform groundDustEffect;
	
	//wrongWay
	public Texture wrongWayTexture;
	public float wrongWayTime;


	//LOCAL VARIABLES//
	
	bool onGround;
	float brake;
	float steer;
	float motorCar;
	float wheelRPM;
	//////////////////
	
	//WHEELS VARIABLES AND FUNCTIONS//
	class WheelData
	{
		/// <summary>
		/// Accumulated visual spin in degrees, kept in 0..360.
		/// </summary>
		public float rotation;
		public WheelCollider coll;
		public Transform graphic;
		public Vector3 graphicInitPos;
		public float maxSteerAngle;
		public Quaternion originalRotation;
		public bool powered;
		/// <summary>
		/// Index of this wheel's previous skidmark segment, or -1 when the next mark should start a
		/// new strip.
		/// </summary>
		public int lastSkidMark = -1;
	}
	
	/// <summary>
	/// Fixed order set in Start: 0 front left, 1 front right, 2 rear left, 3 rear right; only 0 and
	/// 1 get a steer angle and only 2 and 3 are powered.
	/// </summary>
	WheelData[] wheels;
	
	//SMARTDRIVE//
	Vector3 targetDirection;
	Vector3[] trackVertices;
	int[] trackTriangles;
  	Transform hitTransform;
  	float targetAngle;
  	float respawnAngle;
  	int triangleDown;
  	float targetDir;
  	Vector3 normalRef;
  	float sign;
	//STOP THE CAR WHEN IS OUT OF TRACK
	bool outOfTrack;
	
	float alphaWrongWay;
	bool flipFlopWrongWay = false;
	
	//SKIDMARKS
	Skidmarks skidmarks = null;
	
	//AI//
	int distantVision;
	int racePosition;
	int relativePos;
	
	
	
	bool startRace;
	bool finishRaceAll;

	float randomDrive;



    /// <summary>
    /// Returns 180 minus the unsigned angle between the flattened forward and world +Z: facing +Z
    /// gives 180, facing -Z gives 0, and facing either +X or -X gives 90, so left and right give
    /// the same value.
    /// </summary>
    public float GetAngleToForward()
    {
        float resultAngle = 180;

        Vector3 vectorToCompare = new Vector3(transform.forward.x, 0, transform.forward.z);

        return resultAngle -  Vector3.Angle(vectorToCompare, Vector3.forward) ;
    }
	
	public int GetRacePosition()
    {
		return racePosition;
	}
	float timeLeft = Time.deltaTime;
	
	float timeLeft2 =  Time.deltaTime;
	
	/// <summary>
	/// Its sign is flipped every 0.5 s by OnGUI.
	/// </summary>
	int flipFlop = 1;

	
	//RELATIVE POSITION//
  	List<int> relativeListPos;
	
	List<int> relativeListPosSorted;
	
	List<Vector3> relativeListPosSide;
  	
  	int opRacerPos;
  	int opRacerRelPos;
	
	
	
	
	
	
	float graphicSteer;
	float lastGraphicSteer;
	



	void StartRaceAll(bool controlStartRace)
    {
		startRace = controlStartRace;
	}

	void FinishRaceAll(bool finishRace)
    {
		finishRaceAll = finishRace;
	}
	
	float minY;

    public float nitro = 0;
	

	void NitroCharge(float getNitro)
    {
		nitro = getNitro;
	}
	
	
	
	void Start()
    {
		
		// Lowest point of the track's bounds; LateUpdate respawns a car that falls below it.
		minY = collisionTrack.renderer.bounds.min.y;
        audio.volume = 0.2f;
        // Random engine pitch in 0.5..1.5 per car; Update replaces it while the source plays.
        audio.pitch = Mathf.Clamp(UnityEngine.Random.value + 0.5f, 0.5f, 1.5f);

		if ((transform.tag)=="Player")
        {
			queryUserInput = true;
		}



        engineBaseRotation = engine.localRotation;

        screech.volume = 0;
        
        
		
		// The array has one slot fewer than the racer count, so it fills exactly only when this
		// car's own GameObject appears once in the racer list; every other racer is copied in list
		// order.
		opRacers = new GameObject[gameController.GetRacersNumbers()-1];
		
		int carOp = 0;
		
		for(int i=0; i < gameController.GetRacersNumbers(); i++)
		{
			
			if(gameController.GetRacers()[i] != gameObject)
			{
				
					opRacers[carOp] =  gameController.GetRacers()[i];
				carOp++;
				
			}
		}
		
		if((transform.tag)=="Dumb")
	    {
			maxTorque = 630;
			distantVision = 16;

		}
        else
        {
			maxTorque = 630;
			distantVision = 16;		
		}
		
		
		rigidbody.mass = mass;
		rigidbody.drag = drag;
		rigidbody.angularDrag = 2;
		
		// Centre of mass sits slightly forward (0.08 on local z) at height cogY.
		rigidbody.centerOfMass = new Vector3(0, cogY, 0.08f);
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		
		wheels = new WheelData[4];
		for (int i=0; i<4; ++i) {
			wheels[i] = new WheelData ();
		}
		

        springLengthBL = (dampSupBL.position.y - dampInfBL.position.y);
        springLengthBR = (dampSupBR.position.y - dampInfBR.position.y);
		
		wheels[0].graphic = wheelFL;
		wheels[1].graphic = wheelFR;
		wheels[2].graphic  = wheelBL;
		wheels[3].graphic = wheelBR;
		
		
		wheels[0].coll = collFL;
		wheels[1].coll  = collFR;
		wheels[2].coll = collBL;
		wheels[3].coll = collBR;
		
		
		wheels[0].maxSteerAngle = maxSteer;
		wheels[1].maxSteerAngle = maxSteer;

		// JointSpring and WheelFrictionCurve are structs, so each is copied, edited and assigned
		// back to the collider.
		foreach (WheelData w in wheels)
		{
			
			w.originalRotation = w.graphic.localRotation;
			JointSpring spring = w.coll.suspensionSpring;
			
			spring.spring = springs;
			spring.damper = dampers;
			
			w.coll.suspensionSpring = spring;
	
			WheelFrictionCurve friction = w.coll.forwardFriction;
			friction.stiffness = forwFriction;
			w.coll.forwardFriction = friction;
			
			friction = w.coll.sidewaysFriction;
			friction.stiffness = sideFriction;
			w.coll.sidewaysFriction = friction;
			
			
			w.graphicInitPos = w.graphic.localPosition;
		}
		
		wheels[2].powered = true;
		wheels[3].powered = true;
		
		
		// Vertices and triangles are read once and cached, since Mesh.vertices returns a new array
		// on each read.
		if(track!=null)
		{
			Mesh trackTri = ((MeshFilter)track.GetComponent(typeof(MeshFilter))).mesh;
			
			trackVertices = trackTri.vertices;
			trackTriangles = trackTri.triangles;
			
			hitTransform = track.transform;
		}

		
		// May stay null when no Skidmarks object exists; UpdateWheels checks for that before
		// adding marks.
		skidmarks = (Skidmarks)FindObjectOfType(typeof(Skidmarks));
		
		trackPosition = transform.position;

    }
	

	void UpdateWheels () 
	{
		// Set true once any wheel touches collisionTrack, and it stays true for the remaining
		// wheels of the loop, so torque on a later wheel can follow an earlier wheel's contact.
		onGround = false;
	
	    foreach (WheelData w in wheels)
	    {   
		    WheelFrictionCurve friction = w.coll.sidewaysFriction;
		  	// Before the start, a sideways stiffness of 100 pins the car; during the race the
		  	// player gets 0.01 less grip than computer cars.
		  	if(startRace)
		  	{
		  		if((transform.tag)=="Player") friction.stiffness = sideFriction- 0.01f;
		  		else friction.stiffness = sideFriction;
		  	}
		  	else
		  	{
		  		friction.stiffness = 100f;
		  	}
		  	
		    w.coll.sidewaysFriction = friction;
		
		    // Spin per step from rpm: at 600 rpm and a 0.02 s step, 600 / 120 * 360 * 0.02 = 36
		    // degrees.
		    w.rotation += ( w.coll.rpm  / 120f) * 360 * Time.fixedDeltaTime;
    	    w.rotation = Mathf.Repeat( w.rotation, 360 );
    
		    // Because this sits inside the wheel loop, the shown steer closes 10% of its gap to
		    // steer four times per step; Update also reads graphicSteer for the driver pose.
		    graphicSteer = Mathf.Lerp(lastGraphicSteer, steer, 0.10f );
    	    w.graphic.localRotation = Quaternion.Euler( 0, w.maxSteerAngle * graphicSteer, -w.rotation ) * w.originalRotation ;
    	    
		    lastGraphicSteer = graphicSteer;
		    
		    
			float slip = 0;

		    WheelHit hit; 
		
		    if (w.coll.GetGroundHit(out hit))
		    {
		  	    if (hit.collider.gameObject == collisionTrack.gameObject)
		  	    {
                    onGround = true;
                }

			    slip = hit.sidewaysSlip;
			    
			    // Volume follows the latest grounded wheel's sideways slip: a slip of 25 gives
			    // 0.5.
			    screech.volume = Mathf.Abs( slip / 50f);
			    Vector3 localPos;
			    
			    // Moves each rear wheel graphic along the car's up axis so its centre sits one
			    // collider radius above this wheel's contact point.
			    localPos = wheels[2].graphic.localPosition;
        		localPos.y -=  Vector3.Dot(wheels[2].graphic.position-hit.point, transform.up)- wheels[2].coll.radius  ;
        		wheels[2].graphic.localPosition = localPos;
		
        		localPos = wheels[3].graphic.localPosition;
        		localPos.y -= Vector3.Dot(wheels[3].graphic.position-hit.point, transform.up)-wheels[3].coll.radius;
        		wheels[3].graphic.localPosition = localPos;
        		
		
			    // Slip over 5.1 extends this wheel's skid strip; anything lower resets the index,
			    // so the next skid starts a fresh strip.
			    if (Mathf.Abs(slip) > 5.1f && skidmarks != null)
			    { 	
				    w.lastSkidMark = skidmarks.AddSkidMark(hit.point, hit.normal, Mathf.Abs(slip), w.lastSkidMark);
			    }
			    else
			    {
				    w.lastSkidMark = -1;
		    	}
		    	
		        if (onGround)
			    {
			        if (w.powered)
			        {
			    		// Torque is written only for rear wheels with ground contact, once the
			    		// race has started or finished; otherwise the collider keeps its previous
			    		// motor torque.
			    		if(startRace || finishRaceAll)
			        	{
			           		w.coll.motorTorque = maxTorque * motorCar * nitro;
			        	}
			        }
			    }
		    }
		    else 
		    {
			    // With no ground hit, both rear graphics return to local height 0.
			    Vector3 localPos;
			    
			    localPos = wheels[2].graphic.localPosition;
        		localPos.y = 0;
        		wheels[2].graphic.localPosition = localPos;
				
        		localPos = wheels[3].graphic.localPosition;
        		localPos.y = 0;
        		wheels[3].graphic.localPosition = localPos;
		    }
		    
		    // Slip stays 0 without a ground hit, so this block only runs with a filled hit.
		    if(Mathf.Abs(slip) > 4.0f)
		    {
				groundDustEffect.position = hit.point;
				
				groundDustEffect.particleEmitter.worldVelocity = rigidbody.velocity *0.6f;
				groundDustEffect.particleEmitter.minSize = 0.8f;
				groundDustEffect.particleEmitter.maxSize = 0.9f;
				groundDustEffect.particleEmitter.minEnergy = 0.5f;
				groundDustEffect.particleEmitter.maxEnergy = 0.6f;
				
				// Emission grows with rear rpm and slip and is capped at 3: 1750 rpm with slip 5
				// gives 2.5, while 3500 rpm with slip 6 gives 6, clamped to 3.
				float dustEmission = wheelRPM/3500 * Mathf.Abs(hit.sidewaysSlip);
				
				dustEmission = Mathf.Clamp(dustEmission,0.0f,3.0f);
				
				groundDustEffect.particleEmitter.minEmission = Mathf.Abs(dustEmission)	;
				groundDustEffect.particleEmitter.maxEmission = Mathf.Abs(dustEmission);
				groundDustEffect.particleEmitter.Emit();
			}
		}
		
		rearAxel.LookAt(wheels[2].graphic.position, rearAxel.parent.up);
		
		
		
		// Upper and lower damper parts aim at each other; then each spring's z scale becomes its
		// current length over the rest length from Start: rest 0.4 and now 0.3 gives 0.75.
		dampSupBL.LookAt(dampInfBL, dampSupBL.parent.up);
		dampSupBR.LookAt(dampInfBR, dampSupBR.parent.up);
		
		dampInfBL.LookAt(dampSupBL, dampInfBL.parent.up);
		dampInfBR.LookAt(dampSupBR, dampInfBR.parent.up);
		
		
		Vector3 springS = springBL.localScale;
		springS.z = (dampSupBL.position - dampInfBL.position).magnitude / springLengthBL;
		springBL.localScale = springS;
		
        springS = springBR.localScale;
        springS.z = (dampSupBR.position - dampInfBR.position).magnitude / springLengthBR;
		springBR.localScale = springS;
    }
	

	void HandlePhysics()
	{
		// Steer angle is divided by speed plus one and is ten times larger from speed 5 up: with
		// maxSteer 30 and full steer, speed 4 gives 6 degrees, speed 5 gives 50 and speed 29 gives
		// 10.
		if(rigidbody.velocity.magnitude < 5)
		{
		    wheels[0].coll.steerAngle = maxSteer* steer /(rigidbody.velocity.magnitude+1);
		    wheels[1].coll.steerAngle = maxSteer* steer/(rigidbody.velocity.magnitude+1);		
		}
		else
		{
			wheels[0].coll.steerAngle = (maxSteer* steer*10)/(rigidbody.velocity.magnitude+1);
		    wheels[1].coll.steerAngle = (maxSteer* steer*10)/(rigidbody.velocity.magnitude+1);		
		}
		
		// During the race only a full handbrake of 1 brakes; values between 0 and 1 release the
		// rear brakes. Before the start, the brake value itself sets the torque.
		if (brake == 1 || startRace == false)
		{
		
		    wheels[2].coll.brakeTorque = 10000*brake;
		    wheels[3].coll.brakeTorque = 10000*brake;
		}
		else
		{
		    wheels[2].coll.brakeTorque = 0;
		    wheels[3].coll.brakeTorque = 0;
		}

	
		// Downforce rises with speed: at 10 units per second, a force of 200 pushes the car down.
		rigidbody.AddForce(-Vector3.up*rigidbody.velocity.magnitude*20);
	}
	

 	void OnCollisionEnter(Collision collisionInfo) 
    {
 		// Hits on the track surface make no sound, and a crash already playing is not restarted;
 		// volume is relative speed / 100, so 50 gives 0.5 and 100 or more gives full volume.
 		if(collisionInfo.gameObject.tag != "CollisionTrack" && crash.isPlaying == false)
		{
			
 			crash.pitch = (collisionInfo.gameObject.tag == "Colliders")? 0.5f: 1f;
 			crash.volume = Mathf.Clamp(collisionInfo.relativeVelocity.magnitude/100, 0, 1f);
 			crash.Play();
 		}
 	}

    void Update()
    {
        // Engine pitch comes from the summed rear wheel rpm: 2500 gives 1.0, and 5000 or more
        // reaches the 1.5 cap.
        float pitch = 0.5f + 0.0002f * wheelRPM;
        pitch = Mathf.Clamp(pitch, 0.5f, 1.5f);

        if (audio.isPlaying)
        {
            audio.pitch = pitch;
        }
        // Every 2 s, Dumb cars draw a randomDrive between 5 and 6 and Smart or Player cars get 10;
        // with any other tag the timer stays negative and nothing changes.
        timeLeft-=Time.deltaTime;
	    if(timeLeft < 0)
	    {	
	        if((transform.tag)=="Dumb")
	        {
				randomDrive = UnityEngine.Random.Range(5f,6f);
				timeLeft = 2;
			}
			else if((transform.tag)=="Smart" || (transform.tag)=="Player")
			{
				randomDrive = 10;
				timeLeft = 2;
			}
		}
		
		// Subtracting 0.5 and scaling by twice the range centres each axis: a component of 0.75
		// becomes 0.5 times engineShakeRange.
		Vector3 engineNoiseOffset = SmoothRandom.GetVector3(engineShakeSpeed);		
		engineNoiseOffset-= Vector3.one*0.5f;
		engineNoiseOffset = Vector3.Scale(engineNoiseOffset,engineShakeRange*2);
		Quaternion engineNoiseRotationTransform = Quaternion.Euler(engineNoiseOffset);
		engine.localRotation = engineBaseRotation * engineNoiseRotationTransform;
		
		trackPosition = transform.position;

        // Scrubs the driver's animations by steering: steer -1 gives time 1, 0 gives 0.5 and 1
        // gives 0.
        float characterNormalizedTime = Mathf.Clamp(graphicSteer / -2f + 0.5f, 0f, 1f);
        foreach (AnimationState state in characterModel.animation)  
        {  
            state.normalizedTime = characterNormalizedTime;  
        }  

    }
	
	

	void LateUpdate()
	{
		
    	// Respawn checks run only after the race starts and once lastPos has been set.
    	if (lastPos != NaV && startRace) 
        {
            // A car not tagged Player counts as stuck when off the track, facing more than 100
            // degrees from its target, or nearly stopped (speed under about 0.14); any car counts
            // when tilted past respawnAngle or below minY; a player-controlled car counts when
            // pressing throttle or reverse while stopped.
            if ((base.tag != "Player" && (outOfTrack == true || targetAngle > 100f || rigidbody.velocity.sqrMagnitude < 0.02f)) || Vector3.Angle(base.transform.up, Vector3.up) > this.respawnAngle || (queryUserInput && Input.GetAxis("Vertical") != 0f && rigidbody.velocity.sqrMagnitude < 0.02f) || (transform.position.y < minY)) 
            {

    			rigidbody.angularDrag = 2;

        	    // The first stuck frame cuts motor input and sets a deadline 1 s ahead; any frame
        	    // that is not stuck clears the trigger, so the car must stay stuck for the full
        	    // second to be respawned.
        	    if (outOftrackTrigger == 0) 
                {
					motorCar = 0;

                    if (queryUserInput)
                    {
                        outOftrackTime = Time.time + 1f;
                    }
                    else
                    {
                        outOftrackTime = Time.time + 1f;
                    }

      	          outOftrackTrigger = 1;
    	        }
    
	            if (Time.time > outOftrackTime && outOftrackTrigger == 1)
                {
					
					// The respawn point is lastPos lowered by 1 minus the front wheel radius.
					gameController.RespawnCar (this, lastPos + new Vector3(0,-1 + wheels[0].coll.radius,0), Time.time);

					outOftrackTrigger = 0;
            	}
			}
			else 
			{
				outOftrackTrigger = 0;
			}
    	}
	}
	
	public void Respawn (Vector3 respawnPos)
	{
    	rigidbody.velocity = new Vector3(0, 0, 0);
	 	
	    rigidbody.position = respawnPos;
	    // Turns local -Z onto lastRot, then adds a 500 impulse along local +Z.
	    rigidbody.rotation = Quaternion.FromToRotation(-Vector3.forward, lastRot);
	    
	    rigidbody.AddRelativeForce(0.0f, 0.0f, 500f, ForceMode.Impulse);
	}

	
	void FixedUpdate()
	{

		velo = (rigidbody.velocity).magnitude;
		// Player input overwrites brake, steer and motor each step; for other cars these keep
		// whatever values they were given.
		if(queryUserInput)
        {
  	        brake = Mathf.Clamp01(Input.GetAxis("HandBrake"));
          	steer = Input.GetAxis("Horizontal");
      		motorCar= Mathf.Clamp(Input.GetAxis("Vertical"),-1,1);
		}
		
		// After the finish, the car leaves the player's control and its torque drops to 200.
		if(finishRaceAll)
		{
            queryUserInput = false;
            maxTorque = 200;  

		}

        // Summed before UpdateWheels, so dust emission and engine pitch use this step's rear rpm.
        wheelRPM = wheels[2].coll.rpm + wheels[3].coll.rpm;

        UpdateWheels();
		HandlePhysics();
        AutoDrive();
	}
	
		
	void AvoidOpponent()
	{
		if(startRace && !queryUserInput)
		{
			float distanceFacing;
			float powerRepulsion;
			float angle;
			float velocity;
			float magnitude;
			
			Vector3 direction;
			Vector3 repulsionForce;
			Vector3 normal;
			GameObject opRacer;
			
			for(int i = 0; i < opRacers.Length; i++)
			{
				opRacer = opRacers[i];
				
				direction = rigidbody.position - opRacer.rigidbody.position;
			
				
				// direction points from the opponent to this car, so an angle above 90 degrees
				// with forward means the opponent is ahead.
				angle = Vector3.Angle(direction, transform.forward);
				distanceFacing = Vector3.Distance(opRacer.rigidbody.position ,rigidbody.position);
				
				if(distanceFacing < 7)
				{
				
					velocity = Mathf.Abs(rigidbody.velocity.sqrMagnitude - opRacer.rigidbody.velocity.sqrMagnitude);
					
					normal = direction.normalized;
					magnitude = direction.magnitude;
				
					// Push starts past 85 degrees: a speed-squared difference of 100, angle 179
					// and distance 5 give (100*90*15+1)/5000, about 27, clamped to 4; at angle 86
					// the result is negative and clamped to 0.
					if(angle > 85)
					{
					
						powerRepulsion = (velocity*(angle-89)*15 + 1)/(magnitude*1000);
						powerRepulsion = Mathf.Clamp(powerRepulsion, 0f, 4);

						   					
						repulsionForce =  normal* powerRepulsion;
    					rigidbody.AddForce(repulsionForce, ForceMode.Acceleration);
					}
					else 
					{
						powerRepulsion = 0;
						
						repulsionForce =  normal* powerRepulsion;
    					rigidbody.AddForce(repulsionForce, ForceMode.Acceleration);
					}
				}
			} 
		}
	}
	
	void OnCollisionStay(Collision collision)
	{
		// Pressing against anything but the track at a relative speed over 2 sets angular drag to
		// 1000, which all but stops rotation; OnCollisionExit sets it back to 2.
		if(collision.relativeVelocity.magnitude > 2 && collision.collider.name != collisionTrack.name)
		{
			rigidbody.angularDrag = 1000;
		}
	}
	
		
	void OnCollisionExit(Collision collision)
	{
		rigidbody.angularDrag = 2;
	}
	
	
	/// <summary>
	/// Set while inside a trigger tagged BrakeZone.
	/// </summary>
	bool inBrakeZone = false;
	void OnTriggerEnter(Collider other)
	{
		if(other.tag == "BrakeZone")
		{
			inBrakeZone =true;
		}
	}
	
	
	void OnTriggerExit(Collider other)
	{
		if(other.tag == "BrakeZone")
		{
			inBrakeZone =false;
		}
	}
	
    void OnGUI()
    {
		timeLeft2-=Time.deltaTime;
	    if(timeLeft2 < 0)
	    {	
                flipFlop=flipFlop*-1;	
				timeLeft2 = 0.5f;
        }

       // For the player on the track: entering a heading over 100 degrees restarts alpha at 0 and
       // starts a tween toward 1 whose follow-up flips the target each time; returning to a good
       // heading re-arms the flag and fades alpha to 0.
       if ((transform.tag) == "Player" && (outOfTrack==false))
       {
            if(targetAngle > 100)
            { 
            	if(flipFlopWrongWay)
            	{
					alphaWrongWay = 0;
					flipFlopWrongWay = false;
					
					wrongWayTween(new object[]{1f});
				}
			}
			else if(flipFlopWrongWay==false)
			{
				flipFlopWrongWay = true;
				
				
				// Fade time scales with the current alpha: alpha 0.5 and a wrongWayTime of 1 fade
				// out in 0.5 s.
				Tweener.RemoveTween(this, "alphaWrongWay");
				Tweener.AddTween(this, "alphaWrongWay", 0f, wrongWayTime*alphaWrongWay);				
			}
			
			
			if(alphaWrongWay > 0)
			{
				// Texture centred on screen at its own pixel size and tinted with alpha; GUI.color
				// is restored afterwards.
				Rect rect = new Rect();
            	rect.x = (Screen.width/2) - (wrongWayTexture.width/2);
            	rect.y = (Screen.height/2) - (wrongWayTexture.height/2);
            	rect.width = wrongWayTexture.width;
            	rect.height = wrongWayTexture.height;

            	Color origColor = GUI.color;
            	GUI.color = new Color(origColor.r,origColor.g,origColor.b,alphaWrongWay);
	            GUI.DrawTexture(rect, wrongWayTexture);
				GUI.color = origColor;
			}
        }
    }
	
	public void AddKit(GameObject kitPrefab, Material kitMaterial)
	{
        // Renderer.materials returns a copy, so the array is edited and assigned back; the kit is
        // spawned at the car body's local origin and uses the same material.
        Material[] mats = carRenderer.materials;
        mats[kitMaterialIndex] = kitMaterial;
        carRenderer.materials = mats;

        GameObject kit = (GameObject)Instantiate(kitPrefab);
        kit.renderer.material = kitMaterial;

        kit.transform.parent = baseCar;
        kit.transform.localPosition = Vector3.zero;
        kit.transform.localRotation = Quaternion.identity;
	}
	
	public void AddCharacter(GameObject character)
	{
	    characterModel = character;
        // ClampForever holds the end pose, so Update can scrub normalizedTime by steering.
        characterModel.animation.wrapMode = WrapMode.ClampForever;

        characterModel.transform.parent = baseCar;
        characterModel.transform.localPosition = Vector3.zero;
        characterModel.transform.localRotation = Quaternion.identity;
	}
	
	public void MakeReflective (Cubemap cubemap)
	{
		MakeReflectiveRecursive (cubemap, gameObject);
	}
	
	
	
	public void SetLayerRecursively(int l)
	{
    	SetLayerRecursively(gameObject,l); 
    }
    
    private void SetLayerRecursively(GameObject obj, int l)
    {
        obj.layer = l;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject,l);
        }
   }
   

	/// <summary>
	/// Walks the hierarchy depth-first and swaps only materials using the VertexLit shader to
	/// Reflective/VertexLit, with a white reflection and the given cubemap.
	/// </summary>
	private void MakeReflectiveRecursive (Cubemap cubemap, GameObject obj)
	{
		
		
		if (obj.renderer != null)
        {
            Material[] materials = obj.renderer.materials;
			foreach (Material m in materials)
			{
				if (m.shader.name == "VertexLit")
				{
					m.shader = Shader.Find("Reflective/VertexLit");
					m.SetColor("_ReflectColor", Color.white);
					m.SetTexture("_Cube", cubemap);
				}
			}
        }
		
		foreach (Transform child in obj.transform)
		{
			MakeReflectiveRecursive(cubemap, child.gameObject);
		}
	}
	
	/// <summary>
	/// Tweens alpha to the given target over wrongWayTime, then passes itself with the opposite
	/// target as follow-up: 1 becomes 0, anything else becomes 1.
	/// </summary>
	void wrongWayTween(params object[] parameters)
	{
		float alphaTarget = (float)parameters[0];
		Tweener.AddTween(this, "alphaWrongWay", alphaTarget, wrongWayTime, wrongWayTween, new object[]{alphaTarget==1f? 0f: 1f});
	}
		
}
