/*
 * Drives the shared controller from touch input on Android and iOS. The first touch starts a
 * gesture, later frames move it, and lifting every finger releases it. With no touches the mouse
 * is read as well. Each frame ends by rechecking the camera fit unless an early return fires
 * first.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;


public class RushHourController_Mobile : RushHourController{
	int currentId = -1;
	int prevTouchCount;
	bool penDown;
	float prevDist = 1;

	protected override bool isValidPlatform () {
		return RushHourHelper.isPlatformMobile ();
	}

	void Update(){
		int touchCount = Input.touchCount;
		if (this.prevTouchCount == 0) {
			if (touchCount > 0) {
				//해당 터치로 어떤 UI를 가리키고 있다면, 게임 플레이는 하지 않음
				if (EventSystem.current) {
					// Returning here still records the touch count, so the following frames take
					// the move branch without any Click.
					if (EventSystem.current.IsPointerOverGameObject (Input.touches [0].fingerId)) {
						if (EventSystem.current.currentSelectedGameObject != null) {
							this.prevTouchCount = touchCount;
							return;
						}
					}
				}

				this.Click (Input.touches [0].position);
			}
		}
		else {
			if (touchCount > 0) {
				// A changed finger count only re-anchors the position, which avoids a jump.
				if (this.prevTouchCount != touchCount) {
					this.SetPrevPosition(Input.mousePosition);
				} else {
					this.Move (Input.mousePosition);
				}
			} else {
				this.Release ();
				this.currentId = -1;
			}
		}

		this.prevTouchCount = touchCount;

		/* Debug Code */
		if (touchCount == 0) {
			if (EventSystem.current) {
				if (EventSystem.current.IsPointerOverGameObject (0)) {
					if (EventSystem.current.currentSelectedGameObject != null) {
						return;
					}
				}
			}

			if (Input.GetMouseButtonDown (0)) {
				this.Click (Input.mousePosition);
				// penDown limits Move and Release to presses that began in this mouse block.
				this.penDown = true;
			} else if (this.penDown) {
				if (Input.GetMouseButton (0)) {
					this.Move (Input.mousePosition);
				}
				if (Input.GetMouseButtonUp (0)) {
					this.Release ();
					this.penDown = false;
				}
			}
		}

		CheckScreenRatio ();
	}
}
