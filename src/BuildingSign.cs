/*
 * Shows a sprite's texture on the sign renderer's _BaseMap, and clears the main texture to remove
 * it.
 */
using UnityEngine;

public class BuildingSign : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer avatarRenderer;

    public void SetAvatar(Sprite avatar)
    {
        avatarRenderer.material.SetTexture("_BaseMap", avatar.texture);
    }

    public void ResetAvatar()
    {
        avatarRenderer.material.mainTexture = null;
    }
}
