/*
 * Checks plugin start-up in one pass: the snapshot taken at load must show the bound setting
 * values and the installed loader type, the log must carry the load message, Harmony must report
 * exactly the expected patched methods, and the runner's static instance must exist.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadBindsTheSettingsRegistersThePatchesAndStartsTheRunner()
    {
        Host.Reset();
        // LastWords is the one value the config file sets.
        Assert.Equal("3|6|True|True|Tell them I went out with a bang.|True|3|0|0|0|True|GrenadeResources", Host.AtLoad);
        Assert.Contains("[Info   :I Regret Nothing] I Regret Nothing 1.0.1 loaded.", Host.Printed);
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n);
        // Utils.Create appears twice because both of its overloads are patched.
        Assert.Equal(new[] { "Body.ThrowItem", "ConsoleScript.RegisterSpawnEntities", "Item.SetupItems", "Locale.GetItem",
            "PauseHandler.Update", "PlayerCamera.HandleInput", "Utils.Create", "Utils.Create" }, patched);
        Assert.NotNull(Traverse.CreateWithType("IRegretNothing.Runner").Field("inst").GetValue());
    }
}
