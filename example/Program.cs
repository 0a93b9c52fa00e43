using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part of the game: sets the engine's paths, registers the scene builders, loads the
/// Startup scene and runs the frame loop from commands read on standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string save = "./save";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--save") save = args[i + 1];
        }
        Start(save);
        var host = new CommandHost();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            if (line == "quit") break;
            Console.WriteLine("> " + line);
            Console.WriteLine(host.Execute(line));
        }
        PlayerPrefs.Save();
        return 0;
    }

    /// <summary>
    /// What Unity does before the first scene: the data paths, the scenes in the build, the first
    /// scene loaded.
    /// </summary>
    public static void Start(string savePath)
    {
        Application.persistentDataPath = Path.GetFullPath(savePath);
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.streamingAssetsPath = RepoPath("src/StreamingAssets");
        Scenes.RegisterAll();
        SceneManager.LoadScene("Startup");
        EngineHost.Frame();
    }

    /// <summary>
    /// A path under the repository, found upward from the working folder or the program's folder.
    /// </summary>
    public static string RepoPath(string relative)
    {
        foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, relative);
                if (Directory.Exists(path)) return path;
            }
        }
        throw new DirectoryNotFoundException(relative);
    }
}
