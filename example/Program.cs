using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The host's part: builds the scene, then reads lines "SECONDS [KEY ...]" and holds those keys for
// that long, printing a status line each game second. It stops at the end of input.
var scene = new GameScene();
int frames = 0;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var keys = new List<KeyCode>();
    float seconds = 0;
    bool valid = words.Length > 0 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0;
    for (int i = 1; valid && i < words.Length; i++)
    {
        valid = Enum.TryParse(words[i], out KeyCode key) && Enum.IsDefined(key);
        keys.Add(key);
    }
    if (!valid)
    {
        Console.WriteLine("expected: SECONDS [Space|LeftArrow|RightArrow ...], for example: 2 Space LeftArrow");
        continue;
    }

    Engine.Hold(keys.ToArray());
    for (int end = frames + (int)Math.Round(seconds * 60); frames < end;)
    {
        Engine.RunFrame();
        if (++frames % 60 == 0)
        {
            GameObject ship = GameObject.FindWithTag("Player");
            Console.WriteLine($"t={frames / 60}s score={scene.Score.text} high={scene.HighScore.text} countdown=\"{scene.Countdown.text}\" " +
                $"lives={PlayerManager.Instance.Life} enemies={GameObject.FindGameObjectsWithTag("Enemy").Length} " +
                $"ship={(ship == null ? "none" : ship.transform.position.ToString())} " +
                $"gameover={(scene.Canvas.GetComponentsInChildren<Transform>().Length > 1 ? "yes" : "no")}");
        }
    }
}
