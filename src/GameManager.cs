/*
 * Runs a sliding-tile puzzle. It builds a size-by-size grid of textured quads with the
 * bottom-right tile hidden as the gap, scrambles it with random legal moves, and moves a clicked
 * tile into the gap when the two are adjacent. The pieces list is the shared board state, ordered
 * by grid slot, and each tile is named after the slot it belongs in, so a win is simply every slot
 * holding its own name. Once the first move is made, Update advances the timer, drains the score
 * by 50 a second, and shows the win or lose panel, stops the music and locks input. Public
 * methods, called from the UI, reshuffle the board or load the level scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private Transform transformGame;
    [SerializeField]
    private Transform prefabpiece;

    /// <summary>
    /// Tiles per row and column; it is set in Start before the pieces are built, since every index
    /// calculation uses it.
    /// </summary>
    private int size;
    /// <summary>
    /// List slot of the hidden tile, kept equal to where that tile sits in pieces.
    /// </summary>
    private int emptyspace;
    /// <summary>
    /// Player moves only; moves made by Shuffle are not counted.
    /// </summary>
    private int Counter = 0;
    private bool isShuffling = false;
    private int decreaseInterval = 1; // Time interval for decrease
    /// <summary>
    /// Starting score; at 50 per second it reaches 0 after 200 seconds of play, which triggers the
    /// loss.
    /// </summary>
    private float scoreCounter = 10000;

    /// <summary>
    /// Board in slot order, row*size+col; every swap reorders this list together with the tile
    /// positions.
    /// </summary>
    private List<Transform> pieces;

    public TextMeshProUGUI moveCounter;
    public TextMeshProUGUI timeElaspsed;
    public TextMeshProUGUI actualScore;
    public GameObject texts;

    private float timer;
    private float secondTimer;

    private bool allowMouseClick = true;

    public GameObject winInterface;
    public GameObject loseInterface;

    public Button reset;
    public AudioSource soundEffectsManager;
    public AudioSource musicManager;

    public AudioClip sfx1;
    public AudioClip sfx2;
    public AudioClip sfx3;

    /// <summary>
    /// Set when a win or loss stops the music, so the Next methods restart only music that was
    /// stopped.
    /// </summary>
    private bool triggerRestart = false;
    private bool startGame = false;

    private void CreateGamePieces(float gap)
    {
        // Each cell is 2*width wide inside the -1..1 local square; for size 3, column 0 centres at
        // x = -2/3 and column 2 at 2/3, and each tile is scaled to 2/3 minus the gap.
        float width = 1 / (float)size;
        for (int row = 0; row < size; row++)
        {
            for (int col = 0; col < size; col++)
            {
                Transform piece = Instantiate(prefabpiece, transformGame);
                pieces.Add(piece);
                piece.localPosition = new Vector3(-1 + (2 * width * col) + width, +1 - (2 * width * row) - width, 0);
                piece.localScale = ((2 * width) - gap) * Vector3.one;
                // The name records the solved slot, which CompletionCheck and AutoComplete compare
                // against list indices.
                piece.name = $"{(row * size) + col}";

                if ((row == size - 1) && (col == size - 1))
                {
                    emptyspace = (size * size) - 1;
                    // The last tile stays in the list but inactive, and serves as the gap.
                    piece.gameObject.SetActive(false);
                }
                else
                {
                    float halfGap = gap / 2;
                    // Reading MeshFilter.mesh gives each piece its own mesh instance, so setting
                    // UVs here leaves the other tiles unchanged.
                    Mesh mesh = piece.GetComponent<MeshFilter>().mesh;
                    Vector2[] uv = new Vector2[4];

                    // Each tile shows its own sub-rectangle of the texture, inset by half the gap,
                    // with v flipped so row 0 is the top; for size 3 and gap 0.02, row 0 col 0
                    // spans u 0.01..0.323 and v 0.677..0.99.
                    uv[0] = new Vector2((width * col) + halfGap, 1 - ((width * (row + 1)) - halfGap));
                    uv[1] = new Vector2((width * (col + 1)) - halfGap, 1 - ((width * (row + 1)) - halfGap));
                    uv[2] = new Vector2((width * col) + halfGap, 1 - ((width * row) + halfGap));
                    uv[3] = new Vector2((width * (col + 1)) - halfGap, 1 - ((width * row) + halfGap));
                    mesh.uv = uv;

                }
            }
        }
    }

    /// <summary>
    /// Moves tile i into the gap if the gap is at i + adjacent. Vertical moves pass checkcolumn =
    /// size, which no column equals, so only the gap test applies, and that test also keeps the
    /// index in range. Horizontal moves pass the column the tile may not leave from, 0 for left and
    /// size-1 for right, so a step of ±1 cannot wrap to the next row.
    /// </summary>
    private bool SwapValid(int i, int adjacent, int checkcolumn)
    {
        if ((i % size != checkcolumn) && (i + adjacent == emptyspace))
        {
            Transform shift = pieces[i];
            Transform adjaShift = pieces[i + adjacent];
            (shift.localPosition, adjaShift.localPosition) = (adjaShift.localPosition, shift.localPosition);
            (pieces[i], pieces[i + adjacent]) = (pieces[i + adjacent], pieces[i]);

            // The hidden tile now sits at i.
            emptyspace = i;

            if (!isShuffling)
            {
                Counter++;
            }

            // Updated even while shuffling, which is how the counter that Reset zeroes reaches the
            // label.
            moveCounter.text = Counter.ToString();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Scrambles by making size³ successful moves (27 for size 3) on randomly picked tiles, so the
    /// board can always be slid back to solved. A pick that is not beside the gap fails all four
    /// directions and is retried without counting.
    /// </summary>
    private void Shuffle()
    {
        isShuffling = true;
        int step = 0;

        while (step < size * size * size)
        {
            int random = UnityEngine.Random.Range(0, size * size);

            if (SwapValid(random, -size, size))
            {
                step++;
            }
            else if (SwapValid(random, size, size))
            {
                step++;
            }
            else if (SwapValid(random, -1, 0))
            {
                step++;
            }
            else if (SwapValid(random, 1, size - 1))
            {
                step++;
            }
        }
        isShuffling = false;
    }

    /// <summary>
    /// Zeroing the score makes Update show the lose panel on its next frame, but only once
    /// startGame is true.
    /// </summary>
    public void Lose()
    {
        scoreCounter = 0;
        timer = 200;
    }

    /// <summary>
    /// Rescrambles the current board rather than rebuilding it; the timer and score wait until the
    /// next player move sets startGame. Clicks and the reset button are not re-enabled here.
    /// </summary>
    public void Reset()
    {
        startGame = false;
        texts.SetActive(true);

        ClickSFX();
        timer = 0;
        secondTimer = 0;
        scoreCounter = 10000;
        Counter = 0;
        timeElaspsed.text = Mathf.FloorToInt(timer).ToString();
        actualScore.text = scoreCounter.ToString();

        Shuffle();
    }

    public void Restart()
    {
        // A non-additive LoadScene finishes on a later frame, so the click sound and music calls
        // that follow still run in this scene.
        SceneManager.LoadScene("GameScene");
        ClickSFX();
        musicManager.Play();
    }

    public void Next()
    {
        SceneManager.LoadScene("GameScene2");
        ClickSFX();
        // Music is restarted only if a win or loss stopped it.
        if (triggerRestart)
        {
            musicManager.Play();
        }
    }

    public void Restart2()
    {
        SceneManager.LoadScene("GameScene2");
        ClickSFX();
        musicManager.Play();
    }

    public void Next2()
    {
        SceneManager.LoadScene("GameScene3");
        ClickSFX();
        if (triggerRestart)
        {
            musicManager.Play();
        }
    }

    public void Next3()
    {
        SceneManager.LoadScene("GameScene4");
        ClickSFX();
        if (triggerRestart)
        {
            musicManager.Play();
        }
    }

    public void Next4()
    {
        SceneManager.LoadScene("GameScene5");
        ClickSFX();
        if (triggerRestart)
        {
            musicManager.Play();
        }
    }

    public void Next5()
    {
        // The last level leads back to the first scene.
        SceneManager.LoadScene("GameScene");
        ClickSFX();
        if (triggerRestart)
        {
            musicManager.Play();
        }
    }

    public void Restart3()
    {
        SceneManager.LoadScene("GameScene3");
        ClickSFX();
        musicManager.Play();
    }

    public void Restart4()
    {
        SceneManager.LoadScene("GameScene4");
        ClickSFX();
        musicManager.Play();
    }

    public void Restart5()
    {
        SceneManager.LoadScene("GameScene5");
        ClickSFX();
        musicManager.Play();
    }

    private void WinSFX()
    {
        soundEffectsManager.clip = sfx1;
        soundEffectsManager.Play();
    }

    private void LoseSFX()
    {
        soundEffectsManager.clip = sfx2;
        soundEffectsManager.Play();
    }

    private void ClickSFX()
    {
        soundEffectsManager.clip = sfx3;
        soundEffectsManager.Play();
    }

    private void Start()
    {
        startGame = false;
        texts.SetActive(true);
        winInterface.SetActive(false);
        loseInterface.SetActive(false);
        pieces = new List<Transform>();

        size = 3;
        CreateGamePieces(0.02f);
        Shuffle();

        allowMouseClick = true;
        reset.interactable = true;

        musicManager.loop = true;
        triggerRestart = false;

        // If audio objects with these names exist in the loaded scene, they replace the
        // inspector-assigned sources.
        GameObject musicManagerTemp = GameObject.Find("MusicManager");
        if (musicManagerTemp != null)
        {
            musicManager = musicManagerTemp.GetComponent<AudioSource>();
        }

        GameObject soundEffectsManagerTemp = GameObject.Find("SoundEffectsManager");
        if (soundEffectsManagerTemp != null)
        {
            soundEffectsManager = soundEffectsManagerTemp.GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Solved when every slot i holds the piece named i, the hidden tile included, so the gap must
    /// be in the last slot.
    /// </summary>
    private bool CompletionCheck()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].name != $"{i}")
            {
                return false;
            }
        }
        return true;
    }

    public void AutoComplete()
    {
        // Each round swaps the first cell out of order with the tile that belongs there, so at most
        // one round a cell solves the board. The gap ends in the last cell.
        while (!CompletionCheck())
        {
            // i is the first slot holding the wrong tile, and j is where that slot's correct tile
            // currently lies. Tiles are swapped directly rather than slid, and the move counter is
            // not changed.
            int i = pieces.FindIndex(piece => piece.name != $"{pieces.IndexOf(piece)}");
            int j = pieces.FindIndex(piece => piece.name == $"{i}");
            (pieces[i].localPosition, pieces[j].localPosition) = (pieces[j].localPosition, pieces[i].localPosition);
            (pieces[i], pieces[j]) = (pieces[j], pieces[i]);
        }
        // The gap index must follow the hidden tile into the last slot, or later clicks would be
        // tested against a stale slot.
        emptyspace = (size * size) - 1;
    }


    private void Update()
    {
        if (allowMouseClick == true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A zero-direction raycast finds the 2D collider under the cursor in world space.
                RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hit)
                {
                    for (int i = 0; i < pieces.Count; i++)
                    {
                        if (pieces[i] == hit.transform)
                        {
                            // Directions are tried up, down, left, then right. At most one can
                            // succeed, because the gap occupies one slot. The first successful
                            // move starts the clock and hides the intro texts.
                            if (SwapValid(i, -size, size))
                            {
                                startGame = true;
                                texts.SetActive(false);
                                break;
                            }
                            else if (SwapValid(i, size, size))
                            {
                                startGame = true;
                                texts.SetActive(false);
                                break;
                            }
                            else if (SwapValid(i, -1, 0))
                            {
                                startGame = true;
                                texts.SetActive(false);
                                break;
                            }
                            else if (SwapValid(i, 1, size - 1))
                            {
                                startGame = true;
                                texts.SetActive(false);
                                break;
                            }
                        }
                    }
                }
            }

            if (startGame == true)
            {
                timer += Time.deltaTime;
                secondTimer += Time.deltaTime;
                timeElaspsed.text = Mathf.FloorToInt(timer).ToString();

                // Resetting to 0 drops the fraction past one second, so the drain runs slightly
                // under 50 per second of real time.
                if (secondTimer >= decreaseInterval)
                {
                    scoreCounter -= 50;
                    secondTimer = 0;

                    scoreCounter = Mathf.Max(scoreCounter, 0);
                }

                actualScore.text = scoreCounter.ToString();

                // Winning locks input and the reset button. Since all of Update sits behind
                // allowMouseClick, the timer and score stop too.
                if (!isShuffling && CompletionCheck())
                {
                    winInterface.SetActive(true);
                    allowMouseClick = false;
                    reset.interactable = false;
                    musicManager.Stop();
                    WinSFX();
                    triggerRestart = true;
                    startGame = false;
                }

                // A score of 0 is the loss, whether it was reached by draining or by Lose.
                if (scoreCounter == 0)
                {
                    loseInterface.SetActive(true);
                    allowMouseClick = false;
                    reset.interactable = false;
                    musicManager.Stop();
                    LoseSFX();
                    triggerRestart = true;
                    startGame = false;
                }
            }
        }
    }
}
