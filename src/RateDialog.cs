/*
 * Decides on each Awake whether to show a rate panel using two prefs: RateNumber counts launches,
 * and RateDialog stores the last answer (0 none, 1 yes, 2 no, 3 later). The panel shows from the
 * second launch while no answer is stored. After No it returns on the launch where the count
 * becomes 10, and after Remind later when it becomes 4; each time the count resets to 1 and the
 * answer to 0. Yes stores 1, which keeps it hidden. The other methods open store pages or share a
 * link built from packageName and developerName.
 */
using UnityEngine;

public class RateDialog : MonoBehaviour {

    public string packageName;
    public string developerName;
    public GameObject RatePanel;

    void Awake()
    {
        // This is the count before this launch. The incremented value is saved before the No and
        // later checks, so those compare against this launch's number.
        int numA = PlayerPrefs.GetInt("RateNumber", 0);

        RatePanel.SetActive(false);

        if (PlayerPrefs.GetInt("RateNumber", 0) >= 1 && PlayerPrefs.GetInt("RateDialog", 0) == 0)
        {
            RatePanel.SetActive(true);
        }

        numA++;

        PlayerPrefs.SetInt("RateNumber", numA);

        if (packageName != null)
            PlayerPrefs.SetString("packagename", packageName);
        else
            PlayerPrefs.SetString("packagename", " ");

        if (developerName != null)
            PlayerPrefs.SetString("developername", developerName);
        else
            PlayerPrefs.SetString("developername", " ");

        if (PlayerPrefs.GetInt("RateDialog", 0) == 1)
        {
            RatePanel.SetActive(false);
        }

        if (PlayerPrefs.GetInt("RateNumber", 0) == 10 && PlayerPrefs.GetInt("RateDialog", 0) != 1)
        {
            if (PlayerPrefs.GetInt("RateDialog", 0) == 2)
            {
               RatePanel.SetActive(true);
               PlayerPrefs.SetInt("RateNumber", 1);
               PlayerPrefs.SetInt("RateDialog", 0);
            }
        }

        if (PlayerPrefs.GetInt("RateNumber", 0) == 4 && PlayerPrefs.GetInt("RateDialog", 0) != 1 )
        {
            if (PlayerPrefs.GetInt("RateDialog", 0) == 3)
            {
                RatePanel.SetActive(true);
                PlayerPrefs.SetInt("RateNumber", 1);
                PlayerPrefs.SetInt("RateDialog", 0);
            }
        }
    }

    public void ClickYes()
    {
        RateUs();

        RatePanel.SetActive(false);

        PlayerPrefs.SetInt("RateDialog", 1);
    }

    public void ClickNo()
    {
        RatePanel.SetActive(false);

        PlayerPrefs.SetInt("RateDialog", 2);
    }

    public void ClickRemindMeLater()
    {
        RatePanel.SetActive(false);

        PlayerPrefs.SetInt("RateDialog", 3);
    }

    public void Reset()
    {
        PlayerPrefs.DeleteAll();
    }

    public void Share()
    {
        MobileNative.ShareMessage("Download this FREE game: \nhttps://play.google.com/store/apps/details?id=" + packageName);
    }

    public void MoreGames()
    {
        Application.OpenURL("market://search?q=pub:" + developerName);
    }

    public void RateUs()
    {
        Application.OpenURL("market://details?id=" + packageName);
    }
}
