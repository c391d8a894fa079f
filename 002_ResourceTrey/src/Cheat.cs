/*
 * Debug actions that edit TotalManager user data directly, save it, and reload SceneGame whenever
 * progress changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Cheat : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    public void CheatScore(int score)
    {
        // Changes the static points per match for the rest of the session; nothing is saved.
        Define.SCORE_PER_MATCH = score;
    }

    public void AddItem(int item)
    {
        // item indexes the items array, so it must be a valid slot; this adds 100 and refreshes
        // the item display.
        TotalManager.instance.userData.items[item] += 100;
        TotalManager.instance.userData.Save();
        PlayManager.Instance.UpdateItem();
    }

    public void SkipAge()
    {
        // Advances only while below SPACE_AGE. The new age starts at landmark 0 with 0 points and
        // becomes the selected age.
        if (TotalManager.instance.userData.curAge < Age.TYPE.SPACE_AGE)
        {
            TotalManager.instance.userData.curAge = ++TotalManager.instance.userData.curAge;
            TotalManager.instance.userData.curLandmark = 0;
            TotalManager.instance.userData.curLandmarkPoint = 0;
            TotalManager.instance.userData.selectedAge = TotalManager.instance.userData.curAge;
            TotalManager.instance.userData.Save();
            SceneManager.LoadScene("SceneGame");
        }
    }

    public void SkipLandMark()
    {
        // Landmarks go up to 8. Below 8, this moves to the next landmark with points reset; at 8,
        // it sets the points to 9999999 instead; above 8, it does nothing.
        if (TotalManager.instance.userData.curLandmark < 8)
        {
            TotalManager.instance.userData.curLandmark += 1;           
            TotalManager.instance.userData.curLandmarkPoint = 0;
            TotalManager.instance.userData.Save();
            SceneManager.LoadScene("SceneGame");
        }
        else if(TotalManager.instance.userData.curLandmark == 8)
        {
            TotalManager.instance.userData.curLandmarkPoint = 9999999;
            TotalManager.instance.userData.Save();
            SceneManager.LoadScene("SceneGame");
        }
    }

    public void DoubleScore()
    {
        // Sets the double-point count to 10 without saving.
        TotalManager.instance.userData.cntDoublePoint = 10;
    }
    public void Close()
    {
        Destroy(this.gameObject);
    }


}
