// The example plays the engine's part: it makes the scene's objects (the Game, a localized label
// and texture, a volley of arrows), runs frames until the hot update has finished or failed, and
// prints what the components did.
// Usage: Example [--language N] <cdn url> [<cdn url> ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Geometries;
using UnityEngine;

/// <summary>
/// Each frame below gets FRAME_TIME, so frame 30 is one second of game time and frame 80 is about
/// 2.7 seconds.
/// </summary>
public static class Program
{
    private const float FRAME_TIME = 1f / 30f;

    public static int Main(string[] args)
    {
        // The option is read only as the first two arguments, and it is set before any object is
        // made. The number is cast to RegionLanguage by position, so 5 gives English, and a value
        // that is not an integer makes int.Parse throw.
        if (args.Length > 1 && args[0] == "--language")
        {
            Singleton<GameCfgManager>.Instance().Language = (RegionLanguage)int.Parse(args[1]);
            args = args.Skip(2).ToArray();
        }
        if (args.Length == 0)
        {
            Console.WriteLine("usage: Example [--language N] <cdn url> [<cdn url> ...]");
            return 1;
        }

        Game game = new GameObject("Game").AddComponent<Game>();
        game.cdnUrls = args;
        game.svnVersion = string.Empty;

        // As a scene holds it: the fields are set before the object wakes.
        GameObject labelObject = new GameObject("Label");
        labelObject.SetActive(false);
        UILabel label = labelObject.AddComponent<UILabel>();
        LabelLocalizeMgr labelLocalize = labelObject.AddComponent<LabelLocalizeMgr>();
        labelLocalize.nameInCSV = "ui_level";
        labelLocalize.extension = "ui_level_suffix";
        labelObject.SetActive(true);

        GameObject textureObject = new GameObject("Texture");
        textureObject.AddComponent<UITexture>();
        textureObject.AddComponent<TransformLocalizeMgr>().mTransformDataList = new List<TransformData>
        {
            new TransformData { isEnabled = true, language = "Simple Chinese", position = new Vector3(0f, 100f, 0f), scale = Vector3.one },
            new TransformData { isEnabled = true, language = "English", position = new Vector3(120f, 80f, 0f), rotation = new Vector3(0f, 0f, 15f), scale = new Vector3(0.8f, 0.8f, 1f) },
        };

        ArrowManager.AddUV(0, Vector2.zero, Vector2.one, new Vector2(0.5f, 0.05f), 0f, 1f);
        ArrowManager.SetArrowTex("Geometries/spline_arrow_diff", "Unlit/Transparent", 3010);
        GameObject arrowObject = new GameObject("Arrows");
        ArrowManager arrows = arrowObject.AddComponent<ArrowManager>();
        arrows.InitPool(8);
        for (int i = 0; i < 3; i++)
        {
            arrows.AddArrowAvatar(0, new Vector3(0f, 1f, 0f), new Vector3(20f, 0f, 0f), 10f, 9.8f);
        }

        // One frame runs before the printout, so the label and texture are shown as they stand
        // after that first frame.
        Engine.RunFrame(FRAME_TIME);
        Console.WriteLine("label: " + label.text);
        Transform texture = textureObject.transform;
        Console.WriteLine("texture: position " + texture.localPosition + ", rotation " + texture.localEulerAngles + ", scale " + texture.localScale);
        // The loop runs at least 80 frames so that both arrow lines print, then goes on until
        // Game.Start ends. An update done by frame 20 still stops after frame 80; one done at
        // frame 200 stops there.
        for (int frame = 1; !game.IsUpdateFinished || frame <= 80; frame++)
        {
            Engine.RunFrame(FRAME_TIME);
            if (frame == 30 || frame == 80)
            {
                Console.WriteLine((frame == 30 ? "arrow flying: " : "arrow landed: ") + arrowObject.GetComponent<MeshFilter>().mesh.vertices[0]);
            }
            // Frames run faster than real time, and the short sleep gives the downloads on other
            // threads time to progress between frames.
            Thread.Sleep(5);
        }
        // Game.Start sets CurrentVersion, and the update may have replaced it since.
        Console.WriteLine("version: " + Singleton<GameInit>.Instance().CurrentVersion.VersionString);
        return 0;
    }
}
