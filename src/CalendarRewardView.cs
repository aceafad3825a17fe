using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of the reward calendar on the free rewards screen (normal and gray prefabs): the
/// day's name and the amount it gives.
/// </summary>
public class CalendarRewardView : MonoBehaviour
{
    [SerializeField]
    private Text txtName;
    [SerializeField]
    private Text txtReward;

    public void Init(string name, int reward)
    {
        txtName.text = name;
        txtReward.text = reward.ToString();
    }
}
