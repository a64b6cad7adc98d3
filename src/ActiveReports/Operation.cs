/*
 * Plain data types and enums that describe report operations: creating a report from a file and a
 * theme, editing a report's data sources, exporting several reports into one file, passing
 * parameter values, and replacing data-source GUIDs. DataSourceChange can only be built through
 * its static factories. Each factory fixes how DataSourceName, OldValue and NewValue are filled
 * for its ChangeType. ReportTheme is mapped to an XML root element named "Theme", so it and its
 * nested color and font classes serialize as one theme document.
 */
using System.Collections.Generic;

namespace CommonUtilities.ActiveReports
{
    public class CreateOperation
    {
        public string ReportFilePath { get; set; }
        public string ThemePath { get; set; }
        public ActiveReportType ReportType { get; set; }
    }

    /// <summary>
    /// Carries a report path, the report's current data sources and an ordered list of changes to
    /// them. A consumer can replay the changes in list order.
    /// </summary>
    public class DataSourceOperation
    {
        /// <summary>
        /// 报表文件路径
        /// </summary>
        public string ReportFilePath { get; set; }
        public string JsonUrl { get; set; }
        /// <summary>
        /// 报表数据源列表
        /// </summary>
        public List<ReportDataSourceDto> ReportDataSources { get; set; }

        /// <summary>
        /// 数据源变化列表
        /// </summary>
        public List<DataSourceChange> DataSourceChanges { get; set; }


    }


    /// <summary>
    /// 报表数据源Dto
    /// </summary>
    public class ReportDataSourceDto
    {
        /// <summary>
        /// 数据源guid
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 数据源名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Column types and column names are kept as two separate lists. Nothing in this class
        /// checks that they have the same length or lines them up by index.
        /// </summary>
        public List<string> ColumnsType { get; set; }
        public List<string> ColumnNameList { get; set; }
    }

    public class DataSourceChange
    {
        /// <summary>
        /// The private constructor blocks object initializers from outside, so every change goes
        /// through a Create method. That keeps ChangeType, OldValue and NewValue consistent with
        /// each other.
        /// </summary>
        private DataSourceChange()
        {
        }

        public DataSourceChangeType ChangeType { get; set; }

        /// <summary>
        /// For Add, Remove and Rename this is the data source's own name, and for Rename it is the
        /// new name. For column and GUID changes it is the data source that owns the column or
        /// GUID.
        /// </summary>
        public string DataSourceName { get; set; }

        /// <summary>
        /// OldValue is null for additions and NewValue is null for removals. For example,
        /// CreateRename("A", "B") gives DataSourceName "B", OldValue "A" and NewValue "B".
        /// </summary>
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public static DataSourceChange CreateAdd(string addName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.Add, DataSourceName = addName, OldValue = null, NewValue = addName };
        }

