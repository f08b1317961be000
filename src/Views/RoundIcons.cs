/*
 * Names five round icon keys, valued zero through four by declaration order.
 */
namespace NorteZo.Views
{
    public enum RoundIcons
    {
        RoundIcon1Key,
        RoundIcon2Key,
        RoundIcon3Key,
        RoundIcon4Key,
        RoundIcon5Key,
    }
}
