namespace CommonUtilities
{
    /// <summary>
    /// 是否支持Create等操作
    /// </summary>
    public struct DBSupportability
    {
        /// <summary>
        /// 支持创建表
        /// </summary>
        public bool IsSupportCreateTable { get; set; }

        /// <summary>
        /// 支持删除表
        /// </summary>
        public bool IsSupportDropTable { get; set; }

        /// <summary>
        /// 支持对表的重命名
        /// </summary>
        public bool IsSupportRenameTable { get; set; }

        /// <summary>
        /// 支持创建视图
        /// </summary>
        public bool IsSupportCreateView { get; set; }

        /// <summary>
        /// 支持移除视图
        /// </summary>
        public bool IsSupportDropView { get; set; }

        /// <summary>
        /// 支持修改视图
        /// </summary>
        public bool IsSupportRenameView { get; set; }

        /// <summary>
        /// 支持增加一个新的列
        /// </summary>
        public bool IsSupportCreateColumn { get; set; }

        /// <summary>
        /// 支持插入一个新的列
        /// </summary>
        public bool IsSupportInsertColumn { get; set; }

        /// <summary>
        /// 支持删除列
        /// </summary>
        public bool IsSupportDropColumn { get; set; }

        /// <summary>
        /// 支持修改列名
        /// </summary>
        public bool IsSupportRenameColumn { get; set; }

        /// <summary>
        /// 支持并发冲突列
        /// </summary>
        public bool IsSupportRowversionColumn { get; set; }

        /// <summary>
        /// 支持修改列Required
        /// </summary>
        public bool IsSupportChangeColumnRequired { get; set; }

        /// <summary>
        /// 支持修改列Unique
        /// </summary>
        public bool IsSupportChangeColumnUnique { get; set; }

        /// <summary>
        /// 支持修改列默认值
        /// </summary>
        public bool IsSupportChangeColumnDefaultValue { get; set; }

        /// <summary>
        /// 支持修改列数据类型
        /// </summary>
        public bool IsSupportChangeColumnDataType { get; set; }
    }
}
