using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board a round is played on: deals the tiles, joins the pairs the player taps, and runs
/// combos, time and point pairs, shuffle, hint and magic.
/// </summary>
public class BoardManager : MonoBehaviour
{
    // Difficulty 0 to 3 deals 5 to 8 rows of COLS tiles, so 15 to 24 kinds of face.
    const int ROWS_MIN = 5;
    const int COLS = 6;
    // A tile at its resting scale of 0.5 covers half its 1.2 x 1.5 collider.
    const float CELL_W = 0.6f;
    const float CELL_H = 0.75f;
    // Block.Remove destroys the tile after 0.1 s.
    const float REMOVE_TIME = 0.1f;
    const float FLIP_STEP = 0.02f;

    public GameObject board;
    public Block prefBlock;
    public Sprite[] sprBlocks;
    public Sprite timeBlock;
    public Sprite pointBlock;
    public GameObject cursorF;
    public GameObject cursorS;
    public GameObject noMoreMoves;

    [HideInInspector]
    public Block[,] blocks = new Block[0, 0];
    [HideInInspector]
    public Vector3[,] blocksPosition = new Vector3[0, 0];
    [HideInInspector]
    public int difficulty;
    [HideInInspector]
    public bool isLastBlock;

    Block selected;
    Block hintF, hintS;
    int combo;
    float lastMatchTime;
    List<Block> victoryBlocks = new List<Block>();

    // Up, right, down, left: (d + 1) % 4 and (d + 3) % 4 are the turns from d.
    static readonly int[] DY = { -1, 0, 1, 0 };
    static readonly int[] DX = { 0, 1, 0, -1 };

    private static BoardManager instance;
    public static BoardManager Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.LogError("DEV === BoardManager is null!");
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    public void InitBoard()
    {
        ClearBoard();
        combo = 0;
        isLastBlock = false;
        difficulty = Mathf.Min((int)TotalManager.instance.userData.selectedAge, Define.MAX_REMAIN_TIME.Length - 1);

        int rows = ROWS_MIN + difficulty;
        blocks = new Block[rows, COLS];
        blocksPosition = new Vector3[rows, COLS];
        for (int y = 0; y < rows; y++)
            for (int x = 0; x < COLS; x++)
                blocksPosition[y, x] = board.transform.position + new Vector3((x - (COLS - 1) / 2f) * CELL_W, ((rows - 1) / 2f - y) * CELL_H, 0);
    }

    /// <summary>
    /// A season index of 0 or more deals a full grid of pairs; -1 lays the victory tiles.
    /// </summary>
    public void FillBlocksInBoard(int index)
    {
        int rows = blocks.GetLength(0);
        if (index < 0)
        {
            // Shown by ShowVictory behind the banner; never played.
            for (int i = 0; i < rows * COLS; i++)
            {
                Block block = Instantiate(prefBlock, board.transform);
                block.imgFront.GetComponent<SpriteRenderer>().sprite = sprBlocks[Random.Range(0, sprBlocks.Length)];
                block.transform.position = blocksPosition[i / COLS, i % COLS];
                block.gameObject.SetActive(false);
                victoryBlocks.Add(block);
            }
            return;
        }

        for (int i = 0; i < rows * COLS; i++)
        {
            Block block = Instantiate(prefBlock);
            block.pairKey = i / 2;
            block.imgFront.GetComponent<SpriteRenderer>().sprite = sprBlocks[block.pairKey];
            block.SetPosition(i % COLS, i / COLS);
        }
        Block first, second;
        do
            Scatter();
        while (!FindPair(out first, out second));

        for (int i = 0; i < rows * COLS; i++)
            blocks[i / COLS, i % COLS].Flip(i * FLIP_STEP);
    }

    public void ShowVictory()
    {
        for (int i = 0; i < victoryBlocks.Count; i++)
        {
            victoryBlocks[i].gameObject.SetActive(true);
            victoryBlocks[i].Flip(i * FLIP_STEP);
        }
    }

