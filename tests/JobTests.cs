/*
 * End-to-end tests, one per user job: the decoder list at start, settings applied from
 * barcodesettings.xml, scans shown as messages, editing a decoder, saving then reloading, and
 * exiting with unsaved changes. Each body runs through Ui.Run on the helper's single UI thread,
 * and the constructor deletes the settings and log files so no test sees another's files.
 */
using System.IO;
using System.Windows.Forms;
using Symbol.Barcode;
using Xunit;

namespace Alnotor.BS.Tests
{
    /// <summary>One test for each job of the program, as a user runs it.</summary>
    public class JobTests
    {
        public JobTests()
        {
            Ui.Reset();
        }

        [Fact]
        public void StartListsSupportedDecoders()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                ListBox list = Ui.Get<ListBox>(form, "decodersList");
                string[] names = new string[list.Items.Count];
                for (int i = 0; i < names.Length; i++)
                    names[i] = list.Items[i].ToString();
                Assert.Equal("Настройка сканера", form.Text);
                // Interleaved 2 of 5 is absent because the stub builds it with isSupported false;
                // later tests index the items in this order.
                Assert.Equal(new[] { "UPC/EAN", "EAN-13", "EAN-8", "UPC-A", "Code 39", "Code 128" }, names);
                Assert.Equal(0, list.SelectedIndex);
                Assert.True(Ui.Get<Button>(form, "editButton").Enabled);
                // With nothing changed Save starts disabled; an accepted edit turns it on.
                Assert.False(Ui.Get<Button>(form, "saveButton").Enabled);
                form.Close();
            });
        }

        [Fact]
        public void StartAppliesSavedSettings()
        {
            // The name code39 differs in case from the CODE39 property and is still expected to
            // disable the decoder at index 4.
            Ui.WriteSettings(
                "<BarcodeEncoding><Name>UPCEAN</Name><Enabled>true</Enabled><Fields>" + Ui.Field("SupplementalMode", "string", "Auto") + "</Fields></BarcodeEncoding>" +
                "<BarcodeEncoding><Name>code39</Name><Enabled>false</Enabled></BarcodeEncoding>");
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                ListBox list = Ui.Get<ListBox>(form, "decodersList");
                Assert.Equal(SupplementalModes.Auto, ((UPCEANParams)((Decoder)list.Items[0]).API).SupplementalMode);
                Assert.False(((DecoderAPI)((Decoder)list.Items[4]).API).Enabled);
                form.Close();
            });
        }

        [Fact]
        public void ScanShowsDataAndType()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                // The stub reader matches the first word to a Decoders property ignoring case and
                // reports the property's own spelling, so code39 is shown as CODE39.
                Ui.Scan("EAN13 4601234567893");
                Ui.Scan("code39 ABC");
                // Messages arrive only as the timer answers message boxes, so the test pumps
                // events until they come.
                Ui.WaitFor(() => Ui.Messages.Count == 2);
                Assert.Equal(new[] { "4601234567893 - EAN13", "ABC - CODE39" }, Ui.Messages);
                form.Close();
            });
        }

        [Fact]
        public void EditWritesDecoderAndDisabledDecoderReadsNothing()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                string title = null;
                Decoder ean13 = Ui.Edit(form, 1, edit =>
                {
                    title = edit.Text;
                    Ui.Field<CheckBox>(edit, "Enabled").CheckState = CheckState.Unchecked;
                    Ui.Get<Button>(edit, "okButton").PerformClick();
                });
                Assert.Equal("EAN-13", title);
                Assert.False(((DecoderAPI)ean13.API).Enabled);
                Assert.True(Ui.Get<Button>(form, "saveButton").Enabled);
                // The stub reader skips a scan whose decoder is disabled, so only the EAN8 line
                // yields a message.
                Ui.Scan("EAN13 4601234567893");
                Ui.Scan("EAN8 96385074");
                Ui.WaitFor(() => Ui.Messages.Count == 1);
                Assert.Equal(new[] { "96385074 - EAN8" }, Ui.Messages);
                form.Close();
            });
        }

        [Fact]
        public void SaveWritesSettingsThatTheNextStartApplies()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                Ui.Edit(form, 0, edit =>
                {
                    Ui.Field<ComboBox>(edit, "SupplementalMode").SelectedItem = "Always";
                    Ui.Get<Button>(edit, "okButton").PerformClick();
                });
                Button save = Ui.Get<Button>(form, "saveButton");
                save.PerformClick();
                // A successful save turns Save off again, and closing then asks nothing, so
                // Messages stays empty.
                Assert.False(save.Enabled);
                form.Close();
                Assert.Empty(Ui.Messages);

                // A second MainForm must read back the mode the first one saved.
                form = Ui.Start();
                Decoder upcean = (Decoder)Ui.Get<ListBox>(form, "decodersList").Items[0];
                Assert.Equal(SupplementalModes.Always, ((UPCEANParams)upcean.API).SupplementalMode);
                form.Close();
            });
        }

        [Fact]
        public void ExitWithUnsavedChangesAsksAndYesSaves()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                // Index 2 is EAN-8, which the saved file must hold as EAN8 with Enabled false.
                Ui.Disable(form, 2);
                Ui.Answer = DialogResult.Yes;
                // The first menu item exits; the timer answers the question with Yes, which must
                // save before closing.
                form.Menu.MenuItems[0].PerformClick();
                Assert.Equal(new[] { "Не все настройки были сохранены. Сохранить изменения?" }, Ui.Messages);
                Assert.True(form.IsDisposed || !form.Visible);
                string xml = File.ReadAllText(Ui.PathOf("barcodesettings.xml"));
                Assert.Contains("<Name>EAN8</Name>", xml);
                Assert.Contains("<Enabled>false</Enabled>", xml);
            });
        }
    }
}
