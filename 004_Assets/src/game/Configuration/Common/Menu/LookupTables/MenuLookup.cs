/*
 * Maps menu types and names to prefab references. On enable it scans every loaded assembly for
 * types marked with RegisterMenuAttribute and records each type's registered name. A lookup by
 * type turns the type into that name, then resolves the name through the string-to-prefab table
 * edited in the inspector. Both lookups return null when the type or the name is absent.
 */
using Sirenix.OdinInspector;
using DalleNia.UI.Menus;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityCommon.Util;
using UnityEngine;

namespace DalleNia {
	[HideMonoScript]
	public class MenuLookup : ScriptableObject {
		[Serializable]
		private class StringPrefabDictionary : UDictionary<string, PrefabRef> { }

		[ShowInInspector, SerializeField]
		private StringPrefabDictionary lookup = new StringPrefabDictionary();

		private Dictionary<Type, string> menuNameLookup = new Dictionary<Type, string>();

		void OnEnable() {
			foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies()) {
				foreach (Type t in assem.GetTypes()) {
					RegisterMenuAttribute attribute = t.GetCustomAttribute(typeof(RegisterMenuAttribute), false) as RegisterMenuAttribute;
					if (attribute != null) {
						menuNameLookup.Add(t, attribute.Name);
					}
				}
			}
		}

		public PrefabRef GetMenuByType(Type type) {
			if (menuNameLookup.ContainsKey(type)) {
				return GetMenuByName(menuNameLookup[type]);
			}
			return null;
		}

		public PrefabRef GetMenuByName(string name) {
			if (lookup.ContainsKey(name)) {
				return lookup[name];
			}
			return null;
		}
	}
}
