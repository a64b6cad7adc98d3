using System;
using System.Collections.Generic;

namespace CommonUtilities
{
    /// <summary>
    /// Every member is a static hook that stays null until the host assigns it, so readers must run
    /// after injection. Invoking GetEraInfoList or GetForguncySystemInfo while unset throws.
    /// InstallLang is also null until set.
    /// </summary>
    public class Injectors
    {
        /// <summary>
        /// 外部器注入获取纪年信息的方法
        /// </summary>
        public static Func<List<EraInfoItem>> GetEraInfoList { get; set; }

        /// <summary>
        /// 用于获取服务器信息
        /// </summary>
        public static Func<ForguncySystemInfo> GetForguncySystemInfo { get; set; }

        /// <summary>
        /// 注入安装语言
        /// </summary>

        public static string InstallLang { get; set; }
    }

    /// <summary>
    /// Forguncy 系统信息
    /// </summary>
    public class ForguncySystemInfo
    {
        /// <summary>
        /// 获取当前激活软件使用的序列号
        /// </summary>
        public Func<string, string> GetActiveToken { get; set; }

        /// <summary>
        /// 保存服务器激活串号
        /// </summary>
        public Action<string, string> SaveActiveToken { get; set; }

        /// <summary>
        /// 操作系统信息
        /// </summary>
        public string OSInfo { get; set; } = "";

        /// <summary>
        /// 硬盘信息
        /// </summary>
        public string HDInfo { get; set; } = "";

        /// <summary>
        /// CPU 信息
        /// </summary>
        public string CPUInfo { get; set; } = "";

        /// <summary>
        /// 设备ID，给部署后台用
        /// </summary>
        public string ComputerId { get; set; } = "";
    }

}
