using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalleNia.UI
{
    public class BackButtonHelper
    {
        private class Entry
        {
            public Action action;
            public GameObject owner;
        }

        private List<Entry> entries = new List<Entry>();
        private bool locked;

        public void Register(Action action, GameObject owner)
        {
            Unregister(action);
            entries.Add(new Entry { action = action, owner = owner });
        }

        public void Unregister(Action action)
        {
            entries.RemoveAll(e => e.action == action);
        }

        public void Unregister(GameObject owner)
        {
            entries.RemoveAll(e => e.owner == owner);
        }

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            locked = false;
        }

        public void GoBack()
        {
            if (locked)
            {
                return;
            }
            entries.RemoveAll(e => e.owner == null);
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (entries[i].owner.activeInHierarchy)
                {
                    entries[i].action();
                    return;
                }
            }
        }
    }
}
