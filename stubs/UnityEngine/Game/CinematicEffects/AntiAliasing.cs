// Stand-in for the Cinematic Effects package's AntiAliasing component (not available here): the type IAntiAliasing names; no effect is applied.
using UnityEngine;

namespace UnityStandardAssets.CinematicEffects
{
    public class AntiAliasing : MonoBehaviour
    {
    }
}
