/*
 * Runs the logo scene. Start shows the logo panel and starts the fade sequence, and one frame
 * later initializes the audio manager. The logo fades in, holds, fades out, and then the title
 * scene loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using UnityEngine.UI;

public class LogoSceneManager : MonoBehaviour
{
  public GameObject panelLogo;
  public Image imgLogo;

  void Start ( )
  {
    ShowOurLogos ();

    StartCoroutine ( LoadSound () );
  }

  IEnumerator LoadSound()
  {
    yield return null;
   AudioManager.instance.Init ();
  }

  void EndReached(VideoPlayer vp)
  {
    ShowOurLogos();
  }

  void ShowOurLogos()
  {
    panelLogo.SetActive(true);

    StartCoroutine ( _Logo () );
  }


  /// <summary>
  /// Each step lasts 1 second, so SceneTitle loads about 3 seconds after the panel appears.
  /// </summary>
  IEnumerator _Logo()
  {
    iTween.ValueTo ( this.gameObject, iTween.Hash( "from", new Color( 1f, 1f, 1f, 0f ), "to", Color.white, "onupdate", "_UpdateBGColor", "time", 1.0f, "onupdatetarget", this.gameObject ) );
    yield return new WaitForSeconds ( 1f );

    yield return new WaitForSeconds ( 1f );

    iTween.ValueTo ( this.gameObject, iTween.Hash( "from", new Color( 1f, 1f, 1f, 1f ), "to", new Color( 1f, 1f, 1f, 0f ), "onupdate", "_UpdateBGColor", "time", 1.0f, "onupdatetarget", this.gameObject ) );
    yield return new WaitForSeconds( 1f );

    EndLogo();
  }

  /// <summary>
  /// iTween calls this by name through onupdate, so renaming it stops the fades.
  /// </summary>
  public void _UpdateBGColor( Color newValue )
  {
    imgLogo.color = newValue;
  }

	
    void EndLogo()
  {
    SceneManager.LoadScene("SceneTitle");
  }
}
