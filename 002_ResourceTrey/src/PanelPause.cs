/*
 * Runs the pause menu. It toggles music and sound effects, applying each change to AudioManager
 * and saving it at once. It also offers resume, retry, new game and exit. New game and exit ask
 * for confirmation, then reset the streak and mission streak, save, and give up the game. The
 * panel is hidden rather than destroyed, so it can be shown again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelPause : MonoBehaviour
{
    public Color disableColor;
    public Color enableColor;

    public Button btnBGM;
    public Button btnSoundFX;

    void Start()
    {
        UpdateButtons();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape resumes only when no other popup is open, so an Escape meant for a
            // confirmation popup doesn't also resume the game.
            if (!PlayManager.Instance.isPopup)
            {
                OnButtonContinue();
            }
        }
    }

    public void UpdateButtons()
    {
        if (!TotalManager.instance.settingData.isBGM)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back for the button to
            // take the new color.
            ColorBlock colors = btnBGM.colors;
            colors.normalColor = disableColor;
            btnBGM.colors = colors;
        }
        else
        {
            ColorBlock colors = btnBGM.colors;
            colors.normalColor = enableColor;
            btnBGM.colors = colors;
        }

        if (!TotalManager.instance.settingData.isSoundFX)
        {
            ColorBlock colors = btnSoundFX.colors;
            colors.normalColor = disableColor;
            btnSoundFX.colors = colors;
        }
        else
        {
            ColorBlock colors = btnSoundFX.colors;
            colors.normalColor = enableColor;
            btnSoundFX.colors = colors;
        }
    }

    #region On Button

    public void OnButtonBGM()
    {
        if (TotalManager.instance.settingData.isBGM)
        {
            TotalManager.instance.settingData.isBGM = false;
        }
        else
        {
            TotalManager.instance.settingData.isBGM = true;
        }

        // The new value is applied to audio, shown on the buttons and then saved.
        AudioManager.instance.SetEnableBG(TotalManager.instance.settingData.isBGM);
        UpdateButtons();
        TotalManager.instance.settingData.Save();
    }

    public void OnButtonSoundFX()
    {
        if (TotalManager.instance.settingData.isSoundFX)
        {
            TotalManager.instance.settingData.isSoundFX = false;
        }
        else
        {
            TotalManager.instance.settingData.isSoundFX = true;
        }

        // Same order as OnButtonBGM: apply to audio, refresh the buttons, then save.
        AudioManager.instance.SetEnableFX(TotalManager.instance.settingData.isSoundFX);
        UpdateButtons();
        TotalManager.instance.settingData.Save();
    }

    public void OnButtonContinue()
    {
        PlayManager.Instance.OnResumeGame();
        // Hiding rather than destroying keeps the panel for the next pause.
        this.gameObject.SetActive(false);
    }

    public void OnButtonRetry()
    {
        // Retry reloads the scene without resetting the streak, unlike new game and exit.
        TotalManager.instance.reserveRetry = true;
        SceneManager.LoadScene("SceneGame");
    }

    public void OnButtonNewGame()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("NEW_GAME_ASK"));
        popup.SetAction(() =>
        {
            TotalManager.instance.userData.curStreak = 0;
            TotalManager.instance.mission.MissionStreak(false);
            TotalManager.instance.mission.Save();
            TotalManager.instance.userData.Save();

            // reserveRetry is set before GiveUpGame; this flag is the only difference from
            // OnButtonExit.
            TotalManager.instance.reserveRetry = true;
            PlayManager.Instance.GiveUpGame();
            this.gameObject.SetActive(false);
        }, true);
    }

    public void OnButtonExit()
    {
        CommonPopup popup = PlayManager.Instance.ShowPopup(TextLocalization.GetLocalText("ASK_EXIT_GAME"));
        popup.SetAction(() =>
        {
            TotalManager.instance.userData.curStreak = 0;
            TotalManager.instance.mission.MissionStreak(false);
            TotalManager.instance.mission.Save();
            TotalManager.instance.userData.Save();

            PlayManager.Instance.GiveUpGame();
            this.gameObject.SetActive(false);
        }, true);
    }

    #endregion
}
