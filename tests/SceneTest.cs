using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scene, its singletons and the engine's clock are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the app as the example does, in a folder of its own, and drives it by commands.</summary>
public abstract class SceneTest : IDisposable
{
    readonly string previous = Directory.GetCurrentDirectory();
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    protected Scene scene;
    protected Commands commands;
    protected string screen;

    protected SceneTest()
    {
        Directory.SetCurrentDirectory(folder);
        GUIUtility.systemCopyBuffer = "";
        Start();
    }

    void Start()
    {
        scene = Scene.Build();
        commands = new Commands(scene);
        var output = new StringWriter();
        Commands.Run(scene, new StringReader(""), output);
        screen = output.ToString();
    }

    void Stop()
    {
        UnityEngine.Object.Destroy(scene.canvas);
        UnityEngine.Object.Destroy(scene.prefab);
        Engine.Frame();
        DragController.isDragEnabled = false;
    }

    protected void Restart()
    {
        Stop();
        Start();
    }

    /// <summary>Runs the commands and returns the last screen.</summary>
    protected string Do(params string[] lines)
    {
        foreach (string line in lines) screen = commands.Execute(line);
        return screen;
    }

    protected void Create(string name, string answers) => Do("click Add", "type Name " + name, "type Answers " + answers, "click Save");

    protected GameObject Find(string path) => commands.Find(path, out _);

    protected static string Saved => PlayerPrefs.GetString("MyExamData");

    public void Dispose()
    {
        Stop();
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(folder, true);
    }
}
