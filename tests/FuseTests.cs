/*
 * Checks the frag grenade's fuse from outside the mod. Each test resets the shared host, arms a
 * held grenade through the item's use action or the game's throw, advances simulated frames, and
 * then reads the last explosion the world recorded. Use clears that record before it runs, so a
 * null result means no blast went off within those frames. Later frame runs are added on top to
 * pin down when the blast happens.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FuseTests
{
    public FuseTests() => Host.Reset();

    static ExplosionParams Use(Item grenade, float seconds)
    {
        // Clearing first keeps a blast left over from an earlier step from counting as this
        // grenade's.
        WorldGeneration.lastExplosion = null;
        Item.GlobalItems["fraggrenade"].useAction(Host.Body, grenade);
        Frames.Run(seconds);
        return WorldGeneration.lastExplosion;
    }

    [Fact]
    public void UsingPullsThePinAndTheGrenadeExplodesAfterTheFuse()
    {
        var grenade = Host.Held();
        Vector2 at = grenade.transform.position;
        // Running 2.95 s and then 0.1 s more brackets a fuse of about 3 s: there is no blast
        // before that point and one just after it.
        string printed = Host.Prints(() => Assert.Null(Use(grenade, 2.95f)));
        Assert.Contains("[Game] Sound mine", printed);
        Assert.Equal("fraggrenadepulled", grenade.GetComponent<SpriteRenderer>().sprite.name);
        Frames.Run(0.1f);
        var blast = WorldGeneration.lastExplosion;
        Host.Near(at, blast.position);
        Assert.Equal((6f, 350f, 0.15f), (blast.range, blast.structuralDamage, blast.dismemberChance));
        // The blast lands where the grenade was held, and Unity's overloaded equality makes a
        // destroyed object compare equal to null, which is why this uses == rather than
        // Assert.Null.
        Assert.True(grenade == null);
    }

    [Fact]
    public void TheFuseIsNeverUnderAFifthOfASecond()
    {
        // A negative fuse still has a floor: 0.15 s gives no blast, and 0.25 s does.
        Host.Setting<float>("Grenade", "FuseSeconds").Value = -1f;
        var grenade = Host.Held();
        Assert.Null(Use(grenade, 0.15f));
        Frames.Run(0.1f);
        Assert.True(grenade == null);
    }

    [Fact]
    public void TheRangeIsClampedAndPainCensoredDismembersNothing()
    {
        Host.Setting<float>("Grenade", "BlastRadius").Value = 100f;
        // A radius of 100 comes back as 30, and 0.5 comes back as 1, so the range stays within 1
        // to 30.
        Assert.Equal(30f, Use(Host.Held(), 3.1f).range);
        Host.Setting<float>("Grenade", "BlastRadius").Value = 0.5f;
        Body.censorPain = true;
        var blast = Use(Host.Held(), 3.1f);
        Assert.Equal((1f, 0f), (blast.range, blast.dismemberChance));
    }

    [Fact]
    public void NoWorldOrADestroyedGrenadeMakesNoExplosion()
    {
        var destroyed = Host.Held();
        // Zero seconds arms the grenade without running a frame, so it is destroyed while its fuse
        // is still pending and produces no blast.
        Use(destroyed, 0f);
        Object.Destroy(destroyed.gameObject);
        Frames.Run(3.1f);
        Assert.Null(WorldGeneration.lastExplosion);
        // With no world the fuse still removes the grenade, but no explosion is recorded.
        WorldGeneration.world = null;
        var grenade = Host.Held();
        Assert.Null(Use(grenade, 3.1f));
        Assert.True(grenade == null);
    }

    [Fact]
    public void ThrowingPullsThePinAndTheGameThrows()
    {
        var grenade = Host.Held();
        Host.Body.ThrowItem();
        Assert.Null(grenade.transform.parent);
        Assert.Equal(12f, grenade.rb.velocity.x);
        Assert.Equal("fraggrenadepulled", grenade.GetComponent<SpriteRenderer>().sprite.name);
        Frames.Run(3.05f);
        Assert.NotNull(WorldGeneration.lastExplosion);
        Assert.True(grenade == null);
    }

    [Fact]
    public void AnArmedGrenadeKeepsItsFuseAndOtherItemsAreTheGamesToThrow()
    {
        var grenade = Host.Held();
        // Armed 2 s before the throw, it goes off about 1 s after it, so throwing does not restart
        // the fuse.
        Use(grenade, 2f);
        Host.Body.ThrowItem();
        Frames.Run(1.05f);
        Assert.True(grenade == null);

        var dynamite = Host.Held("dynamite");
        // Dynamite is thrown at the same speed but gets no pin sound and keeps its sprite.
        Assert.DoesNotContain("mine", Host.Prints(() => Host.Body.ThrowItem()));
        Assert.Equal(12f, dynamite.rb.velocity.x);
        Assert.Equal("dynamite", dynamite.GetComponent<SpriteRenderer>().sprite.name);
    }
}
