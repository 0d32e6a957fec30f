using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Controls
{
    public class TemplateMapping
    {
        public TemplateMapping()
        {
        }

        public TemplateMapping(object key, DataTemplate template)
        {
            Key = key;
            Template = template;
        }

        /// <summary>
        /// A type name (short or full) or a Type.
        /// </summary>
        public object Key { get; set; }

        public DataTemplate Template { get; set; }
    }

    /// <summary>
    /// Picks the template mapped to the item's type, or else to the nearest of its base types.
    /// </summary>
    [ContentProperty(nameof(Mappings))]
    public class TypeTemplateSelector : DataTemplateSelector
    {
        public IList<TemplateMapping> Mappings { get; } = new List<TemplateMapping>();

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            for (var type = item?.GetType(); type != null; type = type.BaseType)
            {
                var mapping = Mappings.FirstOrDefault(m => Equals(m.Key, type) || m.Key is string name && (name == type.Name || name == type.FullName));
                if (mapping != null)
                {
                    return mapping.Template;
                }
            }

            return null;
        }
    }

    public static class TemplateUtility
    {
        /// <summary>
        /// The view a template makes (a ViewCell gives its View); a selector first picks the
        /// template for item. Null for a null template.
        /// </summary>
        public static View CreateControlFromTemplate(DataTemplate template, object item = null, BindableObject container = null)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, container);
            }

            var content = template?.CreateContent();
            return content is ViewCell cell ? cell.View : (View)content;
        }
    }
}
