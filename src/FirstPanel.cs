/*
 * Awake wires the first menu: Play starts the tutorial, shows a 320x50 bottom-center banner from
 * the first configured banner unit and logs analytics, and finishing a name edit saves the name.
 */
using UnityEngine;
using UnityEngine.UI;
using DalraVo.TransportLayer;

public class FirstPanel : Panel
{
	public Button playButton;
	public InputField nameInputField;
	public RectTransform backgroundImageRectTransform;
	
    void Awake()
    {
		playButton.onClick.AddListener(delegate {
			GameManager.Instance.StartTutorial();
			TransportLayer.AdManager.CreateBanner(TransportLayer.MoPubAdManagerConfig.BannerAdUnits[0].id, AdPosition.BottomCenter, BannerType.Size320x50);
			AnalyticUtility.SendEvent("UI_Button_FirstMenu_Play", new AnalyticPlatform[1]);
			AnalyticUtility.LogUI_ButtonEvent("FirstMenu", "Play");
		});
		nameInputField.onEndEdit.AddListener(delegate (string text)
		{
			GameManager.Instance.SavePlayerName(nameInputField.text);
		});
		
        // The width is 1.49 times the canvas height, so a 1920-high canvas gives 2860.8 by 1920.
        backgroundImageRectTransform.sizeDelta = new Vector2(GameManager.Instance.canvasRectTransform.sizeDelta.y * 1.49f, GameManager.Instance.canvasRectTransform.sizeDelta.y);
    }
}
