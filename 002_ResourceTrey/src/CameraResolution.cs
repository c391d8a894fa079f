/*
 * Sets the attached camera's orthographic size from a requested size and the screen's aspect
 * ratio, never going below 5.
 */
using UnityEngine;

public class CameraResolution : MonoBehaviour
{
  const float CAMERA_SIZE = 7f;
  
  void Start ()
  {
    
  }
  
	public void Zoom ( float cameraSize )
  {
    float width = Screen.width;
    float height = Screen.height;
    float devideResolution = 1f - (width / height);

    // Portrait 1080x1920 with size 7: 0.4375 becomes 0.484 here, so the size is 14 × 0.484 ≈ 6.78.
    devideResolution = devideResolution + (0.5f - devideResolution ) * 0.75f;

    float devideCameraSize = cameraSize / 0.5f;

    float cameraSizeTemp = devideCameraSize * devideResolution;
    
    if ( cameraSizeTemp < 5 )
      cameraSizeTemp = 5;

    this.gameObject.GetComponent<Camera> ().orthographicSize = cameraSizeTemp;

  }

  
}
