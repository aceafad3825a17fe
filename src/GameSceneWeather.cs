/*
 * Turns snow, rain and fire particle groups on and off by activating their parent objects, based
 * on how the previous scene's weather differs from the current one. The expected order is
 * StartAdding, which copies the current weather into the previous slot and clears it, then
 * SetWeather to fill the current one, then Anim_ApplyNewSceneView. CustomInit clears both slots.
 */
using UnityEngine;
using Assets.Scripts.GamePlay;

public class GameSceneWeather : MonoBehaviour {

	public static GameSceneWeather instance;

    [SerializeField]
    ParticleSystem[] snow;

    [SerializeField]
    ParticleSystem[] rain;

    [SerializeField]
    ParticleSystem fire;


    GameObject snowParent;
    GameObject rainParent;
    GameObject fireParent;

    GameSceneWeatherState currState;
    GameSceneWeatherState prevState;


	/// <summary>
	/// snow and rain must each have at least one element, and their first elements and fire must
	/// have a parent, because each whole group is switched through that parent.
	/// </summary>
	void Awake() {
		instance = this;

        currState = new GameSceneWeatherState();
        prevState = new GameSceneWeatherState();

        snowParent = snow[0].transform.parent.gameObject;
        rainParent = rain[0].transform.parent.gameObject;
        fireParent = fire.transform.parent.gameObject;

        DisableAllEffects();
	}

    void DisableAllEffects()
    {
        snowParent.SetActive(false);
        rainParent.SetActive(false);
        fireParent.SetActive(false);
    }

    public void CustomInit()
    {
        currState.Reset();
        prevState.Reset();
    }

    public void StartAdding()
    {
        currState.CopyTo(prevState);
        currState.Reset();
    }

    /// <summary>
    /// Switches off each effect that was on and is now off, then, after the longest fade-out,
    /// switches on each effect that was off and is now on. Example: with rain before and snow now,
    /// rain is switched off, d becomes 1 and snow is switched on one second later; the returned d
    /// lets the caller wait as long.
    /// </summary>
    public float Anim_ApplyNewSceneView()
    {
        float d = 0f;
        
        if (prevState.isWeatherFire && prevState.isWeatherFire != currState.isWeatherFire)
        {
            d = System.Math.Max(d, Anim_FadeOutFire());
        }
        if (prevState.isWeatherSnow && prevState.isWeatherSnow != currState.isWeatherSnow)
        {
            d = System.Math.Max(d, Anim_FadeOutSnow());
        }
        if (prevState.isWeatherRain && prevState.isWeatherRain != currState.isWeatherRain)
        {
            d = System.Math.Max(d, Anim_FadeOutRain());
        }

        if (d > 0f)
        {
            // Invoke runs the method by name after d seconds, and that method reads both states
            // when it runs, so a StartAdding or SetWeather call within that second changes what
            // opens.
            Invoke("Anim_OpenNewWeather", d);
        }
        else
        {
            Anim_OpenNewWeather();
        }

        return d;
    }

    /// <summary>
    /// Each fade-out switches its group off at once but reports one second, which sets the delay
    /// before the new weather opens.
    /// </summary>
    float Anim_FadeOutFire()
    {
        fireParent.SetActive(false);
        return 1f;
    }

    float Anim_FadeOutSnow()
    {
        snowParent.SetActive(false);
        return 1f;
    }

    float Anim_FadeOutRain()
    {
        rainParent.SetActive(false);
        return 1f;
    }

    void Anim_FadeInFire()
    {
        fireParent.SetActive(true);
    }

    void Anim_FadeInSnow()
    {
        snowParent.SetActive(true);
    }

    void Anim_FadeInRain()
    {
        rainParent.SetActive(true);
    }

    void Anim_OpenNewWeather()
    {
        if (currState.isWeatherFire && prevState.isWeatherFire != currState.isWeatherFire)
        {
            Anim_FadeInFire();
        }
        if (currState.isWeatherSnow && prevState.isWeatherSnow != currState.isWeatherSnow)
        {
            Anim_FadeInSnow();
        }
        if (currState.isWeatherRain && prevState.isWeatherRain != currState.isWeatherRain)
        {
            Anim_FadeInRain();
        }
    }

    public void CleanForEndOfChapter()
    {
    }

    public void Anim_SceneAnimNew()
    {
    }

	public void EnableDisable(bool v) {
		this.gameObject.SetActive(v);
	}

    public void SetWeather(GamePlayScreenState state)
    {
        currState.isWeatherFire = state.weather.isWeatherFire;
        currState.isWeatherSnow = state.weather.isWeatherSnow;
        currState.isWeatherRain = state.weather.isWeatherRain;
    }

    class GameSceneWeatherState
    {
        public bool isWeatherRain;
        public bool isWeatherSnow;
        public bool isWeatherFire;

        public void CopyTo(GameSceneWeatherState t)
        {
            t.isWeatherRain = this.isWeatherRain;
            t.isWeatherSnow = this.isWeatherSnow;
            t.isWeatherFire = this.isWeatherFire;
        }

        public void Reset()
        {
            isWeatherRain = false;
            isWeatherSnow = false;
            isWeatherFire = false;
        }
    }
}
