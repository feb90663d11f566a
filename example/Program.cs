// The start: does the hosts' part (what BepInEx, the engine and the game would do), then drives every job
// and prints what came back.
using System;
using System.IO;
using BepInEx.Bootstrap;
using IRegretNothing;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// The game's folder, where BepInEx keeps its config; the game sets up its items as it boots.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
// Fills Item.GlobalItems before the plug-ins start; until then it is null, and the ContainsKey
// check further down would throw.
Item.SetupItems();

Console.WriteLine("== 1. Load: BepInEx creates the plug-ins");
var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Interpretation>();
manager.AddComponent<Plugin>();
// The key has to be the GUID in Plugin's BepInPlugin attribute, or the dictionary lookup throws.
var config = Chainloader.PluginInfos["iregretnothing"].Instance.Config;
// Bind returns the entry already bound for the same section, key and type. These dummy defaults
// therefore show only for a setting that the plug-in did not bind and the file does not set.
Console.WriteLine($"FuseSeconds {config.Bind("Grenade", "FuseSeconds", 0f, "").Value}, BlastRadius {config.Bind("Grenade", "BlastRadius", 0f, "").Value}, " +
    $"PauseMenuButton {config.Bind("End Yourself", "PauseMenuButton", false, "").Value}, AskTwice {config.Bind("End Yourself", "AskTwice", false, "").Value}, " +
    $"LastWords \"{config.Bind("End Yourself", "LastWords", "", "").Value}\" (from BepInEx/config/iregretnothing.cfg)");
Console.WriteLine($"Registered at load: {Item.GlobalItems.ContainsKey("fraggrenade")}; loader: {ResourcesAPI.overrideAPI?.GetType().Name}");

// StartRun builds the prefab folder only on its first call. It also calls SetupItems again, which
// replaces GlobalItems with a fresh table.
Game.StartRun();
Frames.Frame();
var body = PlayerCamera.main.body;

Console.WriteLine("== 2. Register: the game sets up its items twice");
Item.SetupItems();
Item.SetupItems();
var info = Item.GlobalItems["fraggrenade"];
Console.WriteLine($"{info.fullName}: {info.category}, usable {info.usable}, weight {info.weight}, value {info.value}; utility pool: {string.Join(", ", ItemLootPool.pool["utility"])}");

Console.WriteLine("== 3. Name");
// Locale.GetItem gives back the key itself when it has no text for it, so a missing name prints as
// its key.
foreach (var key in new[] { "fraggrenade", "FRAGGRENADE", "fraggrenadedsc", "dynamite" })
    Console.WriteLine($"{key}: {Locale.GetItem(key)}");

Console.WriteLine("== 4. Spawn");
void Describe(string how, GameObject go)
{
    var sprite = go.GetComponent<SpriteRenderer>().sprite;
    var col = go.GetComponent<BoxCollider2D>();
    Console.WriteLine($"{how}: id {go.GetComponent<Item>().id} at {go.transform.position}, sprite {sprite.name} {sprite.rect.width}x{sprite.rect.height} at {sprite.pixelsPerUnit} a unit, " +
        $"collider {col.size.x}x{col.size.y}, sound on spawn {go.GetComponent<AudioSource>().playOnAwake}, parent {go.transform.parent?.name ?? "none"}");
}
Describe("Create(id, pos, rot)", Utils.Create("fraggrenade", new Vector2(4f, 0f), 30f));
// Instantiate with a parent keeps the prefab's local position, so the copy sits at that offset
// from HandB rather than at a world point.
Describe("Create(id, parent)", Utils.Create("fraggrenade", body.LimbByName("HandB").transform));
Describe("Create(dynamite)", Utils.Create("dynamite", new Vector2(-4f, 0f)));

Console.WriteLine("== 5. Load by path");
Console.WriteLine($"fraggrenade: {Resources.Load("fraggrenade")?.name}, dynamite: {Resources.Load("dynamite")?.name}");
ResourcesAPI.overrideAPI = new OtherModLoader();
Console.WriteLine($"Another mod's loader installed; fraggrenade: {Resources.Load("fraggrenade")?.name ?? "null"}");
// Run rounds the frame count up: 3.05 / 0.02 = 152.5, minus 0.001, rounds up to 153 frames, or
// 3.06 s.
Frames.Run(3.05f);
Console.WriteLine($"Three seconds later: loader {ResourcesAPI.overrideAPI.GetType().Name}, fraggrenade: {Resources.Load("fraggrenade")?.name}, dynamite: {Resources.Load("dynamite")?.name}");

