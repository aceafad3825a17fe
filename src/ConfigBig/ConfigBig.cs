namespace ConfigBig
{
    /// <summary>
    /// JsonUtility fills a nested class only when it carries Serializable, so keep the attribute on
    /// each section.
    /// </summary>
    [System.Serializable]
    public class Gameplay
    {
        public int chapter;
    }

    [System.Serializable]
    public class Incentive
    {
        public int download;
    }

    [System.Serializable]
    public class NpcsAnimated
    {
        public bool enable;
    }

    [System.Serializable]
    public class Dressing
    {
        public bool enable;
    }

    [System.Serializable]
    public class Mediation
    {
        public Admob admob;
    }

    [System.Serializable]
    public class Links
    {
        public string actu;
    }
}
