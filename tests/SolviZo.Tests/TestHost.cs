/*
 * Boots the shared host once per process on first use and keeps its config path and the number of
 * errors logged during start-up. It also drives key input over frames and polls frames until a
 * condition holds.
 */
using System;
using System.Linq;
using System.Threading;
using SolviZo.Example;
using UnityEngine;
using Xunit;

// 插件每个进程只加载一次，测试共用这一个宿主，依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolviZo.Tests
{
    internal static class TestHost
    {
        internal static string ConfigPath;
        internal static int LoadErrors;

        // 像示例那样启动：配置目录、按 BepInEx 的方式加载插件、进入小世界、跑几帧
        internal static void Ensure()
        {
            // ConfigPath doubles as the done flag and is set first, so any later call returns at
            // once, even if a step after it threw.
            if (ConfigPath != null) return;
            ConfigPath = GameHost.DefaultConfigPath();
            GameHost.Boot(ConfigPath);
            GameHost.LoadPlugin();
            GameHost.StartWorld();
            GameHost.Frames(2);
            // Counts the error lines logged during start-up, and the start test expects zero.
            LoadErrors = GameHost.LogLines.Count(l => l.StartsWith("[Error"));
        }

        // 按下这些键一帧，再松开一帧
        internal static void Press(params KeyCode[] keys)
        {
            // All keys go down together for one frame and come up together in the next, so
            // handlers see both the press and the release.
            foreach (KeyCode key in keys) Input.SetKey(key, true);
            GameHost.Frames(1);
            foreach (KeyCode key in keys) Input.SetKey(key, false);
            GameHost.Frames(1);
        }

        // 跑帧直到条件成立；poke 每秒做一次（例如重写一次文件），最多 8 秒
        internal static bool WaitFor(Func<bool> condition, Action poke = null)
        {
            DateTime end = DateTime.Now.AddSeconds(8);
            // MinValue makes the first pass poke at once, and later pokes follow 1.1 seconds
            // apart.
            DateTime nextPoke = DateTime.MinValue;
            while (DateTime.Now < end)
            {
                if (poke != null && DateTime.Now >= nextPoke)
                {
                    poke();
                    nextPoke = DateTime.Now.AddSeconds(1.1);
                }
                GameHost.Frames(1);
                // The condition is checked after each frame, and a false result means 8 seconds
                // passed without it holding.
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return false;
        }
    }
}
