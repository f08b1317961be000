/*
 * Lists button appearance variants, valued from zero in declaration order.
 */
namespace NorteZo.Themes
{
    /// <summary>
    /// 按钮类型枚举
    /// </summary>
    public enum ButtonStyle
    {
        Standard,

        Hollow,

        Outline,

        Link,

        NoBorder
    }
}
