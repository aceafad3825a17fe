/*
 * Builds a visual-novel style scene from a background, up to ten character slots and a set of
 * screen filters, and animates the change from one build to the next. A caller calls StartAdding,
 * which moves the current target into prevState and clears currState. It then fills currState
 * through the Add, Set and SetFilter methods and calls Anim_ApplyNewSceneView. That method
 * compares the two states in phases: old characters, background and filters close first; after
 * that delay the new background and filters open, and after the background fade-in the new
 * characters, zoom, scroll and speaking animation are applied. Later steps are scheduled with
 * Invoke by method name, and CustomInit must run after wrapper is assigned.
 */
using Assets.Scripts.GamePlay;
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Singleton view; each character slot i pairs imgCharacter[i] and its SpriteRenderer with an
/// optional Spine object in animCharacter[i].
/// </summary>
public class GameSceneView : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Fade-in time of a new background; also the delay before background parallax starts, and the
    /// blur fade-in length while isSceneFadeInEffect is set.
    /// </summary>
    private const float TIME_NEW_BACKGROUND_FADEIN_TIME = 2f;
    /// <summary>
    /// Delay returned while the old background transitions out; characters are hidden and Spine
    /// objects destroyed when it ends.
    /// </summary>
    private const float TIME_OLD_BACKGROUND_FADEOUT_TIME = 2f;
    /// <summary>
    /// Used in static character scale d = configFactor * 0.765 * 1500 / textureHeight; with factor
    /// 1 and a 3000 px texture, d = 0.3825.
    /// </summary>
    private const float SCALE_CHARACTERS_FACTOR = 0.765f;
    private const float ANIM_TIME_CHARACTER_FADE_IN = 1.0f;
    /// <summary>
    /// Also the tween length of each drunk jitter step, which keeps each step shorter than its 0.33
    /// s repeat.
    /// </summary>
    private const float ANIM_TIME_CHARACTER_FADE_OUT = 0.3f;
    private const float ANIM_TIME_CHARACTER_MOVE_IN = 1.0f;
    /// <summary>
    /// Shared by zoom tweens, blur fades and the delay before the trauma jitter is reset.
    /// </summary>
    private const float ANIM_TIME_ZOOM_IN = 0.7f;
    
    #endregion

    #region Private Variables

    /// <summary>
    /// X gap between the base positions of slots 0 and 1; ShowTo shifts every slot by whole
    /// multiples of it.
    /// </summary>
    private float distanceBetweenCharacters;
    /// <summary>
    /// Size of every per-slot array; Awake reads imgCharacter[0..9], so the inspector array needs
    /// at least this many entries.
    /// </summary>
    private const int MAX_CHARACTERS = 10;
    /// <summary>
    /// Last screen size seen; Update compares it with resTmp each frame to detect a rotation or
    /// resize.
    /// </summary>
    private Vector2 res;
    private Vector2 resTmp;
    private bool isLandscapeMode = false;
    /// <summary>
    /// Target state being built by the setter methods; Anim_ApplyNewSceneView compares it against
    /// prevState.
    /// </summary>
    private GameSceneViewState currState;
    /// <summary>
    /// State of the previous build; it also stands for what is on screen while the change is
    /// animated.
    /// </summary>
    private GameSceneViewState prevState;

    public static GameSceneView Instance;
    public BaseGameWrapper wrapper { get; set; }
    public GameObject imgBackground;
    public GameObject imgBackgroundBlurred;
    public GameObject[] imgCharacter;
    /// <summary>
    /// Filled in Awake from imgCharacter, one renderer per slot.
    /// </summary>
    private SpriteRenderer[] spRenderer = new SpriteRenderer[MAX_CHARACTERS];
    private SpriteRenderer sprBackground;
    private SpriteRenderer sprBackgroundBlurred;
    public SpriteRenderer sprBlood;
    public Camera camera;
    public Grayscale cameraGrayscale;
    public SepiaTone cameraSepiaTone;
    /// <summary>
    /// Read from the camera in Awake; entry 0 is toggled by the flashback filter and entry 1 by the
    /// blood filter, so the camera needs at least two.
    /// </summary>
    private ColorCorrectionCurves[] cameraColorCorrectionCurves;
    public VignetteAndChromaticAberration cameraVignetteAndChromaticAberration;
    public BlurOptimized cameraBlurOptimized;
    public BloomOptimized cameraBloomOptimized;

    /// <summary>
    /// Spine instance per slot, created in Anim_SceneAnimNew; null when the slot is static, empty
    /// or its prefab failed to load.
    /// </summary>
    private SkeletonAnimation[] animCharacter = new SkeletonAnimation[MAX_CHARACTERS];
    /// <summary>
    /// Slot positions read once from the scene, then lowered by (1 - configFactor) * 2.5.
    /// </summary>
    private Vector3[] baseLocCharacter = new Vector3[MAX_CHARACTERS];

    private const float STATIC_CHARACTER_BASE_SCALE = 0.77f;
    private const float ANIMATION_CHARACTER_BASE_SCALE = 0.58f;

    /// <summary>
    /// Y of the most recently instantiated Spine prefab; ZoomOut returns every Spine slot to this
    /// one value.
    /// </summary>
    private float baseLocAnimCharacter_y;
    /// <summary>
    /// Per-slot Spine scale, configFactor * 0.58, restored by ZoomOut.
    /// </summary>
    private Vector3[] baseAnimScale;
    /// <summary>
    /// Per-slot static scale; Anim_SceneAnimNew overwrites an entry from the sprite height whenever
    /// a new character enters that slot.
    /// </summary>
    private Vector3[] baseScale;
    /// <summary>
    /// Makes CustomInit capture base positions once, so later calls don't read transforms already
    /// moved by zoom, scroll or jitter.
    /// </summary>
    private bool wasBaseInit = false;

    /// <summary>
    /// Spine object currently playing a speak animation; StopSpeakAnimation reverts it.
    /// </summary>
    private SkeletonAnimation currentSpeakAnimCharacter;

    /// <summary>
    /// Local slot positions taken when the drunk jitter starts; each jitter step offsets from
    /// these.
    /// </summary>
    private Vector3[] drunkCharacterLocation = new Vector3[MAX_CHARACTERS];
    /// <summary>
    /// Direction of the next ping-pong leg: 0 moves the background to x = -6, any other value to x
    /// = 6.
    /// </summary>
    private int parallaxDir;

    #endregion
    #region Callbacks

    /// <summary>
    /// A full description of one scene build; the per-slot arrays run in parallel, and isAnim[i]
    /// decides whether animations[i] or sp[i] holds slot i's visual.
    /// </summary>
    private class GameSceneViewState
    {
        public int numberOfCharacters;
        /// <summary>
        /// Index of the zoomed slot, or -1 for no zoom.
        /// </summary>
        public int zoomed;

        /// <summary>
        /// Empty string marks an empty slot; the apply code calls Equals and Length on these
        /// entries, so they must not be null.
        /// </summary>
        public string[] chName = new string[MAX_CHARACTERS];
        public int[] chNpcId = new int[MAX_CHARACTERS];
        public string[] animations = new string[MAX_CHARACTERS];
        public Sprite[] sp = new Sprite[MAX_CHARACTERS];
        public bool[] isAnim = new bool[MAX_CHARACTERS];

        public string chFocus;
        public bool filterBlack;
        public bool filterBlackAndWhite;
        public bool filterBlood;
        public bool filterFlashback;
        public bool filterBlur;
        public bool filterTrauma;
        public bool filterDrunk;
        public bool filterThought;
        public bool isSceneFadeInEffect;

        public bool hideCharacterShowVoice;

        public Sprite spBackground;

        /// <summary>
        /// Expression prefix for the focused Spine character's speak animation, remapped in
        /// Anim_SceneAnimNew.
        /// </summary>
        public string face;
        /// <summary>
        /// 1 selects the endless ping-pong pan, 2 a one-time slide to x = 0 in portrait, any other
        /// value no pan.
        /// </summary>
        public int parallaxType;

        /// <summary>
        /// Copies element by element into t's own arrays, so a later Reset of this instance leaves
        /// t unchanged; Sprite entries still refer to the same objects.
        /// </summary>
        public void CopyTo(GameSceneViewState t)
        {
            t.numberOfCharacters = this.numberOfCharacters;
            t.zoomed = this.zoomed;
            for (int i = 0; i < MAX_CHARACTERS; ++i)
            {
                t.chName[i] = this.chName[i];
                t.chNpcId[i] = this.chNpcId[i];
                t.sp[i] = this.sp[i];
                t.animations[i] = this.animations[i];
                t.isAnim[i] = this.isAnim[i];
            }

            t.chFocus = this.chFocus;
            t.filterBlack = filterBlack;
            t.filterBlackAndWhite = filterBlackAndWhite;
            t.filterBlood = filterBlood;
            t.filterFlashback = filterFlashback;
            t.filterBlur = filterBlur;
            t.filterTrauma = filterTrauma;
            t.filterDrunk = filterDrunk;
            t.filterThought = filterThought;
            t.hideCharacterShowVoice = hideCharacterShowVoice;

            t.spBackground = this.spBackground;
            t.isSceneFadeInEffect = this.isSceneFadeInEffect;

            t.face = this.face;
            t.parallaxType = this.parallaxType;
        }

        /// <summary>
        /// Restores the empty build: no characters, no zoom (-1), npc ids -1, empty names and face,
        /// all filters off and no background.
        /// </summary>
        public void Reset()
        {
            numberOfCharacters = 0;
            zoomed = -1;
            for (int i = 0; i < MAX_CHARACTERS; ++i)
            {
                chName[i] = string.Empty;
                chNpcId[i] = -1;
                sp[i] = null;
                animations[i] = null;
                isAnim[i] = false;
            }

            chFocus = string.Empty;
            filterBlack = false;
            filterBlackAndWhite = false;
            filterBlood = false;
            filterFlashback = false;
            filterBlur = false;
            filterTrauma = false;
            filterDrunk = false;
            filterThought = false;

            hideCharacterShowVoice = false;

            spBackground = null;
            isSceneFadeInEffect = false;
            face = string.Empty;
            parallaxType = 0;
        }
    }

    /// <summary>
    /// Registers the singleton and caches renderers, then deactivates this object, so the view
    /// stays hidden until EnableDisable(true).
    /// </summary>
    void Awake()
    {
        Instance = this;
        currState = new GameSceneViewState();
        prevState = new GameSceneViewState();
        if (spRenderer == null)
        {
            spRenderer = new SpriteRenderer[MAX_CHARACTERS];
        }
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            spRenderer[i] = imgCharacter[i].GetComponent<SpriteRenderer>();
        }
        sprBackground = imgBackground.GetComponent<SpriteRenderer>();
        sprBackgroundBlurred = imgBackgroundBlurred.GetComponent<SpriteRenderer>();

        EnableDisable(false);
        imgBackgroundBlurred.gameObject.SetActive(false);

        // The order of this array follows the component order on the camera, which fixes which
        // curve is flashback (0) and which is blood (1).
        cameraColorCorrectionCurves = camera.GetComponents<ColorCorrectionCurves>();
    }

    /// <summary>
    /// Destroys all Spine objects and cancels every pending Invoke on this object, including
    /// repeating trauma and drunk jitter and scheduled background steps.
    /// </summary>
    public void CustomDone()
    {
        RemoveAnimationObjects();
        CancelInvoke();
    }

    /// <summary>
    /// Resets the view for a new session. With config factor 0.8, the first call lowers each slot
    /// by (1 - 0.8) * 2.5 = 0.5 and sets static scale 0.616 and Spine scale 0.464.
    /// </summary>
    public void CustomInit()
    {
        InitLandscapeFlag();
        if (!wasBaseInit)
        {
            wasBaseInit = true;
            for (int i = 0; i < MAX_CHARACTERS; ++i)
            {
                baseLocCharacter[i] = imgCharacter[i].transform.position;
                baseLocCharacter[i].y -= (1 - wrapper.GetConfigNPCScaleFactor()) * 2.5f;
            }
            // Requires slots 0 and 1 to be placed apart; for example, x = -3 and x = 0 give a gap
            // of 3.
            distanceBetweenCharacters = baseLocCharacter[1].x - baseLocCharacter[0].x;

            baseScale = new Vector3[] {
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * STATIC_CHARACTER_BASE_SCALE, 1)
            };
            baseAnimScale = new Vector3[] {
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1),
                    new Vector3(wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, wrapper.GetConfigNPCScaleFactor() * ANIMATION_CHARACTER_BASE_SCALE, 1)
            };
        }

        sprBackground.sprite = null;
        sprBackground.color = Color.black;

        // Resetting both states leaves no difference between them, so the next apply starts from
        // an empty, black scene.
        currState.Reset();
        prevState.Reset();


        // Restores slot positions and scales, undoing any zoom, scroll or jitter left from before.
        for (int i = 0; i < MAX_CHARACTERS; i++)
        {
            imgCharacter[i].transform.position = baseLocCharacter[i];
            imgCharacter[i].transform.localScale = baseScale[i];
        }

        imgBackground.transform.localPosition = new Vector3(0, 0, imgBackground.transform.localPosition.z);
        imgBackgroundBlurred.transform.localPosition = new Vector3(0, 0, imgBackgroundBlurred.transform.localPosition.z);
        // Runs after the reset, so parallaxType is 0 and both layers return to x = 0.
        ClearBackgroundParallax();

        imgBackground.gameObject.SetActive(false);
        imgBackgroundBlurred.gameObject.SetActive(false);

        HideAllCharacters();
    }

    #endregion

    #region Outter Methods

    //For test purposes only
    private void AddTestSpinePrefab()
    {
        GameObject parentGameObjectMul = imgCharacter[0].transform.parent.gameObject;
        string npcAnimName = "NpcAnimations/NpcAnim_Britney";

        GameObject npcAnimObject = (GameObject)Instantiate(Resources.Load(npcAnimName));
        npcAnimObject.transform.parent = parentGameObjectMul.transform;
    }

    /// <summary>
    /// A zero-length fade makes each sprite transparent at once. Clearing prevState names makes the
    /// next apply treat every slot as new, so each slot fades in again. This method is also
    /// scheduled by name from Anim_CloseOldBackground.
    /// </summary>
    private void HideAllCharacters()
    {
        for (int i = 0; i < imgCharacter.Length; ++i)
        {
            spRenderer[i].DOFade(0, 0);
            prevState.chName[i] = string.Empty;
            prevState.chNpcId[i] = -1;
            imgCharacter[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only records the sprite; the change is animated by the next Anim_ApplyNewSceneView.
    /// </summary>
    public void SetBackground(Sprite sp)
    {
        currState.spBackground = sp;
    }

    /// <summary>
    /// Starts a new build. Anything not set again before the apply counts as removed, so a filter
    /// that is not re-set gets closed.
    /// </summary>
    public void StartAdding()
    {
        currState.CopyTo(prevState);
        currState.Reset();
    }

    /// <summary>
    /// Overwrites the count; the Add methods write at this index, so the next added character goes
    /// to slot n.
    /// </summary>
    public void SetNumberOfCharacters(int n)
    {
        currState.numberOfCharacters = n;
        return;
    }

    /// <summary>
    /// Ignores an npc id already among the first numberOfCharacters slots, otherwise appends a
    /// Spine slot. An eleventh distinct character writes past the arrays and throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void AddCharacterAnimation(string characterName, int npc_id, string animationName)
    {
        for (int i = 0; i < currState.numberOfCharacters; ++i)
        {
            if (currState.chNpcId[i] == npc_id)
            {
                return;
            }
        }
        currState.animations[currState.numberOfCharacters] = animationName;
        currState.chName[currState.numberOfCharacters] = characterName;
        currState.chNpcId[currState.numberOfCharacters] = npc_id;
        currState.isAnim[currState.numberOfCharacters] = true;
        currState.numberOfCharacters++;
    }

    /// <summary>
    /// Same append and duplicate rule as AddCharacterAnimation, but the slot shows a static sprite.
    /// </summary>
    public void AddCharacterImage(string characterName, int npc_id, Sprite sp)
    {
        for (int i = 0; i < currState.numberOfCharacters; ++i)
        {
            if (currState.chNpcId[i] == npc_id)
            {
                return;
            }
        }
        currState.sp[currState.numberOfCharacters] = sp;
        currState.chName[currState.numberOfCharacters] = characterName;
        currState.chNpcId[currState.numberOfCharacters] = npc_id;
        currState.isAnim[currState.numberOfCharacters] = false;
        currState.numberOfCharacters++;
    }

    /// <summary>
    /// The name is looked up during the apply to pick the scroll target and the speaking Spine
    /// character.
    /// </summary>
    public void SetFocusOn(string chName)
    {
        currState.chFocus = chName;

    }

    /// <summary>
    /// Looks the name up in currState, so the character must be added first. An unknown name stores
    /// -1, meaning no zoom, while blur is still turned on.
    /// </summary>
    public void SetZoomInCharacter(string chName)
    {
        currState.zoomed = FindCharacterIdByName(chName);
        currState.filterBlur = true;
    }

    /// <summary>
    /// Does nothing for an empty or unknown name; otherwise scrolls over 1 second.
    /// </summary>
    public void ScrollToCharacter(string chName)
    {
        if (chName.Length > 0)
        {
            int n = FindCharacterIdByName(chName);
            if (n != -1)
            {
                ShowTo(n, 1);
            }
        }
    }
    /// <summary>
    /// Shifts every slot left so that slot whichCharacter lands on slot 0's base x. With a gap of
    /// 3, slot 0 at -3 and slot 2 at 3, ShowTo(2) moves slot 2 to -3. Spine slots without an object
    /// are skipped.
    /// </summary>
    public void ShowTo(int whichCharacter, int time)
    {
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            if (currState.isAnim[i])
            {
                if (animCharacter[i] != null)
                {
                    animCharacter[i].transform.DOMoveX(baseLocCharacter[i].x - distanceBetweenCharacters * whichCharacter, time);
                }
            }
            else
            {
                imgCharacter[i].transform.DOMoveX(baseLocCharacter[i].x - distanceBetweenCharacters * whichCharacter, time);
            }

        }
    }

    private int FindPrevCharacterIdByName(string chName)
    {
        for (int i = 0; i < prevState.chName.Length; ++i)
        {
            if (chName.Equals(prevState.chName[i]))
            {
                return i;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns the first slot with an exactly equal name, or -1 if none. An empty name matches the
    /// first empty slot, and a null name throws.
    /// </summary>
    private int FindCharacterIdByName(string chName)
    {
        for (int i = 0; i < currState.chName.Length; ++i)
        {
            if (chName.Equals(currState.chName[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Zero-length tweens jump straight to the zoomed pose, 1.32 times the base scale at a fixed y.
    /// </summary>
    private void ApplyZoomImmediately(int n)
    {
        if (currState.isAnim[n])
        {
            if (animCharacter[n] != null)
            {
                animCharacter[n].transform.DOMoveY(-8.3f, 0);
                animCharacter[n].transform.DOScaleX(1.32f * baseAnimScale[n].x, 0);
                animCharacter[n].transform.DOScaleY(1.32f * baseAnimScale[n].y, 0);
            }
        }
        else
        {
            ZoomInStaticImmediately(imgCharacter[n].transform, n);
        }
    }

    /// <summary>
    /// Animated form of ApplyZoomImmediately, always returning ANIM_TIME_ZOOM_IN even when the
    /// Spine object is missing.
    /// </summary>
    private float ZoomIn(int n)
    {
        float t = ANIM_TIME_ZOOM_IN;
        if (currState.isAnim[n])
        {
            if (animCharacter[n] != null)
            {
                animCharacter[n].transform.DOMoveY(-8.3f, t);
                animCharacter[n].transform.DOScaleX(1.32f * baseAnimScale[n].x, t);
                animCharacter[n].transform.DOScaleY(1.32f * baseAnimScale[n].y, t);
            }
        }
        else
        {
            ZoomInStaticChar(imgCharacter[n].transform, n);
        }
        return t;
    }


    private float ZoomInStaticImmediately(Transform tr, int n)
    {
        float t = ANIM_TIME_ZOOM_IN;

        tr.DOMoveY(-2.32f, 0);
        tr.DOScaleX(1.32f * baseScale[n].x, 0);
        tr.DOScaleY(1.32f * baseScale[n].y, 0);

        return t;
    }

    /// <summary>
    /// Static-sprite zoom, using baseScale instead of baseAnimScale and its own fixed y.
    /// </summary>
    private float ZoomInStaticChar(Transform tr, int n)
    {
        float t = ANIM_TIME_ZOOM_IN;

        tr.DOMoveY(-2.32f, t);
        tr.DOScaleX(1.32f * baseScale[n].x, t);
        tr.DOScaleY(1.32f * baseScale[n].y, t);

        return t;
    }

    /// <summary>
    /// Fades the blurred layer from transparent to opaque white, taking 2 s instead of 0.7 s when
    /// the flag set by Anim_OpenNewBackground is on. It returns the chosen duration.
    /// </summary>
    private float BlurIn()
    {
        float t = ANIM_TIME_ZOOM_IN;
        if (currState.isSceneFadeInEffect)
        {
            t = TIME_NEW_BACKGROUND_FADEIN_TIME;
        }
        sprBackgroundBlurred.color = new Color(1, 1, 1, 0);
        sprBackgroundBlurred.DOColor(new Color(1, 1, 1, 1), t).SetEase(global::DG.Tweening.Ease.Linear);
        imgBackgroundBlurred.gameObject.SetActive(true);
        return t;
    }

    /// <summary>
    /// Returns the zoomed slot to its base scale and y over 0.5 s; Spine slots use the shared
    /// baseLocAnimCharacter_y.
    /// </summary>
    private float ZoomOut(int n)
    {
        float t = 0.5f;
        if (currState.isAnim[n])
        {
            if (animCharacter[n] != null)
            {
                animCharacter[n].transform.DOMoveY(baseLocAnimCharacter_y, t);
                animCharacter[n].transform.DOScaleX(baseAnimScale[n].x, t);
                animCharacter[n].transform.DOScaleY(baseAnimScale[n].y, t);
            }
        }
        else
        {
            imgCharacter[n].transform.DOMoveY(baseLocCharacter[n].y, t);
            imgCharacter[n].transform.DOScaleX(baseScale[n].x, t);
            imgCharacter[n].transform.DOScaleY(baseScale[n].y, t);
        }

        return t;
    }

    /// <summary>
    /// Fades the blurred layer out and deactivates it by name once the fade ends; the string must
    /// match HideBlurredBack exactly.
    /// </summary>
    private float BlurOut()
    {
        float t = ANIM_TIME_ZOOM_IN;
        sprBackgroundBlurred.DOColor(new Color(1, 1, 1, 0), t).SetEase(global::DG.Tweening.Ease.Linear);
        Invoke("HideBlurredBack", t);
        return t;
    }

    private void HideBlurredBack()
    {
        imgBackgroundBlurred.gameObject.SetActive(false);
    }

    /// <summary>
    /// Empties every name so the next apply fades all characters out; the count, sprites and
    /// animations stay as they were.
    /// </summary>
    public void ForceNoCharacters()
    {
        currState.zoomed = -1;
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            currState.chName[i] = String.Empty;
        }
    }

    /// <summary>
    /// Runs the transition and returns its total length. For example, with static slots fading
    /// (0.3) and one background replaced by another (close 2, open 2): time = 2 and totalTime = 4,
    /// so the background and filters open at 2 s and characters appear at 4 s. A parallaxType of 2
    /// in portrait adds 4 more.
    /// </summary>
    public float Anim_ApplyNewSceneView()
    {
        float time = 0;
        //Fade out old characters
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            // A slot is closed when its name changed or is now empty. An empty slot whose previous
            // entry was static also counts, so any build with fewer than ten characters waits at
            // least 0.3 s.
            if (!currState.chName[i].Equals(prevState.chName[i]) || currState.chName[i].Length == 0)
            {
                if (prevState.isAnim[i])
                {
                    SkeletonAnimation param = animCharacter[i];
                    // A copy of the loop variable: C# for-loop lambdas share one i, which would
                    // hold 10 by the time the callback runs.
                    int index = i;
                    // The fade of Spine characters is left out of the returned time. The object is
                    // destroyed only when the fade completes, and then its slot is cleared unless a
                    // new character already took it.
                    DG.Tweening.DOTween.To(() => param.skeleton.a, (x) => param.skeleton.a = x, 0, ANIM_TIME_CHARACTER_FADE_OUT).OnComplete(
                        delegate ()
                        {
                            Destroy(param.gameObject);
                            param.gameObject.transform.parent = null;
                            if (animCharacter[index] == param)
                            {
                                animCharacter[index] = null;
                            }
                        }
                    );
                }
                else
                {
                    spRenderer[i].DOFade(0, ANIM_TIME_CHARACTER_FADE_OUT);
                    time = System.Math.Max(time, ANIM_TIME_CHARACTER_FADE_OUT);
                }
            }
        }


        // Adds 2 s when an existing background transitions out, otherwise 0.
        time = System.Math.Max(time, Anim_CloseOldBackground());

        // Only zooms out when the zoom moved away from a real slot; a zoom kept on the same slot
        // is left in place.
        if (prevState.zoomed != currState.zoomed && prevState.zoomed != -1)
        {
            float _t = ZoomOut(prevState.zoomed);
            time = System.Math.Max(time, _t);
        }

        // Set before the filters close, so a thought scene keeps an open blur or opens a new one.
        if (currState.filterThought)
        {
            currState.filterBlur = true;
        }
        time = System.Math.Max(time, Anim_CloseSceneFilters());


        // The new background's fade-in time is added after the closing phase, so characters enter
        // only once it has finished.
        float totalTime = time + Calc_OpenNewBackground();

        // With nothing to wait for, the opening steps run inside this call instead of being
        // scheduled.
        if (time > 0)
        {
            Invoke("Anim_OpenNewBackground", time);
            Invoke("Anim_StartSceneFilters", time);
        }
        else
        {
            Anim_OpenNewBackground();
            Anim_StartSceneFilters();
        }

        if (totalTime > 0)
        {
            Invoke("Anim_SceneAnimNew", totalTime);
        }
        else
        {
            Anim_SceneAnimNew();
        }

        return totalTime;
    }

    /// <summary>
    /// Acts only when the background reference changed. A non-null old background starts
    /// Transitioner's out-transition and schedules character hiding and Spine removal at 2 s. A
    /// null old one only recentres the parallax.
    /// </summary>
    private float Anim_CloseOldBackground()
    {
        if (currState.spBackground != prevState.spBackground)
        {
            if (prevState.spBackground != null)
            {
                Transitioner.Instance.TransitionOutWithoutChangingScene();
                Invoke("HideAllCharacters", TIME_OLD_BACKGROUND_FADEOUT_TIME);
                Invoke("RemoveAnimationObjects", TIME_OLD_BACKGROUND_FADEOUT_TIME);
                return TIME_OLD_BACKGROUND_FADEOUT_TIME;
            }
            else
            {
                ClearBackgroundParallax();
            }
        }
        return 0;
    }

    /// <summary>
    /// Computes, without side effects, how long the new background needs: 2 s for a new non-null
    /// sprite, 6 s when parallaxType is 2 in portrait, 0 when the background is unchanged or
    /// cleared.
    /// </summary>
    private float Calc_OpenNewBackground()
    {
        float time = 0;

        if (currState.spBackground != prevState.spBackground)
        {
            if (currState.spBackground != null)
            {
                time = TIME_NEW_BACKGROUND_FADEIN_TIME;
                if (currState.parallaxType == 2 && !isLandscapeMode)
                {
                    time += 4;
                }
            }
        }

        return time;
    }

    /// <summary>
    /// Swaps the background sprite, builds its blurred copy and starts the in-transition when the
    /// background changed.
    /// </summary>
    private void Anim_OpenNewBackground()
    {
        if (sprBackground.sprite != currState.spBackground)
        {
            if (currState.spBackground == null)
            {
                sprBackground.sprite = null;
                sprBackground.color = Color.black;
            }
            else
            {
                sprBackground.sprite = currState.spBackground;
                sprBackground.color = Color.white;

                // Fits the sprite by height: a 2070 px texture gives a scale of 0.5, and a 1035 px
                // texture gives 1.
                float scaleFor1035 = 1035.0f / currState.spBackground.texture.height;
                imgBackground.transform.localScale = new Vector3(scaleFor1035, scaleFor1035, 1);
                // 2 raised to BlurTextureGen.downsample; with downsample 1, the blurred layer's
                // 0.5 scale becomes 1.0.
                float downsample = (1 << BlurTextureGen.downsample);
                imgBackgroundBlurred.transform.localScale = new Vector3(scaleFor1035 * downsample, scaleFor1035 * downsample, 1);

                bool needBlurBackground = true;
                if (currState.spBackground != null && needBlurBackground)
                {
                    BlurTextureGen iBgBlur = new BlurTextureGen();
                    Texture2D blurredtext = iBgBlur.GenerateBlurredTexture(currState.spBackground.texture);
                    // Centre pivot at 100 pixels per unit; starting fully transparent keeps it
                    // hidden until a blur fade raises the alpha.
                    sprBackgroundBlurred.sprite = Sprite.Create(blurredtext, new Rect(0, 0, blurredtext.width, blurredtext.height), new Vector2(0.5f, 0.5f), 100);
                    sprBackgroundBlurred.color = new Color(0, 0, 0, 0);
                }
                else
                {
                    sprBackgroundBlurred.sprite = null;
                    sprBackgroundBlurred.color = new Color(0, 0, 0, 0);
                }
                // Panning starts only after the 2 s fade-in.
                Invoke("EnableBackgroundParallax", TIME_NEW_BACKGROUND_FADEIN_TIME);
            }
        }
        // Activated even when the sprite is unchanged, since CustomInit leaves this object
        // inactive.
        imgBackground.gameObject.SetActive(true);

        if (currState.spBackground != prevState.spBackground)
        {
            // Stays set until the next Reset, making any BlurIn in this build use the 2 s
            // background fade time.
            currState.isSceneFadeInEffect = true;
            sprBackgroundBlurred.color = Color.black;
            Transitioner.Instance.TransitionInWithoutChangingScene();
        }
    }

    /// <summary>
    /// Handles only the filters whose removal takes time (blur, trauma, drunk) and returns the
    /// longest wait; the other filters switch off in Anim_StartSceneFilters.
    /// </summary>
    private float Anim_CloseSceneFilters()
    {
        float time = 0;

        if (prevState.filterBlur != currState.filterBlur && !currState.filterBlur)
        {
            time = System.Math.Max(time, BlurOut());
        }
        if (prevState.filterTrauma != currState.filterTrauma && !currState.filterTrauma)
        {
            // Stops the repeating jitter at once and recentres the layers after the last 0.7 s
            // tween.
            CancelInvoke("TraumaEffect");
            Invoke("CancelTraumaEffect", ANIM_TIME_ZOOM_IN);
            time = System.Math.Max(time, ANIM_TIME_ZOOM_IN);
        }

        if (prevState.filterDrunk != currState.filterDrunk && !currState.filterDrunk)
        {
            CancelInvoke("DrunkEffect");
            // Also cancels a drunk start still pending from its 1 s delay, so jitter can't begin
            // after the filter ended.
            CancelInvoke("InitDrunkEffect");
            Invoke("CancelDrunkEffect", 0.5f);
            time = System.Math.Max(time, 0.5f);

            time = System.Math.Max(time, BlurOut());
        }

        return time;
    }

    /// <summary>
    /// Instant filters switch whenever they differ from the previous build; blur and drunk only
    /// start here, since their removal is handled in Anim_CloseSceneFilters.
    /// </summary>
    private void Anim_StartSceneFilters()
    {
        if (prevState.filterBlack != currState.filterBlack)
        {
            imgBackground.gameObject.SetActive(true);
            // Turning black off tints both layers white, which replaces any black tint set
            // earlier.
            sprBackground.color = currState.filterBlack ? Color.black : Color.white;
            sprBackgroundBlurred.color = currState.filterBlack ? Color.black : Color.white;
            sprBackground.gameObject.SetActive(true);
        }

        if (prevState.filterBlackAndWhite != currState.filterBlackAndWhite)
        {
            cameraGrayscale.enabled = currState.filterBlackAndWhite;
        }

        if (prevState.filterFlashback != currState.filterFlashback)
        {
            cameraSepiaTone.enabled = currState.filterFlashback;
            cameraColorCorrectionCurves[0].enabled = currState.filterFlashback;
        }

        if (prevState.filterBlur != currState.filterBlur && currState.filterBlur)
        {
            BlurIn();
        }

        if (prevState.filterBlood != currState.filterBlood)
        {
            sprBlood.enabled = currState.filterBlood;
            cameraColorCorrectionCurves[1].enabled = currState.filterBlood;
        }

        if (prevState.filterTrauma != currState.filterTrauma)
        {
            cameraBlurOptimized.enabled = currState.filterTrauma;
            if (currState.filterTrauma)
            {
                // First jitter after 0.5 s, then every 0.5 s until cancelled.
                InvokeRepeating("TraumaEffect", 0.5f, 0.5f);
            }
        }

        if (prevState.filterDrunk != currState.filterDrunk && currState.filterDrunk)
        {
            BlurIn();
            // The blur fades in first; the drunk jitter starts 1 s later.
            Invoke("InitDrunkEffect", 1f);
        }
    }

    /// <summary>
    /// Each trauma tick tweens the camera blur to a random size in 0 to 3 over the 0.5 s tick. Both
    /// background layers move together to a random offset of up to ±0.12.
    /// </summary>
    private void TraumaEffect()
    {
        float bS = UnityEngine.Random.Range(0.0f, 3.0f);
        DOTween.To(() => cameraBlurOptimized.blurSize, (x) => cameraBlurOptimized.blurSize = x, bS, 0.5f);



        float posX = UnityEngine.Random.Range(-0.12f, 0.12f);
        float posY = UnityEngine.Random.Range(-0.12f, 0.12f);

        imgBackground.transform.DOLocalMoveX(posX, 0.25f);
        imgBackground.transform.DOLocalMoveY(posY, 0.25f);

        imgBackgroundBlurred.transform.DOLocalMoveX(posX, 0.25f);
        imgBackgroundBlurred.transform.DOLocalMoveY(posY, 0.25f);
    }

    /// <summary>
    /// Jitter offsets are added to these captured centres, so repeated steps stay around the start
    /// positions.
    /// </summary>
    public void InitDrunkEffect()
    {
        for (int i = 0; i < MAX_CHARACTERS; i++)
        {
            drunkCharacterLocation[i] = imgCharacter[i].transform.localPosition;
        }
        InvokeRepeating("DrunkEffect", 0.33f, 0.33f);
    }

    /// <summary>
    /// Each drunk tick sets a random blurred-layer alpha and moves the sharp layer up to ±0.12 and
    /// the blurred layer up to ±0.3, independently. All characters share one offset of up to ±0.12.
    /// </summary>
    public void DrunkEffect()
    {
        float bB = UnityEngine.Random.Range(0.0f, 1.0f);
        sprBackgroundBlurred.DOColor(new Color(1, 1, 1, bB), ANIM_TIME_CHARACTER_FADE_OUT).SetEase(global::DG.Tweening.Ease.Linear);

        float posX = UnityEngine.Random.Range(-0.12f, 0.12f);
        float posY = UnityEngine.Random.Range(-0.12f, 0.12f);

        float posBX = UnityEngine.Random.Range(-0.3f, 0.3f);
        float posBY = UnityEngine.Random.Range(-0.3f, 0.3f);

        imgBackground.transform.DOLocalMoveX(posX, 0.25f);
        imgBackground.transform.DOLocalMoveY(posY, 0.25f);

        imgBackgroundBlurred.transform.DOLocalMoveX(posBX, 0.25f);
        imgBackgroundBlurred.transform.DOLocalMoveY(posBY, 0.25f);

        float posChX = UnityEngine.Random.Range(-0.12f, 0.12f);
        float posChY = UnityEngine.Random.Range(-0.12f, 0.12f);


        for (int i = 0; i < MAX_CHARACTERS; i++)
        {
            imgCharacter[i].transform.DOLocalMoveX(drunkCharacterLocation[i].x + posChX, ANIM_TIME_CHARACTER_FADE_OUT);
            imgCharacter[i].transform.DOLocalMoveY(drunkCharacterLocation[i].y + posChY, ANIM_TIME_CHARACTER_FADE_OUT);
        }
    }

    /// <summary>
    /// Recentres both background layers at x and y = 0, keeping their z.
    /// </summary>
    private void CancelDrunkEffect()
    {
        imgBackground.transform.localPosition = new Vector3(0, 0, imgBackground.transform.localPosition.z);
        imgBackgroundBlurred.transform.localPosition = new Vector3(0, 0, imgBackgroundBlurred.transform.localPosition.z);
    }

    private void CancelTraumaEffect()
    {
        imgBackground.transform.localPosition = new Vector3(0, 0, imgBackground.transform.localPosition.z);
        imgBackgroundBlurred.transform.localPosition = new Vector3(0, 0, imgBackgroundBlurred.transform.localPosition.z);
    }

    /// <summary>
    /// Final phase: creates or updates slots, applies zoom and scroll, and starts the focused
    /// character's speak animation.
    /// </summary>
    public void Anim_SceneAnimNew()
    {
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            if (currState.chName[i].Length > 0)
            {
                if (currState.isAnim[i])
                {
                    //create new animaiton objects
                    if (!currState.chName[i].Equals(prevState.chName[i]))
                    {

                        GameObject parentGameObjectMul = imgCharacter[0].transform.parent.gameObject;
                        // For animations[i] "X", this loads Resources "NpcAnimations/X_anim". A
                        // missing resource only logs, leaving the slot without an object.
                        string npcAnimName = "NpcAnimations/" + currState.animations[i] + "_anim";

                        UnityEngine.Object obj = Resources.Load(npcAnimName);
                        if (obj != null)
                        {
                            GameObject npcAnimObject = (GameObject)Instantiate(obj);
                            npcAnimObject.gameObject.transform.parent = parentGameObjectMul.transform;
                            npcAnimObject.transform.position = new Vector3(
                                baseLocCharacter[i].x,
                                npcAnimObject.transform.position.y,
                                npcAnimObject.transform.position.z);
                            // Overwritten by each new instance, so the last Spine character
                            // created sets the y for every ZoomOut.
                            baseLocAnimCharacter_y = npcAnimObject.transform.position.y;

                            npcAnimObject.transform.localScale = baseAnimScale[i];
                            SkeletonAnimation param = npcAnimObject.GetComponent<SkeletonAnimation>();
                            animCharacter[i] = param;
                            animCharacter[i].loop = true;
                            animCharacter[i].AnimationName = "stay";
                            // Starts invisible in the looping "stay" animation, then fades in over
                            // 1 s.
                            animCharacter[i].skeleton.a = 0;

                            DG.Tweening.DOTween.To(() => param.skeleton.a, (x) => param.skeleton.a = x, 1, ANIM_TIME_CHARACTER_FADE_IN);
                        }
                        else
                        {
                            Debug.Log("CAN'T FIND npcAnimName=" + npcAnimName);
                        }
                    }
                }
                else
                {
                    // Same character with a different sprite: a clone keeps showing the old sprite
                    // and fades it out while the slot switches to the new one.
                    if (spRenderer[i].sprite != currState.sp[i] &&
                        currState.chName[i].Equals(prevState.chName[i]))
                    {
                        DuplicateStaticCharacterToFadeOutPreviousSprite(i);
                    }


                    spRenderer[i].sprite = currState.sp[i];
                    spRenderer[i].gameObject.SetActive(true);

                    // New character: starts transparent, fades in over 1 s, and is rescaled from
                    // the sprite height. With factor 1 and a 1500 px texture, d = 0.765.
                    if (!currState.chName[i].Equals(prevState.chName[i]))
                    {
                        spRenderer[i].color = new Color(1, 1, 1, 0);
                        spRenderer[i].DOFade(1, ANIM_TIME_CHARACTER_FADE_IN);
                        
                        if (currState.sp[i] != null && currState.sp[i].texture != null)
                        {
                            float d = wrapper.GetConfigNPCScaleFactor() * SCALE_CHARACTERS_FACTOR * 1500f / currState.sp[i].texture.height;
                            baseScale[i] = new Vector3(d, d, 1);
                            imgCharacter[i].transform.localScale = baseScale[i];
                            imgCharacter[i].transform.position = baseLocCharacter[i];
                        }
                        else
                        {
                            baseScale[i] = new Vector3(wrapper.GetConfigNPCScaleFactor() * SCALE_CHARACTERS_FACTOR, wrapper.GetConfigNPCScaleFactor() * SCALE_CHARACTERS_FACTOR, 1);
                            imgCharacter[i].transform.localScale = baseScale[i];
                            imgCharacter[i].transform.position = baseLocCharacter[i];
                        }
                    }
                }

                // The zoom was already in place before this apply, so the zoomed character snaps
                // to it instead of animating again.
                if (currState.zoomed == i &&
                    prevState.zoomed != -1)
                {
                    ApplyZoomImmediately(i);
                }
            }
        }

        // A zoom newly set on a slot animates here, after the characters exist.
        if (prevState.zoomed != currState.zoomed && currState.zoomed != -1)
        {
            ZoomIn(currState.zoomed);
        }

        ScrollToCharacter(currState.chFocus);

        Debug.Log("  prevStateCHFOCUS=" + prevState.chFocus + "  currStateCHFOCUS=" + currState.chFocus
            + "  prevStateFACE=" + prevState.face + "  currStateFACE=" + currState.face);

        // "zoom" and an empty face play as "stay" and "inlove" as "love", giving names such as
        // "love_speak".
        if (currState.face.Equals("zoom"))
        {
            currState.face = "stay";
        }
        if (currState.face.Equals("inlove"))
        {
            currState.face = "love";
        }
        if (currState.face.Length == 0)
        {
            currState.face = "stay";
        }

        // Cleared every apply; only a focused Spine character with a live object gets a speak
        // animation.
        currentSpeakAnimCharacter = null;
        int idFocus = FindCharacterIdByName(currState.chFocus);
        if (idFocus >= 0)
        {
            if (currState.isAnim[idFocus] && animCharacter[idFocus] != null)
            {
                currentSpeakAnimCharacter = animCharacter[idFocus];
                currentSpeakAnimCharacter.AnimationName = currState.face + "_speak";
            }
        }
    }

    /// <summary>
    /// Clones slot i with its current transform and parent, shows prevState's sprite on it, fades
    /// it out over 1 s and then destroys it. The clone gets the same zoom as the slot so both move
    /// together.
    /// </summary>
    private void DuplicateStaticCharacterToFadeOutPreviousSprite(int i)
    {
        var imgCharacterToFadeOut = Instantiate(imgCharacter[i]);
        imgCharacterToFadeOut.transform.SetParent(spRenderer[i].gameObject.transform.parent);
        imgCharacterToFadeOut.transform.DOMoveZ(imgCharacterToFadeOut.transform.localPosition.z - 0.1f, 0);

        SpriteRenderer prevCharRendered = imgCharacterToFadeOut.GetComponent<SpriteRenderer>();
        prevCharRendered.sprite = prevState.sp[i];

        prevCharRendered.DOFade(0, ANIM_TIME_CHARACTER_FADE_IN).OnComplete(delegate ()
        {
            Destroy(imgCharacterToFadeOut);
        });

        if (prevState.zoomed != currState.zoomed && currState.zoomed != -1)
        {
            ZoomInStaticChar(imgCharacterToFadeOut.transform, i);
        }
        if (currState.zoomed == i &&
            prevState.zoomed != -1)
        {
            ZoomInStaticImmediately(imgCharacterToFadeOut.transform, i);
        }
    }

    /// <summary>
    /// Filter setters only turn a flag on; a filter is turned off by StartAdding's Reset followed
    /// by an apply.
    /// </summary>
    public void SetFilter_Black()
    {
        currState.filterBlack = true;
    }

    public void SetFilter_Grayscale()
    {
        currState.filterBlackAndWhite = true;
    }

    public void SetFilter_Blood()
    {
        currState.filterBlood = true;
    }

    public void SetFilter_Flashback()
    {
        currState.filterFlashback = true;
    }

    public void SetFilter_Blur()
    {
        currState.filterBlur = true;
    }

    public void SetFilter_Trauma()
    {
        currState.filterTrauma = true;
    }

    public void SetFilter_Drunk()
    {
        currState.filterDrunk = true;
    }
    
    /// <summary>
    /// During the apply, a thought filter also forces blur on.
    /// </summary>
    public void SetFilter_Thought()
    {
        currState.filterThought = true;
    }

    public void EnableDisable(bool v)
    {
        gameObject.SetActive(v);
    }

    /// <summary>
    /// Clears the focus and empties the slot name, so the next apply fades that character out. The
    /// count is not reduced, so later adds go after that slot.
    /// </summary>
    public void SetHideCharacter(string chName)
    {
        currState.hideCharacterShowVoice = true;
        currState.chFocus = string.Empty;

        int n = this.FindCharacterIdByName(chName);
        if (n != -1)
        {
            currState.chName[n] = string.Empty;
        }
    }

    public void CleanForEndOfChapter(
     )
    {
        Sprite sp = Resources.Load<Sprite>("Default/chapter-background");
        GameSceneView.Instance.SetBackground(sp);
        currState.spBackground = null;

        // Deactivates the blurred layer at once, without BlurOut's fade.
        sprBackgroundBlurred.gameObject.SetActive(false);
    }

    /// <summary>
    /// Read by Anim_SceneAnimNew to choose the speak animation.
    /// </summary>
    public void SetFace(string face)
    {
        currState.face = face;
    }

    /// <summary>
    /// Strips the "_speak" suffix to return to the base animation; "love_speak" becomes "love". A
    /// name without the suffix is left unchanged.
    /// </summary>
    public void StopSpeakAnimation()
    {
        if (currentSpeakAnimCharacter != null)
        {
            string animationName = currentSpeakAnimCharacter.AnimationName;
            int speakIndex = currentSpeakAnimCharacter.AnimationName.IndexOf("_speak");
            if (speakIndex >= 0)
            {
                animationName = animationName.Substring(0, speakIndex);
                currentSpeakAnimCharacter.AnimationName = animationName;
            }
        }
    }

    /// <summary>
    /// Destroys every Spine object at once and recentres the background. Called from CustomDone and
    /// scheduled by name 2 s into a background out-transition.
    /// </summary>
    public void RemoveAnimationObjects()
    {
        for (int i = 0; i < MAX_CHARACTERS; ++i)
        {
            if (animCharacter[i] != null)
            {
                animCharacter[i].gameObject.transform.parent = null;
                Destroy(animCharacter[i].gameObject);
                animCharacter[i] = null;
            }
        }
        ClearBackgroundParallax();
    }
    /// <summary>
    /// Recentres only when the screen has become landscape.
    /// </summary>
    private void OnRotationChanged()
    {
        if (isLandscapeMode)
        {
            ClearBackgroundParallax();
        }
    }

    /// <summary>
    /// Stops the pan and puts both layers at x = 0, or at x = 6 for parallaxType 2 in portrait,
    /// where EnableBackgroundParallaxNPC2 slides from. Y and z come from this view's own transform.
    /// </summary>
    public void ClearBackgroundParallax()
    {
        // Kills running tweens on both layers without their completion callbacks, which ends the
        // parallax callback loop.
        DG.Tweening.ShortcutExtensions.DOKill(imgBackground.transform, false);
        DG.Tweening.ShortcutExtensions.DOKill(imgBackgroundBlurred.transform, false);
        Vector3 currentPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
        if (currState.parallaxType == 2 && !isLandscapeMode)
        {
            currentPosition.x = 6;
        }
        imgBackground.transform.localPosition = currentPosition;
        imgBackgroundBlurred.transform.localPosition = currentPosition;
        // The next ping-pong leg then heads to x = 6.
        parallaxDir = 1;
    }

    /// <summary>
    /// Ping-pongs the background between x = -6 and x = 6 every 25 s. Both tweens call back when
    /// they complete; each leg first kills the running one of both layers, so a leg is started once.
    /// </summary>
    public void EnableBackgroundParallaxNPC1()
    {
        DG.Tweening.ShortcutExtensions.DOKill(imgBackground.transform, false);
        DG.Tweening.ShortcutExtensions.DOKill(imgBackgroundBlurred.transform, false);
        if (0 == parallaxDir)
        {
            ShortcutExtensions.DOMoveX(imgBackground.transform, -6f, 25f)
            .OnComplete(() =>
            {
                parallaxDir = 1;
                EnableBackgroundParallaxNPC1();
            });

            ShortcutExtensions.DOMoveX(imgBackgroundBlurred.transform, -6f, 25f)
             .OnComplete(() =>
             {
                 parallaxDir = 1;
                 EnableBackgroundParallaxNPC1();
             });
        }
        else
        {
            ShortcutExtensions.DOMoveX(imgBackground.transform, 6f, 25f)
                .OnComplete(() =>
                {
                    parallaxDir = 0;
                    EnableBackgroundParallaxNPC1();
                });
            ShortcutExtensions.DOMoveX(imgBackgroundBlurred.transform, 6f, 25f)
                .OnComplete(() =>
                {
                    parallaxDir = 0;
                    EnableBackgroundParallaxNPC1();
                });
        }
    }



    /// <summary>
    /// Slides both layers to world x = 0 over 5 s once; the empty callbacks schedule nothing
    /// further.
    /// </summary>
    public void EnableBackgroundParallaxNPC2()
    {
        ShortcutExtensions.DOMoveX(imgBackground.transform, 0f, 5f)
        .OnComplete(() =>
        {
        });

        ShortcutExtensions.DOMoveX(imgBackgroundBlurred.transform, 0f, 5f)
     .OnComplete(() =>
     {
     });
    }

    /// <summary>
    /// Scheduled by name 2 s after a new background. Type 1 starts the ping-pong, type 2 slides in
    /// portrait or recentres in landscape, and other types do nothing.
    /// </summary>
    public void EnableBackgroundParallax()
    {
        if (currState.parallaxType == 1)
        {
            EnableBackgroundParallaxNPC1();
        }
        if (currState.parallaxType == 2)
        {
            if (Screen.width > Screen.height)
            {
                ClearBackgroundParallax();
            }
            else
            {
                EnableBackgroundParallaxNPC2();

            }
        }
    }

    public void SetBackgroundParallaxType(int parallaxType)
    {
        currState.parallaxType = parallaxType;
    }

    /// <summary>
    /// Polls the screen size every frame and recomputes the orientation only when the size changed.
    /// </summary>
    private void Update()
    {
        resTmp.x = Screen.width;
        resTmp.y = Screen.height;
        if (!res.Equals(resTmp))
        {
            res.x = resTmp.x;
            res.y = resTmp.y;
            UpdateLandscapeFlag();
        }
    }

    /// <summary>
    /// Sets the flag directly without calling OnRotationChanged; a square screen counts as
    /// portrait.
    /// </summary>
    private void InitLandscapeFlag()
    {
        res.x = Screen.width;
        res.y = Screen.height;
        isLandscapeMode = res.x > res.y;
    }

    /// <summary>
    /// Recomputes the orientation, then lets OnRotationChanged recentre the background if the
    /// screen is now landscape.
    /// </summary>
    private void UpdateLandscapeFlag()
    {
        isLandscapeMode = res.x > res.y;
        OnRotationChanged();
    }



    #endregion
}
