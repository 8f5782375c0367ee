// The engine's part of the game, on the stand-in in stubs/: builds each level's scene in code, steps
// frames, and turns typed commands into mouse presses and button presses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// A power-of-two fraction, so frame times add up exactly in float: wait 2 runs 128 frames and
    /// wait 0.96875 runs 62.
    /// </summary>
    private const float FrameLength = 1 / 64f;
    /// <summary>
    /// Maps each public GameManager method name to its button; refilled on every Build.
    /// </summary>
    private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    /// <summary>
    /// Set by Build and cleared before each frame, so finding it true afterwards means that frame
    /// loaded a scene.
    /// </summary>
    private bool loaded;
    public string level;
    public GameManager gameManager;
    public Transform game;

    public Host()
    {
        // A new play session: no objects, and the scripts' statics cleared.
        Engine.Clear();
        SoundEffectsManager.instance = null;
        // SceneManager.Load calls this after dropping every object not kept, so each LoadScene
        // rebuilds the level here.
        SceneManager.builder = Build;
        Build("GameScene");
        // The first frame runs each script's Start, so the board is in place before Screen is
        // first read.
        Step(false);
    }

    // Every level is built alike; they differ only in their picture, a blank placeholder here.
    private void Build(string sceneName)
    {
        level = sceneName;
        loaded = true;
        new GameObject("Main Camera").AddComponent<Camera>();
        game = new GameObject("Game").transform;

        // The tile prefab is an asset: it sits under an inactive holder, out of play.
        GameObject assets = new GameObject("Assets");
        // Engine.Active skips this whole subtree, so the prefab is not updated, hit by raycasts or
        // found by name.
        assets.SetActive(false);
        GameObject tile = new GameObject("Tile");
        tile.transform.SetParent(assets.transform);
        tile.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        tile.AddComponent<BoxCollider2D>();

        GameObject soundEffects = new GameObject("SoundEffectsManager");
        AudioSource soundEffectsSource = soundEffects.AddComponent<AudioSource>();
        GameObject music = new GameObject("MusicManager");
        music.transform.SetParent(soundEffects.transform);
        AudioSource musicSource = music.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.Play();
        // AddComponent runs Awake at once, so both AudioSources already exist when it does.
        soundEffects.AddComponent<SoundEffectsManager>();

        // Its Awake runs here, before the fields below are set; Start, in the next frame, sees
        // them filled.
        gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        Serialize("transformGame", game);
        Serialize("prefabpiece", tile.transform);
        gameManager.texts = new GameObject("Texts");
        gameManager.moveCounter = Text("Moves", "0");
        gameManager.timeElaspsed = Text("Time", "0");
        gameManager.actualScore = Text("Score", "10000");
        gameManager.winInterface = new GameObject("Win");
        gameManager.loseInterface = new GameObject("Lose");
        gameManager.soundEffectsManager = soundEffectsSource;
        gameManager.musicManager = musicSource;
        gameManager.sfx1 = new AudioClip { name = "win" };
        gameManager.sfx2 = new AudioClip { name = "lose" };
        gameManager.sfx3 = new AudioClip { name = "click" };

        buttons.Clear();
        // One button per public instance method that GameManager itself declares, named after it,
        // so typing a method name presses that button.
        foreach (MethodInfo method in typeof(GameManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            Button button = new GameObject(method.Name).AddComponent<Button>();
            // A copy, so each button calls the manager built with it, whatever the field later
            // holds.
            GameManager target = gameManager;
            button.onClick = () => method.Invoke(target, null);
            buttons[method.Name] = button;
        }
        gameManager.reset = buttons["Reset"];
    }

    // Private inspector fields are filled as Unity's serializer fills them.
    private void Serialize(string field, object value) =>
        typeof(GameManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gameManager, value);

    private static TextMeshProUGUI Text(string name, string value)
    {
        TextMeshProUGUI text = new GameObject(name).AddComponent<TextMeshProUGUI>();
        text.text = value;
        return text;
    }

    // One frame; after a scene load, frames run until the new level has started.
    private void Step(bool mousePressed)
    {
        loaded = false;
        Engine.Frame(FrameLength, mousePressed);
        // Build set loaded during that frame's scene load; another frame runs the new scripts'
        // Start.
        while (loaded)
        {
            loaded = false;
            Engine.Frame(FrameLength, false);
        }
    }

    /// <summary>
    /// Looks at the board's direct children only, the hidden gap included; null when no name
    /// matches.
    /// </summary>
    public Transform Tile(string name) => game.Cast<Transform>().FirstOrDefault(t => t.name == name);

    public string Command(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "click")
        {
            Transform tile = Tile(words[1]);
            if (tile == null)
            {
                return $"no tile {words[1]}";
            }
            // ScreenToWorldPoint returns its input, so the raycast lands on the tile's world
            // position.
            Input.mousePosition = tile.position;
            Step(true);
        }
        else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out float seconds))
        {
            // Rounds up: 2 seconds gives 128 frames, 0.01 gives one, and zero or less gives none
            // but still prints the screen.
            for (int frame = 0; frame < seconds / FrameLength; frame++)
            {
                Step(false);
            }
        }
        else if (words.Length == 1 && buttons.TryGetValue(words[0], out Button button))
        {
            // A button that is not interactable is not pressed, but the frame still runs.
            if (button.interactable)
            {
                button.onClick();
            }
            Step(false);
        }
        else
        {
            return $"unknown command: {line}";
        }
        return Screen();
    }

    public string Screen()
    {
        string[,] cells = new string[3, 3];
        foreach (Transform tile in game)
        {
            // Board coordinates -2/3, 0 and 2/3 map to indexes 0, 1 and 2: x = 2/3 gives 5/3 × 1.5
            // − 0.5 = 2; rows count downwards, so y = 2/3 is row 0.
            int col = (int)Math.Round((tile.localPosition.x + 1) * 1.5 - 0.5);
            int row = (int)Math.Round((1 - tile.localPosition.y) * 1.5 - 0.5);
            // An inactive tile is the gap and prints as a dot; a cell no tile lands on stays null
            // and prints empty.
            cells[row, col] = tile.gameObject.activeSelf ? tile.name : ".";
        }
        GameManager g = gameManager;
        string OnOff(bool on) => on ? "on" : "off";
        // Two status lines, then three board rows; the sound field names the clip last set on the
        // effects source, or - when there is none.
        return $"{level} moves {g.moveCounter.text} time {g.timeElaspsed.text} score {g.actualScore.text}\n" +
            $"hint {OnOff(g.texts.activeSelf)} win {OnOff(g.winInterface.activeSelf)} lose {OnOff(g.loseInterface.activeSelf)} " +
            $"reset {OnOff(g.reset.interactable)} music {(g.musicManager.isPlaying ? "playing" : "stopped")} sound {g.soundEffectsManager.clip?.name ?? "-"}\n" +
            string.Join("\n", Enumerable.Range(0, 3).Select(r => $"{cells[r, 0]} {cells[r, 1]} {cells[r, 2]}"));
    }
}
