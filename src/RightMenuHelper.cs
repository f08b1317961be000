/*
 * Registers a cascading Explorer context menu. Each command is stored once under the machine-wide
 * CommandStore. Two HKCR menus, one for folders and one for all files, then name the commands they
 * show in their SubCommands value. Each item's Types decide which menu lists it; the open command
 * has no types and is appended to both menus after a separator. Commands pass the clicked path as
 * %1 together with an action name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace NorteZo
{
    public class RightMenuHelper
    {
        public static void RegistryRightMenu(string exePath)
        {
            var subMenus = new List<SubMenuItem>
            {
                new SubMenuItem{ KeyName = "NorteZo.SearchImage", Title = "以图搜图", CommandString=$"\"{exePath}\" explorer -a SearchImage -p \"%1\"", Types = new List<string> { "*" }},
                new SubMenuItem{ KeyName = "NorteZo.SingleRuku", Title = "单个入库", CommandString=$"\"{exePath}\" explorer -a SingleRuku -p \"%1\"", Types = new List<string> { "*","directory" }},
                new SubMenuItem{ KeyName = "NorteZo.MultipleRuku", Title = "批量入库", CommandString=$"\"{exePath}\" explorer -a MultipleRuku -p \"%1\"", Types = new List<string> { "directory" }},
                new SubMenuItem{ KeyName = "NorteZo.Open", Title = "打开青云库", CommandString=$"\"{exePath}\"", Types = new List<string>()},
            };

            RegistrySubMenu(subMenus);

            // The folder menu gets NorteZo.SingleRuku;NorteZo.MultipleRuku;|;NorteZo.Open, and the
            // file menu gets NorteZo.SearchImage;NorteZo.SingleRuku;|;NorteZo.Open, where | places
            // a separator.
            RegistryMenu("nortezo", "青云库", exePath, string.Join(";", subMenus.Where(x => x.Types.Any(a => a == "directory")).Select(x => x.KeyName)) + ";|;NorteZo.Open");

            RegistryMenu("nortezo", "青云库", exePath, string.Join(";", subMenus.Where(x => x.Types.Any(a => a == "*")).Select(x => x.KeyName)) + ";|;NorteZo.Open", "*");
        }


        /// <summary>
        /// 注册 右键菜单
        /// type 文件类型
        /// </summary>
        private static void RegistryMenu(string keyName, string title, string exePath, string subMenus, string type = "directory")
        {
            // type is a class key under HKCR, "directory" by default or "*" for all files. An
            // existing shell key is reused and the menu values are overwritten, so repeated
            // registration leaves one menu.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(type, true))
            {
                using (RegistryKey shellKey = key.OpenSubKey("shell", true) ?? key.CreateSubKey("shell"))
                {
                    using (RegistryKey menuKey = shellKey.CreateSubKey(keyName))
                    {
                        menuKey.SetValue("Icon", exePath);
                        menuKey.SetValue("MUIVerb", title);

                        menuKey.SetValue("SubCommands", subMenus);
                    }
                }

            }

        }

        private static void RegistrySubMenu(List<SubMenuItem> subMenus)
        {
            // Writing under HKLM needs administrator rights. Each KeyName becomes a command that
            // SubCommands refers to by that exact name.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\CommandStore\shell", true))
            {
                foreach (var item in subMenus)
                {
                    using (RegistryKey menuKey = key.CreateSubKey(item.KeyName))
                    {
                        menuKey.SetValue("MUIVerb", item.Title);
                        using (RegistryKey comKey = menuKey.CreateSubKey("command"))
                        {
                            comKey.SetValue("", item.CommandString);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Types lists the HKCR classes whose menu shows this item: "*" for files, "directory" for
        /// folders.
        /// </summary>
        class SubMenuItem
        {
            public string KeyName { get; set; }
            public string Title { get; set; }
            public string CommandString { get; set; }
            public List<string> Types { get; set; }
        }
    }
}
