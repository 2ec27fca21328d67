/*
 * Handles the rate popup's two buttons. Each one logs an analytics event, clears the time-out
 * panel's isShowingRatePopup flag, and then hands off to GameManager to rate the game or close the
 * popup.
 */
using DalraVo.TransportLayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RatePanel : Panel
{
    public Button rateButton;
    public Button closeButton;

    private void Awake()
    {
        rateButton.onClick.AddListener(delegate ()
        {
            AnalyticUtility.SendEvent("UI_Button_RatePopup_Rate", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("RatePopup", "Rate");
            // The flag is cleared before GameManager is called on both paths.
            UIManager.Instance.timeOutPanel.isShowingRatePopup = false;
            GameManager.Instance.RateGame(true);
        });
        closeButton.onClick.AddListener(delegate ()
        {
            AnalyticUtility.SendEvent("UI_Button_RatePopup_Close", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("RatePopup", "Close");
            UIManager.Instance.timeOutPanel.isShowingRatePopup = false;
            GameManager.Instance.CloseRatePopup();
        });
    }
}
