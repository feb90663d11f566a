/*
 * Adds an extra button to the pause menu, cloned from the quit button, and makes clicking it call
 * Runner.EndYourself. A postfix on PauseHandler.Update builds the button once per PauseHandler
 * instance, and only while the menu is paused. The new button goes in the widest angular gap
 * between the existing buttons. It is appended to the handler's buttons list and the matching
 * buttonPos list. Clicks are counted in shared static state. With AskTwice on, the first click
 * only changes the button's colour and tooltip. Unpausing resets the counter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace IRegretNothing
{
    // The pause menu's pull-the-pin button. Added to the menu's own list of choices so the game drives its
    // hover animation; clicking it is ours.
    [HarmonyPatch(typeof(PauseHandler), "Update")]
    internal static class PauseSkull
    {
        /// <summary>
        /// Private list of base positions, kept the same length as ph.buttons.
        /// </summary>
        private static readonly FieldInfo PosField = AccessTools.Field(typeof(PauseHandler), "buttonPos");
        private static readonly Color Red = new Color(0.9f, 0.08f, 0.08f, 1f);

        /// <summary>
        /// Identity of the menu that already has a button; a different PauseHandler instance gets a
        /// new one.
        /// </summary>
        private static PauseHandler builtFor;
        private static GameObject button;
        private static Image img;
        private static UITooltip tip;
        /// <summary>
        /// Presses since the last reset.
        /// </summary>
        private static int clicks;

        private static void Postfix(PauseHandler __instance)
        {
            try
            {
                // Unpaused: step back to the first press for next time.
                if (!__instance.isPaused && clicks > 0) Reset();

                if (builtFor == __instance) return;  // already built for this menu
                // builtFor is not set on these early returns, so a later frame tries again.
                if (!__instance.isPaused || !Plugin.PauseButton.Value) return;
                if (WorldGeneration.world == null || WorldGeneration.world.biomeOverride == WorldGeneration.OverrideSceneType.Decoration) return;

                // Set before Build, so a Build that returns early or throws is not retried for
                // this menu.
                builtFor = __instance;
                Build(__instance);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't add the End Yourself button: " + e.Message); }
        }

        /// <summary>
        /// Restores the red colour and the first-press tooltip, whose wording depends on AskTwice.
        /// </summary>
        private static void Reset()
        {
            clicks = 0;
            if (img != null)
            {
                img.color = Red;
            }
            if (tip != null)
            {
                tip.tipName = "End Yourself?";
                tip.tipDesc = Plugin.AskTwice.Value ? "Click twice. No regrets." : "No regrets.";
            }
        }

        private static void Click()
        {
            // Presses are ignored entirely while Runner.Busy is set.
            if (Runner.Busy) return;
            PlayerCamera.PlayUISound("selfharmtap", 1f);
            clicks++;
            // With AskTwice the first press (clicks 1) darkens the button and returns; the second
            // reaches Reset and EndYourself, and without AskTwice the first press does.
            if (Plugin.AskTwice.Value && clicks < 2)
            {
                if (img != null)
                {
                    img.color = new Color(0.45f, 0f, 0f, 1f);
                }
                if (tip != null)
                {
                    tip.tipName = "Really?";
                    tip.tipDesc = "Click again to pull the pin.";
                }
                return;
            }
            // Clears the counter before ending, so the next press starts over.
            Reset();
            Runner.EndYourself();
        }

        // The game scales each button's position by an eased factor of its index.
        private static Vector2 Factor(int index) => new Vector2(0.5f + Utils.OutCubic(1f + index * 0.1f) * 0.5f, 0.5f + Utils.InOutCubic(1f + index * 0.1f) * 0.5f);

        /// <summary>
        /// Example: buttons at 0°, 90° and 180° give gaps of 90, 90 and 180 (wrapping 180 to 360).
        /// The widest gap is the last, so the new button goes at 270°.
        /// </summary>
        private static void Build(PauseHandler ph)
        {
            List<Vector2> pos = PosField == null ? null : PosField.GetValue(ph) as List<Vector2>;
            // The position list must be parallel to the buttons list, because later code indexes
            // both with the same i.
            if (ph.buttons == null || ph.buttons.Count == 0 || pos == null || pos.Count != ph.buttons.Count || ph.quitButton == null) return;

            // Aim for the middle of the widest gap between the existing buttons.
            List<float> angles = new List<float>();
            // Becomes the mean distance of the usable buttons from the center.
            float radius = 0f;
            for (int i = 0; i < pos.Count; i++)
            {
                Vector2 f = Factor(i);
                Vector2 o = new Vector2(pos[i].x * f.x, pos[i].y * f.y);
                if (o.magnitude < 1f) continue;  // too close to the center to give a direction
                radius += o.magnitude;
                // Maps Atan2's −180..180 range to 0..360 so the sort is in angle order.
                angles.Add(Mathf.Repeat(Mathf.Atan2(o.y, o.x) * Mathf.Rad2Deg, 360f));
            }
            if (angles.Count == 0) return;
            radius /= angles.Count;
            angles.Sort();
            // With a single angle the only gap is 360, so the button lands opposite it.
            float best = -1f, at = 270f;
            for (int i = 0; i < angles.Count; i++)
            {
                // The last angle pairs with the first plus 360 to close the circle.
                float a = angles[i], next = i + 1 < angles.Count ? angles[i + 1] : angles[0] + 360f;
                if (next - a > best) { best = next - a; at = a + (next - a) / 2f; }
            }
            float rad = at * Mathf.Deg2Rad;
            Vector2 want = new Vector2(Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius);

            RectTransform proto = (RectTransform)ph.quitButton.transform;
            // Clones the quit button under the same parent, keeping its local layout.
            GameObject go = UnityEngine.Object.Instantiate(proto.gameObject, proto.parent, false);
            go.name = "IRegretNothingEndYourself";
            img = go.GetComponent<Image>();
            if (img != null) img.sprite = ph.quitButton.sprite;
            tip = go.GetComponent<UITooltip>();
            if (tip != null)
            {
                // Drops the quit button's locale keys so its text isn't carried over.
                tip.skipLocale = true;
                tip.localeName = "";
                tip.localeDesc = "";
            }
            Button b = go.GetComponent<Button>();
            if (b != null)
            {
                // A fresh event replaces the cloned one, so the quit button's listeners are not
                // kept.
                b.onClick = new Button.ButtonClickedEvent();
                b.onClick.AddListener(Click);
            }

            RectTransform rt = (RectTransform)go.transform;
            Vector2 f2 = Factor(pos.Count);
            // The game multiplies the stored position by the factor for the new index (pos.Count),
            // so dividing here makes it land at want; a near-zero factor is left undivided.
            Vector2 p = new Vector2(Mathf.Approximately(f2.x, 0f) ? want.x : want.x / f2.x, Mathf.Approximately(f2.y, 0f) ? want.y : want.y / f2.y);
            rt.localPosition = new Vector3(p.x, p.y, proto.localPosition.z);
            rt.localScale = Vector3.one;

            ph.buttons.Add(rt);
            // Adding to both lists keeps them the same length.
            pos.Add(p);
            button = go;
            Reset();
        }
    }
}
