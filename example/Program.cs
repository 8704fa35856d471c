// Starts the app as Unity would: the scene, its first frame, then typed taps from standard input.
Commands.Run(Scene.Build(), System.Console.In, System.Console.Out);
