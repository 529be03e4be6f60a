/*
 * Holds the scene references used by UI steps (caption text, panel, buttons and the full-screen
 * fade image) and a Next-press flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptSystemNewUI : MonoBehaviour
{
	public Text Caption;

	public GameObject UI;
	public GameObject Cancel;
	public GameObject Next;

	public Image FadeTo;

	public bool NextPressed
	{
		get {
			return m_NextPressed;
		}
	}

	public void NextButtonPressed()
	{
		m_NextPressed = true;
	}

	/// <summary>
	/// Clears any earlier press and shows or hides Next. NextPressed stays true from
	/// NextButtonPressed until the next call.
	/// </summary>
	public void ReadyButton(bool state)
	{
		m_NextPressed = false;
		if (state == false) {
			Next.SetActive(false);
		} else {
			Next.SetActive(true);
		}
	}

	private bool m_NextPressed = false;



	public ScriptSystem2 RunningScript;

}