Console.WriteLine("== 6. Console: spawn autofill: " + string.Join(", ", Game.console.SearchExact("spawn").argAutofill[0]));

Console.WriteLine("== 7. Use");
var grenade = Utils.Create("fraggrenade", Vector2.zero).GetComponent<Item>();
// PickUpItem parents the item to the hand limb at its origin and turns off its Rigidbody2D
// simulation.
body.PickUpItem(grenade, body.handSlot, true);
Item.GlobalItems["fraggrenade"].useAction(body, grenade);
Console.WriteLine($"Used: sprite {grenade.GetComponent<SpriteRenderer>().sprite.name}");
// 2.9 / 0.02 gives 145 frames, and the 0.2 s below gives 10 more. The 0.001 in Run keeps float
// error from adding a frame, so the total is 155 frames, or 3.1 s.
Frames.Run(2.9f);
// != here is the stub Object operator, under which a destroyed grenade equals null.
Console.WriteLine($"2.9 s later: still there {grenade != null}");
Frames.Run(0.2f);
Console.WriteLine($"3.1 s later: gone {grenade == null}");

Console.WriteLine("== 8. Throw");
grenade = Utils.Create("fraggrenade", Vector2.zero).GetComponent<Item>();
body.PickUpItem(grenade, body.handSlot, true);
body.ThrowItem();
Console.WriteLine($"Thrown: sprite {grenade.GetComponent<SpriteRenderer>().sprite.name}, velocity {grenade.rb.velocity}");
Frames.Run(3.1f);
Console.WriteLine($"3.1 s later: gone {grenade == null}");

Console.WriteLine("== 9. Pause button");
// TogglePause flips PauseHandler.paused and sets Time.timeScale to 0 or 1. The frame that follows
// lets PauseHandler.Update copy the flag and place the buttons.
void Pause()
{
    PauseHandler.TogglePause();
    Frames.Frame();
}
Pause();
Frames.Frame();
var skull = Game.pause.buttons[Game.pause.buttons.Count - 1];
var tip = skull.GetComponent<UITooltip>();
Console.WriteLine($"Menu buttons: {string.Join(", ", Game.pause.buttons.ConvertAll(b => b.localPosition.ToString()))}; the skull \"{tip.tipName}\" ({tip.tipDesc}) at {skull.localPosition}");
skull.GetComponent<Button>().onClick.Invoke();
Console.WriteLine($"First click: \"{tip.tipName}\" ({tip.tipDesc}), red {skull.GetComponent<Image>().color.r}");
Pause();
Pause();
Console.WriteLine($"Unpaused and paused again: \"{tip.tipName}\", red {skull.GetComponent<Image>().color.r}; buttons {Game.pause.buttons.Count}");
skull.GetComponent<Button>().onClick.Invoke();

Console.WriteLine("== 10. End Yourself, with Interpretation on for Expie");
var head = body.limbs[0].transform;
float started = 0f;
void Watch(float seconds)
{
    Frames.Run(seconds);
    string where = grenade == null ? "gone" : grenade.transform.parent != null ? "in " + grenade.transform.parent.name : "at head + " + (grenade.transform.position - head.position);
    // Time.time advances by deltaTime, which is zero while timeScale is 0, so the times printed
    // count only unpaused frames.
    Console.WriteLine($"{Time.time - started:0.0} s: paused {PauseHandler.paused}, grenade {where}, hand at {body.LimbByName("HandF").transform.position}, " +
        $"alive {body.alive}, brain {body.brainHealth}, consciousness {body.consciousness}");
}
void Sequence()
{
    started = Time.time;
    skull.GetComponent<Button>().onClick.Invoke();
    Frames.Run(0.4f);
    grenade = body.GetItem(body.handSlot);
    Watch(0f);
    Watch(1f);
    Watch(1.4f);
    Watch(1.6f);
}
Sequence();

Console.WriteLine("== 11. Reskin fit: a new life, Interpretation off for Expie, and AskTwice off");
body.brainHealth = body.consciousness = 100f;
// Bind returns the existing entry when section, key and type match. The default true is therefore
// ignored, and setting Value changes that shared entry.
Chainloader.PluginInfos["interpretation"].Instance.Config.Bind("Characters", "Expie", true, "").Value = false;
config.Bind("End Yourself", "AskTwice", true, "").Value = false;
Pause();
Sequence();

// Another mod's loader that serves only the game's own prefabs.
class OtherModLoader : ResourcesAPI
{
    protected override Object Load(string path, Type systemTypeInstance) => base.Load(path, systemTypeInstance);
}
