using UnityEngine;

public partial class CarController
{
	/// <summary>
	/// The car's set-up, read by Start, UpdateWheels and HandlePhysics; mass and drag come from
	/// the prefab.
	/// </summary>
	void Awake()
	{
		cogY = -0.3f;
		maxSteer = 20;
		springs = 25000;
		dampers = 1500;
		forwFriction = 1;
		sideFriction = 1;
		// On its side or roof a car is tilted 90 degrees or more; a normal tilt stays well below.
		respawnAngle = 70;
	}

	/// <summary>
	/// Every physics step, for every car: finds the track triangle under the car, the race position
	/// from it, where a respawn would put the car and the direction of the track ahead. Cars
	/// without user input then steer and throttle themselves.
	/// </summary>
	void AutoDrive()
	{
		outOfTrack = true;
		RaycastHit[] hits = Physics.RaycastAll(transform.position + Vector3.up, -Vector3.up);
		foreach(RaycastHit hit in hits)
		{
			if(hit.collider.gameObject == track)
			{
				outOfTrack = false;
				triangleDown = hit.triangleIndex;
				lastPos = hit.point + Vector3.up;
			}
		}

		if(outOfTrack)
		{
			if(!queryUserInput)
			{
				motorCar = 0;
			}
			return;
		}

		// Relative to the start gate triangle, as GameController.Awake does for the checkpoints.
		racePosition = (triangleDown + trackTriangles.Length-1-startGateTriangle) % (trackTriangles.Length-1);

		int trianglesCount = trackTriangles.Length / 3;
		Vector3 trackPoint = TrackPoint(triangleDown);
		lastRot = (trackPoint - TrackPoint((triangleDown + 2) % trianglesCount)).normalized;

		targetDirection = TrackPoint((triangleDown + distantVision) % trianglesCount) - transform.position;
		targetDirection.y = 0;
		targetAngle = Vector3.Angle(transform.forward, targetDirection);

		if(!queryUserInput)
		{
			// The target lies to the right when the cross product points up.
			normalRef = Vector3.Cross(transform.forward, targetDirection);
			sign = (Vector3.Dot(normalRef, transform.up) < 0)? -1f: 1f;
			steer = sign * Mathf.Clamp01(targetAngle / maxSteer);

			// randomDrive is out of 10: 5 to 6 for dumb cars, 10 for smart ones.
			motorCar = randomDrive / 10f;
			if(inBrakeZone)
			{
				motorCar *= 0.5f;
			}

			AvoidOpponent();
		}
	}

	/// <summary>
	/// The world centre of a track triangle.
	/// </summary>
	Vector3 TrackPoint(int triangle)
	{
		Vector3 centre = (trackVertices[trackTriangles[triangle*3]] + trackVertices[trackTriangles[triangle*3+1]] + trackVertices[trackTriangles[triangle*3+2]]) / 3;
		return hitTransform.TransformPoint(centre);
	}
}
