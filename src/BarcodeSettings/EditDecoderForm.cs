/*
 * Builds an editing dialog at load time by reflecting over the public properties of the decoder's
 * API object. It creates one labeled control for each readable and writable property of a
 * supported type, stacking them in a scrolling panel. Each input control keeps its PropertyInfo in
 * Tag, and any change event sets the shared modified flag. Text boxes check conversion and any
 * range attribute when they lose focus. When the form closes with an OK result, SaveToDecoder
 * walks the panel, converts each control's value to its property type and writes back only values
 * that differ.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Symbol;
using System.Reflection;
using Alnotor.DataCollection;
using Symbol.Attributes;

namespace Alnotor.BS {
    public class EditDecoderForm : Form {
        private Panel editPanel;
        private Button okButton;
        private Button cancelButton;
        private Label label1;
        /// <summary>
        /// Must be supplied through the decoder constructor before the form loads, because Fill and
        /// every Create method read decoder.API.
        /// </summary>
        Decoder decoder = null;
        /// <summary>
        /// Set by any control's change event; SaveToDecoder skips all writes while it is false, and
        /// afterwards holds whether at least one property was actually written.
        /// </summary>
        bool modified = false;
        /// <summary>
        /// Vertical position for the next control; each Create method places its controls here and
        /// then advances it by their heights, plus 2 pixels after an input control.
        /// </summary>
        int currentHeight = 2;
        
		public EditDecoderForm()
		{
			InitializeComponent();
		}

        public EditDecoderForm(Decoder decoder)
            : this()
        {
            this.decoder = decoder;
            this.Text = this.decoder.Name;
        }


        /// <summary>
        /// Controls are built here, after base loading, so the rows are laid out against the
        /// panel's current width.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            WindowState = FormWindowState.Maximized;
            TopMost = true;
            Fill();
        }

        public bool Modified
        {
            get { return modified; }
        }

        /// <summary>
        /// Enabled is placed first with an 8 pixel gap after it, and the loop skips it to avoid a
        /// duplicate. The remaining properties are dispatched in order bool, int, enum, then
        /// string/float/double. Any other type, and any property that is read-only or write-only,
        /// gets no control.
        /// </summary>
        private void Fill() {
            System.Type type = decoder.API.GetType();
            //Enabled
            PropertyInfo propEnabled = type.GetProperty("Enabled");
            if (propEnabled != null)
                CreateCheckBox(propEnabled);
            currentHeight += 8;
            //All Properties
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis) {
                if (!pi.CanRead || !pi.CanWrite || pi.Name == "Enabled") continue;
                if (pi.PropertyType == typeof(bool)) CreateCheckBox(pi);
                else
                    if (pi.PropertyType == typeof(int)) CreateNumericBox(pi);
                    else
                        if (typeof(System.Enum).IsAssignableFrom(pi.PropertyType)) CreateComboBox(pi);
                        else
                            if (pi.PropertyType == typeof(string) || pi.PropertyType == typeof(float) || pi.PropertyType == typeof(double)) CreateTextBox(pi);

            }
        }

        /// <summary>
        /// The range defaults to 0–100 or comes from PropertyRangeAttribute, then widens to include
        /// the current value, because NumericUpDown rejects a Value outside Minimum–Maximum.
        /// Example: with no attribute and a current value of 250, the range becomes 0–250. A null
        /// value shows the minimum.
        /// </summary>
        private void CreateNumericBox(PropertyInfo pi) {
            Label label = new Label();
            label.Text = GetText(pi) + ":";
            label.Location = new System.Drawing.Point(2, currentHeight);
            label.Width = editPanel.Width - 4;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            editPanel.Controls.Add(label);
            currentHeight += label.Height;
            object value = pi.GetValue(decoder.API, null);

            NumericUpDown nud = new NumericUpDown();
            nud.Tag = pi;
            decimal minvalue = 0;
            decimal maxvalue = 100;
            PropertyRangeAttribute attr = GetRange(pi);
            if (attr != null) {
                minvalue = attr.min;
                maxvalue = attr.max;
            }
            if (value != null) {
                minvalue = Math.Min(minvalue, Convertion.ToDecimal(value));
                maxvalue = Math.Max(maxvalue, Convertion.ToDecimal(value));
            }
            nud.Minimum = minvalue;
            nud.Maximum = maxvalue;
            if (value == null) nud.Value = minvalue;
            else
                nud.Value = Convertion.ToDecimal(value);
            nud.Increment = 1;
            nud.Location = new System.Drawing.Point(2, currentHeight);
            nud.Width = editPanel.Width - 24;
            nud.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            nud.ValueChanged += new EventHandler(nud_ValueChanged);
            editPanel.Controls.Add(nud);
            currentHeight += 2 + nud.Height;
        }

        void nud_ValueChanged(object sender, EventArgs e) {
            modified = true;
        }

        /// <summary>
        /// Accepts only types whose direct base is System.Enum and throws ArgumentException
        /// otherwise. The public static fields of an enum are its named members, so their names
        /// become the choices.
        /// </summary>
        private static string[] GetNames(Type enumType)
        {
            if (enumType.BaseType == typeof(System.Enum))
            {
                FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
                string[] names = new string[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                    names[i] = fields[i].Name;
                return names;
            }
            else
                throw new ArgumentException("enumType parameter is not an System.Enum");
        }

        /// <summary>
        /// DropDownList limits input to the listed member names. The current value is selected by
        /// its ToString text, so a value that matches no single name leaves nothing selected. Items
        /// are strings, so SaveToDecoder converts the selected name back to the enum type.
        /// </summary>
        private void CreateComboBox(PropertyInfo pi)
        {
            Label label = new Label();
            label.Text = GetText(pi) + ":";
            label.Location = new System.Drawing.Point(2, currentHeight);
            label.Width = editPanel.Width - 4;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            editPanel.Controls.Add(label);
            currentHeight += label.Height;

            ComboBox cb = new ComboBox();
            cb.Tag = pi;
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string x in GetNames(pi.PropertyType))
                cb.Items.Add(x);
            object value = pi.GetValue(decoder.API, null);
            if (value != null)
                cb.SelectedItem = value.ToString();
            cb.Location = new System.Drawing.Point(2, currentHeight);
            cb.Width = editPanel.Width - 24;
            cb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cb.SelectedIndexChanged += new EventHandler(cb_SelectedIndexChanged);

            editPanel.Controls.Add(cb);
            currentHeight += 2 + cb.Height;
        }

        void cb_SelectedIndexChanged(object sender, EventArgs e) {
            modified = true;
        }

        /// <summary>
        /// A null current value shows as empty text; typed text is checked in tb_Validating before
        /// focus can leave.
        /// </summary>
        private void CreateTextBox(PropertyInfo pi) {
            Label label = new Label();
            label.Text = GetText(pi) + ":";
            label.Location = new System.Drawing.Point(2, currentHeight);
            label.Width = editPanel.Width - 4;
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            editPanel.Controls.Add(label);
            currentHeight += label.Height;


            object value = pi.GetValue(decoder.API, null);
            TextBox tb = new TextBox();
            tb.Tag = pi;
            tb.Text = value == null ? "" : value.ToString();
            tb.Location = new System.Drawing.Point(2, currentHeight);
            tb.Width = editPanel.Width - 24;
            tb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tb.TextChanged += new EventHandler(tb_TextChanged);
            tb.Validating += new System.ComponentModel.CancelEventHandler(tb_Validating);
            editPanel.Controls.Add(tb);
            currentHeight += 2 + tb.Height;
        }

        /// <summary>
        /// A failed or null conversion shows an error message and cancels validation, which keeps
        /// focus in the box; a converted value must also pass CheckRange.
        /// </summary>
        void tb_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            TextBox tb = sender as TextBox;
            if (tb == null || tb.Tag == null) return;
            PropertyInfo pi = tb.Tag as PropertyInfo;
            object value=null;
            try
            {
                value = Convertion.Convert(tb.Text, pi.PropertyType);
            }
            catch
            {
            }
            if (value == null)
            {
                MessageBox.Show("Неверное значение!");
                e.Cancel = true;
                return;
            }
            if (!CheckRange(pi, value))
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Properties without PropertyRangeAttribute always pass. Bounds are inclusive: with min 1
        /// and max 10, the value 10 passes, while 11 shows the allowed interval and returns false.
        /// A value that cannot be turned into a decimal is reported the same way.
        /// </summary>
        private bool CheckRange(PropertyInfo pi, object value) {
            PropertyRangeAttribute attr = GetRange(pi);
            if (attr == null) return true;
            try {
                decimal v = Convertion.ToDecimal(value);
                if (v >= attr.min && v <= attr.max) return true;
            } catch {
            }
            MessageBox.Show(string.Format("Значение не входит в допустимый интервал: {0}-{1}",attr.min, attr.max));
            return false;
        }

        /// <summary>
        /// Looks up inherited attributes too; only the first PropertyRangeAttribute found is used.
        /// </summary>
        private PropertyRangeAttribute GetRange(PropertyInfo pi) {
            object[] atts = pi.GetCustomAttributes(typeof(PropertyRangeAttribute), true);
            if (atts == null || atts.Length == 0) return null;
            return atts[0] as PropertyRangeAttribute;
        }

        void tb_TextChanged(object sender, EventArgs e) {
            modified = true;
        }

        private void CreateCheckBox(PropertyInfo pi)
        {
            CheckBox chb = new CheckBox();
            Boolean val = (Boolean)pi.GetValue(decoder.API, null);
            chb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            chb.Checked = val;
            chb.Tag = pi;
            chb.Text = GetText(pi);
            chb.Location = new System.Drawing.Point(2, currentHeight);
            chb.Width = editPanel.Width - 4;
            chb.CheckStateChanged += new EventHandler(chB_CheckStateChanged);
            editPanel.Controls.Add(chb);
            currentHeight += 2 + chb.Height;
        }

        void chB_CheckStateChanged(object sender, EventArgs e) {
            modified = true;
        }

        /// <summary>
        /// Uses the s field of PropertyNameAttribute as the caption when present, and the property
        /// name otherwise.
        /// </summary>
        private string GetText(PropertyInfo pi)
        {
            object[] atts = pi.GetCustomAttributes(typeof(PropertyNameAttribute), true);
            if (atts == null || atts.Length == 0) return pi.Name;
            PropertyNameAttribute name = atts[0] as PropertyNameAttribute;
            if (name == null) return pi.Name;
            return name.s;
        }

        /// <summary>
        /// Labels carry no Tag and are skipped, so only the input controls are visited. A failed
        /// conversion leaves the control's raw value in place. A value equal to the current one is
        /// not written. A SetValue error is shown and the loop goes on with the next control.
        /// </summary>
        private void SaveToDecoder()
        {
            if (!modified) return;
            bool changed = false;

            foreach (Control c in editPanel.Controls) {
                if (c.Tag == null) continue;
                PropertyInfo pi = c.Tag as PropertyInfo;
                if (pi == null) continue;
                object value = GetValueFromControl(c);
                // A combo box with no selection yields null and leaves its property untouched.
                if (value == null) continue;
                try
                {
                    value = Convertion.Convert(value, pi.PropertyType);
                }
                catch
                {
                }

                object oldValue=pi.GetValue(decoder.API, null);
                // Comparing against the live value avoids setting properties the user did not
                // change; an unconverted raw value, such as a string, never equals a typed value,
                // so SetValue is attempted and any error it raises is shown.
                if (value.Equals(oldValue)) continue;
                try
                {
                    pi.SetValue(decoder.API, value, null);
                    changed = true;
                }
                catch (Exception x)
                {
                    MessageBox.Show(string.Format("Ошибка занесения {0}. {1}", pi.Name, x.Message));
                    continue;
                }
            }
            modified = changed;
        }

        /// <summary>
        /// Returns bool for check boxes, string for text boxes and combo boxes, and decimal for
        /// numeric boxes; these raw types are why SaveToDecoder converts before comparing.
        /// </summary>
        private object GetValueFromControl(Control c)
        {
            if (c is CheckBox) return (c as CheckBox).Checked;
            if (c is TextBox) return (c as TextBox).Text;
            if (c is ComboBox) return (c as ComboBox).SelectedItem;
            if (c is NumericUpDown) return (c as NumericUpDown).Value;
            return null;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Only an OK result writes settings; Cancel and Escape close without touching the decoder.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            if (DialogResult == DialogResult.OK) SaveToDecoder();
            base.OnClosed(e);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// KeyPreview is on, so the form receives Escape even while a child control has focus.
        /// </summary>
        private void EditDecoderForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                DialogResult = DialogResult.Cancel;
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.editPanel = new System.Windows.Forms.Panel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // editPanel
            // 
            this.editPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.editPanel.AutoScroll = true;
            this.editPanel.BackColor = System.Drawing.SystemColors.Window;
            this.editPanel.Location = new System.Drawing.Point(0, 29);
            this.editPanel.Name = "editPanel";
            this.editPanel.Size = new System.Drawing.Size(638, 397);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(488, 431);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(71, 20);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "Ок";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(564, 431);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(72, 20);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(4, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "Настройки:";
            // 
            // EditDecoderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.editPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditDecoderForm";
            this.Text = "Кодировка";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EditDecoderForm_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
