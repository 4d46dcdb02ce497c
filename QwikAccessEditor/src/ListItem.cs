/*
 * Pairs a display text with an integer id.
 */
using System.Windows.Forms;
using System.Data.Odbc;

namespace QwikAccessEditor
{
    class ListItem
    {
        public string text { get; set; }
        public int id { get; set; }

        public ListItem(string _text, int _id)
        {
            this.text = _text;
            this.id = _id;
        }

        /// <summary>
        /// Controls that show this object through ToString display only the text, while the id
        /// stays on the object.
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }
    }
}
