using System;

namespace MCManager.Models
{
    /// <summary>
    /// An item of a toolbar (button, separator, numeric box, text box, combo box), found by Name.
    /// </summary>
    public interface IToolbarElement
    {
        String Name { get; }
    }
}
