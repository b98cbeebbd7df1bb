/*
 * Checks the plain files the program reads and writes: loading a missing XML file,
 * XmlFileUtility.EqualsObject, the tab-separated Shift_JIS cell-name and count files, and the
 * per-organ cell-name lookup in Globals. xUnit builds a new class instance for each test, so each
 * test gets its own fresh temp folder and never sees files written by another.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class FileFormatTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void LoadingAMissingFileFails()
        {
            // A missing file makes LoadXmlFile return false and leave the out list null rather
            // than empty, so callers must check the result before touching the list.
            Assert.False(XmlFileUtility.LoadXmlFile(Path.Combine(folder, "none.xml"), out AnalyzeModelList list));
            Assert.Null(list);
        }

        [Fact]
        public void EqualsObjectComparesTheSerializedText()
        {
            var a = new CountData() { Name = "好中球", Number = 3, Ratio = "75" };
            var b = new CountData() { Name = "好中球", Number = 3, Ratio = "75" };

            Assert.True(XmlFileUtility.EqualsObject(a, b));
            b.Number = 4;
            Assert.False(XmlFileUtility.EqualsObject(a, b));
            // A null on one side counts as different, but two nulls count as equal; the explicit
            // type argument is needed because a bare null gives the compiler nothing to infer T
            // from.
            Assert.False(XmlFileUtility.EqualsObject(a, null));
            Assert.True(XmlFileUtility.EqualsObject<CountData>(null, null));
        }

        [Fact]
        public void CellNamesOfAnOrganAreSavedAndLoadedBack()
        {
            var serializer = new CellNameSerializer();
            serializer.cellNameDataList.Add(new CellNameData()
            {
                English = "Neutrophil", Japanese = "好中球", Abbreviation = "Neu", NumericText = "1",
                CheckEn = true, CheckJp = false, CheckAb = true, Color = "#FF00C000",
            });
            // The file name without its extension becomes the organ key, so blood.txt is later
            // found under "blood".
            serializer.Save(Path.Combine(folder, "blood.txt"));

            var loader = new CellNameSerializer();
            loader.LoadDirectory(folder);

            CellNameData cell = Assert.Single(loader.organToCellNameList["blood"]);
            Assert.True(XmlFileUtility.EqualsObject(serializer.cellNameDataList[0], cell));
            // Each cell is one line of eight tab-separated fields: English, Japanese,
            // Abbreviation, NumericText, the three check flags as True/False, then Color, encoded
            // as Shift_JIS; TrimEnd drops the trailing line break.
            Assert.Equal("Neutrophil\t好中球\tNeu\t1\tTrue\tFalse\tTrue\t#FF00C000",
                File.ReadAllText(Path.Combine(folder, "blood.txt"), Encoding.GetEncoding("Shift_JIS")).TrimEnd());
        }

        [Fact]
        public void CountFileHasOneLinePerCellName()
        {
            var counts = new Dictionary<string, CountData>()
            {
                { "Neutrophil", new CountData() { Name = "Neutrophil", Number = 3, Ratio = "75" } },
                { "好中球", new CountData() { Name = "好中球", Number = 1, Ratio = "25" } },
            };

            // Save takes a folder, not a file, and writes count.txt there, one line per entry with
            // name, Number and Ratio separated by tabs, in the dictionary's enumeration order.
            new CountInfoSerializer().Save(folder, counts);

            Assert.Equal(new[] { "Neutrophil\t3\t75", "好中球\t1\t25" },
                File.ReadAllLines(Path.Combine(folder, "count.txt"), Encoding.GetEncoding("Shift_JIS")));
        }

        [Fact]
        public void UnknownOrganGetsAnEmptyListThatIsKept()
        {
            // Globals keeps the empty list it returns for an unknown organ, so a later call gets
            // the same instance and anything added through it persists.
            CellNameDataList list = Globals.GetOrganToCellNameList("no-such-organ");

            Assert.Empty(list);
            list.Add(new CellNameData() { English = "Added" });
            Assert.Same(list, Globals.GetOrganToCellNameList("no-such-organ"));
        }
    }
}
