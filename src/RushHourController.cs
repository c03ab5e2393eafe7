/*
 * Shared pointer logic that turns screen positions into block drags or camera orbits for the
 * puzzle run by GamePlayer. Subclasses choose the platform and call Click on press, then Move or
 * SetPrevPosition while held, then Release on lift. touchedPlane, worldPrevMouse, prevMousePos,
 * cameraRotate and rotateSum carry the gesture between those calls. Click either selects a block
 * and fixes a drag plane, starts the stage, or begins an orbit. CheckScreenRatio refits the camera
 * distance whenever the screen size or the puzzle size changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;


public abstract class RushHourController : MonoBehaviour{
	protected GamePlayer game;
	protected Camera cam;
	protected CameraController cc;
	Background background;
	MainUI mainUI;
	Vector3 worldPrevMouse = Vector3.zero;
	Plane touchedPlane;
	bool selected = false;
	bool cameraRotate = false;
	float rotateSum = 0;
	Vector3 prevMousePos;
	Int3 prevSize = Int3.Zero;

	private int prevScreenWidth = 0;
	private int prevScreenHeight = 0;
	RenderTexture GameTexture;

	protected abstract bool isValidPlatform ();

	void Awake (){
		if (!isValidPlatform ()) {
			// Destroy is deferred to the end of the frame, so the rest of Awake still runs on a
			// rejected platform.
			Destroy (this); //this scripts destroy it self
		}

		this.game = FindObjectOfType<GamePlayer> ();
		if (!this.game) {
			Destroy (this.gameObject); // no GamePlayer: destroy this object
		}

		this.cam = Camera.main;
		this.cc = FindObjectOfType<CameraController> ();
		this.background = FindObjectOfType<Background> ();
	}

	void Start(){
		StartCoroutine (SetMainUI ());
	}
		
	/// <summary>
	/// Polls once per frame until a MainUI exists, because it may appear after this component
	/// starts; Click needs it to start a stage.
	/// </summary>
	IEnumerator SetMainUI(){
		while (this.mainUI == null) {
			this.mainUI = FindObjectOfType<MainUI> ();
			yield return null;
		}
	}

	protected void Click(Vector3 position){
		Ray ray = this.cam.ScreenPointToRay (position);
		RaycastHit hitInfo;

		// Only colliders on the Block layer are hit; a miss falls through to starting a camera
		// orbit.
		if (Physics.Raycast (ray, out hitInfo, float.MaxValue, 1 << LayerMask.NameToLayer ("Block"))) {
			if (this.game.IsPlay) {
				Block block = hitInfo.collider.gameObject.GetComponent<Block> ();

				if (this.game.SelectBlock(block)) {
					// The drag plane faces the camera and passes through the hit point, so later
					// pointer rays measure motion in world units at the block's depth; if the ray
					// misses the plane, worldPrevMouse stays zero.
					this.touchedPlane = new Plane (-this.cam.transform.forward, hitInfo.point);
					this.worldPrevMouse = Vector3.zero;
					float enter;
					if (this.touchedPlane.Raycast (ray, out enter)){
						this.worldPrevMouse = ray.GetPoint (enter);
					}
				}
			} else if (this.game.IsBeforePlay || game.IsPause) {
                // Before play or while paused, a tap starts a non-daily stage in the normal state;
                // any other stage begins an orbit instead.
                if (this.game.StageInfo.mode != GameMode.Daily && StageManager.Instance.GetStageState(this.game.StageInfo) == StageManager.StageState.Normal) {
					this.mainUI.Play ();
				} else {
					this.cameraRotate = true;
					this.prevMousePos = Input.mousePosition;
					this.rotateSum = 0;
				}
			} else {
				this.cameraRotate = true;
				this.prevMousePos = Input.mousePosition;
				this.rotateSum = 0;
			}
		} else {
			this.cameraRotate = true;
			this.prevMousePos = Input.mousePosition;
			this.rotateSum = 0;
		}
	}

	/// <summary>
	/// Re-anchors the previous drag point or pointer position without moving anything, so a change
	/// such as a finger added or lifted causes no jump on the next Move.
	/// </summary>
	protected void SetPrevPosition (Vector3 position) {
		if (this.game.IsBlockSelected()) {
			Ray ray = this.cam.ScreenPointToRay (position);
			Vector3 currentWorldMouse = Vector3.zero;
			float enter;
			if (this.touchedPlane.Raycast (ray, out enter)){
				currentWorldMouse = ray.GetPoint (enter);
			}

			this.worldPrevMouse = currentWorldMouse;
		} else if (this.cameraRotate) {
			this.prevMousePos = position;
		}
	}

	protected void Move(Vector3 position){
		if (this.game.IsBlockSelected()) {
			Ray ray = this.cam.ScreenPointToRay (position);
			Vector3 currentWorldMouse = Vector3.zero;
			float enter;
			if (this.touchedPlane.Raycast (ray, out enter)){
				currentWorldMouse = ray.GetPoint (enter);
			}

			Vector3 diff = currentWorldMouse - this.worldPrevMouse;
			if (diff.magnitude > 0) {
				Vector3 movableDir = this.game.BlockMovableDirection ().normalized;

				// The allowed direction is projected onto the drag plane, and the drag's component
				// along it becomes the block movement. When that direction points partly toward
				// the camera, the projection is short and the step is boosted by 1/length, clamped
				// to 1..2.5. A length of 1 gives 1, 0.5 gives 2, and 0.2 would give 5 but is
				// capped at 2.5. A direction straight along the view has no projection and moves
				// nothing.
				Vector3 projectToCurrentNormal = Vector3.ProjectOnPlane (movableDir, this.touchedPlane.normal);
				if (projectToCurrentNormal.magnitude > 0) {
					float dot = Vector3.Dot (projectToCurrentNormal.normalized, diff);
					float projectScale = Mathf.Clamp (1 / projectToCurrentNormal.magnitude, 1, 2.5f);
					this.game.MoveBlock (dot * projectScale);
				}
			}

			this.worldPrevMouse = currentWorldMouse;
		} else if (this.cameraRotate) {
			Vector3 diff = position - this.prevMousePos;

			if (this.cc) {
				this.cc.MoveRotation (diff);
				UIBlur.NeedUpdate ();
				// rotateSum totals the screen pixels dragged so Release can tell an orbit from a
				// tap.
				this.rotateSum += diff.magnitude;
			}

			this.prevMousePos = position;
		}
	}

	protected void Release(){
		if (this.game.IsBlockSelected()) {
			this.game.ReleaseSelectedBlock ();
		}

		if (this.cameraRotate) {

			// Only a drag of more than one pixel in total raises a rotation event; the rotate
			// state is cleared either way.
			if (this.rotateSum > 1) {
				this.game.RotateEvent ();
			}
			this.cameraRotate = false;
			this.rotateSum = 0;
		}
	}

	public void SetAntialiasing(int level)
	{
		ReleaseGameTexture ();
		MakeGameTexture (Screen.width, Screen.height, level);
	}

	void MakeGameTexture(int width, int height, int antiAliasingLevel){
	}

	void ReleaseGameTexture(){
	}

	protected void CheckScreenRatio(){
		// In AR the camera is not refitted here.
		if (ARManager.Instance.IsOnAR) return;

		int screenWidth = Screen.width;
		int screenHeight = Screen.height;

		// The size is taken through Int3.Max with Int3.One. The refit runs only when the width,
		// the height or this size differs from the values cached at the end of the last refit.
		Int3 size = Int3.Max (Int3.One, this.game.Size);
		if (this.prevScreenWidth != screenWidth || this.prevScreenHeight != screenHeight || this.prevSize != size) {

			ReleaseGameTexture ();
			MakeGameTexture (screenWidth, screenHeight, QualityManager.AntialiasingLevel);

			UIBlur.NeedUpdate ();

			if (this.cc) {
				float height = screenHeight * 0.74f;
				// Tall screens, where 74% of the height exceeds the width, are fitted by the x-z
				// diagonal: 1080x1920 gives 1420.8 > 1080. The distance is that diagonal over the
				// field of view in radians, then scaled by height/width (1920/1080 ≈ 1.78), so
				// taller screens move the camera further back.
				if (height > screenWidth) {
					float scaledWidth = new Vector2 (size.x, size.z).magnitude * GamePlayer.BlockScale;
					float dist = scaledWidth / (this.cam.fieldOfView * Mathf.Deg2Rad);

					dist = dist * screenHeight / screenWidth; //for iphoneX
					// Stages taller than they are wide and deep get 20% more distance.
					if (size.y > size.x && size.y > size.z) {
						dist *= 1.2f;
					}
					
					this.cc.SetDistance (dist);
				}
				else{
					// Wider screens fit the full 3D diagonal, divided by the same 0.74 fraction
					// used in the tall-screen test.
					float scale = size.ToVec3 ().magnitude * GamePlayer.BlockScale;
					float dist = scale / 0.74f / (this.cam.fieldOfView * Mathf.Deg2Rad);
					if (size.y > size.x && size.y > size.z) {
						dist *= 1.2f;
					}

					this.cc.SetDistance (dist);
				}
			}

			if (this.background) {
				this.background.ResetTransform ();
			}

			this.prevScreenWidth = screenWidth;
			this.prevScreenHeight = screenHeight;
			this.prevSize = size;
		}
	}

}
