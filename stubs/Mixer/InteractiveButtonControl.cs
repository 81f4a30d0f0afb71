// Stand-in for the Mixer interactive SDK's InteractiveButtonControl (the Mixer service is not reachable here): progress and cooldown of a button.
using UnityEngine;

namespace Microsoft.Mixer
{
    public class InteractiveButtonControl
    {
        /// <summary>Game time (Time.time) until which the button cannot be pressed.</summary>
        internal float cooldownUntil;

        public string ControlID { get; private set; }

        /// <summary>Progress bar shown on the button, 0..1.</summary>
        public float Progress { get; private set; }

        /// <summary>Seconds of game time left on the cooldown, 0 when the button can be pressed.</summary>
        public float CooldownRemaining
        {
            get { return System.Math.Max(0f, cooldownUntil - Time.time); }
        }

        internal InteractiveButtonControl(string controlID)
        {
            ControlID = controlID;
        }

        public void SetProgress(float progress)
        {
            if (!InteractivityManager.SingletonInstance.CheckEnabled("SetProgress"))
            {
                return;
            }
            Progress = System.Math.Min(1f, System.Math.Max(0f, progress));
        }

        /// <summary>Disables the button for the given milliseconds.</summary>
        public void TriggerCooldown(int cooldown)
        {
            if (!InteractivityManager.SingletonInstance.CheckEnabled("TriggerCooldown"))
            {
                return;
            }
            cooldownUntil = Time.time + cooldown / 1000f;
        }

        internal void ResetState()
        {
            cooldownUntil = 0f;
            Progress = 0f;
        }

        public override string ToString()
        {
            return ControlID;
        }
    }
}
