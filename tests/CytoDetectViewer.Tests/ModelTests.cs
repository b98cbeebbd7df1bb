/*
 * Checks the filter queries of AnalyzeModelList and the validation of Resolution in
 * CameraInfoData. The queries must return rows of the list in list order. CameraInfoData must
 * raise ErrorsChanged on every set and keep its error state when copied.
 */
using CytoDetectViewer.core.model;
using System.Collections.Generic;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class ModelTests
    {
        [Fact]
        public void AnalyzeModelQueriesReturnTheListsOwnRows()
        {
            var list = new AnalyzeModelList();
            foreach (var (organ, stain) in new[] { ("lung", "HE"), ("lung", "HE"), ("lung", "Pap"), ("liver", "HE") })
            {
                list.Add(new AnalyzeModel() { OrganName = organ, StainName = stain });
            }

            // Rows are lung/HE, lung/HE, lung/Pap, liver/HE. GetOnlyOrganList keeps the first row
            // of each organ (0, 3), GetSameStainAnalyzeModel("lung") keeps the first lung row of
            // each stain (0, 2), and the organ-and-stain query keeps every match (0, 1).
            Assert.Equal(new[] { list[0], list[3] }, list.GetOnlyOrganList());
            Assert.Equal(new[] { list[0], list[2] }, list.GetSameStainAnalyzeModel("lung"));
            Assert.Equal(new[] { list[0], list[1] }, list.GetAnalyzeModelInOrganAndStain("lung", "HE"));
            // An organ with no rows gives an empty result, not null.
            Assert.Empty(list.GetSameStainAnalyzeModel("kidney"));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("abc", true)]
        [InlineData("0", true)]
        [InlineData("-0.5", true)]
        [InlineData("0.366", false)]
        public void CameraResolutionMustBeAPositiveNumber(string resolution, bool hasErrors)
        {
            // Starting from the valid "1" shows that ErrorsChanged fires exactly once for
            // Resolution even when a valid value replaces a valid one, as with "0.366".
            var camera = new CameraInfoData() { Resolution = "1" };
            var changed = new List<string>();
            camera.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            camera.Resolution = resolution;

            Assert.Equal(hasErrors, camera.HasErrors);
            Assert.Equal(hasErrors, camera.GetErrors("Resolution") != null);
            Assert.Equal(new[] { "Resolution" }, changed);
            // The copy constructor carries the error state over, so a copy of an invalid camera is
            // invalid too.
            Assert.Equal(hasErrors, new CameraInfoData(camera).HasErrors);
        }
    }
}
