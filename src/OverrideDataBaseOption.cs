/*
 * Carries the options for restoring a server backup: two flags and the list of designer-to-server
 * mappings, which stays null until set.
 */
using System.Collections.Generic;

namespace CommonUtilities
{    
    /// <summary>
    /// 用于服务器回复备份时所需要的的参数
    /// </summary>
    public class OverrideDataBaseOption
    {
        public bool IsProjectUsedLinkedTable { get; set; }

        public bool IsOverrideLocalDataBase { get; set; }

        /// <summary>
        /// 所有的情况都采用迁移映射。
        /// </summary>
        public List<DataMigrateMappingInfo> MigrateInfoList { get; set; }
    }    
}
