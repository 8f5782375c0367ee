/*
 * Plays the game only through Host commands and checks the status lines and board that Screen
 * prints. Each test builds a new Host in a field initializer, whose constructor clears the
 * engine's static world. The helpers read the board as nine cell names in reading order, with a
 * dot for the gap, and click by cell index, so the moves work on any shuffle.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Xunit;

// One class: the stand-in's world is static, so these run one at a time, each on a new Host.
public class GameTests
{
    /// <summary>
    /// Tiles 0 to 7 in reading order, with the gap in the last cell.
    /// </summary>
    private static readonly string[] Solved = { "0", "1", "2", "3", "4", "5", "6", "7", "." };
    private readonly Host host = new Host();

    private string Run(string command) => host.Command(command);
    /// <summary>
    /// The two status lines, without the board.
    /// </summary>
    private static string Top(string screen) => string.Join("\n", screen.Split('\n').Take(2));
    /// <summary>
    /// Nine entries, each at index row × 3 + column.
    /// </summary>
    private string[] Board() => host.Screen().Split('\n').Skip(2).SelectMany(row => row.Split(' ')).ToArray();
    private int Gap() => Array.IndexOf(Board(), ".");
    private void Click(int cell) => Run("click " + Board()[cell]);
    /// <summary>
    /// Clicks the cell below the gap when the gap is on the top row, else the one above, so it
    /// always hits a neighbour: gap 1 clicks 4, gap 7 clicks 4.
    /// </summary>
    private void Slide() => Click(Gap() < 3 ? Gap() + 3 : Gap() - 3);

    /// <summary>
    /// Walks the gap to its target column first, then to its row, one neighbour at a time: from 8
    /// to 3 it clicks 7, 6, then 3.
    /// </summary>
    private void MoveGap(int to)
    {
        for (int gap; (gap = Gap()) != to;)
        {
            Click(gap % 3 != to % 3 ? gap + Math.Sign((to % 3) - (gap % 3)) : gap + (3 * Math.Sign(to - gap)));
        }
    }

    [Fact]
    public void LevelStartsWithAShuffledBoardCutFromThePicture()
    {
        Assert.Equal("GameScene moves 0 time 0 score 10000\nhint on win off lose off reset on music playing sound -", Top(host.Screen()));
        Assert.Equal(".01234567", string.Concat(Board().OrderBy(cell => cell, StringComparer.Ordinal)));
        // 27 legal moves, an odd count, leave the gap on a cell of the other colour than the last.
        Assert.Equal(1, ((Gap() / 3) + (Gap() % 3)) % 2);
        // Every tile, the gap included, ends up with its own mesh.
        Assert.Equal(9, host.game.Cast<Transform>().Select(tile => tile.GetComponent<MeshFilter>().sharedMesh).Distinct().Count());
        Vector2 corner = host.Tile("5").GetComponent<MeshFilter>().sharedMesh.uv[0];
        // Tile 5 belongs in column 2, row 1 counted from the top; its first UV corner is expected
        // 0.01 inside that piece's lower-left corner.
        Assert.Equal((2 / 3f) + 0.01f, corner.x, 4);
        Assert.Equal((1 / 3f) + 0.01f, corner.y, 4);
    }

    [Fact]
    public void ClickSlidesOnlyATileBesideTheGap()
    {
        int gap = Gap(), neighbour = gap < 3 ? gap + 3 : gap - 3;
        string tile = Board()[neighbour];
        Click(neighbour);
        Assert.Equal(tile, Board()[gap]);
        Assert.StartsWith("GameScene moves 1 time 0 score 10000\nhint off", host.Screen());
        MoveGap(3);
        string before = host.Screen();
        Run("click 8");
        // Neither cell 2 nor cell 8 touches gap 3, so these clicks must leave the screen
        // unchanged.
        Click(2);
        Click(8);
        Assert.Equal(before, host.Screen());
        MoveGap(2);
        before = host.Screen();
        // Cell 3 follows gap 2 by index but starts the next row, so it is not a neighbour.
        Click(3);
        Assert.Equal(before, host.Screen());
    }

    [Fact]
    public void ClockAndScoreRunOnlyOnceThePlayerMoves()
    {
        Assert.StartsWith("GameScene moves 0 time 0 score 10000", Run("wait 2"));
        Slide();
        Assert.StartsWith("GameScene moves 1 time 2 score 9900", Run("wait 2"));
    }

    [Fact]
    public void ScoreStopsAtZeroWhenLoseLandsOnADrop()
    {
        Slide();
        // 62 frames of 1/64 s.
        Run("wait 0.96875");
        Assert.Equal("GameScene moves 1 time 200 score 0\nhint off win off lose on reset off music stopped sound lose", Top(Run("Lose")));
    }

    [Fact]
    public void SolvedBoardWins()
    {
        Slide();
        Assert.Equal("GameScene moves 1 time 0 score 10000\nhint off win on lose off reset off music stopped sound win", Top(Run("AutoComplete")));
        Slide();
        Run("Reset");
        Assert.Equal(Solved, Board());
    }

    [Fact]
    public void ScoreRunningOutLoses()
    {
        Slide();
        string board = string.Concat(Board());
        Assert.Equal("GameScene moves 1 time 200 score 0\nhint off win off lose on reset off music stopped sound lose", Top(Run("wait 200")));
        Slide();
        Run("Reset");
        Assert.Equal(board, string.Concat(Board()));
    }

    [Fact]
    public void ResetShufflesAndFreezesAgain()
    {
        Slide();
        Run("wait 2");
        string board = string.Concat(Board());
        Assert.Equal("GameScene moves 0 time 0 score 10000\nhint on win off lose off reset on music playing sound click", Top(Run("Reset")));
        Assert.NotEqual(board, string.Concat(Board()));
        Assert.StartsWith("GameScene moves 0 time 0 score 10000", Run("wait 2"));
    }

    [Fact]
    public void AutoCompleteSolvesTheBoard()
    {
        // Solving must not freeze the game: ten boards take well under half a second.
        Stopwatch clock = Stopwatch.StartNew();
        for (int round = 0; round < 10; round++)
        {
            Run("Reset");
            Run("AutoComplete");
            Assert.Equal(Solved, Board());
        }
        Assert.InRange(clock.ElapsedMilliseconds, 0, 500);
        Slide();
        // After a solve the gap is cell 8, so Slide clicks cell 5 and tile 5 drops into cell 8.
        Assert.Equal("5", Board()[8]);
    }

    [Fact]
    public void NextAndRestartLoadLevelsAndBringBackTheMusic()
    {
        Slide();
        Run("Lose");
        // Next steps to the following level, each numbered Restart reloads the current one, and
        // Next5 wraps round to the first.
        string[] levels = { "GameScene2", "GameScene2", "GameScene3", "GameScene3", "GameScene4", "GameScene4", "GameScene5", "GameScene5", "GameScene", "GameScene" };
        string[] buttons = { "Next", "Restart2", "Next2", "Restart3", "Next3", "Restart4", "Next4", "Restart5", "Next5", "Restart" };
        for (int i = 0; i < buttons.Length; i++)
        {
            Assert.Equal($"{levels[i]} moves 0 time 0 score 10000\nhint on win off lose off reset on music playing sound click", Top(Run(buttons[i])));
        }
    }

    [Fact]
    public void OneSoundEffectsManagerOutlivesEveryLoad()
    {
        AudioSource sound = host.gameManager.soundEffectsManager, music = host.gameManager.musicManager;
        Run("Next");
        Run("Next2");
        Assert.Same(sound, host.gameManager.soundEffectsManager);
        Assert.Same(music, host.gameManager.musicManager);
        // Find sees only active subtrees, so hiding the kept manager hides its child MusicManager
        // too.
        sound.gameObject.SetActive(false);
        Assert.Null(GameObject.Find("SoundEffectsManager"));
        Assert.Null(GameObject.Find("MusicManager"));
    }
}
