/*
 * Restarts a game by reloading the scene named SceneGame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameSceneManager : MonoBehaviour {
    
	// Use this for initialization
	void Start () {
		
	}

    public void OnRestart()
    {
        SceneManager.LoadScene("SceneGame");
    }
}
