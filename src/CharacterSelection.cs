/*
 * Tints the attached MeshRenderer's _BaseColor to show a character as inactive, hovered or
 * selected; it starts transparent.
 */
using UnityEngine;

public class CharacterSelection : MonoBehaviour
{
    [SerializeField]
    private Color hoverColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    [SerializeField]
    private Color activeColor = Color.white;
    /// <summary>
    /// Static and not serialized, so every instance uses the same fully transparent inactive
    /// colour.
    /// </summary>
    static private Color inactiveColor = new Color(0f, 0f, 0f, 0f);
    private MeshRenderer render;

    private void Awake()
    {
        render = GetComponent<MeshRenderer>();
        ChangeColor(inactiveColor);
    }

    public void Select()
    {
        ChangeColor(activeColor);
    }

    public void Unselect()
    {
        ChangeColor(inactiveColor);
    }

    public void Hover()
    {
        ChangeColor(hoverColor);
    }

    private void ChangeColor(Color color)
    {
        render.material.SetColor("_BaseColor", color);
    }
}
