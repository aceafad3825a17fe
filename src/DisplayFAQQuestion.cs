/*
 * Shows one FAQ entry. It passes the item's name, description, a layout index and a send-method
 * name to the support sub-screen when tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayFAQQuestion : MonoBehaviour
{
    GetContactFAQ.Item item;

    public Text txtDescription;
    int index;
    string method;

    public void DisplayFAQData(GetContactFAQ.Item item)
    {
        this.item = item;
        txtDescription.text = this.item.name;
        // show_button true gives index 0, otherwise 1; item id 1 sends through ContactSend and
        // every other id through ReportSend.
        index = item.show_button == true ? 0 : 1;
        method = (item.id == 1) ? "ContactSend" : "ReportSend";

        txtDescription.GetComponent<CustomizeUI>().UpdateColors();
    }

    public void SupportSubScreenClickEvent()
    {
        SupportSubScreen.instance.EnableSubScreen(index, item.name, item.description, method);
        SupportSubScreen.instance.OpenSubSupportScreen();
    }
}
