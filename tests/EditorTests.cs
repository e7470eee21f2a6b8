using System.IO;
using System.Linq;
using TalreVex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The graphics editor's form, joined to its browser control as its constructor joins them.
    /// </summary>
    public class EditorTests
    {
        [Fact]
        public void ThePagesSaveSetupCallWritesTheSetupFile()
        {
            Form1 form = new Form1();
            DalsavelWebBrowser browser = form.Controls.OfType<DalsavelWebBrowser>().Single();
            string ini = Path.Combine(Path.GetDirectoryName(form.GetExeFolder()), "Data", "HTMLEditSetup.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));

            browser.JS_callback("SaveSetupFile#Language=EN#DefaultFolder=C:\\Graphics#SymbolGroup=Pumps");
            Assert.Equal(new[] { "Language=EN", "DefaultFolder=C:\\Graphics", "SymbolGroup=Pumps" }, File.ReadAllLines(ini));

            form.m_sManufacturerName = "Acme";
            browser.JS_callback("SaveSetupFile#Language=FI");
            Assert.Equal(new[] { "Language=FI", "ManufacturerName=Acme" }, File.ReadAllLines(ini));
            form.Dispose();
        }

        [Fact]
        public void SavedPagesLoseTheEditorsEmptyStyles()
        {
            Form1 form = new Form1();

            Assert.Equal("<DIV style=\"COLOR: red; \">", form.FormatFile("<DIV style=\"FILTER: NaN; COLOR: red; FONT-FAMILY: ;\">"));
            form.Dispose();
        }
    }
}
