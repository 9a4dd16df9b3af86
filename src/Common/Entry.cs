/*
 * Holds one list row's name, folder flag, icon resource id and dark-text flag.
 */
namespace WebShell.Common
{
    public class Entry
    {
        public string Name { get; set; }

        public bool isFolder { get; set; }

        public int Icon { get; set; }

        public bool DarkText { get; internal set; }
    }
}
