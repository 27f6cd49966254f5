/*
 * Loads every CommandGroup asset under the "Patterns" resources folder once, sorts them into
 * per-type lists, and hands out groups whose start conditions currently hold. The instance is
 * built on the first read of Instance, so the resource load happens then and not at startup. The
 * tutorial getter returns the first matching group in load order. The level, gold chest and silver
 * chest getters pick uniformly among all matching groups and return null when none match.
 * InstantiateGroup clones a chosen prefab, asks the pool to prepare everything it spawns, and
 * hands the clone to the caller only after prefetching completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.statemachine;

namespace aldetor
{
	public class CommandGroupHelper
	{

		/// <summary>
		/// Set on the first read of Instance and never cleared in this code, so the load in the
		/// constructor runs once.
		/// </summary>
		private static CommandGroupHelper instance;
		
		private readonly List<CommandGroup> levelGroups = new List<CommandGroup> ();
		private readonly List<CommandGroup> tutorialGroups = new List<CommandGroup> ();
		private readonly List<CommandGroup> goldChestGroups = new List<CommandGroup> ();
		private readonly List<CommandGroup> silverChestGroups = new List<CommandGroup> ();
		
		private CommandGroupHelper ()
		{
			// Each group lands in at most one list by its Type. Boss and Blocked groups go into
			// none, so no getter here ever returns them.
			CommandGroup[] cmdGroups = Resources.LoadAll<CommandGroup> ("Patterns");
			
			for (int i = 0; i < cmdGroups.Length; i++) {
				if (cmdGroups [i].Type == CommandGroup.CommandGroupType.Default) {
					this.levelGroups.Add (cmdGroups [i]);
				}
				if (cmdGroups [i].Type == CommandGroup.CommandGroupType.Tutorial) {
					this.tutorialGroups.Add (cmdGroups [i]);
				}
				if (cmdGroups [i].Type == CommandGroup.CommandGroupType.GoldChest) {
					this.goldChestGroups.Add (cmdGroups [i]);
				}
				if (cmdGroups [i].Type == CommandGroup.CommandGroupType.SilverChest) {
					this.silverChestGroups.Add (cmdGroups [i]);
				}
			}
		}
		
		public static CommandGroupHelper Instance {
			get {
				if (CommandGroupHelper.instance == null) {
					CommandGroupHelper.instance = new CommandGroupHelper ();
				}
				return CommandGroupHelper.instance;
			}
		}

		public CommandGroup GetNextTutorialGroup ()
		{
			for (int i = 0; i < this.tutorialGroups.Count; i++) {
				// Conditions are evaluated with a null context. The first match in load order
				// wins, so asset order decides which tutorial step comes next.
				if (this.tutorialGroups [i].Conditions.Evaluate (null)) {
					return this.tutorialGroups [i];
				}
			}
			return null;
		}

		public CommandGroup GetRandomGoldChestGroup ()
		{
			CommandGroup grp = null;
			List<CommandGroup> matching = new List<CommandGroup> ();
			for (int i = 0; i < this.goldChestGroups.Count; i++) {
				if (this.goldChestGroups [i].Conditions.Evaluate (null)) {
					matching.Add (this.goldChestGroups [i]);
				}
			}
			if (matching.Count > 0) {
				// The int overload of Range excludes its upper bound. With 3 matches, the index is
				// 0, 1 or 2.
				grp = matching [UnityEngine.Random.Range (0, matching.Count)];
			}
			return grp;
		}

		public CommandGroup GetRandomSilverChestGroup ()
		{
			CommandGroup grp = null;
			List<CommandGroup> matching = new List<CommandGroup> ();
			for (int i = 0; i < this.silverChestGroups.Count; i++) {
				if (this.silverChestGroups [i].Conditions.Evaluate (null)) {
					matching.Add (this.silverChestGroups [i]);
				}
			}
			if (matching.Count > 0) {
				grp = matching [UnityEngine.Random.Range (0, matching.Count)];
			}
			return grp;
		}
		
		public CommandGroup GetRandomLevelGroup ()
		{
			CommandGroup grp = null;
			List<CommandGroup> matching = new List<CommandGroup> ();
			for (int i = 0; i < this.levelGroups.Count; i++) {
				if (this.levelGroups [i].Conditions.Evaluate (null)) {
					matching.Add (this.levelGroups [i]);
				}
			}
			if (matching.Count > 0) {
				grp = matching [UnityEngine.Random.Range (0, matching.Count)];
			}
			return grp;
		}

		public static void InstantiateGroup (CommandGroup _grp, System.Action <CommandGroup> _activationCallback)
		{
			// The clone is placed at the origin, and the callback receives the clone's component
			// rather than the prefab.
			GameObject grpObject = (GameObject)GameObject.Instantiate (_grp.gameObject, Vector3.zero, Quaternion.identity);
			CommandGroup group = grpObject.GetComponent <CommandGroup> ();
			List<PrefetchInfo> items = group.GetPrefetchables ();
			PooledObjectManager pom = PooledObjectManager.Instance;
			for (int i = 0; i < items.Count; i++) {
				PrefetchInfo info = items [i];
				// GetPrefetchables already sums counts per prefab, so each prefab is required once
				// with its total.
				pom.Require (info.Prefab, info.Count);
			}
			
			// Activation is deferred until the pool reports that prefetching is done.
			// CommandGroupHandler stays in PrefetchingGroup until this callback fires.
			pom.AddPrefetchCompletedCallback (() => {
				_activationCallback (group);
			});
		}
	}
}
