using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Api;

/// <summary>
/// Shows the average FPS, refreshed every updateInterval seconds, only when the devMode config is
/// true.
/// </summary>
public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5F;

    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval

    bool isDevMode = false;
    bool isInit = false;
    void Start()
    {
        // Needs a UI Text on the same object. Without one, the component disables itself.
        if (!(GetComponent<Text>()))
        {
            Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
    }

    void Update()
    {

        // Reads the config once, on the first Update, so later changes are not picked up.
        if(!isInit)
        {
            isInit = true;
            isDevMode = Config.GetConfigBool("devMode");
        }


        if (isDevMode)
        {
            timeleft -= Time.deltaTime;
            // Sums per-frame rates scaled by timeScale. For example, 0.02 s frames at timeScale 1
            // add 50 each, and while paused they add 0.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            // Interval ended - update GUI text and start new interval
            if( timeleft <= 0.0)
            {
                // display two fractional digits (f2 format)
                float fps = accum / frames;
                string format = System.String.Format("{0:F2} FPS", fps);

                GetComponent<Text>().text = format;


                timeleft = updateInterval;
                accum = 0.0F;
                frames = 0;
            }
        }
    }
}
