/*
 * Generic text and value pair for list controls. ToString returns Text, so a control that shows
 * items through ToString displays the text while the value travels with it.
 */
using CyraRel.Properties;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CyraRel.Models
{
    public class ListItem<ItemType>
    {
        public ListItem()
        {
        }

        public ListItem(string text, ItemType value)
        {
            this.Text = text;
            this.Value = value;
        }

        public string Text { get; set; }
        public ItemType Value { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
