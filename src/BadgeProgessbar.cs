/*
 * Shows progress as "current / max" text and as an image fill fraction.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BadgeProgessbar : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI progressText = default;
    [SerializeField] Image progressbarBG = default;

    public void SetProgressbar(int currentValue, int maxValue)
    {
        progressText.text = currentValue + " / " + maxValue;
        // The float cast avoids integer division, so values 3 and 4 fill 0.75.
        progressbarBG.fillAmount = currentValue / (float)maxValue;
    }
}
