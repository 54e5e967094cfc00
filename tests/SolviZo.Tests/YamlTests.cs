/*
 * Checks that reading the plugin's YAML fills the static Groups and YamlData tables on
 * SolviZoPlugin, that waking the item database sorts trophies into boss and plain groups, and that
 * a tab indent is refused. The tests share that static state, so each one first sets up the host
 * and then reads results straight from the plugin's tables.
 */
using System.IO;
using SolviZo;
using SolviZo.Example;
using UnityEngine;
using Xunit;

namespace SolviZo.Tests
{
    public class YamlTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each one.
        /// </summary>
        public YamlTests() => TestHost.Ensure();

        // 插件内嵌的示例 yaml（首次启动写到配置目录的那一份）
        private static string ShippedExample()
        {
            using Stream stream = typeof(SolviZoPlugin).Assembly.GetManifestResourceStream("lanbefen_BianJieGongYi.Example.yml");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        [Fact]
        public void ShippedExampleGivesItsGroupsAndRules()
        {
            // The two calls run in this order before any table is read.
            YamlUtils.ReadYaml(ShippedExample());
            YamlUtils.ParseGroups();

            Assert.Equal(new[] { "Coins", "Ruby", "Amber", "AmberPearl", "SilverNecklace" }, SolviZoPlugin.Groups["Valuables"]);
            Assert.Equal(new[] { "Valuables", "Boss Trophy" }, SolviZoPlugin.YamlData["piece_chest_wood"]["exclude"]);
            Assert.Equal(new[] { "Coins" }, SolviZoPlugin.YamlData["piece_chest_wood"]["includeOverride"]);
            Assert.Equal(new[] { "Food", "Potion" }, SolviZoPlugin.YamlData["piece_workbench"]["exclude"]);
            Assert.Empty(SolviZoPlugin.YamlData["piece_workbench"]["includeOverride"]);
        }

        // 物品库醒来时预先分组：名字以首领名结尾的战利品（不论大小写）进 Boss Trophy，其余进 Trophy
        [Fact]
        public void TrophiesOfBossesGetTheBossTrophyGroup()
        {
            ObjectDB world = ObjectDB.instance;
            var go = new GameObject("_ObjectDB");
            // Unity holds back Awake on an inactive object, so the items are in place before it
            // runs.
            go.SetActive(false);
            go.AddComponent<ObjectDB>().m_items.AddRange(new[]
            {
                GameHost.Item("TrophySeekerQueen", "$item_trophy_seekerqueen", ItemDrop.ItemData.ItemType.Trophie, 20, 1f),
                GameHost.Item("TrophyDeer", "$item_trophy_deer", ItemDrop.ItemData.ItemType.Trophie, 20, 1f),
            });
            // The finally block puts back the saved instance and destroys the object even if
            // activation throws.
            try { go.SetActive(true); }
            finally { ObjectDB.instance = world; Object.Destroy(go); }

            Assert.Contains("TrophySeekerQueen", SolviZoPlugin.Groups["Boss Trophy"]);
            Assert.DoesNotContain("TrophySeekerQueen", SolviZoPlugin.Groups["Trophy"]);
            Assert.Contains("TrophyDeer", SolviZoPlugin.Groups["Trophy"]);
        }

        [Fact]
        public void TabIndentIsRejectedWithItsLine()
        {
            // The tab sits on the second line of the input, so the message must name that line.
            var error = Assert.ThrowsAny<System.Exception>(() => YamlUtils.ReadYaml("piece_chest_wood:\n\texclude: [Wood]\n"));
            Assert.StartsWith("第 2 行", error.Message);
        }
    }
}
