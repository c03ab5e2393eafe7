/*
 * Places the camera on a sphere around center, from elevation phi, azimuth theta and
 * distFromCenter; in AR it leaves the transform alone. Dragging turns the GamePlayer board instead
 * of the camera: sideways about the board's up and vertically about the camera's right, limited
 * through game_phi. The first SetDistance snaps, and later calls animate over 0.3 s in Update.
 * Init needs a GamePlayer in the scene.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
	// Constants
	private static readonly float phiMin = -70f;
	private static readonly float phiMax = 70f;

	private Camera cam;
	/// <summary>
	/// Above zero while a distance change is running; set to -1 when done.
	/// </summary>
	float distMoveVel = 0f;
	bool initDist = false;
	GamePlayer rushHour = null;
	Background background = null;
	bool lockRotation = false;

	float phi = 30f;
	float theta = 45f;
	float distFromCenter = 5;
	float targetDist = 5;
	Vector3 center = Vector3.zero;
	/// <summary>
	/// Vertical tilt applied to the board, kept between phiMin and phiMax.
	/// </summary>
	float game_phi = -30f;
	public float GamePhi { get { return game_phi; } }

	void Awake()
	{

	}

	void Start()
	{
		Init();
	}

	void Init()
	{
		rushHour = GameObject.FindObjectOfType<GamePlayer>();
		rushHour.InitRotation();
		cam = GetComponent<Camera>();
		if (cam == null)
		{
			Debug.LogError("null camera");
			Destroy(this);
			return;
		}

		theta = 45f;
		center = Vector3.zero;
		background = GameObject.FindObjectOfType<Background>();

		CalculateTransform();
	}

	void Update()
	{
		if (distMoveVel > 0)
		{
			float remained = targetDist - distFromCenter;
			float now = distMoveVel * Time.deltaTime;

			// Snaps when the rest is shorter than this frame's step.
			if (Mathf.Abs(remained) < now)
			{
				distFromCenter = targetDist;
				distMoveVel = -1;
			}
			else
			{
				distFromCenter += now * Mathf.Sign(remained);
			}

			CalculateTransform();
		}
	}

	public void CalculateTransform()
	{
		if(ARManager.Instance.IsOnAR)
		{
			// ar 카메라 위치 동적으로 변경되도록 예외 처리
			return;
		}

		transform.position = GetPosition();
		transform.rotation = GetRotation();

		if (background)
		{
			background.ResetTransform();
		}
	}

	Vector3 GetPosition()
	{
		// With phi 30, theta 45 and distance 5: y=0.5, xz≈0.866, x≈0.612, z≈-0.612, so the camera
		// sits at about (3.06, 2.5, -3.06).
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

	public virtual void MoveRotation(Vector3 delta)
	{
		if (lockRotation)
		{
			return;
		}

		{
			float xDelta = delta.x / 6;
			Vector3 up = rushHour.GetRotation() * Vector3.up;
			rushHour.SetRotation(Quaternion.AngleAxis(-xDelta, up) * rushHour.GetRotation());
		}

		{
			// Applies only the change that clamping allows: at game_phi 65 with a step of 10,
			// game_phi becomes 70 and the board tilts 5 degrees.
			float yDeltaOrig = delta.y / 9;

			float phiOrig = game_phi;
			game_phi = Mathf.Clamp(game_phi + yDeltaOrig, phiMin, phiMax);
			float yDelta = game_phi - phiOrig;
			rushHour.SetRotation(Quaternion.AngleAxis(yDelta, transform.right) * rushHour.GetRotation());
		}
	}

	public void ResetRotation(bool lockRotation = false)
	{
		this.lockRotation = lockRotation;

		// !! 반응성 이슈 수정되어 카메라 각도 초기화 시 카메라의 회전각도가 AR과 일반모드 시 다르게 동작해야 됨
		if (ARManager.Instance.IsOnAR)
		{
			game_phi = 0;
		}
		else
		{
			// Outside AR the tilt starts opposite the camera's elevation: -30 for the default phi.
			game_phi = -phi;
		}
	}

	public virtual void SetDistance(float distance)
	{
		if (!initDist)
		{
			distFromCenter = distance;
			targetDist = distance;
			initDist = true;
			CalculateTransform();
		}
		else
		{
			targetDist = distance;
			// Speed is set so the move takes 0.3 s: from 5 to 8 gives 10 units per second.
			distMoveVel = Mathf.Abs(targetDist - distFromCenter) / 0.3f;
		}
	}
}
