// Stand-in for Crystal.SafeArea: keeps the simulated device choice; the screen has no notch to avoid here.
using UnityEngine;

namespace Crystal
{
    public class SafeArea : MonoBehaviour
    {
        public enum SimDevice { None, iPhoneXSeries }

        /// <summary>The device whose safe area the editor would simulate.</summary>
        public static SimDevice Sim = SimDevice.None;
    }
}
