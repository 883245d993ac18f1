using System;
using System.Windows.Markup;

namespace MCManager.ViewModels.ViewHelpers
{
    /// <summary>
    /// Lets a converter be written inline in XAML as a markup extension.
    /// </summary>
    public abstract class BaseConverter : MarkupExtension
    {
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