    public void HideVictory()
    {
        foreach (Block block in victoryBlocks)
            Destroy(block.gameObject);
        victoryBlocks.Clear();
    }

    public void ClearBoard()
    {
        if (selected != null)
            Unselect();
        EndHint();
        for (int y = 0; y < blocks.GetLength(0); y++)
            for (int x = 0; x < blocks.GetLength(1); x++)
            {
                if (blocks[y, x] != null)
                    Destroy(blocks[y, x].gameObject);
                blocks[y, x] = null;
            }
        cursorF.SetActive(false);
        cursorS.SetActive(false);
        noMoreMoves.SetActive(false);
    }

    /// <summary>
    /// A tap on a tile: the first selects it, the same again unselects it, a joinable tile of the
    /// same pair removes both, and any other becomes the new first.
    /// </summary>
    public void SelectBlock(Block block)
    {
        if (PlayManager.Instance.state != PlayManager.STATE.PLAY || PlayManager.Instance.isPopup)
            return;

        if (selected == block)
        {
            Unselect();
        }
        else if (selected != null && selected.pairKey == block.pairKey && CanJoin(selected, block))
        {
            Match(selected, block);
        }
        else
        {
            if (selected != null)
                Unselect();
            selected = block;
            block.FocusMe();
            cursorF.transform.position = block.transform.position;
            cursorF.SetActive(true);
        }
    }

    void Unselect()
    {
        selected.UnfocusMe();
        selected = null;
        cursorF.SetActive(false);
    }

    /// <summary>
    /// True when a path of at most three straight segments through empty cells joins a and b; the
    /// path may run one cell outside the grid.
    /// </summary>
    public bool CanJoin(Block a, Block b)
    {
        for (int d = 0; d < DY.Length; d++)
        {
            if (Follow(a.y, a.x, d, 1, b))
                return true;
        }
        return false;
    }

    // Walks direction d from (y, x) as the segment-th segment, turning off at every empty cell.
    bool Follow(int y, int x, int d, int segment, Block b)
    {
        int rows = blocks.GetLength(0);
        while (true)
        {
            y += DY[d];
            x += DX[d];
            if (y < -1 || y > rows || x < -1 || x > COLS)
                return false;
            if (y >= 0 && y < rows && x >= 0 && x < COLS)
            {
                if (blocks[y, x] == b)
                    return true;
                if (blocks[y, x] != null)
                    return false;
            }
            if (segment < 3 && (Follow(y, x, (d + 1) % 4, segment + 1, b) || Follow(y, x, (d + 3) % 4, segment + 1, b)))
                return true;
        }
    }

    List<Block> RemainBlocks()
    {
        List<Block> list = new List<Block>();
        foreach (Block block in blocks)
        {
            if (block != null)
                list.Add(block);
        }
        return list;
    }

    bool FindPair(out Block first, out Block second)
    {
        List<Block> list = RemainBlocks();
        for (int i = 0; i < list.Count; i++)
            for (int j = i + 1; j < list.Count; j++)
            {
                if (list[i].pairKey == list[j].pairKey && CanJoin(list[i], list[j]))
                {
                    first = list[i];
                    second = list[j];
                    return true;
                }
            }
        first = second = null;
        return false;
    }

    // Moves the remaining tiles among their cells at random.
    void Scatter()
    {
        List<Block> list = RemainBlocks();
        List<int> cells = new List<int>();
        foreach (Block block in list)
        {
            cells.Add(block.y * COLS + block.x);
            blocks[block.y, block.x] = null;
        }
        foreach (Block block in list)
        {
            int k = Random.Range(0, cells.Count);
            block.SetPosition(cells[k] % COLS, cells[k] / COLS);
            block.UnfocusMe();
            cells.RemoveAt(k);
        }
    }

