/*
 * Slides a combo panel off screen and stops its background particle emission; the inSide flag
 * makes hiding do nothing when the panel is already out.
 */
using UnityEngine;
using UnityEngine.UI;

public class Combo : MonoBehaviour
{
    public Transform inTrans;
    public Transform outTrans;
    public GameObject star;
    public GameObject panelCombo;

    public Text comboText;
    public Color[] starColor;

    // FX
    public ParticleSystem comboBGFX;

    // 인사이드 아웃사이드 state
    bool inSide = false;


    public void ShowCombo(int combo)
	{
    }

    public void HideCombo()
    {
        // 글씨 감추는 부분
        if(inSide)
        {
            inSide = false;

            // 부드러운 등장을위해 잔여 운동값 초기화
            iTween.Stop(panelCombo);

            iTween.MoveTo(panelCombo, iTween.Hash("position", outTrans.position, "time", 0.2f, "easetype", "easeOutQuad"));

            // 불꽃 이펙트
            ParticleSystem.EmissionModule em = comboBGFX.emission;
            // Disabling emission stops only new particles; ones already emitted finish their
            // lifetime.
            em.enabled = false;
        }
    }

}
