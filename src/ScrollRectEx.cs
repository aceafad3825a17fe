using UnityEngine.UI;

/// <summary>
/// The scroll view used by the list screens (OurGamesScreen). It is the engine's ScrollRect;
/// the screens reset it through the inherited verticalNormalizedPosition.
/// </summary>
public class ScrollRectEx : ScrollRect
{
}