    /// <summary>
    /// Removes the pair and scores it; a quick pair raises the combo, and every COMBO_BONUS-th
    /// turns a remaining normal pair into a time or point pair.
    /// </summary>
    void Match(Block a, Block b)
    {
        if (selected != null)
            Unselect();
        if (a == hintF || a == hintS || b == hintF || b == hintS)
            EndHint();
        cursorS.transform.position = b.transform.position;
        cursorS.SetActive(true);

        switch (a.type)
        {
            case Block.TYPE.TIME_UP:
                PlayManager.Instance.AddTimeBlockBonus(Define.TIME_PER_TIMEBLOCK);
                Instantiate(FxManager.Instance.FxTime).transform.position = b.transform.position;
                break;
            case Block.TYPE.POINT_UP:
                PlayManager.Instance.AddScore(Define.SCORE_PER_POINTBLOCK);
                GameObject pointUp = Instantiate(FxManager.Instance.FxPointUp);
                pointUp.transform.position = b.transform.position;
                pointUp.GetComponent<PointUp>().pointText.text = "+" + Define.SCORE_PER_POINTBLOCK;
                break;
            default:
                PlayManager.Instance.AddScore(Define.SCORE_PER_MATCH);
                PlayManager.Instance.AddTimeBonus(PlayManager.Instance.is2XMode ? Define.TIME_PER_BLOCK * 2 : Define.TIME_PER_BLOCK);
                break;
        }
        a.Remove();
        b.Remove();

        combo = (combo > 0 && Time.time - lastMatchTime <= Define.COMBO_VALID_SEC) ? combo + 1 : 1;
        lastMatchTime = Time.time;
        if (combo > 1)
        {
            GameObject comboNumber = Instantiate(FxManager.Instance.FxComboNumber);
            comboNumber.transform.position = b.transform.position;
            comboNumber.GetComponent<ComboEffect>().ShowCombo(combo);
        }
        if (combo % Define.COMBO_BONUS == 0)
            MakeSpecialPair();

        Block first, second;
        isLastBlock = RemainBlocks().Count == 0;
        if (!isLastBlock && !FindPair(out first, out second))
            noMoreMoves.SetActive(true);
        StartCoroutine(_AfterRemove(isLastBlock));
    }

    void MakeSpecialPair()
    {
        List<Block> normals = RemainBlocks().FindAll(block => block.type == Block.TYPE.NORMAL);
        if (normals.Count == 0)
            return;
        Block a = normals[Random.Range(0, normals.Count)];
        Block b = normals.Find(block => block != a && block.pairKey == a.pairKey);
        if (Random.Range(0, 2) == 0)
        {
            a.ChangeTimeBlock();
            b.ChangeTimeBlock();
        }
        else
        {
            a.ChangePointBlock();
            b.ChangePointBlock();
        }
    }

    IEnumerator _AfterRemove(bool isLast)
    {
        yield return new WaitForSeconds(REMOVE_TIME);
        cursorS.SetActive(false);
        if (isLast)
        {
            // The last hit effect plays out before the season clears.
            yield return new WaitForSeconds(0.4f);
            PlayManager.Instance.ClearSeason();
        }
    }

    public void ShuffleBlocks()
    {
        if (selected != null)
            Unselect();
        EndHint();
        Block first, second;
        do
            Scatter();
        while (!FindPair(out first, out second));
        foreach (Block block in RemainBlocks())
            block.Shake();
        noMoreMoves.SetActive(false);
    }

    public void Hint()
    {
        if (FindPair(out hintF, out hintS))
        {
            hintF.LookAtMe();
            hintS.LookAtMe();
        }
        else
        {
            PlayManager.Instance.nowHint = false;
        }
    }

    void EndHint()
    {
        if (hintF != null)
        {
            hintF.ForgetMe();
            hintS.ForgetMe();
        }
        hintF = hintS = null;
        PlayManager.Instance.nowHint = false;
    }

    /// <summary>
    /// Removes one pair of the same face, whatever lies between them.
    /// </summary>
    public void MagicChain()
    {
        List<Block> list = RemainBlocks();
        if (list.Count == 0)
            return;
        Block a = list[Random.Range(0, list.Count)];
        Match(a, list.Find(block => block != a && block.pairKey == a.pairKey));
    }
}
