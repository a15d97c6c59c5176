using UnityEngine;

namespace DalleNia.UI
{
    public class TemplateHelper
    {
        private readonly Transform holder;

        public TemplateHelper(Transform holder)
        {
            this.holder = holder;
        }

        public void Register(GameObject template)
        {
            template.SetActive(false);
            template.transform.SetParent(holder, false);
        }

        public GameObject Instantiate(GameObject template, Transform parent)
        {
            var instance = Object.Instantiate(template, parent);
            instance.SetActive(true);
            return instance;
        }
    }
}
