/*
 * Base for components that write localized values into sibling components by reflection:
 * setMembers finds every component of a given type on the same object, looks up its public
 * instance fields and properties with the given names whose type is the value type or derives from
 * it, and assigns the value. Member lookups are cached per component type and value type. Start
 * localizes once and then destroys the component.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
	[HideMonoScript]
	[ExecuteInEditMode]
	public abstract class MTFBehaviourBase : MonoBehaviour
	{
		/// <summary>
		/// The cache key is component type plus member type, not the names, so the first call for a
		/// pair fixes the list; a later call for the same pair with other names gets the first
		/// call's members.
		/// </summary>
		private static List<MemberInfo> GetMembers(Type behaviourType, Type memberType, params string[] names)
		{
			Dictionary<Type, List<MemberInfo>> dictionary;
			if (!MTFBehaviourBase.TargetMembers.TryGetValue(behaviourType, out dictionary))
			{
				dictionary = (MTFBehaviourBase.TargetMembers[behaviourType] = new Dictionary<Type, List<MemberInfo>>());
			}
			List<MemberInfo> list;
			if (dictionary.TryGetValue(memberType, out list))
			{
				return list;
			}
			list = new List<MemberInfo>();
			foreach (string name in names)
			{
				MemberInfo[] member = behaviourType.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty);
				foreach (MemberInfo memberInfo in member)
				{
					switch (memberInfo.MemberType)
					{
					case MemberTypes.Property:
						// The member's own type is tested, so a member typed Texture2D matches a
						// Texture request.
						if ((memberInfo as PropertyInfo).PropertyType == memberType || (memberInfo as PropertyInfo).PropertyType.IsSubclassOf(memberType))
						{
							list.Add(memberInfo);
						}
						break;
					case MemberTypes.Field:
						if ((memberInfo as FieldInfo).FieldType == memberType || (memberInfo as FieldInfo).FieldType.IsSubclassOf(memberType))
						{
							list.Add(memberInfo);
						}
						break;
					}
				}
			}
			dictionary[memberType] = list;
			return list;
		}

		protected static void setMembers<T>(MTFBehaviourBase loc, object value, Type memberType, params string[] names) where T : Component
		{
			MTFBehaviourBase.setMembers(typeof(T), loc, value, memberType, names);
		}

		protected static void setMembers(Type componentType, MTFBehaviourBase loc, object value, Type memberType, params string[] names)
		{
			// GetComponents includes derived types, so asking for Graphic reaches an Image, a Text
			// or a RawImage alike.
			Component[] components = loc.GetComponents(componentType);
			foreach (Component component in components)
			{
				List<MemberInfo> members = MTFBehaviourBase.GetMembers(component.GetType(), memberType, names);
				foreach (MemberInfo memberInfo in members)
				{
					switch (memberInfo.MemberType)
					{
					case MemberTypes.Property:
						(memberInfo as PropertyInfo).SetValue(component, value, null);
						break;
					case MemberTypes.Field:
						(memberInfo as FieldInfo).SetValue(component, value);
						break;
					}
				}
			}
		}

		public abstract void Localize();

		public abstract void Sanitize(bool clean);

		protected void Start()
		{
			// Localization runs once, then the component removes itself, so at runtime each object
			// is localized only at its Start.
			this.Localize();
			UnityEngine.Object.Destroy(this);
		}

		/// <summary>
		/// Shared by all subclasses: outer key is the component type, inner key the member type.
		/// </summary>
		protected static Dictionary<Type, Dictionary<Type, List<MemberInfo>>> TargetMembers = new Dictionary<Type, Dictionary<Type, List<MemberInfo>>>();
	}
}
