/*
 * Tests for the rules the jobs rest on: value conversion, logging and skipping bad entries in
 * barcodesettings.xml, recovery from an unreadable file, the control built for each parameter
 * type, text validation with Cancel, and a failed save. Each UI test runs through Ui.Run after the
 * constructor deletes the settings and log files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alnotor.DataCollection;
using Symbol.Barcode;
using Xunit;

namespace Alnotor.BS.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        public RuleTests()
        {
            Ui.Reset();
        }

        [Fact]
        public void ConvertionTurnsValuesIntoPropertyTypesOrThrows()
        {
            // Strings reach enum types through Enum.Parse; other values go through
            // Convert.ChangeType, which parses text with the current culture.
            Assert.Equal(SupplementalModes.Auto, Convertion.Convert("Auto", typeof(SupplementalModes)));
            Assert.Equal(7, Convertion.Convert(7m, typeof(int)));
            Assert.Equal(true, Convertion.Convert("True", typeof(bool)));
            // The text comes from ToString, so it carries the decimal separator that the parse
            // expects.
            Assert.Equal(2.5f, Convertion.Convert(2.5f.ToString(), typeof(float)));
            Assert.Equal(7m, Convertion.ToDecimal(7));
            Assert.ThrowsAny<Exception>(() => Convertion.Convert("abc", typeof(float)));
            // Both failures surface as exceptions, so any caller that reads saved values has to
            // catch them.
            Assert.ThrowsAny<Exception>(() => Convertion.Convert("Never", typeof(SupplementalModes)));
        }

        [Fact]
        public void ApplySettingsLogsEachSkippedEntryAndAppliesTheRest()
        {
            // Four bad entries: no Name, a name matching no decoder, a field naming no property,
            // and a bool field holding maybe. The valid SupplementalMode after the bad Bookland
            // must still apply, so a failure skips only its own field.
            Ui.WriteSettings(
                "<BarcodeEncoding><Enabled>true</Enabled></BarcodeEncoding>" +
                "<BarcodeEncoding><Name>QRCODE</Name><Enabled>true</Enabled></BarcodeEncoding>" +
                "<BarcodeEncoding><Name>CODE128</Name><Enabled>true</Enabled><Fields>" + Ui.Field("NoSuchField", "int", "1") + "</Fields></BarcodeEncoding>" +
                "<BarcodeEncoding><Name>UPCEAN</Name><Enabled>true</Enabled><Fields>" +
                Ui.Field("Bookland", "string", "maybe") + Ui.Field("SupplementalMode", "string", "Always") + "</Fields></BarcodeEncoding>");
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                Decoder upcean = (Decoder)Ui.Get<ListBox>(form, "decodersList").Items[0];
                Assert.Equal(SupplementalModes.Always, ((UPCEANParams)upcean.API).SupplementalMode);
                form.Close();
            });
            string log = File.ReadAllText(Ui.PathOf("barcodesettings.log"));
            Assert.Contains("У кодировки не задано имя.", log);
            Assert.Contains("Не найдена кодировка QRCODE.", log);
            Assert.Contains("Не найдено свойство NoSuchField в кодировке CODE128.", log);
            Assert.Contains("Не удалось проставить свойство Bookland значением maybe в кодировке UPCEAN.", log);
        }

        [Fact]
        public void UnreadableSettingsFileStartsWithEmptySettings()
        {
            // An unclosed root makes the XML unreadable; startup is expected to go on with empty
            // settings instead of failing.
            File.WriteAllText(Ui.PathOf("barcodesettings.xml"), "<BarcodeSettings><Encodings>");
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                Ui.Disable(form, 3);
                Ui.Get<Button>(form, "saveButton").PerformClick();
                form.Close();
            });
            string xml = File.ReadAllText(Ui.PathOf("barcodesettings.xml"));
            Assert.Contains("<Name>UPCA</Name>", xml);
            // Splitting on <BarcodeEncoding> gives one part per entry; exactly one part with a
            // Name means the saved file holds only the UPC-A entry edited here.
            Assert.Single(xml.Split(new[] { "<BarcodeEncoding>" }, StringSplitOptions.None), part => part.Contains("<Name>"));
        }

        [Fact]
        public void EditDialogBuildsAControlForEachKindOfParameter()
        {
            // The saved 150 lies above the PropertyRange of 1 to 55 on MinimumLength; the numeric
            // box is expected to widen its Maximum to 150 rather than clip the value.
            Ui.WriteSettings("<BarcodeEncoding><Name>CODE39</Name><Enabled>true</Enabled><Fields>" + Ui.Field("MinimumLength", "int", "150") + "</Fields></BarcodeEncoding>");
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                Ui.Edit(form, 0, edit =>
                {
                    // A bool gets a check box titled with the property name, an enum a combo box
                    // of member names with the current one selected, and a float a text box.
                    Assert.Equal("Bookland", Ui.Field<CheckBox>(edit, "Bookland").Text);
                    ComboBox mode = Ui.Field<ComboBox>(edit, "SupplementalMode");
                    Assert.Equal(new object[] { "None", "Always", "Auto" }, mode.Items.Cast<object>());
                    Assert.Equal("None", mode.SelectedItem);
                    // Labels end in a colon and use the PropertyName text when the property has
                    // one, else the plain property name.
                    Assert.Equal("SupplementalMode:", Ui.Label(edit, mode));
                    TextBox timeout = Ui.Field<TextBox>(edit, "SupplementalTimeout");
                    Assert.Equal("Ожидание дополнения, с:", Ui.Label(edit, timeout));
                    Assert.Null(Ui.Field<Control>(edit, "Text"));
                    Ui.Get<Button>(edit, "cancelButton").PerformClick();
                });
                Ui.Edit(form, 4, edit =>
                {
                    NumericUpDown length = Ui.Field<NumericUpDown>(edit, "MinimumLength");
                    Assert.Equal(new[] { 1m, 150m, 150m }, new[] { length.Minimum, length.Maximum, length.Value });
                    Assert.Equal("Минимальная длина:", Ui.Label(edit, length));
                    Ui.Get<Button>(edit, "cancelButton").PerformClick();
                });
                form.Close();
            });
        }

        [Fact]
        public void WrongTextKeepsTheDialogOpenAndCancelChangesNothing()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.Start();
                bool stayedOpen = false;
                Decoder upcean = Ui.Edit(form, 0, edit =>
                {
                    TextBox timeout = Ui.Field<TextBox>(edit, "SupplementalTimeout");
                    timeout.Text = "abc";
                    timeout.Focus();
                    // A click on "Ок" first takes the focus, which validates the text.
                    Button ok = Ui.Get<Button>(edit, "okButton");
                    ok.Focus();
                    // If validation keeps focus in the text box, Ok never gets focus and is not
                    // clicked; either way the dialog must still be open.
                    if (ok.Focused)
                        ok.PerformClick();
                    Application.DoEvents();
                    stayedOpen = edit.Visible;
                    // The text 9 raises no second message, but Cancel must drop it: the timeout
                    // keeps its 0.5 default and Save stays off.
                    timeout.Text = "9";
                    timeout.Focus();
                    ok.Focus();
                    Ui.Get<Button>(edit, "cancelButton").PerformClick();
                });
                Assert.Equal(new[] { "Неверное значение!" }, Ui.Messages);
                Assert.True(stayedOpen);
                Assert.Equal(0.5f, ((UPCEANParams)upcean.API).SupplementalTimeout);
                Assert.False(Ui.Get<Button>(form, "saveButton").Enabled);
                form.Close();
            });
        }

        [Fact]
        public void FailedSaveShowsErrorAndKeepsTheWindowOnExit()
        {
            // A directory at the settings path makes writing the file fail; the finally removes it
            // so that later tests can delete and write the file again.
            Directory.CreateDirectory(Ui.PathOf("barcodesettings.xml"));
            try
            {
                Ui.Run(() =>
                {
                    MainForm form = Ui.Start();
                    Ui.Disable(form, 1);
                    Button save = Ui.Get<Button>(form, "saveButton");
                    save.PerformClick();
                    Assert.StartsWith("Ошибка сохранения. ", Ui.Messages[0]);
                    Assert.True(save.Enabled);

                    Ui.Answer = DialogResult.Yes;
                    form.Menu.MenuItems[0].PerformClick();
                    // Exit with Yes saves again and fails again: error, question and second error
                    // make three messages, and the window stays open.
                    Assert.Equal(3, Ui.Messages.Count);
                    Assert.True(form.Visible);

                    Ui.Answer = DialogResult.No;
                    form.Menu.MenuItems[0].PerformClick();
                    Assert.False(form.Visible);
                });
            }
            finally
            {
                Directory.Delete(Ui.PathOf("barcodesettings.xml"));
            }
        }
    }
}
