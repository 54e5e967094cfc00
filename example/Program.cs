// 启动：dotnet run --project example [配置目录]
using SolviZo.Example;

// The first command-line argument, when given, replaces the default directory.
string configPath = args.Length > 0 ? args[0] : GameHost.DefaultConfigPath();
GameHost.Boot(configPath);
string epicLoot = System.Environment.GetEnvironmentVariable("SOLVIZO_EPICLOOT");
if (epicLoot != null) GameHost.LoadEpicLoot(epicLoot);
// The plugin loads before any world exists, as it would at game start. StartWorld then builds the
// world the plugin works in.
GameHost.LoadPlugin();
GameHost.StartWorld();
GameHost.Frames(60);
foreach (string line in GameHost.LogLines) System.Console.WriteLine(line);
System.Console.WriteLine($"配置目录：{configPath}");