        public static DataSourceChange CreateRemove(string removeName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.Remove, DataSourceName = removeName, OldValue = removeName, NewValue = null };
        }

        public static DataSourceChange CreateRename(string oldName, string newName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.Rename, DataSourceName = newName, OldValue = oldName, NewValue = newName };
        }

        public static DataSourceChange CreateAddColumn(string newColumnName, string dataSourceName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.AddColumn, DataSourceName = dataSourceName, OldValue = null, NewValue = newColumnName };
        }

        public static DataSourceChange CreateRemoveColumn(string removeColumnName, string dataSourceName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.RemoveColumn, DataSourceName = dataSourceName, OldValue = removeColumnName, NewValue = null };
        }

        public static DataSourceChange CreateRenameColumn(string oldColumnName, string newColumnName, string dataSourceName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.RenameColumn, DataSourceName = dataSourceName, OldValue = oldColumnName, NewValue = newColumnName };
        }

        /// <summary>
        /// An edit keeps the column's name, so OldValue and NewValue both hold the same column
        /// name.
        /// </summary>
        public static DataSourceChange CreateEditColumn(string columnName, string dataSourceName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.EditColumn, DataSourceName = dataSourceName, OldValue = columnName, NewValue = columnName };
        }

        /// <summary>
        /// Unlike the other factories, this one stores GUIDs in OldValue and NewValue rather than
        /// names. The data source is identified only through DataSourceName.
        /// </summary>
        public static DataSourceChange CreateUpdateGuid(string oldGuid, string newGuid, string dataSourceName)
        {
            return new DataSourceChange() { ChangeType = DataSourceChangeType.UpdateGuid, DataSourceName = dataSourceName, OldValue = oldGuid, NewValue = newGuid };
        }
    }

    /// <summary>
    /// Describes one export of several report files into a single output named FileName.
    /// </summary>
    public class ExportReportParam
    {
        public List<string> ReportFiles { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so callers can add items without creating the
        /// list first.
        /// </summary>
        public List<ReportActualParameterItem> ReportParameters { get; set; } = new List<ReportActualParameterItem>();
        /// <summary>
        /// These two lists sit beside ReportFiles, but nothing here checks that their lengths match
        /// ReportFiles.
        /// </summary>
        public List<bool> IsPageBreakBefores { get; set; }
        public List<string> ReportGaps { get; set; }
    }

    /// <summary>
    /// Pairs a value with the name of the report parameter it is meant for. There is no
    /// parameterless constructor, so both are supplied when the object is created.
    /// </summary>
    public class ReportActualParameterItem
    {
        public object ActualSourceValue { get; set; }
        public string TargetParameter { get; set; }

        public ReportActualParameterItem(object sourceValue, string targetParameter)
        {
            ActualSourceValue = sourceValue;
            TargetParameter = targetParameter;
        }
    }
    public class PassReportParameters
    {
        public List<ReportActualParameterItem> ReportParameters { get; set; }
        public string ReportName { get; set; }
    }

    public class ParameterOperation
    {
        public List<string> ReportPathList { get; set; }
    }

    /// <summary>
    /// Selects which kind of report CreateOperation builds.
    /// </summary>
    public enum ActiveReportType
    {
        PageReport,
        RDLReport
    }

    /// <summary>
    /// Each value matches exactly one static factory on DataSourceChange.
    /// </summary>
    public enum DataSourceChangeType
    {
        Add,
        Remove,
        Rename,
        AddColumn,
        RemoveColumn,
        RenameColumn,
        EditColumn,
        UpdateGuid
    }

    /// <summary>
    /// 新的主题格式
    /// </summary>
    public class ReportThemeColors
    {
        /// <summary>
        /// 深色1
        /// </summary>
        public string Dark1 { get; set; }

        /// <summary>
        /// 深色2
        /// </summary>
        public string Dark2 { get; set; }

        /// <summary>
        /// 浅色1
        /// </summary>
        public string Light1 { get; set; }

        /// <summary>
        /// 浅色2
        /// </summary>
        public string Light2 { get; set; }


        /// <summary>
        /// 强调颜色（Accent）文字1
        /// </summary>
        public string Accent1 { get; set; }

        /// <summary>
        /// 强调颜色（Accent）文字2
        /// </summary>
        public string Accent2 { get; set; }

        /// <summary>
        /// 强调颜色（Accent）文字3
        /// </summary>
        public string Accent3 { get; set; }

        /// <summary>
        /// 强调颜色（Accent）文字4
        /// </summary>
        public string Accent4 { get; set; }

        /// <summary>
        /// 强调颜色（Accent）文字5
        /// </summary>
        public string Accent5 { get; set; }

        /// <summary>
        /// 强调颜色（Accent）文字6
        /// </summary>
        public string Accent6 { get; set; }
    }

    /// <summary>
    /// 标题字体
    /// </summary>
    public class MajorFont
    {
        /// <summary>
        /// 标题字体的字体类型
        /// </summary>
        public string Family { get; set; }
    }

    /// <summary>
    /// 正文字体
    /// </summary>
    public class MinorFont
    {
        /// <summary>
        /// 正文字体的字体类型
        /// </summary>
        public string Family { get; set; }
    }

    /// <summary>
    /// 新的字体格式
    /// </summary>
    public class ReportFonts
    {
        /// <summary>
        /// Heading fonts and body fonts are separate objects, and each holds only a font family
        /// name.
        /// </summary>
        public MajorFont MajorFont { get; set; }

        public MinorFont MinorFont { get; set; }
    }

    /// <summary>
    /// 新的主题格式
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Theme")]
    public class ReportTheme
    {
        /// <summary>
        /// 报表主题颜色
        /// </summary>
        public ReportThemeColors Colors { get; set; }

        /// <summary>
        /// 报表主题字体
        /// </summary>
        public ReportFonts Fonts { get; set; }

        /// <summary>
        /// Images and Constants are plain string arrays. This class defines no further structure
        /// for them.
        /// </summary>
        public string[] Images { get; set; }

        public string[] Constants { get; set; }
    }

    /// <summary>
    /// Old and new GUIDs come in two separate lists. Nothing here enforces that they are the same
    /// length or paired by index.
    /// </summary>
    public class UpdateDataSourceGuidOperation
    {
        /// <summary>
        /// 报表文件路径
        /// </summary>
        public string ReportFilePath { get; set; }

        /// <summary>
        /// 旧的数据源guid列表
        /// </summary>
        public List<string> OldDataSourceGuids { get; set; }

        /// <summary>
        /// 新的数据源guid列表
        /// </summary>
        public List<string> NewDataSourceGuids { get; set; }

        /// <summary>
        /// 网站端口
        /// </summary>
        public int WebSitePort { get; set; }
    }

    /// <summary>
    /// 用途枚举
    /// </summary>
    public enum ReportUsage
    {
        /// <summary>
        /// 打开报表
        /// </summary>
        OpenReport,

        /// <summary>
        /// 导出为文件
        /// </summary>
        Export
    }
}
