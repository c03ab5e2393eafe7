/*
 * Uses the same orbit math but moves the camera itself: a drag changes theta and phi directly, and
 * SetDistance applies at once with no animation. Its fields and private methods hide the base ones
 * with the same names, so the base state is never read or changed here.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraControllerPrev : CameraController
{
	// Constants
	private static readonly float phiMin = -70f;
	private static readonly float phiMax = 70f;

	private Camera cam;

	bool mouseDown = false;

	float phi = 30f;
	float theta = 45f; 
	float distFromCenter = 5; 
	Vector3 center = Vector3.zero;

	Vector3 prevMouse = Vector3.zero;

	void Start()
	{
		Init();
	}

	void Init()
	{
		cam = GetComponent<Camera>();
		if (cam == null)
		{
			Debug.LogError("null camera");
			Destroy(this);
			return;
		}

		theta = 45f;
		center = Vector3.zero;

		CalculateTransform();
	}

	public void Update()
	{
	}

	void CalculateTransform()
	{
		transform.position = GetPosition();
		transform.rotation = GetRotation();
	}

	Vector3 GetPosition()
	{
		float y = Mathf.Sin(Mathf.Deg2Rad * phi);
		float xz = Mathf.Cos(Mathf.Deg2Rad * phi);
		float x = xz * Mathf.Cos(Mathf.Deg2Rad * theta);
		float z = xz * -Mathf.Sin(Mathf.Deg2Rad * theta);
		Vector3 pos = (new Vector3(x, y, z)) * distFromCenter + center; 

		return pos;
	}

	Quaternion GetRotation()
	{
		float y = Mathf.Sin(Mathf.Deg2Rad * phi);
		float xz = Mathf.Cos(Mathf.Deg2Rad * phi);
		float x = xz * Mathf.Cos(Mathf.Deg2Rad * theta);
		float z = xz * -Mathf.Sin(Mathf.Deg2Rad * theta);
		Vector3 pos = (new Vector3(x, y, z)) * distFromCenter + center;
		Vector3 up = (Quaternion.AngleAxis(theta, Vector3.up) * Quaternion.AngleAxis(phi, Vector3.forward)) * Vector3.up;

		Quaternion quaternion = Quaternion.LookRotation(center - pos, up);

		return quaternion;
	}

	public override void MoveRotation(Vector3 delta)
	{
		theta += delta.x / 6;
		// Drag up lowers phi, clamped to ±70 degrees.
		phi = Mathf.Clamp(phi - delta.y / 9, phiMin, phiMax);

		CalculateTransform();
	}

	public override void SetDistance(float distance)
	{
		// Applies at once, with no timed move.
		distFromCenter = distance;

		CalculateTransform();
	}
}
