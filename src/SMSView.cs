/*
 * Forwards strings to two assigned UI Text fields and sets the header field's colour.
 */
using UnityEngine;
using UnityEngine.UI;

class SMSView : MonoBehaviour {

	public Text text;

	public Text headerText;

	public void SetText(string s) {
		text.text = s;
	}

	public void SetHeaderText(string s) {
		headerText.text = s;
	}

	public void SetHeaderTextColor(Color c) {
		headerText.color = c;
	}
}
