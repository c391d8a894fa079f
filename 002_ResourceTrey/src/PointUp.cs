using UnityEngine;
using UnityEngine.UI;

public class PointUp : MonoBehaviour
{
    public Text pointText;
    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Destroys the whole object, so whatever ends the point animation must call this once it has
    /// finished.
    /// </summary>
    public void EndAni()
    {
        Destroy(this.gameObject);
    }
}
