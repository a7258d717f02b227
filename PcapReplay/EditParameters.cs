using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Replay {
    /// <summary>
    /// Configuration Dialog
    /// </summary>
    public partial class EditParameters : Form {
        /// <summary>
        /// This is the very dictionary passed to the constructor, so the caller's map carries the
        /// edits.
        /// </summary>
        public Dictionary<string, string> Result {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="map">Default parameters map</param>
		public EditParameters(Dictionary<string, string> map) {
			InitializeComponent();
            // Mono gives every TextBox a built-in menu that it shows instead of the strip, so the
            // "Choose file..." strip only appears once that menu is dropped.
            tBValue.ContextMenu = null;
            foreach (string name in map.Keys)
                lBParams.Items.Add(name);
            this.map = map;
		}
        protected Dictionary<string, string> map;

        private void lBParams_SelectedIndexChanged(object sender, EventArgs e) {
            lName.Text = (string)this.lBParams.Items[this.lBParams.SelectedIndex];
            tBValue.Text = map[lName.Text];
        }

        private void EditParameters_FormClosing(object sender, FormClosingEventArgs e) {
            // Result stays null until the form closes.
            Result = map;
        }

        private void bClose_Click(object sender, EventArgs e) {
            Close();
        }

        private void tBValue_TextChanged(object sender, EventArgs e) {
            // Every keystroke writes straight into the map under the selected name, and nothing
            // is written while no name is selected. Changing the selection also writes the loaded
            // value back unchanged.
            if (lBParams.SelectedIndex != -1)
                map[lName.Text] = tBValue.Text;
        }

        private void cMStbValue_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // The menu item is matched by its caption, so renaming it in the designer disables
            // this.
            if (e.ClickedItem.Text == "Choose file...") {
                cMStbValue.Close();
                using (OpenFileDialog ofd = new OpenFileDialog()) {
                    ofd.Filter = "All files (*.*)|*.*";
                    if (ofd.ShowDialog() == DialogResult.OK)
                        this.tBValue.Text = ofd.FileName;
                }
            }
        }
    }
}
