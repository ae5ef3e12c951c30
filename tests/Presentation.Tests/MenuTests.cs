using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvavel.Core.Common;
using Valvavel.Core.Components.Fragments;
using Valvavel.Core.Presentation.Fragments;
using Xunit;

namespace Presentation.Tests
{
    /// <summary>The component the menu's Click events call through DynamicInvoke.</summary>
    public class MenuCommands
    {
        public readonly List<string> Opened = new List<string>();
        public void Open(string what) { Opened.Add(what); }
    }

    public class MenuTests
    {
        [Fact]
        public void MenuExtender_ExtendsMainMenuAndToolStripFromTheFragmentsMenuItems()
        {
            Kernel kernel = new Kernel();
            GuiFragmentsFacility.Register(kernel);
            MenuCommands commands = new MenuCommands();
            kernel.AddComponentInstance("menuCommands", commands);
            // Fragment files are read from a "fragments" folder next to the test assembly, so they
            // must be copied to the build output.
            kernel.GetService<IConfigReader>().RegisterFragments(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "fragments"));
            MenuExtender extender = (MenuExtender)kernel["DynamicFragments.MenuExtender"];

            MainMenu mainMenu = new MainMenu();
            // The second argument picks the menu type to build. The same extender fills a MainMenu
            // here and a ToolStrip below.
            extender.ExtendMainMenu(mainMenu, (IMenuExtendable)kernel["DynamicFragments.WindowsFormsMenuExtender"]);
            // Tools' higher priority puts it first among the top-level items; Save goes into Exit's slot;
            // the trailing separator is removed.
            Assert.Equal(new[] { "Tools", "File", "Help" }, mainMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            MenuItem file = mainMenu.MenuItems[1];
            Assert.Equal(new[] { "Open", "-", "Save", "Exit" }, file.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            Assert.Equal(Shortcut.CtrlO, file.MenuItems[0].Shortcut);
            // PerformClick raises Click, which calls MenuCommands.Open with the argument the
            // fragment gives. That adds one entry to Opened.
            file.MenuItems[0].PerformClick();

            ToolStrip strip = new MenuStrip();
            extender.ExtendMainMenu(strip, (IMenuExtendable)kernel["DynamicFragments.ToolStripMenuExtender"]);
            ToolStripMenuItem stripFile = (ToolStripMenuItem)strip.Items[1];
            // ToolStrip separators are ToolStripSeparator items, not "-" texts, so they are mapped
            // to null for the comparison.
            Assert.Equal(new[] { "Open", null, "Save", "Exit" }, stripFile.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? null : i.Text));
            Assert.Equal(Keys.Control | Keys.O, ((ToolStripMenuItem)stripFile.DropDownItems[0]).ShortcutKeys);
            stripFile.DropDownItems[0].PerformClick();

            // There is one entry per PerformClick: the main menu's, then the strip's.
            Assert.Equal(new[] { "report.txt", "report.txt" }, commands.Opened);
        }

        [Fact]
        public void PrettyFormat_RemovesTheLeadingSeparatorAndKeepsTheHiddenItem()
        {
            MainMenu mainMenu = new MainMenu();
            MenuItem file = mainMenu.MenuItems.Add("File");
            file.MenuItems.Add("-");
            file.MenuItems.Add(new MenuItem("Recent") { Visible = false });
            file.MenuItems.Add("-");
            file.MenuItems.Add("Open");

            // Both separators go. The hidden Recent item is kept, but it does not count as content
            // in front of the second separator.
            new MenuExtender(new Kernel()).PrettyFormat(new WindowsFormsMenuExtender(), mainMenu);
            Assert.Equal(new[] { "Recent", "Open" }, file.MenuItems.Cast<MenuItem>().Select(m => m.Text));
        }
    }
}
