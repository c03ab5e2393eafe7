/*
 * Drives the shared controller from the left mouse button on non-mobile platforms; presses over UI
 * are ignored, and the camera fit is rechecked every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;


public class RushHourController_Mouse : RushHourController{
	protected override bool isValidPlatform () {
		return !RushHourHelper.isPlatformMobile ();
	}

	void Update(){
		if (Input.GetMouseButtonDown (0)) {
			if (EventSystem.current) {
				if (EventSystem.current.IsPointerOverGameObject ()) {
					return;
				}
			}

			this.Click (Input.mousePosition);
		} else if (Input.GetMouseButton (0)) {
			this.Move (Input.mousePosition);
		}

		if (Input.GetMouseButtonUp (0)) {
			this.Release ();
		}

		CheckScreenRatio ();
	}

}
