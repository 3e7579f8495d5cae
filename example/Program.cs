// The host's part: BepInEx loads the mod, the game opens its main menu, starts the world and
// spawns the local player; then the stand-in game's text front end takes the keyboard, mouse
// and screen from standard input and output.
//   dotnet run --project example/Exemplo.csproj -- [config folder, default ./BepInEx/config]
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

Paths.ConfigPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
Chainloader.Carregar<Talentos.Plugin>();                    // Awake: config, PatchAll
new GameObject("FejdStartup").AddComponent<FejdStartup>(); // Awake: the main menu
new GameObject("_GameMain").AddComponent<Game>();           // Start runs on the first frame
Motor.Quadro();
Mundo.CriarJogador();                                       // Player.OnSpawned
Frente.Rodar(System.Console.In, System.Console.Out);
return 0;
