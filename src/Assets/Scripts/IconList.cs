/*
 * Stacks status badges (alert, second alert, isolation, zero energy) downward from the alert
 * badge's original anchored position, 40 units apart. Each badge's URLButton points at a page
 * built from the server component's WebURL and ARDIID. Update polls the registered alarm
 * properties on every frame and calls Refresh only when the combined alert state changes, playing
 * AudioPlayer each time the alert starts. Refresh reads the other flags as they stand, so a change
 * to them appears only at the next Refresh call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IconList : MonoBehaviour
{
	public GameObject AlertObject;
	public GameObject USAlertObject;
	public GameObject IsolatedObject;
	public GameObject ZeroEnergyObject;

	public bool InAlert;
	public bool InUSAlert;
	public bool Isolated;
	public bool UnknownIsolation;
	public bool InZeroEnergy;
	public Sprite IsolatedSprite;
	public Sprite NonIsolatedSprite;
	public int ARDIID;
	public AudioSource AudioPlayer;

	public bool ShowIsolation = true;
	public bool ShowZeroEnergy = true;
	
	/// <summary>
	/// Zero also means "not captured yet", so Refresh captures the position itself if it runs
	/// before Start.
	/// </summary>
	private Vector2 BasePos = Vector2.zero;
	private List<SharedProperty> AlarmProps = new List<SharedProperty>();
	private bool WasInAlert;

	void Start()
	{
		var RT = AlertObject.GetComponent<RectTransform>();
		BasePos = RT.anchoredPosition;
	}

	public void AddAlarmProperty(SharedProperty P)
	{
		AlarmProps.Add(P);
	}

	public void Update()
	{
		var Val = false;

		// Any property whose value is exactly "1" raises the alert. Its GameObject is activated,
		// and the scan stops at that first match.
		foreach(var P in AlarmProps)
		{
			if(P.Value == "1")
			{
				Val = true;
				P.gameObject.SetActive(true);
				break;
			}
		}

		this.InAlert = Val;

		if(this.InAlert)
		{
			// Edge detection: the sound and the Refresh happen once when the alert starts, not on
			// every frame while it lasts.
			if(this.WasInAlert == false)
			{
				if(this.AudioPlayer != null) this.AudioPlayer.Play();
				this.WasInAlert = this.InAlert;
				this.Refresh();
			}
		}
		else
		{
			if(this.WasInAlert == true)
			{
				this.WasInAlert = false;
				this.Refresh();
			}
		}
	}

	public void Refresh()
	{
		if(BasePos == Vector2.zero)
		{
			var RT = AlertObject.GetComponent<RectTransform>();
			BasePos = RT.anchoredPosition;
		}

		// Each badge that is shown takes the current Y, then moves it down 40. Example: BasePos.y
		// is 0, there is no alert, the second alert is on, and both Show flags are on. The second
		// alert sits at 0, isolation at -40 and zero energy at -80.
		var CurY = BasePos.y;
		
		var Core = DataCore.GetCore().GetComponent<ARDIServer>();

		if(this.InAlert)
		{
			var ReportButton = AlertObject.GetComponent<URLButton>();
			ReportButton.URL = "http://" + Core.WebURL + "/activealerts/" + this.ARDIID;
			
			AlertObject.SetActive(true);
			var RT = AlertObject.GetComponent<RectTransform>();
			RT.anchoredPosition = new Vector2(BasePos.x, CurY);
			CurY -= 40;
		}
		else
		{
			AlertObject.SetActive(false);
		}

		if(this.InUSAlert)
		{
			var ReportButton = USAlertObject.GetComponent<URLButton>();
			ReportButton.URL = "http://" + Core.WebURL + "/activealerts/" + this.ARDIID;
			
			USAlertObject.SetActive(true);
			var RT = USAlertObject.GetComponent<RectTransform>();
			RT.anchoredPosition = new Vector2(BasePos.x, CurY);
			CurY -= 40;
		}
		else
		{
			USAlertObject.SetActive(false);
		}

		if(this.ShowIsolation)
		{
			var IsoReportButton = IsolatedObject.GetComponent<URLButton>();
			IsoReportButton.URL = "http://" + Core.WebURL + "/isostatus/" + this.ARDIID;
			
			// When ShowIsolation is on, this badge is always shown. Only its tint and sprite
			// depend on Isolated, and on UnknownIsolation when Isolated is false.
			if(this.Isolated)
			{
				IsolatedObject.SetActive(true);
				var RT = IsolatedObject.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(BasePos.x, CurY);

				var BG = IsolatedObject.GetComponent<Image>();
				BG.color = new Color(0.25f, 0.25f, 1.0f, 0.8f);
				
				// The badge needs a first child with an Image, which holds the sprite.
				var IMG = IsolatedObject.transform.GetChild(0).gameObject.GetComponent<Image>();
				IMG.sprite = this.IsolatedSprite;
				CurY -= 40;
			}
			else
			{
				IsolatedObject.SetActive(true);
				var RT = IsolatedObject.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(BasePos.x, CurY);

				var BG = IsolatedObject.GetComponent<Image>();
				if(this.UnknownIsolation)
				{
					BG.color = new Color(0.33f, 0.33f, 0.33f, 0.8f);	
				}
				else
				{
					BG.color = new Color(1.0f, 0.25f, 0.25f, 0.8f);
				}

				var IMG = IsolatedObject.transform.GetChild(0).gameObject.GetComponent<Image>();
				IMG.sprite = this.NonIsolatedSprite;
				CurY -= 40;
			}
		}
		else
		{
			IsolatedObject.SetActive(false);
		}

		if(this.ShowZeroEnergy)
		{
			var ZEReportButton = ZeroEnergyObject.GetComponent<URLButton>();
			ZEReportButton.URL = "http://" + Core.WebURL + "/dashboard/" + this.ARDIID;

			// When ShowZeroEnergy is on, this badge is always shown, and only its tint follows
			// InZeroEnergy.
			if(this.InZeroEnergy)
			{
				ZeroEnergyObject.SetActive(true);
				var RT = ZeroEnergyObject.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(BasePos.x, CurY);

				var BG = ZeroEnergyObject.GetComponent<Image>();
				BG.color = new Color(0.25f, 0.25f, 1.0f, 0.8f);
				
				CurY -= 40;
			}
			else
			{
				ZeroEnergyObject.SetActive(true);
				var RT = ZeroEnergyObject.GetComponent<RectTransform>();
				RT.anchoredPosition = new Vector2(BasePos.x, CurY);

				var BG = ZeroEnergyObject.GetComponent<Image>();
				BG.color = new Color(1.0f, 0.25f, 0.25f, 0.8f);

				CurY -= 40;
			}
		}
		else
		{
			ZeroEnergyObject.SetActive(false);
		}
	}
}
