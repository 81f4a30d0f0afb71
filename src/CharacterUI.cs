/*
 * Name tag and speech bubble for a character. Initialize must run before SetName, because it
 * caches the Canvas. The canvas shows only while the name is non-empty.
 */
using UnityEngine;
using TMPro;

public class CharacterUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI viewerName;
    [SerializeField]
    private SpeechBubble speechbubble;
    private Canvas canvas;

    public void Initialize(string initName = ""){
        canvas = GetComponent<Canvas>();
        canvas.enabled = false;
        SetName(initName);
    }

    void Update()
    {
        Vector3 dir = Camera.main.transform.position;
        // Using the label's own height for the camera point keeps the rotation about the vertical
        // axis, so the tag stays upright.
        dir.y = transform.position.y;
        transform.rotation = Quaternion.LookRotation(dir - transform.position, Vector3.up);
    }

    public void SetName(string name){
        canvas.enabled = name.Length > 0;
        viewerName.text = name;
    }

    public void HandleTalk(string input){
        speechbubble.ShowText(input);
    }
}
