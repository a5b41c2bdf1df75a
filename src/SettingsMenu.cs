using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : UIState
{
    public Toggle BlackAndWhiteOn;
	public Toggle ShowWatermarkToggle;
    public Toggle ShowDate;
    public Toggle FlipCamera;
	public Toggle[] Skins;
	public Toggle[] BrightnessToggles;
	public GameObject BuyIapButton;

	private bool m_hasTurnedOffWatermark;
	protected override void OnUnsupressed ()
	{
        base.OnUnsupressed();

		BlackAndWhiteOn.isOn = LocalUser.Instance.BlackAndWhite;

        ShowDate.isOn = LocalUser.Instance.ShowDateInMovie;

		// SelectedSkin and Brightness index the toggle arrays, so both must lie within their
		// lengths.
		Skins[LocalUser.Instance.SelectedSkin].isOn = true;

		//Masterpack/watermark
		ShowWatermarkToggle.isOn = !LocalUser.Instance.ShowWatermark;

        //flip
		FlipCamera.isOn = LocalUser.Instance.FlipCamera;

		//Brightness
		BrightnessToggles[LocalUser.Instance.Brightness].isOn = true;

		BuyIapButton.SetActive(!LocalUser.Instance.HasMasterpack);
	}
	
	protected override void OnSupression ()
	{
		base.OnSupression();
		
		//Remove the dropdown menu if the user taps outside the menu
		if(IOSDateTimePicker.Instance.isActiveAndEnabled)
		{
			IOSDateTimePicker.Instance.enabled = false;	
		}
	}

    /// <summary>
    /// Button to save the settings
    /// </summary>
    public void Save()
    {
        LocalUser.Instance.BlackAndWhite = BlackAndWhiteOn.isOn;
        LocalUser.Instance.ShowDateInMovie = ShowDate.isOn;
		LocalUser.Instance.FlipCamera = FlipCamera.isOn;

		//If we don't have the masterpack, force the watermark
		if(!LocalUser.Instance.HasMasterpack)
		{
			LocalUser.Instance.ShowWatermark = true;
		}
		else
		{
			LocalUser.Instance.ShowWatermark = !ShowWatermarkToggle.isOn;
		}

		//Set the skin
		for(int i = 0; i < Skins.Length; ++i)
		{
			if(Skins[i].isOn)
			{
				LocalUser.Instance.SelectedSkin = i;
			}
		}

		Toolbar.Instance.UpdateSkin();

		//Brightness
		for(int i = 0; i < BrightnessToggles.Length; ++i)
		{
			if(BrightnessToggles[i].isOn)
			{
				LocalUser.Instance.Brightness = i;
			}
		}

        PopFromStack();
    }

	/// <summary>
	/// Hides the watermark.
	/// </summary>
	/// <param name="toggle">Toggle.</param>
	public void HideWatermark(Toggle toggle)
	{
		//If the user toggles the MP, let them know about it
		if(toggle.isOn && !LocalUser.Instance.HasMasterpack && !m_hasTurnedOffWatermark)
		{
			if(this == Manager.CurrentState)
			{
				Toolbar.Instance.PushIAPMenu();
			}
			m_hasTurnedOffWatermark = true;
		}
	}

	/// <summary>
	/// Purchases the iap.
	/// </summary>
	public void PurchaseIap()
	{
		Toolbar.Instance.PushIAPMenu();
	}
}
