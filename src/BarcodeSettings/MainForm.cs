/*
 * Lets the user view and change the barcode decoder settings of the device's Symbol scanner, and
 * keeps those settings in barcodesettings.xml next to the executable. At startup the saved
 * settings are read into `settings` and pushed to the scanner before the list of decoders is built
 * from the reader by reflection. Each edit made in EditDecoderForm is copied back into `settings`
 * as a BarcodeEncoding entry, and `notSaved` is set until the file is written. One asynchronous
 * scan is kept queued into `readerData`, and it is queued again after each scan and after each
 * edit dialog. `notSaved` drives the save button and the prompt shown on close.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Symbol.Barcode;
using Alnotor.DataCollection;
using Alnotor.Warehouse;
using Alnotor.DataCollection.Xml;

namespace Alnotor.BS
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stays empty if the CodeBase is empty, and then Path.Combine yields bare file names
        /// relative to the current directory.
        /// </summary>
        private string mainPath = "";
        private Reader reader = null;
        private ReaderData readerData = null;
        /// <summary>
        /// After LoadSettings this is never null; edits change it in place and only SaveSettings
        /// writes it out.
        /// </summary>
        private Alnotor.Warehouse.Compact.BarcodeSettings settings = null;
        /// <summary>
        /// Set after each edit that reports a change, and cleared only by a successful save.
        /// </summary>
        private bool notSaved = false;

		public MainForm()
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: mainPath must be known before the log and the settings file are
        /// located, settings must be loaded before InitReader applies them, and FillList needs the
        /// reader, since it returns early when the reader is null.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            if (codeBase != "")
                mainPath = Path.GetDirectoryName(new Uri(codeBase).LocalPath);

            Log.Initialize(Path.Combine(mainPath, "barcodesettings.log"));
            
            LoadSettings();

            InitReader();

            FillList();
        }

        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            SaveSettings();
            CheckInterface();
        }

        /// <summary>
        /// Saved settings are applied after Enable but before the first read is queued, so the
        /// first scan already uses them; each completed read must queue the next one itself.
        /// </summary>
        private void InitReader()
        {
            reader = new Reader();
            readerData = new ReaderData(ReaderDataTypes.Text, ReaderDataLengths.MaximumLabel);
            reader.Actions.Enable();

            ApplySettings();

            reader.ReadNotify += new EventHandler(reader_ReadNotify);
            reader.Actions.Read(readerData);
        }

        private void reader_ReadNotify(object sender, System.EventArgs e)
        {
            // Only successful text results reach HandleData, which queues the next read.
            ReaderData myData = reader.GetNextReaderData();
            if ((myData.Result != Symbol.Results.SUCCESS) || (!myData.IsText))
                return;

            HandleData(myData);
        }

        private void HandleData(ReaderData TheReaderData)
        {
            // Builds the scanned text, a dash and the symbology type name.
            string str = TheReaderData.Text + " - " + TheReaderData.Type.ToString();

            MessageBox.Show(str);

            // Reuses the same readerData buffer to wait for the next scan.
            reader.Actions.Read(readerData);

        }

        /// <summary>
        /// UPCEAN is added by hand from the reader itself, and the other entries come from every
        /// public property of reader.Decoders whose type is a DecoderParamsAPI. Each entry's Id is
        /// the property name, which later becomes the BarcodeEncoding name that ApplySettings looks
        /// up.
        /// </summary>
        private void FillList()
        {
            if (reader == null)
                return;

            Decoder dec = new Decoder();
            dec.Id = "UPCEAN";
            dec.Name = reader.UPCEAN.Text;
            dec.API = reader.UPCEAN;
            decodersList.Items.Add(dec);

            Type t = reader.Decoders.GetType();

            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                // IsAssignableFrom also accepts properties typed as subclasses of
                // DecoderParamsAPI.
                if (typeof(DecoderParamsAPI).IsAssignableFrom(pi.PropertyType))
                    try
                    {
                        DecoderParamsAPI api = pi.GetValue(reader.Decoders, null) as DecoderParamsAPI;
                        if ((api == null)||(!api.IsSupported))
                            continue;
                        dec = new Decoder();
                        dec.Id = pi.Name;
                        dec.Name = api.Text;
                        dec.API = api;
                        decodersList.Items.Add(dec);
                    }
                    catch (Exception)
                    {
                        // A property that throws when read is left out of the list instead of
                        // stopping it.
                        continue;
                    }
            }

            // Selecting the first entry lets CheckInterface enable the edit button right away.
            if (decodersList.Items.Count > 0)
            {
                decodersList.SelectedIndex = 0;
                decodersList.Focus();
            }
            CheckInterface();
        }

        private void editButton_Click(object sender, EventArgs e)
        {
            if (Edit())
            {
                notSaved = true;
                CheckInterface();
            }
        }
        /// <summary>
        /// The save button follows notSaved in both directions, but the edit button is only ever
        /// enabled here and never disabled.
        /// </summary>
        private void CheckInterface()
        {
            if (notSaved)
            {
                saveButton.Enabled = true;
            }
            else
                saveButton.Enabled = false;

            if (decodersList.SelectedItem != null)
                editButton.Enabled = true;
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK and reports a change. The pending read
        /// is flushed before the dialog opens, and the finally block queues a new read on every
        /// exit, including the early returns and exceptions.
        /// </summary>
        private bool Edit()
        {
            try
            {
                Decoder item = decodersList.SelectedItem as Decoder;
                if (item == null)
                    return false;
                EditDecoderForm edf = new EditDecoderForm(item);
                reader.Actions.Flush();
                if (edf.ShowDialog() == DialogResult.OK)
                {
                    if (!edf.Modified)
                        return false;
                    ModifyBarcodeSettings(item);
                    return true;
                }
                return false;
            }
            finally
            {
                reader.Actions.Read(readerData);
            }
        }

        /// <summary>
        /// Replaces the first stored encoding whose name equals the decoder Id with a new one taken
        /// from the API object's current values. Because the new entry is appended, edited
        /// encodings move to the end of the list. Enabled is stored separately, and is read from
        /// the object only for a DecoderParamsAPI; any other object, such as UPCEAN taken from the
        /// reader, is saved as enabled.
        /// </summary>
        private void ModifyBarcodeSettings(Decoder decoder)
        {
            Alnotor.Warehouse.Compact.BarcodeEncoding enc = null;
            foreach (Alnotor.Warehouse.Compact.BarcodeEncoding e in settings.Encodings)
            {
                if (e.Name == decoder.Id)
                {
                    enc = e;
                    break;
                }
            }

            if (enc != null)
                settings.Encodings.Remove(enc);

            enc = new Alnotor.Warehouse.Compact.BarcodeEncoding();
            enc.Name = decoder.Id;
            if (decoder.API is DecoderParamsAPI)
                enc.Enabled = (decoder.API as DecoderParamsAPI).Enabled;
            else
                enc.Enabled = true;

            Type t = decoder.API.GetType();

            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                // Only properties that can be both read and written are kept, because
                // ApplySettings writes them back.
                if (!pi.CanRead || !pi.CanWrite)
                    continue;
                if (pi.Name == "Enabled")
                    continue;
                enc.SetField(pi.Name, pi.GetValue(decoder.API, null));
            }
            settings.Encodings.Add(enc);

            try
            {
                // Pushes the edited values to the scanner at once; a failure here is ignored, and
                // the settings are still kept.
                reader.Actions.SetParameters();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A missing file, one that cannot be read, or one whose root is not a BarcodeSettings (the
        /// "as" cast then gives null) all fall back to empty settings.
        /// </summary>
        private void LoadSettings()
        {
            string file = Path.Combine(mainPath, "barcodesettings.xml");
            if (File.Exists(file))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(file))
                    {
                        string xml = sr.ReadToEnd();
                        settings = Serializer.Deserialize(xml) as Alnotor.Warehouse.Compact.BarcodeSettings;
                    }
                }
                catch (Exception)
                {
                }
            }
            if (settings == null)
                settings = new Alnotor.Warehouse.Compact.BarcodeSettings();
        }

        private bool SaveSettings()
        {
            // Nothing to write counts as success.
            if (settings == null || !notSaved)
                return true;
            try
            {
                Serializer.Serialize(settings, Path.Combine(mainPath, "barcodesettings.xml"));
                notSaved = false;
                return true;
            }
            catch (Exception ex)
            {
                // On failure notSaved stays true and false is returned, so OnClosing can cancel
                // the close.
                MessageBox.Show("Ошибка сохранения. " + ex.Message);
                return false;
            }
        }

        private XmlSerializer serializer = null;
        /// <summary>
        /// Created on first use; registering the BarcodeSettings assembly lets the serializer's
        /// TypeProvider resolve the settings types.
        /// </summary>
        public XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer();
                    serializer.TypeProvider.AddAssembly(typeof(Alnotor.Warehouse.Compact.BarcodeSettings).Assembly);
                }
                return serializer;
            }
        }

        /// <summary>
        /// Each encoding's name is looked up, ignoring case, first among the reader.Decoders
        /// properties and then among the reader's own properties, which is how the UPCEAN entry
        /// added in FillList is found again. Each problem is logged and the entry skipped, so one
        /// bad entry never stops the rest.
        /// </summary>
        private void ApplySettings()
        {
            if (settings == null || settings.Encodings.Count == 0)
                return;

            foreach (Alnotor.Warehouse.Compact.BarcodeEncoding enc in settings.Encodings)
            {
                if (string.IsNullOrEmpty(enc.Name))
                {
                    Log.Write("У кодировки не задано имя.");
                    continue;
                }

                bool isReaderDecoder = false;
                PropertyInfo pi = GetProperty(reader.Decoders, enc.Name);
                if (pi == null)
                {
                    isReaderDecoder = true;
                    pi = GetProperty(reader, enc.Name);
                    if (pi == null)
                    {
                        Log.Write(string.Format("Не найдена кодировка {0}.", enc.Name));
                        continue;
                    }
                }

                object val = null;
                try
                {
                    if (isReaderDecoder)
                        val = pi.GetValue(reader, null);
                    else
                        val = pi.GetValue(reader.Decoders, null);
                }
                catch (Exception ex)
                {
                    Log.Write(string.Format("Не удалось получить объект кодировки {0}.", enc.Name), ex);
                    continue;
                }

                if (val == null)
                {
                    Log.Write(string.Format("Не удалось получить объект кодировки {0}.", enc.Name));
                    continue;
                }

                // Enabled is set only on DecoderParamsAPI objects, and a disabled one gets none of
                // its other fields.
                if (val is DecoderParamsAPI)
                {
                    PropertyInfo pe = GetProperty(val, "Enabled");
                    if (pe == null)
                    {
                        Log.Write(string.Format("Не найдено свойство Enabled в кодировке {0}.", enc.Name));
                    }
                    else
                    {
                        try
                        {
                            pe.SetValue(val, enc.Enabled, null);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(string.Format("Не удалось проставить свойство {0} в кодировке {1}.", "Enabled", enc.Name), ex);
                        }
                    }

                    if (!enc.Enabled)
                        continue;
                }

                foreach (FieldValue fv in enc.Fields)
                {
                    PropertyInfo p = GetProperty(val, fv.FieldName);
                    if (p == null)
                    {
                        Log.Write(string.Format("Не найдено свойство {0} в кодировке {1}.", fv.FieldName, enc.Name));
                        continue;
                    }

                    try
                    {
                        // Stored values are converted to each property's type before being set.
                        p.SetValue(val, Convertion.Convert(fv.Value, p.PropertyType), null);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(string.Format("Не удалось проставить свойство {0} значением {1} в кодировке {2}.", p.Name, fv.Value.ToString(), enc.Name), ex);
                    }
                }
            }

            try
            {
                // Called once after all encodings, so every change reaches the scanner together.
                reader.Actions.SetParameters();
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось применить SetParameters для кодировок штрихкодов.", ex);
            }
        }

        /// <summary>
        /// The first property whose name matches ignoring case is returned, for example "enabled"
        /// finds Enabled; null is returned when none matches.
        /// </summary>
        private PropertyInfo GetProperty(object obj, string name)
        {
            Type t = obj.GetType();
            PropertyInfo[] pis = t.GetProperties();
            foreach (PropertyInfo prop in pis)
            {
                if (string.Compare(prop.Name, name, true) == 0)
                    return prop;
            }
            return null;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (reader != null)
            {
                // The pending read is flushed before the reader is disabled and disposed; nulling
                // the fields makes a repeat call do nothing.
                reader.Actions.Flush();
                reader.Actions.Disable();
                reader.Dispose();
                reader = null;
            }
            if (readerData != null)
            {
                readerData.Dispose();
                readerData = null;
            }
            base.OnClosed(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Yes saves and cancels the close if saving fails; No closes without writing the file.
            if (notSaved)
            {
                DialogResult res = MessageBox.Show("Не все настройки были сохранены. Сохранить изменения?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (res == DialogResult.Yes)
                {
                    if (!SaveSettings())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            base.OnClosing(e);
        }

        private void decodersList_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckInterface();
        }

        private void decodersList_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the list does the same as the edit button.
            if (e.KeyCode == Keys.Return)
            {
                if (Edit())
                {
                    notSaved = true;
                    CheckInterface();
                }
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
            CheckInterface();
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so Escape closes it whichever control has focus.
            if (e.KeyCode == Keys.Escape)
                this.Close();
        }
    }
}
