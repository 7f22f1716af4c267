/*
 * Models context-menu entries for a path: Entry puts the quoted path into a cmd command template,
 * Entry64 starts its command directly with the path as its argument, and MenuEntry holds child
 * entries under a caption with an empty command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyriNex.WPF.IO
{
    public enum EntryType
    {
        Menu,
        Entry,
    }

    public class MenuEntry : Entry
    {
        public List<Entry> Entries { get; set; } = [];

        public MenuEntry(string name, string iconPath, bool forFile) : base(name, "", iconPath, forFile)
        {
            EntryType = EntryType.Menu;
        }
    }

    public class Entry : CryBaseViewModel
    {
        private string _caption = "";
        public string Caption 
        {
            get => _caption;
            set {
                _caption = value;
                Changed(nameof(Caption));
            }
        }

        public EntryType EntryType { get; protected set; } = EntryType.Entry;
        public string Command { get; }
        public string IconPath { get; }
        public bool ForFile { get; }

        public Entry(string name, string command, string iconPath, bool forFile)
        {
            _caption = name;
            Command = command;
            IconPath = iconPath;
            ForFile = forFile;
        }

        public virtual void Exec(string value)
        {
            // Removes every double quote from the value before wrapping it, so embedded quotes
            // cannot end the quoting early.
            string quoted = $"\"{value.Replace("\"", "")}\"";
            // Quoted placeholders are unquoted first, then each %1 is replaced: template "%1" /x
            // with value a"b yields "ab" /x.
            Process.Start("cmd", string.Join(quoted, Command.Replace("\"%1\"", "%1").Split("%1")));
        }
    }

    public class Entry64 : Entry
    {
        public Entry64(string name, string command, string iconPath, bool forFile) : base(name, command, iconPath, forFile)
        {
        }

        public override void Exec(string value)
        {
            Process.Start(Command, $"\"{value}\"");
        }
    }
}
