namespace NorteZo.Models
{
    /// <summary>
    /// 更新信息 从clientversion.txt读取
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 安装包地址
        /// </summary>
        public string UpdateUrl { get; set; }

        /// <summary>
        /// WebView2运行库安装程序地址
        /// </summary>
        public string WebViewUrl { get; set; }
    }
}
