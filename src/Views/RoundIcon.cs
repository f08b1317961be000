/*
 * Exposes five WPF component resource keys, each pairing this type with a name, so XAML or code
 * can find the matching shared resources.
 */
using System.Windows;

namespace NorteZo.Views {

    public class RoundIcon {
        /// <summary>
        /// Each read builds a new key, yet lookups still match because keys compare by type and
        /// name, not by instance.
        /// </summary>
        public static ComponentResourceKey RoundIcon1Key => new ComponentResourceKey (typeof(RoundIcon), "RoundIcon1");
        public static ComponentResourceKey RoundIcon2Key => new ComponentResourceKey (typeof(RoundIcon), "RoundIcon2");
        public static ComponentResourceKey RoundIcon3Key => new ComponentResourceKey (typeof(RoundIcon), "RoundIcon3");
        public static ComponentResourceKey RoundIcon4Key => new ComponentResourceKey (typeof(RoundIcon), "RoundIcon4");
        public static ComponentResourceKey RoundIcon5Key => new ComponentResourceKey (typeof(RoundIcon), "RoundIcon5");
    }
}
