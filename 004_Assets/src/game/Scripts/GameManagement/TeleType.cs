/*
 * Reveals a TextMeshPro label one character every 0.03 seconds by raising maxVisibleCharacters
 * from the Start coroutine; isDone reports when all characters are showing.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class TeleType : MonoBehaviour {
	private TextMeshProUGUI m_textMeshPro;
	private int totalVisibileCharacters;
	private int counter = -1;

	public void Reset() {
		counter = 0;
	}

	public bool isDone() {
		return counter == totalVisibileCharacters;
	}

	public void skip() {
		// Stops one short of the end, so the loop's next step shows everything and finishes.
		counter = totalVisibileCharacters - 1;
	}

	public void ResetAndRun() {
		Reset();
		StartCoroutine(Start());
	}

	IEnumerator Start() {
		m_textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
		totalVisibileCharacters = m_textMeshPro.text.Length;
		while(counter < totalVisibileCharacters) {
			m_textMeshPro.maxVisibleCharacters = ++counter;
			yield return new WaitForSeconds(.03f);
		}
		yield return null;
	}

}
