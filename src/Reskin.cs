using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace IRegretNothing
{
    // Settings for lining things up with the Interpretation reskin. That mod is looked up at runtime through
    // BepInEx rather than referenced, so this quietly does nothing when it isn't installed.
    internal static class Reskin
    {
        internal static ConfigEntry<float> ExpieX, ExpieY, MilkyX, MilkyY;
        internal static ConfigEntry<bool> Fit;

        private static BaseUnityPlugin plugin;
        private static bool looked;

        public static void Bind(ConfigFile c, float ex, float ey, float mx, float my, string what)
        {
            const string S = "Interpretation";
            Fit = c.Bind(S, "FitToReskin", true, "Fit " + what + " to the Interpretation reskin. Only does something when the Interpretation mod is installed. Also on the pause screen.");
            ExpieX = c.Bind(S, "ExpieX", ex, "With the Interpretation reskin: move " + what + " on Expie forward (+) or back (-), in pixels.");
            ExpieY = c.Bind(S, "ExpieY", ey, "With the Interpretation reskin: move " + what + " on Expie up (+) or down (-), in pixels.");
            MilkyX = c.Bind(S, "MilkyX", mx, "With the Interpretation reskin: move " + what + " on Milky forward (+) or back (-), in pixels.");
            MilkyY = c.Bind(S, "MilkyY", my, "With the Interpretation reskin: move " + what + " on Milky up (+) or down (-), in pixels.");
        }

        /// Whether the reskin is installed, enabled and actually changing this character's sprites.
        public static bool On(int chr)
        {
            // Only characters 0 and 1 have settings.
            if (chr != 0 && chr != 1) return false;
            // Looked up once. A plugin loaded after the first call is never seen.
            if (!looked)
            {
                looked = true;
                if (Chainloader.PluginInfos.TryGetValue("interpretation", out PluginInfo info) && info != null) plugin = info.Instance;
            }
            if (plugin == null) return false;
            if (!Flag("General", "Enabled")) return false;
            return Flag("Characters", chr == 0 ? "Expie" : "Milky");
        }

        private static bool Flag(string section, string key)
        {
            // A missing entry counts as on; only an existing entry set to false turns the reskin
            // off.
            return !plugin.Config.TryGetEntry<bool>(section, key, out ConfigEntry<bool> e) || e.Value;
        }

        /// How far to move a point whose source pixels are this character's, in pixels.
        public static Vector2 Pixels(int chr)
        {
            // No offset when fitting is off or the reskin isn't active for this character.
            if (!Fit.Value || !On(chr)) return Vector2.zero;
            return chr == 0 ? new Vector2(ExpieX.Value, ExpieY.Value) : new Vector2(MilkyX.Value, MilkyY.Value);
        }
    }
}
