using UnityEngine;

/// <summary>
/// Profile screen: the player's name, gender and whether the city is shown to others.
/// </summary>
public class MenuUserInfo : MonoBehaviour
{
    public UIInput input_name;
    public UIToggle[] opt_gender = new UIToggle[3];
    public UIToggle opt_city;
    public UILabel lbl_city;

    public void OnMenuOpened()
    {
        input_name.value = SessionManager.GetPlayerName(false);
        opt_gender[SessionManager.GetPlayerGender(false)].value = true;
        opt_city.value = SessionManager.GetCityState();
        lbl_city.text = SessionManager.GetLocCity();
    }

    /// <summary>
    /// Closed forward, what was entered is kept and the profile counts as done.
    /// </summary>
    public void OnMenuClosed(bool forward)
    {
        if (!forward)
        {
            return;
        }

        string name = input_name.value == null ? string.Empty : input_name.value.Trim();
        if (name != string.Empty)
        {
            SessionManager.SetPlayerName(name);
        }
        for (int i = 0; i < opt_gender.Length; i++)
        {
            if (opt_gender[i].value)
            {
                SessionManager.SetPlayerGender(i);
            }
        }
        SessionManager.SetCityState(opt_city.value);
        SessionManager.SetUserInfoDone();
    }
}
