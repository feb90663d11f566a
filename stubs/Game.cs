// Stand-in for the game: the classes and members that the mod calls or patches, and Game.StartRun, which
// builds what the game sets up when a run starts. Sounds, speech and explosions are written to the console.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Game
{
    public static PauseHandler pause;
    public static ConsoleScript console;

    public static void StartRun()
    {
        if (ResourcesAPI.folder == null) LoadPrefabs();
        Item.SetupItems();
        WorldGeneration.world = new GameObject("World").AddComponent<WorldGeneration>();
        PlayerCamera.main = new GameObject("Camera").AddComponent<PlayerCamera>();
        PlayerCamera.main.body = Body.Build();
        // Resume, settings and quit; the quit button is the last.
        pause = PauseHandler.Build(new Vector2(0f, 150f), new Vector2(-150f, 0f), new Vector2(150f, 0f));
        console = new GameObject("Console").AddComponent<ConsoleScript>();
        console.RegisterSpawnEntities();
    }

    static void LoadPrefabs()
    {
        ResourcesAPI.folder = new GameObject("Resources");
        ResourcesAPI.folder.SetActive(false);
        var dynamite = new GameObject("dynamite", typeof(SpriteRenderer), typeof(AudioSource), typeof(BoxCollider2D), typeof(Rigidbody2D));
        dynamite.transform.SetParent(ResourcesAPI.folder.transform, false);
        dynamite.AddComponent<Item>().id = "dynamite";
        // Missing art: a blank 4x12 sprite.
        var sprite = Sprite.Create(new Texture2D(4, 12, TextureFormat.RGBA32, false), new Rect(0f, 0f, 4f, 12f), new Vector2(0.5f, 0.5f), 8f);
        sprite.name = "dynamite";
        dynamite.GetComponent<SpriteRenderer>().sprite = sprite;
        dynamite.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 1.5f);
    }
}

public static class Utils
{
    public static GameObject Create(string id, Vector2 pos, float rot = 0f)
    {
        var prefab = Resources.Load<GameObject>(id);
        return prefab == null ? null : (GameObject)Object.Instantiate(prefab, pos, Quaternion.Euler(0f, 0f, rot));
    }

    public static GameObject Create(string id, Transform trans)
    {
        var prefab = Resources.Load<GameObject>(id);
        return prefab == null ? null : Object.Instantiate(prefab, trans);
    }

    public static float OutCubic(float t) => 1f - Mathf.Pow(1f - t, 3f);
    public static float InOutCubic(float t) => t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
}

public class Recognition { public Recognition(int level) { } }

public class ItemInfo
{
    public string category, fullName, description;
    public float slotRotation, weight;
    public bool usable, usableOnLimb, destroyAtZeroCondition;
    public int decayMinutes, value;
    public System.Action<Body, Item> useAction;
    public Recognition rec;
}

public static class ItemLootPool { public static Dictionary<string, List<string>> pool; }

public class Item : MonoBehaviour
{
    public static Dictionary<string, ItemInfo> GlobalItems;
    public string id;
    public Rigidbody2D rb => GetComponent<Rigidbody2D>();

    // Fills the item table and the loot pools afresh.
    public static void SetupItems()
    {
        GlobalItems = new Dictionary<string, ItemInfo>
        {
            ["dynamite"] = new ItemInfo { category = "utility", usable = true, weight = 0.5f, fullName = "Dynamite", value = 30, rec = new Recognition(4) },
        };
        ItemLootPool.pool = new Dictionary<string, List<string>> { ["utility"] = new List<string>(), ["medical"] = new List<string>() };
        foreach (var item in GlobalItems) ItemLootPool.pool[item.Value.category].Add(item.Key);
    }
}

public static class Locale
{
    static readonly Dictionary<string, string> items = new Dictionary<string, string>
    {
        ["dynamite"] = "Dynamite",
        ["dynamitedsc"] = "A stick of dynamite with a long fuse.",
    };

    public static string GetItem(string str) => items.TryGetValue(str, out string text) ? text : str;
}

public class ConsoleScript : MonoBehaviour
{
    public class Command { public string name; public Dictionary<int, List<string>> argAutofill = new Dictionary<int, List<string>>(); }

    readonly List<Command> commands = new List<Command> { new Command { name = "spawn" } };

    public Command SearchExact(string name) => commands.Find(c => c.name == name);

    // The spawn command offers the game's own prefabs.
    public void RegisterSpawnEntities()
    {
        var names = new List<string>();
        foreach (var prefab in ResourcesAPI.folder.transform.children) names.Add(prefab.name);
        SearchExact("spawn").argAutofill[0] = names;
    }
}

public class UITooltip : MonoBehaviour
{
    public string tipName, tipDesc, localeName, localeDesc;
    public bool skipLocale;
}

public class PauseHandler : MonoBehaviour
{
    public static bool paused;
    public bool isPaused;
    public List<RectTransform> buttons = new List<RectTransform>();
    List<Vector2> buttonPos = new List<Vector2>();
    public Image quitButton;

    public static void TogglePause()
    {
        paused = !paused;
        Time.timeScale = paused ? 0f : 1f;
    }

