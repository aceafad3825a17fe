// Stand-in for OldMoatGames.AnimatedGifPlayer: the loading animation's component; the game calls none of its members, so it shows nothing.
using UnityEngine;

namespace OldMoatGames
{
    public class AnimatedGifPlayer : MonoBehaviour
    {
    }
}
