/*
 * Fills one credits block with a title and one text entry per name, each cloned from a template
 * registered in Awake.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DalleNia.UI
{
    public class CreditGroup : MonoBehaviour
    {
        public TMP_Text titleLabel;
        public RectTransform nameEntryHolder;
        public GameObject nameEntryTemplate;

        TemplateHelper templateHelper;

        private void Awake()
        {
            templateHelper = new TemplateHelper(transform);
            templateHelper.Register(nameEntryTemplate);
        }

        /// <summary>
        /// Call this only after Awake has registered the template. Each call appends entries and
        /// does not remove earlier ones.
        /// </summary>
        public void Init(LocalizedString title, List<LocalizedString> names)
        {
            titleLabel.text = title;

            foreach (var name in names)
            {
                var temp = templateHelper.Instantiate(nameEntryTemplate, nameEntryHolder).GetComponent<TMP_Text>();
                temp.text = name;
            }
        }
    }
}
