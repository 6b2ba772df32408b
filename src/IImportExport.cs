/*
 * Declares a COM-visible interface with a fixed GUID for saving step files as XML or BatchML and
 * loading a recipe from an XML source.
 */
using System;

namespace BelneLia.BatchPlus.Xml
{
    [System.Runtime.InteropServices.Guid("8F56359B-FD80-3055-B950-62B7E0302B16")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IImportExport
    {
        bool SaveStepToXml(string stepFilePath, string targetFilePath);
        bool SaveStepToBatchML(string stepFilePath, string targetFilePath);
        string LoadRecipeFromXmlSource(string projectPath, string sourceFilePath, string sourceFileType);
    }
}
