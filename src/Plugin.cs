using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace IRegretNothing
{
	[BepInPlugin("iregretnothing", "I Regret Nothing", Version)]
	public class Plugin : BaseUnityPlugin
	{
		public const string Version = "1.0.1";
		internal static ManualLogSource Log;
		internal static ConfigEntry<float> Fuse, Radius;
		internal static ConfigEntry<bool> PauseButton, AskTwice;
		internal static ConfigEntry<string> LastWords;

		void Awake()
		{
			Log = Logger;
			Fuse = Config.Bind("Grenade", "FuseSeconds", 3f, "Seconds between pulling the pin and the explosion.");
			Radius = Config.Bind("Grenade", "BlastRadius", 6f, "Blast radius of the grenade. Landmines are 12, dynamite is 18.");
			PauseButton = Config.Bind("End Yourself", "PauseMenuButton", true, "Show the red skull 'End Yourself?' button in the pause menu.");
			AskTwice = Config.Bind("End Yourself", "AskTwice", true, "The skull button needs two clicks, so a stray click doesn't end your run.");
			LastWords = Config.Bind("End Yourself", "LastWords", "I regret nothing.", "What your Experiment says before pulling the pin.");
			Reskin.Bind(Config, 3f, 0f, 0f, 0f, "the grenade in the mouth");

			GrenadeResources.Install();
			new Harmony("iregretnothing").PatchAll(typeof(Plugin).Assembly);
			// Registration is skipped when the grenade is already known or the item table does not
			// exist yet.
			if (Item.GlobalItems != null && !Item.GlobalItems.ContainsKey(Grenade.Id))
				SetupPatch.Register();
			Runner.Start();
			Log.LogInfo("I Regret Nothing " + Version + " loaded.");
		}
	}

	// The grenade item itself.
	internal static class Grenade
	{
		public const string Id = "fraggrenade";
		public const string Name = "Frag Grenade";
		public const string Desc = "A hand grenade. Throwing it pulls the pin for you. Using it pulls the pin and lets you hold on to it, if you're brave.";

		static GameObject template, holder;
		static Sprite full, pulled;

		/// <summary>
		/// Item ids are matched regardless of case.
		/// </summary>
		public static bool IsOurs(string id) { return id != null && string.Equals(id, Id, StringComparison.OrdinalIgnoreCase); }
		public static bool IsOurs(Item it) { return it != null && IsOurs(it.id); }

		// Using the grenade pulls the pin and leaves it in the hand.
		public static ItemInfo NewInfo()
		{
			var i = new ItemInfo();
			i.category = "utility";
			i.slotRotation = 0f;
			i.usable = true;
			i.usableOnLimb = false;
			i.decayMinutes = 300;
			i.weight = 0.4f;
			i.destroyAtZeroCondition = true;
			i.fullName = Name;
			i.description = Desc;
			i.useAction = (body, item) => Runner.Arm(item, Plugin.Fuse.Value, false);
			i.value = 20;
			i.rec = new Recognition(8);
			return i;
		}

		// Built from the dynamite. Not a new asset, not a new prefab.
		public static UnityEngine.Object Template()
		{
			if (template != null) return template;
			var dynamite = Resources.Load<GameObject>("dynamite");
			if (dynamite == null) { Plugin.Log.LogError("Couldn't find the dynamite to base the grenade on."); return null; }

			if (holder == null)
			{
				holder = new GameObject("FragGrenadeTemplate");
				// Copies made under an inactive parent stay inactive, so the template never runs
				// as a live item.
				holder.SetActive(false);
				holder.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(holder);
			}
			var obj = UnityEngine.Object.Instantiate(dynamite, holder.transform);
			obj.name = Id;
			var item = obj.GetComponent<Item>();
			item.id = Id;
			var sr = obj.GetComponent<SpriteRenderer>();
			if (sr != null) sr.sprite = Full;
			var audio = obj.GetComponent<AudioSource>();
			// Otherwise every spawned copy would play the dynamite's sound.
			if (audio != null) audio.playOnAwake = false;
			var col = obj.GetComponent<BoxCollider2D>();
			// The collider is a little smaller than the 1 by 1.375 unit sprite.
			if (col != null) { col.size = new Vector2(0.9f, 1.25f); col.offset = Vector2.zero; }
			template = obj;
			return obj;
		}

		public static Sprite Full { get { return full ?? (full = Draw(true)); } }
		public static Sprite Pulled { get { return pulled ?? (pulled = Draw(false)); } }

		// Drawn in code: an 8x11 frame with the pin ring on top, the lever down one side and the olive body below.
		static Sprite Draw(bool pin)
		{
			// The first row is the top
			const char G = 'G', g = 'g';	// Olive drab
			const char T = 'T';	// Safety lever
			const char R = 'R';	// Pin ring - grey, or gone once the pin is pulled
			const char L = 'L';	// Pull-ring loop
			string[] art = new string[]
			{
				"...RR...",
				"..R..R..",
				"...RRLL.",
				"..TTTTL.",
				".GGGGGGL",
				"GGgGGgGG",
				"GGGGGGGG",
				"GGgGGgGG",
				"GGGGGGGG",
				".GgGGgG.",
				"..GGGG.."
			};
			int w = 8, h = art.Length;
			var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
			tex.filterMode = FilterMode.Point;
			tex.wrapMode = TextureWrapMode.Clamp;
			var pix = new Color32[w * h];
			for (int y = 0; y < h; y++)
			{
				// Texture rows count up from the bottom, while the art's first row is the top, so
				// the rows are read in reverse.
				string row = art[h - 1 - y];
				for (int x = 0; x < w; x++)
				{
					char c = row[x];
					// Any character not listed, such as '.', stays transparent.
					Color32 col = new Color32(0, 0, 0, 0);
					if (c == G) col = new Color32(86, 99, 48, 255);
					else if (c == g) col = new Color32(51, 61, 28, 255); // Shadow
					else if (c == T) col = new Color32(58, 58, 58, 255);
					else if (c == L) col = new Color32(154, 154, 154, 255);
					else if (c == R) { if (pin) col = new Color32(208, 208, 208, 255); } // Pin taken out, there's nothing left to draw
					pix[y * w + x] = col;
				}
			}
			tex.SetPixels32(pix);
			tex.Apply();
			tex.hideFlags = HideFlags.HideAndDontSave;
			// At 8 pixels per unit the sprite is 1 by 1.375 units.
			var spr = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 8f);
			spr.name = pin ? Id : "fraggrenadepulled";
			spr.hideFlags = HideFlags.HideAndDontSave;
			return spr;
		}
	}

	// Fuses, explosions and the grenade-in-the-mouth sequence.
	internal class Runner : MonoBehaviour
	{
		static Runner inst;

		public static void Start()
		{
			var obj = new GameObject("IRegretNothingRunner");
			obj.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(obj);
			inst = obj.AddComponent<Runner>();
		}

		class Armed { public Item Item; public float At; public bool Mouth; public Body Body; }
		static readonly List<Armed> armed = new List<Armed>();
		float nextCheck;

		// RaiseStart is when the arm started going up to the mouth, -1 when it isn't.
		// lower runs from 1 down to 0 while the arm goes back down, -1 when it isn't.
		internal static bool Busy;
		internal static float RaiseStart = -1f;
		static float lower = -1f;
		internal static Item MouthItem;
		internal static Vector3 RaiseFrom;

		public static bool IsArmed(Item it)
		{
			for (int i = 0; i < armed.Count; i++)
				if (armed[i].Item == it) return true;
			return false;
		}

		// Using it, throwing it and the skull all pull the pin through here.
		public static void Arm(Item it, float fuse, bool mouth)
		{
			if (it == null || IsArmed(it)) return;
			// The fuse never drops below 0.2 seconds, even with zero or negative config.
			armed.Add(new Armed { Item = it, At = Time.time + Mathf.Max(0.2f, fuse), Mouth = mouth,
				Body = PlayerCamera.main != null ? PlayerCamera.main.body : null });
			var sr = it.GetComponent<SpriteRenderer>();
			if (sr != null) sr.sprite = Grenade.Pulled;
			Sound.Play("mine", it.transform.position);
		}

		void Update()
		{
			// Resource check every three seconds, on unscaled time so it also runs while paused.
			if (Time.unscaledTime >= nextCheck)
			{
				nextCheck = Time.unscaledTime + 3f;
				try { GrenadeResources.Check(); } catch (Exception) { }
			}
			// The loop walks backwards so RemoveAt does not skip the next entry.
			for (int i = armed.Count - 1; i >= 0; i--)
			{
				var a = armed[i];
				// A destroyed item compares equal to null, and its entry is dropped without
				// exploding.
				if (a.Item == null) { armed.RemoveAt(i); continue; }
				if (Time.time < a.At) continue;
				// It is removed before Boom runs, so a failing explosion is not retried every
				// frame.
				armed.RemoveAt(i);
				try { Boom(a); }
				catch (Exception e) { Plugin.Log.LogError("The grenade failed to go off: " + e); }
			}
		}

		static void Boom(Armed a)
		{
			// A grenade in the mouth goes off at the head.
			Vector2 pos = a.Item.transform.position;
			var b = a.Body;
			if (a.Mouth && b != null && b.limbs != null && b.limbs.Length > 0 && b.limbs[0] != null)
				pos = b.limbs[0].transform.position;
			UnityEngine.Object.Destroy(a.Item.gameObject);
			// The item is destroyed even when there is no world to explode in.
			if (WorldGeneration.world == null) return;

			var p = new ExplosionParams();
			p.position = pos;
			// Config values outside 1 to 30 are clamped, so 100 becomes 30.
			p.range = Mathf.Clamp(Plugin.Radius.Value, 1f, 30f);
			p.structuralDamage = 350f;
			// With pain censored, nothing is dismembered.
			p.dismemberChance = Body.censorPain ? 0f : (a.Mouth ? 0.35f : 0.15f);
			WorldGeneration.CreateExplosion(p);

			// In the mouth it kills outright.
			if (a.Mouth && b != null) { b.brainHealth = 0f; b.consciousness = 0f; }
			// Clearing MouthItem ends Sequence's wait for the blast.
			if (a.Item == MouthItem) { MouthItem = null; Busy = false; RaiseStart = -1f; }
		}

		// The arm that gets posed: the one holding the active hand slot.
		static Body poseBody;
		static Limb upArm, downArm, hand;
		static void FindArm(Body b)
		{
			// Limbs ending in B are the back arm, the rest the front one
			poseBody = b;
			hand = downArm = upArm = null;
			// An out-of-range hand slot falls back to the front arm.
			var slot = b.slots != null && b.handSlot >= 0 && b.handSlot < b.slots.Length ? b.slots[b.handSlot] : null;
			string suffix = slot != null && slot.limb != null && slot.limb.name.EndsWith("B") ? "B" : "F";
			hand = b.LimbByName("Hand" + suffix);
			downArm = b.LimbByName("DownArm" + suffix);
			upArm = b.LimbByName("UpArm" + suffix);
		}

		static Vector3 Joint(Limb l)
		{
			return l.joint == null ? l.transform.position : l.transform.TransformPoint(l.joint.anchor);
		}

		// The body and head the grenade is held at.
		static Body mouthBody;
		static Transform mouthHead;

		// The arm is only posed for a character that's up on their feet.
		void LateUpdate()
		{
			// Keep the grenade at the mouth first.
			try { HoldInMouth(); } catch (Exception) { }
			if (RaiseStart < 0f && lower < 0f) return;
			var b = PlayerCamera.main != null ? PlayerCamera.main.body : null;
			if (b == null || !b.standing || b.limbs == null || b.limbs.Length == 0) return; // Not standing.
			// The arm is found again when the player's body changes or the previous one was lost.
			if (b != poseBody || upArm == null) FindArm(b);
			if (upArm == null || downArm == null || hand == null) return;
			float w;
			if (RaiseStart >= 0f)
			{
				// Ease onto the mouth rather than sitting bolt upright while you stare at yourself.
				float t = Mathf.Clamp01((Time.time - RaiseStart) / 0.9f);
				// Smoothstep gives zero speed at both ends. t = 0.25 gives about 0.16, and t = 0.5
				// gives 0.5.
				w = t * t * (3f - 2f * t);
			}
			else
			{
				// And put it back down once the raise is over.
				lower = Mathf.MoveTowards(lower, 0f, Time.deltaTime * 4f);
				w = lower;
				// On reaching 0, w is 0 this frame and the early return at the top stops further
				// posing.
				if (lower <= 0f) lower = -1f;
			}
			if (w <= 0f) return;
			try { Pose(b, MouthPos(b), w); }
			catch (Exception) { }
		}

		// Two-bone solve: turns the upper arm so the elbow sits where the lower arm can reach the target, then turns the lower arm onto it.
		// Rotation is all that gets touched, weighted by w.
		static void Pose(Body b, Vector3 target, float w)
		{
			Vector3 a = Joint(upArm), e = Joint(downArm), h = hand.transform.position;
			float ab = Vector2.Distance(a, e), bc = Vector2.Distance(e, h);
			// A near-zero bone length would make the solve divide by zero.
			if (ab < 0.01f || bc < 0.01f) return;
			Vector2 d = target - a;
			// Keeps the reach inside what the two bones can form, so the triangle always exists.
			// With ab = 1 and bc = 0.8, a target 3 away is treated as 1.79.
			float len = Mathf.Clamp(d.magnitude, Mathf.Abs(ab - bc) + 0.01f, ab + bc - 0.01f);
			// Law of cosines for the angle at the shoulder between the shoulder-to-target line and
			// the upper arm. With ab = 1, bc = 1 and len = 1 the ratio is 0.5, so the angle is
			// 60°.
			float interior = Mathf.Acos(Mathf.Clamp((ab * ab + len * len - bc * bc) / (2f * ab * len), -1f, 1f)) * Mathf.Rad2Deg;
			float aim = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
			float side = b.isRight ? 1f : -1f, bend = -side; // The elbow bends against the facing direction
			float r = (aim + bend * interior) * Mathf.Deg2Rad;
			Vector3 elbow = a + new Vector3(Mathf.Cos(r), Mathf.Sin(r), 0f) * ab;

			// All three limbs turn by the same angle about the shoulder, so the elbow and hand
			// keep their place along the arm.
			float s1 = Vector2.SignedAngle(e - a, elbow - a) * w;
			upArm.transform.RotateAround(a, Vector3.forward, s1);
			downArm.transform.RotateAround(a, Vector3.forward, s1);
			hand.transform.RotateAround(a, Vector3.forward, s1);
			// The lower arm is turned from where the hand has actually ended up.
			Vector3 elbow2 = Joint(downArm), hand2 = hand.transform.position;
			// A weight below 1 aims only part of the way there. At w = 0.5 the target is halfway
			// between the hand and the mouth.
			Vector3 want = Vector3.Lerp(hand2, target, w);
			float s2 = Vector2.SignedAngle(hand2 - elbow2, want - elbow2);
			downArm.transform.RotateAround(elbow2, Vector3.forward, s2);
			hand.transform.RotateAround(elbow2, Vector3.forward, s2);
		}

		// Takes the grenade off its parent and keeps it at the head; HoldInMouth places it every frame.
		static void PutInMouth(Body b, Item it)
		{
			// Drawn over the head.
			var head = b.limbs[0];
			int order = 0;
			var hr = head.GetComponent<SpriteRenderer>();
			if (hr != null) order = hr.sortingOrder;
			// The grenade keeps its world position when it leaves its parent. HoldInMouth only
			// moves it while it has no parent.
			it.transform.SetParent(null, true);
			it.transform.localScale = Vector3.one;
			var sr = it.GetComponent<SpriteRenderer>();
			if (sr != null) sr.sortingOrder = order + 2;
			mouthBody = b;
			mouthHead = head.transform;
			HoldInMouth();
			// A soft click as it goes in.
			Sound.Play("switch", it.transform.position);
		}

		// Places the grenade at the mouth, turned with the head.
		static void HoldInMouth()
		{
			var it = MouthItem;
			// Once anything parents the grenade again, it is no longer placed here.
			if (it == null || mouthBody == null || mouthHead == null || it.transform.parent != null) return;
			float side = mouthBody.isRight ? 1f : -1f;
			float r = mouthHead.eulerAngles.z;
			Vector2 off = Reskin.Pixels(mouthBody.charType); // Each character's own mouth, not the default one
			it.transform.position = mouthHead.position +
				Quaternion.Euler(0f, 0f, r) * new Vector3(side * (1f + off.x / 8f), -0.35f + off.y / 8f, 0f);
			it.transform.rotation = Quaternion.Euler(0f, 0f, r - 90f * side);
			it.transform.localScale = Vector3.one;
			// Physics stays off while it's held
			if (it.rb != null && it.rb.simulated) it.rb.simulated = false;
		}

		// ---------------- the skull ----------------

		public static void EndYourself()
		{
			// Busy blocks a second sequence while one is running.
			if (Busy || inst == null) return;
			var pc = PlayerCamera.main;
			if (pc == null || pc.body == null || !pc.body.alive) return;
			inst.StartCoroutine(Sequence(pc.body));
		}

		static IEnumerator Sequence(Body body)
		{
			Busy = true;
			if (PauseHandler.paused) PauseHandler.TogglePause();
			// Wait up to two seconds for the game to unpause.
			float t = 0f;
			// The wait is counted on unscaled time, so it still ends after 2 seconds if the game
			// stays paused.
			while (PauseHandler.paused && t < 2f)
			{
				t += Time.unscaledDeltaTime;
				yield return null;
			}
			yield return new WaitForSecondsRealtime(0.35f);

			Item grenade = null;
			try
			{
				int slot = body.handSlot;
				// The active slot is emptied first so the new grenade can go into it.
				if (body.HoldingItem(slot)) body.DropItem(slot);
				var made = Utils.Create(Grenade.Id, body.limbs[0].transform.position);
				grenade = made != null ? made.GetComponent<Item>() : null;
				if (grenade != null) body.PickUpItem(grenade, slot, true);
			}
			catch (Exception e) { Plugin.Log.LogError("Couldn't put the grenade in your hand: " + e); }
			// Busy must be reset on every exit, or the skull stays locked.
			if (grenade == null) { Busy = false; yield break; }

			// While the arm is raised, AimPatch turns the look from here toward the mouth.
			MouthItem = grenade;
			RaiseFrom = body.targetLookPos;
			RaiseStart = Time.time;

			// Let the raise finish.
			yield return new WaitForSeconds(1f);

			// Each wait can outlive the grenade or the body, so both are checked again after it.
			if (grenade == null || !body.alive) { Busy = false; RaiseStart = -1f; MouthItem = null; yield break; }
			try
			{
				// Out of the hand and into the mouth
				int slot = body.handSlot;
				// The grenade is only dropped if it is still the item in that slot.
				if (body.GetItem(slot) == grenade) body.DropItem(slot);
				if (grenade.rb != null) { grenade.rb.simulated = false; grenade.rb.velocity = Vector2.zero; }
				PutInMouth(body, grenade);
			}
			catch (Exception e) { Plugin.Log.LogWarning("Couldn't put the grenade in the mouth: " + e.Message); }
			yield return new WaitForSeconds(0.45f);

			if (grenade == null) { Busy = false; RaiseStart = -1f; MouthItem = null; yield break; }

			// Last words, then the pin.
			body.talker.Talk(Plugin.LastWords.Value, null, true, true);
			yield return new WaitForSeconds(0.9f);
			if (grenade == null) { Busy = false; RaiseStart = -1f; MouthItem = null; yield break; }

			// The mouth fuse is fixed at 1.3 seconds and ignores the config. Mouth = true sends
			// the blast to the head and kills the character.
			Arm(grenade, 1.3f, true);
			yield return new WaitForSeconds(0.25f);

			// Put the arm back down.
			if (RaiseStart >= 0f) { RaiseStart = -1f; lower = 1f; }

			float waited = 0f;
			// The wait uses scaled time, so pausing extends it.
			while (MouthItem != null && waited < 6f)
			{
				waited += Time.deltaTime;
				yield return null;
			}
			// Wait for the blast, up to six seconds, then reset.
			Busy = false;
			RaiseStart = -1f;
			MouthItem = null;
		}

		public static Vector3 MouthPos(Body body)
		{
			// A point ahead of and below the head, moved by the character's own mouth offset.
			var head = body.limbs[0].transform;
			float side = body.isRight ? 1f : -1f;
			Vector2 off = Reskin.Pixels(body.charType);
			return head.position + new Vector3(side * (0.55f + off.x / 8f), -0.35f + off.y / 8f, 0f);
		}

	}

	// While the grenade is raised, the look turns toward the mouth.
	[HarmonyPatch(typeof(PlayerCamera), "HandleInput")]
	static class AimPatch
	{
		static void Postfix(PlayerCamera __instance)
		{
			if (Runner.RaiseStart < 0 || Runner.MouthItem == null || __instance.body == null) return;
			var body = __instance.body;
			float t = Mathf.Clamp01((Time.time - Runner.RaiseStart) / 0.9f);
			// Ease-out cubic turns the look quickly at first. t = 0.5 gives 0.875.
			t = 1f - Mathf.Pow(1f - t, 3f);
			// Aimed at a point well ahead of the mouth, on the side the character faces.
			body.targetLookPos = Vector3.Lerp(Runner.RaiseFrom, Runner.MouthPos(body) + new Vector3(body.isRight ? 5f : -5f, 0f, 0f), t);
		}
	}

	// Throwing the grenade pulls the pin; the throw itself is left to the game.
	[HarmonyPatch(typeof(Body), "ThrowItem")]
	static class ThrowPatch
	{
		static bool Prefix(Body __instance)
		{
			var it = __instance.GetItem(__instance.handSlot);
			if (!Grenade.IsOurs(it)) return true;
			// Returning false skips the game's throw.
			if (it == Runner.MouthItem) return false; // The one in the mouth can't be thrown
			// A grenade that is already armed keeps its running fuse.
			if (!Runner.IsArmed(it)) Runner.Arm(it, Plugin.Fuse.Value, false);
			return true;
		}
	}
}
