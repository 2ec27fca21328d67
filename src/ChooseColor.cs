using UnityEngine;

/// <summary>
/// A preview snake of the Main menu's skin picker.
/// </summary>
public class ChooseColor : MonoBehaviour
{
    public MeshRenderer[] meshRenderers;

    public void SetMaterials(int skin)
    {
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            meshRenderers[i].material = GameManager.Instance.snakeProperties[skin].snakeMaterial;
        }
    }
}
