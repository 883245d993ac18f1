/*
 * A gap in a toolbar row; it holds only its name.
 */
using System;

namespace MCManager.Models
{
    public class ToolbarSeparator : IToolbarElement
    {
        public ToolbarSeparator(String sName)
        {
            Name = sName;
        }

        public String Name { get; private set; }
    }
}
