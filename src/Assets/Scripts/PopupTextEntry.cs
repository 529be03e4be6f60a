/*
 * A text prompt: PopupAt sets the heading and entry text, places the panel beside a given object
 * and shows the prompt. Submit hides it and hands the text to TextHandler, while Cancel only hides
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupTextEntry : MonoBehaviour
{
	public enum AppearOnSide
	{
		left,
		right
	}

	public delegate void HandleText(string Text);
	public GameObject Panel;
	public InputField Entry;
	public Text Heading;
	public HandleText TextHandler;
	bool Required = true;

	// Required: an empty entry is not taken.
	public void PopupAt(float x, float y, AppearOnSide Sid, GameObject G, string Title, string DefaultText, bool Required = true)
	{
		this.Required = Required;
		Heading.text = Title;
		Entry.text = DefaultText;

		RectTransform Panel2 = Panel.GetComponent<RectTransform>();
		Panel2.pivot = Sid == AppearOnSide.left ? new Vector2(0, 1) : new Vector2(1, 1);
		Transform OldParent = Panel.transform.parent;
		// Reparenting to G with worldPositionStays false makes the anchored position (-x, y)
		// relative to G. Reparenting back with true keeps that world position under the old
		// parent.
		Panel.transform.SetParent(G.transform, false);
		Panel2.anchoredPosition = new Vector2(-x, y);
		Panel.transform.SetParent(OldParent, true);
		Panel.transform.localScale = Vector3.one;

		gameObject.SetActive(true);
		Entry.ActivateInputField();
	}

	public void Submit()
	{
		if (Required && Entry.text.Trim() == string.Empty)
			return;
		gameObject.SetActive(false);
		if (TextHandler != null)
			TextHandler(Entry.text);
	}

	public void Cancel()
	{
		gameObject.SetActive(false);
	}
}
