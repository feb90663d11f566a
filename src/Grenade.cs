/*
 * Serves a custom grenade item by hooking the game's resource loading, its two Utils.Create
 * overloads, item setup, item name lookup and the console's spawn autofill. GrenadeResources sits
 * in ResourcesAPI.overrideAPI and answers grenade paths with Grenade.Template(). It forwards every
 * other path to whichever loader it replaced. The Create prefixes instantiate the same template
 * directly, and SetupPatch adds the item's info to the global item list and the utility loot pool.
 * Each hook that finds the template null or the id not the grenade's lets the game's own code run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace IRegretNothing
{
    internal class GrenadeResources : ResourcesAPI
    {
        /// <summary>
        /// Looked up by reflection because Load is protected, and C# won't let a subclass call a
        /// protected member through a base-type reference such as previous.
        /// </summary>
        private static readonly MethodInfo LoadMethod = AccessTools.Method(typeof(ResourcesAPI), "Load", new Type[] { typeof(string), typeof(Type) });
        /// <summary>
        /// The loader that was active when Install last replaced it; null means forwarded loads use
        /// the base implementation.
        /// </summary>
        private static ResourcesAPI previous;
        private static GrenadeResources instance;
        /// <summary>
        /// Counts forwarded loads in progress, so a previous loader that calls back into this one
        /// gets the base Load instead of forwarding again.
        /// </summary>
        private static int depth;

        public static void Install()
        {
            ResourcesAPI cur = ResourcesAPI.overrideAPI;
            // Reinstalling while already active would store this instance as previous and lose the
            // real loader to forward to.
            if (cur != null && cur == instance) return;
            previous = cur;
            // One shared instance, so the identity checks here and in Check can recognise it.
            instance ??= new GrenadeResources();
            ResourcesAPI.overrideAPI = instance;
        }

        /// <summary>
        /// If another loader has replaced this one and can no longer produce the grenade, Install
        /// runs again and chains that loader as previous.
        /// </summary>
        public static void Check()
        {
            // Nothing to do while our loader is still the one in charge.
            ResourcesAPI cur = ResourcesAPI.overrideAPI;
            if (cur != null && cur == instance) return;

            // Probe through whichever loader took over; if it still hands out the grenade, leave it be.
            bool found = false;
            // A throwing loader counts the same as one returning null.
            try { found = Resources.Load(Grenade.Id) != null; } catch { }
            if (found) return;

            Plugin.Log.LogWarning("Another mod replaced the game's item loader without passing items along. Putting the grenade back.");
            Install();
        }

        protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
        {
            // A null type, or one GameObject converts to (GameObject, UnityEngine.Object, object),
            // may be answered with the template.
            if (Grenade.IsOurs(path) && (systemTypeInstance == null || systemTypeInstance.IsAssignableFrom(typeof(GameObject))))
            {
                // A null or throwing template falls through to ordinary loading.
                try { var t = Grenade.Template(); if (t != null) return t; }
                catch (Exception e) { Plugin.Log.LogError("Couldn't create the grenade: " + e); }
            }

            // Everything else goes to the previous loader, guarding against it calling back into us.
            if (depth > 0 || previous == null || LoadMethod == null) return base.Load(path, systemTypeInstance);
            depth++;
            // Any failure in the forwarded call falls back to the base Load; the finally block
            // keeps depth balanced even then.
            try { return (UnityEngine.Object)LoadMethod.Invoke(previous, new object[] { path, systemTypeInstance }); }
            catch { return base.Load(path, systemTypeInstance); }
            finally { depth--; }
        }
    }

    [HarmonyPatch(typeof(Utils), "Create", new Type[] { typeof(string), typeof(Vector2), typeof(float) })]
    internal static class CreateAtPatch
    {
        // Returning false skips the game's Create and hands back __result; returning true lets the
        // game build the object.
        private static bool Prefix(string id, Vector2 pos, float rot, ref GameObject __result)
        {
            if (!Grenade.IsOurs(id)) return true;
            UnityEngine.Object t = Grenade.Template();
            if (t == null) return true;
            // rot is a rotation in degrees about the z axis.
            __result = UnityEngine.Object.Instantiate(t, pos, Quaternion.Euler(0f, 0f, rot)) as GameObject;
            return false;
        }
    }

    [HarmonyPatch(typeof(Utils), "Create", new Type[] { typeof(string), typeof(Transform) })]
    internal static class CreateInPatch
    {
        private static bool Prefix(string id, Transform trans, ref GameObject __result)
        {
            if (!Grenade.IsOurs(id)) return true;
            UnityEngine.Object t = Grenade.Template();
            if (t == null) return true;
            // Unity's Instantiate(original, parent) keeps the template's local transform relative
            // to trans.
            __result = UnityEngine.Object.Instantiate(t, trans) as GameObject;
            return false;
        }
    }

    // Adds the grenade to the item list and the utility loot pool whenever the game sets up its items.
    [HarmonyPatch(typeof(Item), "SetupItems")]
    internal static class SetupPatch
    {
        private static void Postfix()
        {
            Register();
        }

        /// <summary>
        /// The indexer overwrites any earlier entry, so repeated calls refresh the info; the
        /// Contains check keeps the pool free of duplicates, and a missing "utility" pool is
        /// skipped.
        /// </summary>
        internal static void Register()
        {
            try
            {
                Item.GlobalItems[Grenade.Id] = Grenade.NewInfo();
                if (ItemLootPool.pool != null && ItemLootPool.pool.TryGetValue("utility", out List<string> pool) && !pool.Contains(Grenade.Id))
                {
                    pool.Add(Grenade.Id);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Couldn't add the grenade: " + e); }
        }
    }

    // Name and description of the grenade; every other key is left to the game.
    [HarmonyPatch(typeof(Locale), "GetItem")]
    internal static class NamePatch
    {
        private static bool Prefix(string str, ref string __result)
        {
            // Keys are compared case-insensitively; anything not starting with the grenade id goes
            // straight to the game.
            if (str == null || !str.StartsWith(Grenade.Id, StringComparison.OrdinalIgnoreCase)) return true;
            // Equal length after a matching prefix means the key is the id itself.
            if (str.Length == Grenade.Id.Length) { __result = Grenade.Name; return false; }
            if (string.Equals(str, "fraggrenadedsc", StringComparison.OrdinalIgnoreCase))
            {
                __result = Grenade.Desc;
                return false;
            }
            return true;
        }
    }

    // Offer the grenade in the autofill list of the dev console's spawn command.
    [HarmonyPatch(typeof(ConsoleScript), "RegisterSpawnEntities")]
    internal static class ConsoleListPatch
    {
        /// <summary>
        /// Reflection reaches SearchExact and argAutofill, and the call works whether SearchExact
        /// is static or an instance method.
        /// </summary>
        private static void Postfix(ConsoleScript __instance)
        {
            try
            {
                MethodInfo m = AccessTools.Method(typeof(ConsoleScript), "SearchExact");
                object cmd = m == null ? null : m.Invoke(m.IsStatic ? null : __instance, new object[] { "spawn" });
                if (cmd == null) return;
                FieldInfo fa = AccessTools.Field(cmd.GetType(), "argAutofill");
                IDictionary auto = fa == null ? null : fa.GetValue(cmd) as IDictionary;
                if (auto == null || !auto.Contains(0)) return;
                // Only a List<string> stored under key 0 is extended; any exception is swallowed
                // so the console's own setup is unaffected.
                if (auto[0] is List<string> names && !names.Contains(Grenade.Id)) names.Add(Grenade.Id);
            }
            catch { }
        }
    }
}
