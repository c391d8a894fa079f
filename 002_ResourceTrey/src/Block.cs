/*
 * A board tile that keeps its grid cell and pairKey, puts itself into BoardManager.blocks on
 * SetPosition, and passes taps to BoardManager.SelectBlock. Its other methods flip, reverse,
 * shake, focus and widen the collider for visuals, and ChangeTimeBlock and ChangePointBlock turn
 * it into a special tile. Remove clears its grid slot and destroys it a moment later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Block : MonoBehaviour {
    

    /// <summary>
    /// y is the row and x the column, in the order used by blocks[y, x] and blocksPosition[y, x].
    /// </summary>
    public int y, x;
    /// <summary>
    /// The time and point conversions set fixed keys 100 and 101.
    /// </summary>
    public int pairKey;

    public enum TYPE
    {
        NORMAL,             //일반
        UNBREAK,            //방어
        TIME_UP,            //시간증가
        POINT_UP,           //점수증가
        SCERET,             //뒷면에 아이이미지
        SHUFFLE,            //섞기
        REVERSE,            //뒤집기
        BUBBLE,             //버블

    };

    public TYPE type;

    public Vector3 positionOri;

    public GameObject imgSide;
    public GameObject imgFront;
    public GameObject imgSceret;
    
    /// <summary>
    /// Angle that builds up over calls; each Reverse adds 180, so an even number of calls returns
    /// to a multiple of 360.
    /// </summary>
    float reverseVal;

	public void Start () {
        if (type == TYPE.SCERET)
        {
            imgSceret.SetActive(false);
        }
	}

    public void Reverse(bool isAni = true)
    {
        reverseVal += 180;
        if (isAni)
        {
            iTween.RotateTo (imgFront, iTween.Hash ("z", reverseVal, "time", 0.5f, "easetype", "easeInQuad"));
        }
        else
        {
            imgFront.transform.localRotation = Quaternion.Euler (0, 0, reverseVal);
        }

        // Example: after one call the angle is 180 and the face is raised 0.06; after two it is
        // 360 and the offset returns to zero.
        if (reverseVal % 360 == 0)
        {
            imgFront.transform.localPosition = Vector3.zero;
        }
        else
        {
            imgFront.transform.localPosition = new Vector3(0,0.06f,0);
        }
    }

    public void Remove(bool isMatch = true)
    {
        // The grid slot is cleared and the collider turned off right away, so for the 0.1 s before
        // Destroy the tile can no longer be found or tapped.
        BoardManager.Instance.blocks[y, x] = null;

        gameObject.GetComponent<Collider2D>().enabled = false;

        GameObject fx = Instantiate(FxManager.Instance.FxHit);
        fx.transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        Destroy (gameObject, 0.1f);
    }

    public void ChangeTimeBlock()
    {
        pairKey = 100;
        type = TYPE.TIME_UP;
        imgFront.GetComponent<SpriteRenderer>().sprite = BoardManager.Instance.timeBlock;

        // Replays the flip animation at once so the new face is revealed.
        Flip(0);

        GameObject fx = Instantiate(FxManager.Instance.FxHitCombo);
        fx.transform.position = transform.position;
    }

    public void ChangePointBlock()
    {
        pairKey = 101;
        type = TYPE.POINT_UP;
        imgFront.GetComponent<SpriteRenderer>().sprite = BoardManager.Instance.pointBlock;

        Flip(0);

        GameObject fx = Instantiate(FxManager.Instance.FxHitCombo);
        fx.transform.position = transform.position;
    }


    //셔플블럭 되었을때 흔들리는 효과
    public void Shake ()
    {
        iTween.ShakeRotation(gameObject, iTween.Hash("z", 10, "time", 1f));
    }



    public void LookAtMe()
    {
		iTween.ShakeRotation (gameObject, iTween.Hash ("z", 10, "time", 1f));
		// The pingPong scale loops until ForgetMe stops iTween and resets the scale to 0.5.
		iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(0.35f,0.35f,1) , "time", 0.5f , "looptype" , "pingPong" , "easetype" , "easeInQuad"));
    }

    public void ForgetMe()
    {
        iTween.Stop(gameObject);
        transform.localScale = new Vector3(0.5f, 0.5f , 1);
    }

    public void FocusMe()
    {
        // The tile is raised 0.7, enlarged and drawn above the others; UnfocusMe reverses each of
        // these changes.
        transform.position = BoardManager.Instance.blocksPosition[y,x] + new Vector3(0, 0.7f, 0);
        transform.localScale = new Vector3(0.7f,0.7f, 1f);
        imgFront.GetComponent<SpriteRenderer>().sortingOrder = 3;
        imgSide.GetComponent<SpriteRenderer>().sortingOrder = 2;
    }

    public void UnfocusMe()
    {
        transform.position = BoardManager.Instance.blocksPosition[y, x];
        transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        imgFront.GetComponent<SpriteRenderer>().sortingOrder = 0;
        // The side sorting order grows with y+x; for example, y=2 and x=3 gives -95, so tiles
        // further along draw over earlier ones.
        imgSide.GetComponent<SpriteRenderer>().sortingOrder = -100+y+x;
    }


    public void ScaleCollision(bool isWide)
    {
        if (isWide)
        {
            // Wide mode doubles the collider and moves the tile forward one unit, while the side
            // image moves back one unit to stay at its old depth.
            transform.position = BoardManager.Instance.blocksPosition[y, x] + new Vector3(0,0, -1);
            imgSide.transform.localPosition = new Vector3(0, 0, 1);
            gameObject.GetComponent<BoxCollider2D>().size = new Vector2(2.4f, 3f);
        }
        else
        {
            transform.position = BoardManager.Instance.blocksPosition[y, x] + new Vector3(0, 0, 0);
            imgSide.transform.localPosition = new Vector3(0, 0, 0);
            gameObject.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.5f);
        }
    }

    public void Flip(float delay)
    {
        StartCoroutine(_Flip(delay));
    }

    IEnumerator _Flip(float delay)
    {
        yield return new WaitForSeconds (delay);
		GetComponent<Animator>().SetTrigger("flip");
        // For a secret tile, half a second after the flip the hidden image grows from zero to full
        // size over 0.4 s; Start hides it beforehand.
        if (type == TYPE.SCERET)
        {
            yield return new WaitForSeconds(0.5f);
            imgSceret.transform.localScale = Vector3.zero;
            imgSceret.SetActive(true);
            iTween.ScaleTo(imgSceret, iTween.Hash("scale", Vector3.one , "time" , 0.4f));
        }
        
    }


    public void SetPosition(int _x, int _y)
    {
        x = _x;
        y = _y;
        gameObject.transform.SetParent(BoardManager.Instance.board.transform);
        gameObject.transform.position = BoardManager.Instance.blocksPosition[y, x];
        // Saves the grid position as the tile's resting position before it is entered in the board
        // grid.
        positionOri = gameObject.transform.position;
        BoardManager.Instance.blocks[y, x] = this;
    }

    // Unity sends a tap on the tile's collider here.
    void OnMouseDown()
    {
        BoardManager.Instance.SelectBlock(this);
    }

    

}
