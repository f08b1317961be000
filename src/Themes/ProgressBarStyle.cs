namespace NorteZo.Themes
{
    /// <summary>
    /// 基础进度条样式
    /// </summary>
    public enum ProgressBarStyle
    {
        /// <summary>
        /// 标准进度条
        /// </summary>
        Standard,

        /// <summary>
        /// 环形进度条
        /// </summary>
        Ring
    }
}
