using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The age pages' swiper: a swipe to the left or right moves the ScrollRect's content one page,
/// and the page that the player's swipe or NextScreen reaches selects its age.
/// </summary>
public class ScrollSnapRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    // Sideways pixels a drag must travel to turn the page.
    const float SWIPE_MIN = 50f;
    const float SNAP_SPEED = 10f;

    ScrollRect scrollRect;
    int curPage;
    float target;
    bool isMoving;
    float dragStartX;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    /// <summary>
    /// Pages are the content's children, laid out from left to right.
    /// </summary>
    public void SetPage(int page, bool animated)
    {
        int pageCount = scrollRect.content.childCount;
        curPage = Mathf.Clamp(page, 0, pageCount - 1);
        target = (float)curPage / (pageCount - 1);
        isMoving = animated;
        if (!animated)
            scrollRect.horizontalNormalizedPosition = target;
    }

    public void NextScreen()
    {
        SetPage(curPage + 1, true);
        PlayManager.Instance.SelectAge((Age.TYPE)curPage);
    }

    void Update()
    {
        if (!isMoving)
            return;
        scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, target, SNAP_SPEED * Time.deltaTime);
        if (Mathf.Abs(scrollRect.horizontalNormalizedPosition - target) < 0.001f)
        {
            scrollRect.horizontalNormalizedPosition = target;
            isMoving = false;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isMoving = false;
        dragStartX = eventData.position.x;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // A swipe to the left brings in the next page, to the right the previous one.
        float dx = eventData.position.x - dragStartX;
        int oldPage = curPage;
        scrollRect.StopMovement();
        SetPage(curPage + (dx < -SWIPE_MIN ? 1 : dx > SWIPE_MIN ? -1 : 0), true);
        if (curPage != oldPage)
            PlayManager.Instance.SelectAge((Age.TYPE)curPage);
    }
}
