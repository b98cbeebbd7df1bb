/*
 * Checks that an AnalyzeModelList with Japanese organ and stain names comes back unchanged after
 * SaveXmlFile and LoadXmlFile.
 */
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using System.IO;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class XmlFileUtilityTests
    {
        [Fact]
        public void SavedListLoadsBackEqualWithJapaneseText()
        {
            var list = new AnalyzeModelList();
            list.Add(new AnalyzeModel() { OrganName = "肺", StainName = "パパニコロウ", OrganCheck = true });
            // The random subfolder is never created here, so the save can succeed only if
            // SaveXmlFile creates the missing directory.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "models.xml");

            Assert.True(XmlFileUtility.SaveXmlFile(path, list));
            Assert.True(XmlFileUtility.LoadXmlFile(path, out AnalyzeModelList loaded));

            Assert.Equal("肺", loaded[0].OrganName);
            Assert.Equal("パパニコロウ", loaded[0].StainName);
            Assert.True(loaded[0].OrganCheck);
            // The whole-object comparison also covers the fields not checked one by one above.
            Assert.True(XmlFileUtility.EqualsObject(list, loaded));
        }
    }
}
