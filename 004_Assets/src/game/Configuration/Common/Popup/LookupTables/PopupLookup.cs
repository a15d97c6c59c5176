/*
 * Maps popup types and names to prefab references. On enable it scans every loaded assembly for
 * types marked with RegisterPopupAttribute and stores each type's registered name. A lookup by
 * type first turns the type into that name, then resolves the name through the inspector-edited
 * string-to-prefab table. Both lookups return null when the type or the name is missing.
 */
using Sirenix.OdinInspector;
using DalleNia.UI.Popups;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityCommon.Util;
using UnityEngine;

namespace DalleNia {
	[HideMonoScript]
	public class PopupLookup : ScriptableObject {
		[Serializable]
		private class StringPrefabDictionary : UDictionary<string, PrefabRef> { }

		[ShowInInspector, SerializeField]
		private StringPrefabDictionary lookup = new StringPrefabDictionary();

		private Dictionary<Type, string> popupNameLookup = new Dictionary<Type, string>();

		void OnEnable() {
			foreach (Assembly assem in AppDomain.CurrentDomain.GetAssemblies()) {
				foreach (Type t in assem.GetTypes()) {
					RegisterPopupAttribute attribute = t.GetCustomAttribute(typeof(RegisterPopupAttribute), false) as RegisterPopupAttribute;
					if (attribute != null) {
						popupNameLookup.Add(t, attribute.Name);
					}
				}
			}
		}

		public PrefabRef GetPopupByType(Type type) {
			if (popupNameLookup.ContainsKey(type)) {
				return GetPopupByName(popupNameLookup[type]);
			}
			return null;
		}

		public PrefabRef GetPopupByName(string name) {
			if (lookup.ContainsKey(name)) {
				return lookup[name];
			}
			return null;
		}
	}
}
