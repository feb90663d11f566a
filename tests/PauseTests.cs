/*
 * Drives the pause-menu skull button and the sequence it starts. Pause toggles the game's pause
 * and runs a few frames, after which the button has been added at the end of the menu's button
 * list. The tests find it as the last button, click it through its onClick event and capture
 * printed output. It is placed in the widest angular gap between the existing buttons, needs a
 * second click unless AskTwice is off, and is left out when switched off, in the decoration scene
 * or with no world. The last test calls the runner's private MouthPos by reflection to check the
 * horizontal mouth offset for each character.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PauseTests
{
    public PauseTests() => Host.Reset();

    /// <summary>
    /// Buttons at 90°, 180° and 0° leave gaps of 90°, 90° and 180°, so the widest gap is the lower
    /// half.
    /// </summary>
    static readonly Vector2[] GameMenu = { new Vector2(0f, 150f), new Vector2(-150f, 0f), new Vector2(150f, 0f) };

    static void Pause()
    {
        PauseHandler.TogglePause();
        Frames.Run(0.04f);
    }

    static RectTransform Skull(PauseHandler menu) => menu.buttons.Last();
    static string Click(PauseHandler menu) => Host.Prints(() => Skull(menu).GetComponent<Button>().onClick.Invoke());

    [Fact]
    public void PausingAddsTheSkullOnceAndTheFirstClickAsksAgain()
    {
        var menu = Host.Menu(GameMenu);
        Pause();
        Pause();
        Pause();
        // Three pauses still give four buttons, so the skull is added only once.
        Assert.Equal(4, menu.buttons.Count);
        var tip = Skull(menu).GetComponent<UITooltip>();
        var image = Skull(menu).GetComponent<Image>();
        Assert.Equal(("End Yourself?", true, 0.9f), (tip.tipName, tip.skipLocale, image.color.r));
        // The widest gap is the bottom half of the circle.
        Host.Near(new Vector2(0f, -150.23f), Skull(menu).localPosition);

        // The first click only changes the tooltip and halves the red channel, and pausing again
        // resets both.
        Assert.DoesNotContain("Quit", Click(menu));
        Assert.Equal(("Really?", 0.45f), (tip.tipName, image.color.r));
        Pause();
        Assert.Equal(("End Yourself?", 0.9f), (tip.tipName, image.color.r));
        Pause();
        Click(menu);
        // After a fresh pause the first click again only asks, and the second one unpauses.
        Assert.True(PauseHandler.paused);
        Click(menu);
        Assert.False(PauseHandler.paused);
    }

    [Fact]
    public void TheSkullGoesInTheMiddleOfTheWidestGap()
    {
        Pause();
        var one = Host.Menu(new Vector2(0f, 100f));
        Frames.Run(0.04f);
        // A single button at 90° makes the whole circle the gap, so the skull goes opposite it at
        // 270°, at the same radius.
        Host.Near(new Vector2(0f, -100f), Skull(one).localPosition);
        var two = Host.Menu(new Vector2(86.6f, 50f), new Vector2(50f, -86.6f));
        Frames.Run(0.04f);
        Vector2 at = Skull(two).localPosition;
        // Buttons at 30° and -60° leave a 270° gap running from 30° to 300°, whose middle is 30 +
        // 135 = 165°.
        Assert.Equal(165f, Mathf.Atan2(at.y, at.x) * Mathf.Rad2Deg, 0);
    }

    [Fact]
    public void NoSkullWhenSwitchedOffInTheDecorationSceneOrWithNoWorld()
    {
        var menu = Host.Menu(GameMenu);
        Host.Setting<bool>("End Yourself", "PauseMenuButton").Value = false;
        // The blocking conditions are lifted one at a time with a frame after each, and the count
        // stays at three until none is left.
        Pause();
        Host.Setting<bool>("End Yourself", "PauseMenuButton").Value = true;
        WorldGeneration.world.biomeOverride = WorldGeneration.OverrideSceneType.Decoration;
        Frames.Frame();
        var world = WorldGeneration.world;
        WorldGeneration.world = null;
        Frames.Frame();
        Assert.Equal(3, menu.buttons.Count);
        WorldGeneration.world = world;
        Frames.Frame();
        Assert.Equal(3, menu.buttons.Count);
        world.biomeOverride = WorldGeneration.OverrideSceneType.None;
        Frames.Frame();
        Assert.Equal(4, menu.buttons.Count);
    }

    [Fact]
    public void EndYourselfPutsALiveGrenadeInTheMouth()
    {
        // With AskTwice off, the first click starts the sequence.
        Host.Setting<bool>("End Yourself", "AskTwice").Value = false;
        var menu = Host.Menu(GameMenu);
        var body = Host.Body;
        var head = body.limbs[0].transform;
        var hand = body.LimbByName("HandF").transform;
        Vector2 rest = hand.position;
        Pause();
        Click(menu);
        // The click unpauses and puts the time scale back to 1.
        Assert.Equal((false, 1f), (PauseHandler.paused, Time.timeScale));
        Frames.Run(0.4f);
        var grenade = body.GetItem(body.handSlot);
        Assert.Equal(("fraggrenade", hand), (grenade.id, grenade.transform.parent));
        // The one on its way to the mouth can't be thrown, and clicks do nothing while it runs.
        body.ThrowItem();
        Assert.Same(hand, grenade.transform.parent);
        Assert.DoesNotContain("selfharmtap", Click(menu));

        Frames.Run(1f);
        // A second later the hand sits 0.55 + 3/8 ahead of the head and 0.35 below it. The
        // released grenade is 1 + 3/8 ahead, which is 0.45 beyond the hand.
        Host.Near(head.position + new Vector3(0.55f + 3f / 8f, -0.35f, 0f), hand.position);
        Assert.Null(grenade.transform.parent);
        Host.Near(head.position + new Vector3(1f + 3f / 8f, -0.35f, 0f), grenade.transform.position);
        // The configured last words come within the next half second, the pin sound within the
        // following 0.9 s, and the blast within 1.3 s more, at the mouth position read just
        // before.
        Assert.Contains("[Game] Experiment says \"Tell them I went out with a bang.\"", Host.Prints(() => Frames.Run(0.5f)));
        Assert.Contains("[Game] Sound mine", Host.Prints(() => Frames.Run(0.9f)));
        Assert.Equal("fraggrenadepulled", grenade.GetComponent<SpriteRenderer>().sprite.name);
        Vector2 mouth = head.position;
        Frames.Run(1.3f);
        var blast = WorldGeneration.lastExplosion;
        Host.Near(mouth, blast.position);
        // Here the dismember chance is 0.35, against 0.15 for a used or thrown grenade.
        Assert.Equal(0.35f, blast.dismemberChance);
        Assert.Equal((0f, 0f, false), (body.brainHealth, body.consciousness, body.alive));
        Assert.True(grenade == null);
        Host.Near(rest, hand.position);
        // The button works again, but a dead character gets no sequence.
        Pause();
        // The click plays the tap sound again, but with the character dead the game stays paused.
        Assert.Contains("selfharmtap", Click(menu));
        Frames.Run(0.5f);
        Assert.True(PauseHandler.paused);
    }

    [Fact]
    public void TheReskinMovesTheMouthOnlyWhenItIsOnForThatCharacter()
    {
        var mouthPos = AccessTools.Method("IRegretNothing.Runner:MouthPos");
        float Ahead(int character)
        {
            Host.Body.charType = character;
            return ((Vector3)mouthPos.Invoke(null, new object[] { Host.Body }) - Host.Body.limbs[0].transform.position).x;
        }
        Host.Setting<float>("Interpretation", "MilkyX").Value = 8f;
        // With MilkyX at 8, character 0 gets the base 0.55 plus 3/8, while characters 1 and 2 sit
        // at 1.55 and 0.55.
        Assert.Equal((0.55f + 3f / 8f, 1.55f, 0.55f), (Ahead(0), Ahead(1), Ahead(2)));
        Host.Setting<bool>("Characters", "Expie", "interpretation").Value = false;
        // Switching off the Expie setting removes only character 0's extra 3/8.
        Assert.Equal((0.55f, 1.55f), (Ahead(0), Ahead(1)));
        Host.Setting<bool>("General", "Enabled", "interpretation").Value = false;
        // Character 1's 1.55 holds only while both the general switch and FitToReskin are on.
        // Turning either one off drops it to the base 0.55.
        Assert.Equal(0.55f, Ahead(1));
        Host.Setting<bool>("General", "Enabled", "interpretation").Value = true;
        Host.Setting<bool>("Interpretation", "FitToReskin").Value = false;
        Assert.Equal(0.55f, Ahead(1));
        Host.Setting<float>("Interpretation", "MilkyX").Value = 0f;
    }
}
