/*
 * Turns a text reference into a one-way binding, or into the given object itself, when the XAML is
 * loaded. Path is read either against an explicit Source or as an element name followed by a
 * property path.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    public class ReferenceExtension : MarkupExtension
    {
        public ReferenceExtension()
        {
            binding = new Binding();
            binding.Mode = BindingMode.OneWay;
            Path = "";
        }

        public ReferenceExtension(String path)
            : this()
        {
            this.Path = path;
        }

        public String Path { get; set; }

        public Object Source { get; set; }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // With a Source, an empty Path returns Source itself and no binding is made; otherwise
            // Path is bound on that Source.
            if (Source != null)
            {
                if (Path == String.Empty)
                {
                    return Source;
                }
                binding.Source = Source;
                binding.Path = new PropertyPath(Path);
                return binding.ProvideValue(serviceProvider);
            }

            // Without a Source, Path is split at the first dot. "box.Text.Length" binds to the
            // element named box with path Text.Length. A Path with no dot names the element only,
            // and a leading dot throws ArgumentException.
            int index = Path.IndexOf('.');
            if (index < 0)
            {
                elementName = Path;
            }
            else
            {
                if (index == 0)
                {
                    throw new ArgumentException("Bad format: " + Path);
                }
                elementName = Path.Substring(0, index);
                bindingPath = Path.Substring(index + 1);
            }
            binding.ElementName = elementName;
            binding.Path = new PropertyPath(bindingPath);
            return binding.ProvideValue(serviceProvider);
        }

        /// <summary>
        /// These fields keep their values between ProvideValue calls on the same instance.
        /// </summary>
        private String elementName;
        private String bindingPath;
        private Binding binding;
    }
}
