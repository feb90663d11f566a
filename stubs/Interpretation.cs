// Stand-in for the Interpretation reskin, another BepInEx mod: only its settings, which tell whether it is
// enabled and for which character.
using BepInEx;

[BepInPlugin("interpretation", "Interpretation", "1.0.0")]
public class Interpretation : BaseUnityPlugin
{
    void Awake()
    {
        Config.Bind("General", "Enabled", true, "Reskin the characters.");
        Config.Bind("Characters", "Expie", true, "Reskin Expie.");
        Config.Bind("Characters", "Milky", true, "Reskin Milky.");
    }
}
