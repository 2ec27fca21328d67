using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one panel at a time. Panels marked isAlwaysPopup open over the current panel with their
/// filter shown and leave it as it is; showing any other panel closes the popups and hides the
/// current one.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    public GamePanel gamePanel;
    public TimeOutPanel timeOutPanel;
    public TutorialPanel tutorialPanel;
    public Panel[] panels;

    private Panel currentPanel;
    private Panel previousPanel;
    private List<Panel> popupList = new List<Panel>();

    private void Awake()
    {
        Instance = this;
    }

    public void ShowPanel(Panel.Type panelType)
    {
        Panel panel = GetPanel(panelType);

        if (panel.isAlwaysPopup)
        {
            // Opened over the current panel, which stays active, so its state and OnEnable are not
            // touched.
            if (!popupList.Contains(panel))
            {
                popupList.Add(panel);
            }
            panel.isCurrentlyPopup = true;
            if (panel.filterImage != null)
            {
                panel.filterImage.SetActive(true);
            }
            panel.gameObject.SetActive(true);
            return;
        }

        while (popupList.Count > 0)
        {
            ClosePopup(popupList[popupList.Count - 1]);
        }

        if (panel != currentPanel)
        {
            if (currentPanel != null)
            {
                currentPanel.gameObject.SetActive(false);
            }
            previousPanel = currentPanel;
            currentPanel = panel;
        }

        // Activation runs the panel's OnEnable, which is where panels set themselves up.
        panel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Closes the top popup if one is open, else goes back to the panel open before.
    /// </summary>
    public void ReturnToPreviousPanel()
    {
        if (popupList.Count > 0)
        {
            ClosePopup(popupList[popupList.Count - 1]);
        }
        else if (previousPanel != null)
        {
            ShowPanel(previousPanel.panelType);
        }
    }

    public void ReturnToPreviousPanelWithDelay(float delay)
    {
        StartCoroutine(ReturnToPreviousPanelCoroutine(delay));
    }

    public Panel.Type GetTopPanelOrPopupType()
    {
        if (popupList.Count > 0)
        {
            return popupList[popupList.Count - 1].panelType;
        }

        return GetCurrentPanelType();
    }

    public Panel.Type GetCurrentPanelType()
    {
        if (currentPanel == null)
        {
            return Panel.Type.None;
        }

        return currentPanel.panelType;
    }

    private IEnumerator ReturnToPreviousPanelCoroutine(float delay)
    {
        Panel.Type topPanelType = GetTopPanelOrPopupType();

        yield return new WaitForSeconds(delay);

        // Skipped when the screen changed meanwhile, so a late return cannot undo a newer panel.
        if (GetTopPanelOrPopupType() == topPanelType)
        {
            ReturnToPreviousPanel();
        }
    }

    private void ClosePopup(Panel popup)
    {
        popupList.Remove(popup);
        popup.isCurrentlyPopup = false;
        if (popup.filterImage != null)
        {
            popup.filterImage.SetActive(false);
        }
        popup.gameObject.SetActive(false);
    }

    private Panel GetPanel(Panel.Type panelType)
    {
        for (int i = 0; i < panels.Length; i++)
        {
            if (panels[i].panelType == panelType)
            {
                return panels[i];
            }
        }

        Debug.LogError(string.Format("UIManager: no panel of type {0} in the scene.", panelType));
        return null;
    }
}