    // Each button sits at its place scaled by an eased factor of its index.
    void Update()
    {
        isPaused = paused;
        for (int i = 0; i < buttons.Count; i++)
        {
            float t = 1f + i * 0.1f;
            buttons[i].localPosition = new Vector3(buttonPos[i].x * (0.5f + Utils.OutCubic(t) * 0.5f), buttonPos[i].y * (0.5f + Utils.InOutCubic(t) * 0.5f), 0f);
        }
    }

    // A menu with a button at each place, the last of them the quit button.
    public static PauseHandler Build(params Vector2[] places)
    {
        var menu = new GameObject("PauseMenu").AddComponent<PauseHandler>();
        foreach (var place in places)
        {
            var button = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UITooltip));
            button.transform.SetParent(menu.transform, false);
            menu.buttons.Add((RectTransform)button.transform);
            menu.buttonPos.Add(place);
            menu.quitButton = button.GetComponent<Image>();
        }
        menu.quitButton.GetComponent<Button>().onClick.AddListener(() => System.Console.WriteLine("[Game] Quit to the main menu."));
        return menu;
    }
}

public class ExplosionParams
{
    public Vector2 position;
    public float range, structuralDamage, dismemberChance;
}

public class WorldGeneration : MonoBehaviour
{
    public enum OverrideSceneType { None, Decoration }
    public static WorldGeneration world;
    public static ExplosionParams lastExplosion;
    public OverrideSceneType biomeOverride;

    public static void CreateExplosion(ExplosionParams p)
    {
        lastExplosion = p;
        System.Console.WriteLine($"[Game] Explosion at {p.position}: range {p.range}, structural damage {p.structuralDamage}, dismember chance {p.dismemberChance}");
    }
}

public static class Sound
{
    public static void Play(string name, Vector2 pos) => System.Console.WriteLine($"[Game] Sound {name} at {pos}");
}

public class Talker : MonoBehaviour
{
    public void Talk(string text, string sound, bool force, bool important) => System.Console.WriteLine($"[Game] {name} says \"{text}\"");
}

public class Limb : MonoBehaviour
{
    public HingeJoint2D joint;
    Vector3 restPosition;
    float restAngle;

    void Awake() { restPosition = transform.localPosition; restAngle = transform.localAngle; }
    internal void Rest() { transform.localPosition = restPosition; transform.localAngle = restAngle; }
}

public class Body : MonoBehaviour
{
    public class Slot { public Limb limb; public Item item; }

    public static bool censorPain;
    public float brainHealth = 100f, consciousness = 100f;
    public bool alive => brainHealth > 0f;
    public Limb[] limbs;
    public Slot[] slots;
    public int handSlot, charType;
    public bool standing = true, isRight = true;
    public Vector2 targetLookPos;
    public Talker talker;

    public Limb LimbByName(string name) => System.Array.Find(limbs, l => l.name == name);
    public Item GetItem(int slot) => slots[slot].item;
    public bool HoldingItem(int slot) => GetItem(slot) != null;

    public void PickUpItem(Item item, int slot, bool force)
    {
        slots[slot].item = item;
        item.transform.SetParent(slots[slot].limb.transform, false);
        item.transform.localPosition = Vector3.zero;
        item.rb.simulated = false;
    }

    public void DropItem(int slot)
    {
        var item = GetItem(slot);
        slots[slot].item = null;
        if (item == null) return;
        item.transform.SetParent(null, true);
        item.rb.simulated = true;
    }

    // The player's throw: what the active hand holds flies off ahead.
    public void ThrowItem()
    {
        var item = GetItem(handSlot);
        if (item == null) return;
        DropItem(handSlot);
        item.rb.velocity = new Vector2(isRight ? 12f : -12f, 4f);
        System.Console.WriteLine($"[Game] {name} throws {item.id}");
    }

    // The muscles hold each limb in its standing pose; a pose set in LateUpdate goes on top.
    void Update()
    {
        if (standing) foreach (var limb in limbs) limb.Rest();
    }

    // The player's character: head first, then the front (F) and back (B) arms, a hand slot on each hand.
    internal static Body Build()
    {
        var body = new GameObject("Experiment").AddComponent<Body>();
        Limb Part(string name, float y, float anchor)
        {
            var go = new GameObject(name, typeof(SpriteRenderer), typeof(HingeJoint2D));
            go.transform.SetParent(body.transform, false);
            go.transform.localPosition = new Vector3(0f, y, 0f);
            var limb = go.AddComponent<Limb>();
            limb.joint = go.GetComponent<HingeJoint2D>();
            limb.joint.anchor = new Vector2(0f, anchor);
            return limb;
        }
        body.limbs = new[] { Part("Head", 1.5f, -0.3f), Part("Torso", 0.6f, 0.5f),
            Part("UpArmF", 0.95f, 0.25f), Part("DownArmF", 0.45f, 0.25f), Part("HandF", 0.1f, 0.1f),
            Part("UpArmB", 0.95f, 0.25f), Part("DownArmB", 0.45f, 0.25f), Part("HandB", 0.1f, 0.1f) };
        body.slots = new[] { new Slot { limb = body.LimbByName("HandF") }, new Slot { limb = body.LimbByName("HandB") } };
        body.talker = body.gameObject.AddComponent<Talker>();
        return body;
    }
}

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera main;
    public Body body;

    void Update() => HandleInput();
    // Where the player's input aims the look; the stand-in has no input.
    void HandleInput() { }

    public static void PlayUISound(string name, float volume) => System.Console.WriteLine($"[Game] UI sound {name}");
}
