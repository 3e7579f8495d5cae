/*
 * Starts the game once and checks that plugin startup wrote its config file with the expected
 * header and defaults. It also checks that every class carrying a Harmony patch attribute actually
 * had a patch applied under the plugin's id.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace Talentos.Tests;

public class InicioTests
{
    [Fact]
    public void AwakeLigaAConfigEAplicaTodosOsPatches()
    {
        Jogo.Iniciar();

        string cfg = Path.Combine(Jogo.Pasta, Plugin.Guid + ".cfg");
        Assert.StartsWith($"## Settings file was created by plugin {Plugin.Nome} v{Plugin.Versao}", File.ReadLines(cfg).First());
        Assert.Equal(5000, Plugin.CustoDoNivel2Poder.Value);
        Assert.Contains("Custo do nível 2", File.ReadAllText(cfg));

        // Collects the declaring class of every prefix, postfix, transpiler and finalizer
        // registered by this plugin on any patched method.
        var aplicadas = Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers))
            .Where(p => p.owner == Plugin.Guid)
            .Select(p => p.PatchMethod.DeclaringType)
            .ToHashSet();
        // Only attributes declared on the class itself count, because inherit is false. Any such
        // class with no applied patch fails the test.
        var classes = typeof(Plugin).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0);
        Assert.All(classes, c => Assert.Contains(c, aplicadas));
    }
}
