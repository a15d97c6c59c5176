/*
 * Registers tabs, from defaultTabs at wake and others through Add, and keeps at most one selected.
 * After every selection call it raises OnTabSelected with the new tab or null. Clicking the
 * selected tab again clears the selection when allowDeselection is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DalleNia.UI
{
	public class UITabGroup : MonoBehaviour
	{
		public event System.Action<UITab> OnTabSelected;

		public List<UITab> defaultTabs;

		private List<UITab> registeredTabs = new List<UITab>();
		private UITab selectedTab;
		public UITab SelectedTab
		{
			get
			{
				return selectedTab;
			}
		}

		bool initialized;

		public bool allowDeselection = true;

		protected virtual void Awake()
		{
			SetupTabs();
		}

		/// <summary>
		/// This guard lets GetTabs, called before Awake, still see the default tabs without
		/// registering them twice.
		/// </summary>
		void SetupTabs()
		{
			if (initialized)
			{
				return;
			}

			initialized = true;

			foreach (var tab in defaultTabs)
			{
				Add(tab);
			}
		}

		public IEnumerable<UITab> GetTabs()
		{
			SetupTabs();

			foreach (var tab in registeredTabs)
			{
				yield return tab;
			}
		}

		public void Add(UITab tab)
		{
			tab.OnClick += Tab_OnClick;
			registeredTabs.Add(tab);
		}

		/// <summary>
		/// Clears the selection rather than picking a tab.
		/// </summary>
		public void SelectDefault()
		{
			SelectTab(null);
		}

		protected virtual void Tab_OnClick(UITab tab)
		{
			SelectTab(tab);
		}

		public void SelectTab(UITab tab)
		{
			if (tab != null)
			{
				if (!registeredTabs.Contains(tab))
				{
					// Only registered tabs may be selected; null is always accepted.
					throw new System.Exception("Trying to select a tab that isn't registered");
				}

				// Reselecting with deselection allowed recurses with null; otherwise the same tab
				// is selected again and the event still fires.
				if (selectedTab == tab && allowDeselection)
				{
					SelectTab(null);
					return;
				}
			}

			if (selectedTab != null)
			{
				// The old tab is deselected before the new one is marked, so at most one tab
				// reports as selected.
				selectedTab.Selected = false;
			}

			selectedTab = null;
			selectedTab = tab;

			if (selectedTab != null)
			{
				selectedTab.Selected = true;
			}

			if (OnTabSelected != null)
			{
				OnTabSelected(selectedTab);
			}
		}
	}
}
