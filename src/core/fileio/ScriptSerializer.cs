/*
 * Writes and reads a line-based script of "key <- value" assignments for one image folder. Save
 * builds the script from an ImageTableData, a ModelParameter and the organ and stain names. It
 * writes string values in quotes and numeric or R vector values bare, and ends with a line that
 * sources a portal file from SysPath. Load parses a script into a fresh ScriptData, keeping the
 * stain, organ, model, histogram, trimming, grid, cutoff and param values and passing over the
 * path, marking and exclude keys. The two methods share no state except the ScriptData property,
 * which only Load sets.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;
using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using CytoDetectViewer.Properties;

namespace CytoDetectViewer.core.fileio
{
    public class ScriptSerializer
    {
        /// <summary>
        /// Appended directly to DirectoryPath after a backslash, so the directory path is expected
        /// without a trailing separator; C:\img\slide01 gives C:\img\slide01\script.sh.
        /// </summary>
        const string SCRIPT_FILE_NAME = @"\script.sh";

        
        /// <summary>
        /// Holds the result of the last successful Load; Save neither reads nor sets it.
        /// </summary>
        public ScriptData ScriptData
        {
            get;
            set;
        }

        public bool Load(string filePath)
        {
            // The file is read as UTF-8, the encoding Save writes. ScriptData is replaced only after
            // every line has been read. On any exception, such as a value that int.Parse or
            // Double.Parse rejects, the error is logged, false is returned and the previous
            // ScriptData stays.
            bool loaded = false;
            ScriptData _data = new ScriptData();

            try
            {
                using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                {
                    while ((sr.EndOfStream) == false)
                    {
                        string strLine = sr.ReadLine();

                        string[] separators = { " <- " };
                        // The split uses the whole " <- " token, spaces included. A blank line,
                        // the closing source line or any line without the token gives one part,
                        // and a value that itself contains the token gives three; the Length == 2
                        // check skips both cases.
                        string[] splitStr = strLine.Split(separators, StringSplitOptions.None);

                        if (splitStr.Length == 2)
                        {
                            // A quote anywhere in the value removes the first and last characters,
                            // which undoes WriteStringValue: StainName <- "HE" yields HE. Bare
                            // vectors such as c("A") also contain quotes and are cut the same way,
                            // but their keys are not stored below.
                            bool hasQuote = splitStr[1].Contains("\"");
                            string dataStr = splitStr[1];
                            if (hasQuote)
                            {
                                dataStr = splitStr[1].Substring(1, splitStr[1].Length - 2);
                            }
                            
                            // Every matched case ends with continue, which goes straight to the
                            // next line, so the param fallback after the switch is reached only
                            // through default.
                            switch (splitStr[0])
                            {   
                                // These keys are written by Save but are read past without being
                                // stored.
                                case "WD":
                                    continue;
                                case "IMGD":
                                    continue;
                                case "OutputPath":
                                    continue;
                                case "SysPath":
                                    continue;
                                case "Input":
                                    continue;
                                case "StainName":
                                    {
                                        _data.StainName = dataStr;
                                    }
                                    continue;
                                case "OrganName":
                                    {
                                        _data.OrganName = dataStr;
                                    }
                                    continue;
                                case "um_per_100pixels":
                                    continue;
                                case "HistD_W_size":
                                    {
                                        _data.HistSize = dataStr;
                                    }
                                    continue;
                                case "HistD_W_interval":
                                    {
                                        _data.HistInterval = dataStr;
                                    }
                                    continue;
                                case "ModelName":
                                    {
                                        _data.ModelName = dataStr;
                                    }
                                    continue;
                                case "HP_ModelName":
                                    {
                                        _data.HPModelName = dataStr;
                                    }
                                    continue;

                                case "Trimming":
                                    {
                                        // int.Parse throws on a value that is not an integer,
                                        // which ends the whole load through the catch.
                                        _data.TrimmingSelectIndex = int.Parse(dataStr);
                                    }
                                    continue;
                                case "Grid_interval":
                                    {
                                        _data.GridInterval = dataStr;
                                    }
                                    continue;
                                case "TargetCorrection":
                                    continue;
                                case "Marking":
                                    continue;
                                case "Exclude":
                                    continue;
                                case "param1":
                                    {
                                        // These fixed indexes need the ParameterList of a new
                                        // ScriptData to hold at least eleven entries; a shorter
                                        // list throws and Load returns false. param4, param8,
                                        // param9 and paramA have no slot here and reach the
                                        // fallback below.
                                        _data.ParameterList[0].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "param2":
                                    {
                                        _data.ParameterList[1].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "param3":
                                    {
                                        _data.ParameterList[2].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "param5":
                                    {
                                        _data.ParameterList[3].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "param6":
                                    {
                                        _data.ParameterList[4].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "param7":
                                    {
                                        _data.ParameterList[5].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramB":
                                    {
                                        _data.ParameterList[6].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramC":
                                    {
                                        _data.ParameterList[7].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramD":
                                    {
                                        _data.ParameterList[8].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramE":
                                    {
                                        _data.ParameterList[9].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramF":
                                    {
                                        _data.ParameterList[10].Value = Double.Parse(dataStr);
                                    }
                                    continue;
                                case "paramCutoff":
                                    {
                                        _data.ParamCutoff = dataStr;
                                    }
                                    continue;
                                default:
                                    break;

                            }
                            // Any other key that begins with param, such as param4 or paramG,
                            // appends a new entry; paramCutoff never gets here because the switch
                            // matches it.
                            if (splitStr[0].StartsWith("param"))
                            {
                                ParameterData paramData = new ParameterData();
                                // The entry's No comes from the list length, not from the key:
                                // with eleven entries, 11 + 60 = 71 gives G, so an unmatched key
                                // read at that point is stored as G whatever its suffix.
                                int charCode = _data.ParameterList.Count + 60;

                                // 122 is ASCII code for "z"
                                if (charCode < 122)
                                {
                                    // Entries stop being added once the list holds 62 items,
                                    // because 62 + 60 = 122 fails the test; the last No that can
                                    // be added is y.
                                    paramData.No = ((char)charCode).ToString();

                                    double val;
                                    // A value that TryParse rejects leaves val at 0, so a bad
                                    // number here does not fail the load, unlike the fixed slots.
                                    Double.TryParse(dataStr, out val);
                                    paramData.Value = val;
                                    _data.ParameterList.Add(paramData);
                                }
                            }
                        }
                      
                    }
                    loaded = true;

                    ScriptData = _data;
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Error(x.Message, x);
            }
            return loaded;
        }

        /// <summary>
        /// Save has no catch: an I/O exception while creating or writing the file propagates to the
        /// caller, and true is returned whenever writing completes.
        /// </summary>
        public bool Save(string analyzeFolderName, ImageTableData imageTableData, ModelParameter modelParameter , double cameraInfo, 
            string organName, string stainName)
        {
            string scriptFileName = imageTableData.DirectoryPath + SCRIPT_FILE_NAME;

            // File.Create makes or truncates the file and it is closed at once, so the
            // StreamWriter below opens an existing empty file.
            using (FileStream fs = File.Create(scriptFileName))
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            using (StreamWriter sw = new StreamWriter(scriptFileName))
            {
                    // With analyzeFolderName run1 and DirectoryName slide01.ndpi this gives
                    // /run1/slide01/, which is used for WD, IMGD and OutputPath alike; forward
                    // slashes are used here, while the local file name uses a backslash.
                    string analyzePath = @"/" + analyzeFolderName + @"/" + Path.GetFileNameWithoutExtension(imageTableData.DirectoryName) + @"/";
                    WriteStringValue(sw, "WD", analyzePath);
                    WriteStringValue(sw, "IMGD", analyzePath);
                    WriteStringValue(sw, "OutputPath", analyzePath);
                    WriteStringValue(sw, "SysPath", Settings.Default.ServerSystemPath);
                    // The empty line has no separator, so Load skips it.
                    sw.WriteLine();
                
                    WriteStringValue(sw, "Input", imageTableData.FileName);
                    WriteStringValue(sw, "StainName", stainName);
                    WriteStringValue(sw, "OrganName", organName);
                    // Numeric keys go through WriteBareValue, so they are written unquoted and the
                    // script reads them as numbers rather than strings.
                    WriteBareValue(sw, "um_per_100pixels", cameraInfo.ToString());

                    // The histogram keys are left out when empty, so a script loaded back leaves
                    // HistSize and HistInterval at whatever a new ScriptData holds.
                    if (!string.IsNullOrEmpty(modelParameter.HistSize))
                    {
                        WriteBareValue(sw, "HistD_W_size", modelParameter.HistSize);
                    }

                    if (!string.IsNullOrEmpty(modelParameter.HistInterval))
                    {
                        WriteBareValue(sw, "HistD_W_interval", modelParameter.HistInterval);
                    }

                    WriteStringValue(sw, "ModelName", modelParameter.ModelName);
                    WriteStringValue(sw, "HP_ModelName", modelParameter.HPModelName);

                    // MeanImage falls back to a fixed file name when none is set; Load does not
                    // store this key.
                    if (string.IsNullOrEmpty(modelParameter.MeanImageFileName))
                    {
                        WriteStringValue(sw, "MeanImage", @"mean_image.jpg");
                    }
                    else
                    {
                        WriteStringValue(sw, "MeanImage", modelParameter.MeanImageFileName);
                    }

                    
                
                   
                    // TrimmingSelectIndex is written as an integer so that the int.Parse in Load
                    // can read it back.
                    WriteBareValue(sw, "Trimming", modelParameter.TrimmingSelectIndex.ToString());
                    WriteBareValue(sw, "Grid_interval", modelParameter.GridInterval);
                    WriteBareValue(sw, "TargetCorrection", modelParameter.TargetCorrectionIndex.ToString());

                    // Marking is written as 0 when organName is empty, MarkingList is null or no
                    // entry is checked. Otherwise it is an R vector of the checked cell names:
                    // checked Tumor and Lymph give c("Tumor","Lymph").
                    string markingStr = string.Empty;
                    int cnt = 0;
                    ObservableCollection<CheckCellData> markingList = new ObservableCollection<CheckCellData>();
                    if ((!string.IsNullOrEmpty(organName)) && (modelParameter.MarkingList != null))
                    {
                        foreach (CheckCellData obj in modelParameter.MarkingList)
                        {
                            if (obj.Check)
                            {
                                cnt++;
                                markingList.Add(obj);
                            }
                        }
                    }

                    if (cnt == 0)
                    {
                        markingStr = @"0";
                    }
                    else
                    {
                        markingStr = "c(";
                        foreach (CheckCellData obj in markingList)
                        {
                            if (obj.Check)
                            {
                                markingStr += "\"" + obj.CellName + "\","; 
                            }
                        }

                        // Drops the trailing comma the loop leaves; cnt > 0 means at least one
                        // name was added, so the string does end in a comma.
                        markingStr = markingStr.Substring(0, markingStr.Length - 1);
                        markingStr += ")";
                    }
                    WriteBareValue(sw, "Marking", markingStr );


                    // Exclude follows the same rules using ExcludeList, after cnt and the
                    // markingList variable are reset.
                    string excludeStr = string.Empty;
                    cnt = 0;
                    markingList = new ObservableCollection<CheckCellData>();
                    if ((!string.IsNullOrEmpty(organName)) && (modelParameter.ExcludeList != null))
                    {
                        foreach (CheckCellData obj in modelParameter.ExcludeList)
                        {
                            if (obj.Check)
                            {
                                cnt++;
                                markingList.Add(obj);
                            }
                        }
                    }

                    if (cnt == 0)
                    {
                        excludeStr = @"0";
                    }
                    else
                    {
                        excludeStr = "c(";
                        foreach (CheckCellData obj in markingList)
                        {
                            if (obj.Check)
                            {
                                excludeStr += "\"" + obj.CellName + "\",";
                            }
                        }

                        excludeStr = excludeStr.Substring(0, excludeStr.Length - 1);
                        excludeStr += ")";
                    }
                    WriteBareValue(sw, "Exclude", excludeStr);

                    // WSI_ViewMode is written as it is; on load it reaches default and, not
                    // starting with param, is not stored.
                    WriteBareValue(sw, "WSI_ViewMode", modelParameter.Wsi);

                    WriteBareValue(sw, "paramCutoff", modelParameter.ParamCutoff);

                    // Each key is param followed by the entry's No, so Load puts the value back
                    // into a fixed slot only when No is 1, 2, 3, 5, 6, 7, B, C, D, E or F. The
                    // values use the current-culture ToString, as the Double.Parse in Load uses
                    // the current culture.
                    foreach (ParameterData param in modelParameter.ParameterList)
                    {
                        WriteBareValue(sw, "param" + param.No , param.Value.ToString());
                    }


                    string portalFileName = modelParameter.PortalFileName;
                    if (string.IsNullOrEmpty(portalFileName))
                    {
                        portalFileName = @"CytoDetect_portal.dl";
                    }

                    // The last line sources the portal file through paste(SysPath, "/", name,
                    // sep=""), so it is looked up under the SysPath written above; the line has no
                    // " <- ", so Load skips it.
                    sw.WriteLine(@"source(paste(SysPath, ""/"", """ + portalFileName + @""" , sep=""""))");

                   
            }
            return true;
        }

        void WriteStringValue(StreamWriter sw, string key, string value )
        {
            // The value is placed between double quotes as it is, with nothing escaped; Load
            // removes these quotes by cutting the first and last characters.
            sw.WriteLine(key + @" <- " + @"""" + value + @"""");
        }

        void WriteBareValue(StreamWriter sw, string key, string value)
        {
            // The value is written as given; a null value leaves nothing after the arrow, since
            // string concatenation treats null as empty.
            sw.WriteLine(key + @" <- " + value);
        }
    }
}
