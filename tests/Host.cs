using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using IRegretNothing;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One process, one plug-in: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Does the hosts' part once: the game boots and sets up its items, BepInEx loads the plug-ins with the
// example's config file, and a run starts.
static class Host
{
    static readonly StringWriter output = new StringWriter();
    public static readonly string AtLoad;
    static readonly ResourcesAPI loader;
    static readonly WorldGeneration world;

    static Host()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        Console.SetOut(output);
        Item.SetupItems();
        var manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<Interpretation>();
        manager.AddComponent<Plugin>();
        loader = ResourcesAPI.overrideAPI;
        AtLoad = string.Join("|", Setting<float>("Grenade", "FuseSeconds").Value, Setting<float>("Grenade", "BlastRadius").Value,
            Setting<bool>("End Yourself", "PauseMenuButton").Value, Setting<bool>("End Yourself", "AskTwice").Value, Setting<string>("End Yourself", "LastWords").Value,
            Setting<bool>("Interpretation", "FitToReskin").Value, Setting<float>("Interpretation", "ExpieX").Value, Setting<float>("Interpretation", "ExpieY").Value,
            Setting<float>("Interpretation", "MilkyX").Value, Setting<float>("Interpretation", "MilkyY").Value,
            Item.GlobalItems.ContainsKey("fraggrenade"), loader?.GetType().Name);
        Game.StartRun();
        world = WorldGeneration.world;
    }

    public static Body Body => PlayerCamera.main.body;
    public static string Printed => output.ToString();

    public static ConfigEntry<T> Setting<T>(string section, string key, string plugin = "iregretnothing") =>
        Chainloader.PluginInfos[plugin].Instance.Config.Bind(section, key, default(T), "");

    // What the hosts print while the action runs.
    public static string Prints(Action action)
    {
        int from = output.GetStringBuilder().Length;
        action();
        return output.ToString().Substring(from);
    }

    public static void Near(Vector2 expected, Vector2 actual)
    {
        Assert.Equal(expected.x, actual.x, 0.01f);
        Assert.Equal(expected.y, actual.y, 0.01f);
    }

    public static Item Held(string id = "fraggrenade")
    {
        var item = Utils.Create(id, Vector2.zero).GetComponent<Item>();
        Body.PickUpItem(item, Body.handSlot, true);
        return item;
    }

    // A pause menu of the game's, in place of the one before it.
    public static PauseHandler Menu(params Vector2[] places)
    {
        Object.Destroy(Game.pause.gameObject);
        return Game.pause = PauseHandler.Build(places);
    }

    // Lets what a test left running finish, then puts back the loader, the world, the character and the settings.
    public static void Reset()
    {
        if (PauseHandler.paused) PauseHandler.TogglePause();
        Frames.Run(8f);
        ResourcesAPI.overrideAPI = loader;
        WorldGeneration.world = world;
        world.biomeOverride = WorldGeneration.OverrideSceneType.None;
        Body.censorPain = false;
        Body.brainHealth = Body.consciousness = 100f;
        Body.charType = 0;
        Setting<float>("Grenade", "FuseSeconds").Value = 3f;
        Setting<float>("Grenade", "BlastRadius").Value = 6f;
        foreach (var key in new[] { "PauseMenuButton", "AskTwice" }) Setting<bool>("End Yourself", key).Value = true;
        Setting<bool>("Interpretation", "FitToReskin").Value = true;
        Setting<bool>("General", "Enabled", "interpretation").Value = true;
        Setting<bool>("Characters", "Expie", "interpretation").Value = true;
    }
}
