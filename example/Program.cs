// The host's part: BepInEx loads the mod, the game opens its main menu, starts the world and
// spawns the local player (from a character file, when one is given); then the stand-in game's
// text front end takes the keyboard, mouse and screen from standard input and output, and when
// it ends the game quits, saving the character.
//   dotnet run --project example/Exemplo.csproj -- [config folder, default ./BepInEx/config] [character file]
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
Chainloader.Carregar<Talentos.Plugin>();                    // Awake: config, PatchAll
new GameObject("FejdStartup").AddComponent<FejdStartup>(); // Awake: the main menu
new GameObject("_GameMain").AddComponent<Game>();           // Start runs on the first frame
Motor.Quadro();
Mundo.CriarJogador(args.Length > 1 ? Path.GetFullPath(args[1]) : null); // Player.OnSpawned
Frente.Rodar(System.Console.In, System.Console.Out);
Game.instance.OnApplicationQuit();                          // the character is saved
return 0;
