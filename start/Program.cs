using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the engine host's part. It sets the screen and the folders, registers the
/// scenes, loads Splash, and runs frames while it reads the user's actions from a file.
/// Usage: Start ACTIONS [--data FOLDER] [--resources FOLDER]
/// </summary>
public static class Program {
  public static int Main(string[] args) {
    if (args.Length == 0) {
      Console.WriteLine("usage: Start ACTIONS [--data FOLDER] [--resources FOLDER]");
      return 2;
    }
    for (int i = 1; i + 1 < args.Length; i += 2) {
      if (args[i] == "--data") {
        Host.DataFolder = args[i + 1];
      } else if (args[i] == "--resources") {
        Host.ResourcesFolder = args[i + 1];
      }
    }
    Host.SetScreen(Scenes.Width, Scenes.Height);
    Scenes.Register();
    SceneManager.LoadScene("Splash");
    Host.Frame();
    Actions actions = new Actions(Path.GetDirectoryName(Path.GetFullPath(args[0])));
    string[] lines = File.ReadAllLines(args[0]);
    for (int i = 0; i < lines.Length; i++) {
      if (!actions.Run(lines[i])) {
        Console.WriteLine("line " + (i + 1) + ": cannot read \"" + lines[i] + "\"; skipped");
      }
    }
    return 0;
  }
}
