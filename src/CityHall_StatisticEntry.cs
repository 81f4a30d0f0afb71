/*
 * Shows one city hall statistic in a single text label, which can be set or cleared.
 */
using TMPro;
using UnityEngine;

public class CityHall_StatisticEntry : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI value = default;
    public void SetValue(string value)
    {
        this.value.SetText(value);
    }

    public void ResetValue()
    {
        value.SetText(string.Empty);
    }
}
