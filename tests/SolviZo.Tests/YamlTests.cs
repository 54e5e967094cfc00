using System.IO;
using SolviZo;
using Xunit;

namespace SolviZo.Tests
{
    public class YamlTests
    {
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
            YamlUtils.ReadYaml(ShippedExample());
            YamlUtils.ParseGroups();

            Assert.Equal(new[] { "Coins", "Ruby", "Amber", "AmberPearl", "SilverNecklace" }, SolviZoPlugin.Groups["Valuables"]);
            Assert.Equal(new[] { "Valuables", "Boss Trophy" }, SolviZoPlugin.YamlData["piece_chest_wood"]["exclude"]);
            Assert.Equal(new[] { "Coins" }, SolviZoPlugin.YamlData["piece_chest_wood"]["includeOverride"]);
            Assert.Equal(new[] { "Food", "Potion" }, SolviZoPlugin.YamlData["piece_workbench"]["exclude"]);
            Assert.Empty(SolviZoPlugin.YamlData["piece_workbench"]["includeOverride"]);
        }

        [Fact]
        public void TabIndentIsRejectedWithItsLine()
        {
            var error = Assert.ThrowsAny<System.Exception>(() => YamlUtils.ReadYaml("piece_chest_wood:\n\texclude: [Wood]\n"));
            Assert.StartsWith("第 2 行", error.Message);
        }
    }
}
