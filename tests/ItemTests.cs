/*
 * Covers how the grenade joins the game's item data: its entry in the item table and the utility
 * loot pool, its name through the locale, spawning through both Utils.Create overloads, its
 * template served through Unity's Resources loading, and its place in the console spawn list. A
 * nested loader plays the part of another mod's ResourcesAPI override, so the tests can check when
 * the grenade's own loader takes that slot back. Every test starts from Host.Reset, so
 * registration and loader state do not carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ItemTests
{
    public ItemTests() => Host.Reset();

    [Fact]
    public void EverySetupRegistersTheGrenadeOnce()
    {
        // Running setup twice must still leave a single grenade entry in the utility pool, next to
        // the game's dynamite.
        Item.SetupItems();
        Item.SetupItems();
        var info = Item.GlobalItems["fraggrenade"];
        Assert.Equal(("utility", true, false, 0.4f, 20, 300, "Frag Grenade"), (info.category, info.usable, info.usableOnLimb, info.weight, info.value, info.decayMinutes, info.fullName));
        Assert.Single(ItemLootPool.pool["utility"], "fraggrenade");
        Assert.Contains("dynamite", ItemLootPool.pool["utility"]);
    }

    [Fact]
    public void TheLocaleNamesTheGrenadeInAnyCaseAndLeavesOtherKeysToTheGame()
    {
        Assert.Equal("Frag Grenade", Locale.GetItem("fraggrenade"));
        // Lookup ignores case, and the DSC suffix gives the description. A near miss such as
        // fraggrenades falls through to the game, which here returns the key unchanged.
        Assert.Equal("Frag Grenade", Locale.GetItem("FragGrenade"));
        Assert.StartsWith("A hand grenade.", Locale.GetItem("FRAGGRENADEDSC"));
        Assert.Equal("fraggrenades", Locale.GetItem("fraggrenades"));
        Assert.Equal("Dynamite", Locale.GetItem("dynamite"));
    }

    [Fact]
    public void BothCreatesSpawnAGrenadeFromTheDynamite()
    {
        // Both overloads take the grenade path. Each copy gets the 8 by 11 pixel sprite at 8
        // pixels per unit, which is 1 by 1.375 units, and a collider of 0.9 by 1.25.
        var at = Utils.Create("FragGrenade", new Vector2(2f, 1f), 30f);
        var hand = Host.Body.LimbByName("HandB").transform;
        var held = Utils.Create("fraggrenade", hand);
        foreach (var go in new[] { at, held })
        {
            var sprite = go.GetComponent<SpriteRenderer>().sprite;
            var col = go.GetComponent<BoxCollider2D>();
            Assert.Equal(("fraggrenade", "fraggrenade", 8f, 11f, 8f), (go.GetComponent<Item>().id, sprite.name, sprite.rect.width, sprite.rect.height, sprite.pixelsPerUnit));
            Assert.Equal((0.9f, 1.25f, 0f, 0f), (col.size.x, col.size.y, col.offset.x, col.offset.y));
            Assert.False(go.GetComponent<AudioSource>().playOnAwake);
            Assert.True(go.activeInHierarchy);
        }
        Host.Near(new Vector2(2f, 1f), at.transform.position);
        Assert.Equal(30f, at.transform.eulerAngles.z, 3);
        Assert.Same(hand, held.transform.parent);
        // The template itself is never live.
        Assert.False(Resources.Load<GameObject>("fraggrenade").activeInHierarchy);
        Assert.Equal("dynamite", Utils.Create("dynamite", Vector2.zero).GetComponent<Item>().id);
        // Other ids are left to the game, and unknown ids return null.
        Assert.Null(Utils.Create("nothing", Vector2.zero));
    }

    [Fact]
    public void LoadByPathServesTheGrenadeAndPassesEverythingElseOn()
    {
        // Path matching ignores case, while a request typed as Sprite at the grenade path gets
        // null.
        Assert.Equal("fraggrenade", Resources.Load("FRAGGRENADE").name);
        Assert.Null(Resources.Load<Sprite>("fraggrenade"));
        Assert.Equal("dynamite", Resources.Load("dynamite").name);
    }

    [Fact]
    public void AnotherModsLoaderIsReplacedOnlyWhenItDropsTheGrenade()
    {
        var passing = new OtherLoader(ResourcesAPI.overrideAPI);
        ResourcesAPI.overrideAPI = passing;
        // About three seconds of frames give the loader check a chance to act, and a loader that
        // still hands back the grenade is kept.
        Assert.DoesNotContain("Putting the grenade back", Host.Prints(() => Frames.Run(3.05f)));
        Assert.Same(passing, ResourcesAPI.overrideAPI);

        var dropping = new OtherLoader(null);
        ResourcesAPI.overrideAPI = dropping;
        // This loader answers only from the base class, so the grenade is lost until the check
        // runs.
        Assert.Null(Resources.Load("fraggrenade"));
        Assert.Contains("[Warning:I Regret Nothing] Another mod replaced the game's item loader", Host.Prints(() => Frames.Run(3.05f)));
        Assert.Equal("GrenadeResources", ResourcesAPI.overrideAPI.GetType().Name);
        Assert.NotNull(Resources.Load("fraggrenade"));
        // The replaced loader still gets every other path.
        Assert.NotNull(Resources.Load("dynamite"));
        // The dynamite request still reaches the replaced loader, so the grenade loader wraps it
        // rather than dropping it.
        Assert.Equal("dynamite", dropping.Asked.Last());
    }

    [Fact]
    public void TheConsoleOffersTheGrenadeOnce()
    {
        Game.console.RegisterSpawnEntities();
        var names = Game.console.SearchExact("spawn").argAutofill[0];
        // The spawn autofill must list the grenade exactly once, alongside the game's entries.
        Assert.Equal(new[] { "dynamite", "fraggrenade" }, names);
    }

    // Another mod's loader: it passes every path to the one given, or only serves the game's own.
    class OtherLoader : ResourcesAPI
    {
        public readonly List<string> Asked = new List<string>();
        readonly ResourcesAPI next;
        public OtherLoader(ResourcesAPI next) { this.next = next; }

        protected override Object Load(string path, Type systemTypeInstance)
        {
            Asked.Add(path);
            // With no next loader it falls back to the base Load. Otherwise it calls the protected
            // Load on next through reflection, because C# allows protected access only through an
            // instance of the calling class's own type.
            return next == null ? base.Load(path, systemTypeInstance) : (Object)AccessTools.Method(typeof(ResourcesAPI), "Load").Invoke(next, new object[] { path, systemTypeInstance });
        }
    }
}
