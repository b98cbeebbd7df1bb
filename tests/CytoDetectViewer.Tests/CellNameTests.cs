/*
 * Checks cell name lookups. The shipped per-organ name files load into organToCellNameList, and
 * CellNameInEncoding renders an English name in each CytoEncoding form. Unknown names and a null
 * list pass through unchanged.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class CellNameTests
    {
        [Fact]
        public void ShippedCellNamesLoadPerOrgan()
        {
            var serializer = new CellNameSerializer();
            // Reads the application's cell name folder, so this test needs those files at that
            // path.
            serializer.LoadDirectory(Globals.AppCellNameFolder);

            CellNameDataList lung = serializer.organToCellNameList["lung"];
            Assert.Equal("正常", CellNameDataListHelper.CellNameInEncoding(lung, Annotation.CytoEncoding.Japanese, "Normal"));
        }

        [Theory]
        [InlineData(Annotation.CytoEncoding.English, "Neutrophil")]
        [InlineData(Annotation.CytoEncoding.Japanese, "好中球")]
        [InlineData(Annotation.CytoEncoding.Abbreviation, "Neu")]
        [InlineData(Annotation.CytoEncoding.Mixed, "Neutrophil/Neu")]
        public void NameIsShownInTheChosenForm(Annotation.CytoEncoding encoding, string shown)
        {
            var list = new CellNameDataList();
            // CheckEn and CheckAb are both set, and with them the Mixed case expects the English
            // name and the abbreviation joined by a slash.
            list.Add(new CellNameData() { English = "Neutrophil", Japanese = "好中球", Abbreviation = "Neu", CheckEn = true, CheckAb = true });

            Assert.Equal(shown, CellNameDataListHelper.CellNameInEncoding(list, encoding, "Neutrophil"));
            // An English name absent from the list comes back exactly as given, in every encoding.
            Assert.Equal("off-target03", CellNameDataListHelper.CellNameInEncoding(list, encoding, "off-target03"));
            Assert.Equal("Neutrophil", CellNameDataListHelper.CellNameInEncoding(null, encoding, "Neutrophil"));
        }
    }
}
