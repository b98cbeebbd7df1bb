/*
 * Checks that ScriptSerializer writes an analysis run as an R-style script of "name <- value"
 * lines and reads it back into ScriptData. Model builds the shared ModelParameter fixture, which
 * TCPConnectTests also uses. Save writes the fixture into this instance's temp folder and returns
 * the path of the script.sh it creates there. The load tests check which fields survive the round
 * trip and that one bad value rejects the whole file.
 */
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using System.Collections.ObjectModel;
using System.IO;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class ScriptSerializerTests
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// The unchecked marking in the middle and the non-numeric parameter No "B" let the tests
        /// see that only checked names are written and that No is used as written in the variable
        /// name.
        /// </summary>
        internal static ModelParameter Model()
        {
            var model = new ModelParameter()
            {
                ModelName = "modelA",
                HPModelName = "hpB",
                TrimmingSelectIndex = 2,
                GridInterval = "256",
                TargetCorrectionIndex = 1,
                Wsi = "1",
                ParamCutoff = "0.5",
                MarkingList = new ObservableCollection<CheckCellData>()
                {
                    new CheckCellData() { Check = true, CellName = "A" },
                    new CheckCellData() { Check = false, CellName = "N" },
                    new CheckCellData() { Check = true, CellName = "B" },
                },
                ExcludeList = new ObservableCollection<CheckCellData>()
                {
                    new CheckCellData() { Check = false, CellName = "C" },
                },
            };
            model.ParameterList.Add(new ParameterData() { No = "1", Value = 1.5 });
            model.ParameterList.Add(new ParameterData() { No = "3", Value = 3 });
            model.ParameterList.Add(new ParameterData() { No = "B", Value = 2 });
            return model;
        }

        private string Save(ModelParameter model)
        {
            // DirectoryName keeps its .tif extension here, while the script paths use "slide01"
            // without it.
            var image = new ImageTableData() { DirectoryPath = folder, DirectoryName = "slide01.tif", FileName = "img.svs" };
            // The script goes into DirectoryPath, not into a folder named after the run; 0.5
            // becomes um_per_100pixels.
            Assert.True(new ScriptSerializer().Save("run1", image, model, 0.5, "lung", "HE"));
            return Path.Combine(folder, "script.sh");
        }

        [Fact]
        public void SaveWritesTheScriptIntoTheImageFolder()
        {
            string[] lines = File.ReadAllLines(Save(Model()));

            // The three paths are built as "/" + run name + "/" + DirectoryName without extension
            // + "/". Marking lists only the checked names A and B as an R vector, Exclude with
            // nothing checked is written as 0, each parameter becomes "param" plus its No, and
            // HistSize and HistInterval, unset in the fixture, produce no line.
            Assert.Equal(new[]
            {
                "WD <- \"/run1/slide01/\"",
                "IMGD <- \"/run1/slide01/\"",
                "OutputPath <- \"/run1/slide01/\"",
                "SysPath <- \"\"",
                "",
                "Input <- \"img.svs\"",
                "StainName <- \"HE\"",
                "OrganName <- \"lung\"",
                "um_per_100pixels <- 0.5",
                "ModelName <- \"modelA\"",
                "HP_ModelName <- \"hpB\"",
                "MeanImage <- \"mean_image.jpg\"",
                "Trimming <- 2",
                "Grid_interval <- 256",
                "TargetCorrection <- 1",
                "Marking <- c(\"A\",\"B\")",
                "Exclude <- 0",
                "WSI_ViewMode <- 1",
                "paramCutoff <- 0.5",
                "param1 <- 1.5",
                "param3 <- 3",
                "paramB <- 2",
                "source(paste(SysPath, \"/\", \"CytoDetect_portal.dl\" , sep=\"\"))",
            }, lines);
        }

        [Fact]
        public void LoadReadsASavedScriptBack()
        {
            var model = Model();
            model.HistSize = "64";
            // A non-ASCII model name checks that the text survives the write and the read.
            model.HPModelName = "高倍率モデル";
            model.ParameterList.Clear();
            foreach (ParameterData known in new ScriptData().ParameterList)
            {
                // Count is taken before the Add, so the known names get the values 1, 2, 3 … in
                // ScriptData's own order.
                model.ParameterList.Add(new ParameterData() { No = known.No, Value = model.ParameterList.Count + 1 });
            }
            model.ParameterList.Add(new ParameterData() { No = "X", Value = 9 });
            var serializer = new ScriptSerializer();

            Assert.True(serializer.Load(Save(model)));

            ScriptData data = serializer.ScriptData;
            Assert.Equal("HE", data.StainName);
            Assert.Equal("lung", data.OrganName);
            Assert.Equal("64", data.HistSize);
            // HistInterval was never set, so it stays null after loading rather than becoming an
            // empty string.
            Assert.Null(data.HistInterval);
            Assert.Equal("modelA", data.ModelName);
            Assert.Equal("高倍率モデル", data.HPModelName);
            Assert.Equal(2, data.TrimmingSelectIndex);
            Assert.Equal("256", data.GridInterval);
            Assert.Equal("0.5", data.ParamCutoff);
            // Twelve entries: the 11 names ScriptData knows plus the extra X.
            Assert.Equal(12, data.ParameterList.Count);
            for (int i = 0; i < 11; i++)
            {
                Assert.Equal(i + 1, data.ParameterList[i].Value);
            }
            // The unknown X comes back under the No "G", still carrying its value 9.
            Assert.Equal("G", data.ParameterList[11].No);
            Assert.Equal(9, data.ParameterList[11].Value);
        }

        [Fact]
        public void LoadRefusesANonIntegerTrimming()
        {
            string path = Path.Combine(folder, "bad.sh");
            // Trimming must be an integer; 1.5 makes Load return false and leave ScriptData null,
            // not partly filled.
            File.WriteAllLines(path, new[] { "StainName <- \"HE\"", "Trimming <- 1.5" });
            var serializer = new ScriptSerializer();

            Assert.False(serializer.Load(path));
            Assert.Null(serializer.ScriptData);
        }
    }
}
