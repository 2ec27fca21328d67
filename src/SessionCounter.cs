using UnityEngine;

/// <summary>
/// Counts launches: placed in the scene, it adds one to the saved count once per launch.
/// </summary>
public class SessionCounter : MonoBehaviour
{
    private const string SessionCountKey = "SessionCount";

    public static int SessionCount;

    private void Awake()
    {
        SessionCount = PlayerPrefs.GetInt(SessionCountKey, 0) + 1;
        PlayerPrefs.SetInt(SessionCountKey, SessionCount);
        PlayerPrefs.Save();
    }
}
