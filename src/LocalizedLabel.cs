/*
 * Fills a UI Text with strings from LocalizationManager. If the Text's initial content starts with
 * "!!", the rest is a template, and the pieces between "$$" markers are keys. Otherwise the
 * serialized localizedKey is looked up and, by default, uppercased. Awake captures the template
 * once, so later refreshes rebuild from it, not from text already translated. The text refreshes
 * in OnEnable when the dictionary is loaded, and on each OnLoadGameData event while the object is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using Welsano.Localization;

public class LocalizedLabel : MonoBehaviour
{
    public LocalizedLabel() { }

    [SerializeField]
    private string localizedKey;

    private Text textComponent;
    private bool stringParseTranslation = false;
    private string stringParseText;

    /// <summary>
    /// Applies only to the single-key mode; template results keep their case.
    /// </summary>
    [SerializeField]
    private bool shouldCapitalize = true;

    void Awake()
    {

        // Subscribes here and unsubscribes in OnDestroy, so the event stops calling into this
        // component once it is destroyed.
        ActionEvents.OnLoadGameData += HandleOnLoadGameData;


        textComponent = this.gameObject.GetComponent<Text>();

        if (textComponent != null)
        {
            if(textComponent.text.StartsWith("!!"))
            {
                stringParseTranslation = true;
                stringParseText = textComponent.text.Substring(2);
            }
        }
    }

    void OnEnable()
    {

        if (LocalizationManager.Instance.IsDictionaryLoaded())
        {
            SetTextFromKey();
        }
    }

    void OnDestroy()
    {
        ActionEvents.OnLoadGameData -= HandleOnLoadGameData;


    }
    void SetTextFromKey()
    {
        if (stringParseTranslation == true)
        {
            string val = string.Empty;
            // Odd-indexed pieces are keys. Example: "Hi $$NAME$$ now" splits into ["Hi ", "NAME",
            // " now"], giving "Hi " + the value for NAME + " now". A template starting with a key
            // yields an empty first piece.
            string[] results = stringParseText.Split(new string[] { "$$" }, System.StringSplitOptions.None);
            for(int i=0;i< results.Length;i++)
            {
                if( (i % 2) == 0)
                {
                    val +=  results[i];
                }
                else
                {
                    val += LocalizationManager.Instance.GetValueForKey(results[i]);
                }
            }


            if (textComponent == null)
            {
                // Looked up again here in case Awake found no Text component.
                textComponent = this.gameObject.GetComponent<Text>();
            }
            textComponent.text = val;
        }
        else if (localizedKey.Length > 0)
        {
            string val = LocalizationManager.Instance.GetValueForKey(localizedKey);
            if (shouldCapitalize)
            {
                val = val.ToUpper();
            }

            if (textComponent == null)
            {
                textComponent = this.gameObject.GetComponent<Text>();
            }
            textComponent.text = val;
        }
        else
        {
            // Reached when there is no template and the key is empty. Nothing changes except a
            // warning with the object's hierarchy path.
            Debug.LogWarning("Localization key for gameobject: " + this.gameObject.name + " is missing (" + GetGameObjectPath(this.gameObject) + ")");
        }
    }

    /// <summary>
    /// Gets the game object path.
    /// </summary>
    /// <example>
    /// <code>
    /// GameObject child1, grandChild, greatGrandChild;
    /// child1 = parent.transform.Find("child1").gameObject;
    /// grandChild = child1.transform.Find("grandChild").gameObject;
    /// greatGrandChild = grandChild.transform.Find("greatGrandChild").gameObject;
    /// Debug.Log(this.GetGameObjectPath(greatGrandChild));
    /// //          "/parent/child1/grandChild/greatGrandChild"
    /// 
    /// </code>
    /// </example>
    /// <returns>The game object path.</returns>
    /// <param name="obj">The GameObject component</param>
    public static string GetGameObjectPath(GameObject obj)
    {
        // Walks from the object up to the root, prepending each parent's name with a slash.
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }

    private void HandleOnLoadGameData()
    {
        // activeSelf checks only this object's own flag, so a label under an inactive parent still
        // refreshes.
        if (this.gameObject != null && this.gameObject.activeSelf == true)
        {
            SetTextFromKey();
        }
    }
}
