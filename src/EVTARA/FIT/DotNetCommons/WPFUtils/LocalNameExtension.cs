/*
 * Binds one-way to an element named in XAML. The binding's ElementName is copied from Name only
 * when ProvideValue runs, so Name may be set after construction. The same Binding object is kept
 * and reused for every call on the instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public class LocalNameExtension : MarkupExtension
    {
        public LocalNameExtension()
        {
            binding = new Binding();
            binding.Mode = BindingMode.OneWay;
            Name = "";
        }

        public LocalNameExtension(String localName)
            : this()
        {
          this.Name = localName;
        }

        public String Name { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            binding.ElementName = Name;
            return binding.ProvideValue(serviceProvider);
        }

        private Binding binding;
    }
}
