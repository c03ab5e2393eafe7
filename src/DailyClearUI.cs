/*
 * Daily clear view holding a time text and a SetTime entry point.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyClearUI : BaseUI {
	public Text TimeText;
	
	public void SetTime(float clearTime) {
	}
}
