using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using Valvavel.Core.Presentation.VectorGraphics.SvgComponents;
using Xunit;

namespace VectorGraphics.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Maroon and Gray use 128 channels, which AssertColor matches within its tolerance.
        /// </summary>
        private static readonly Color Red = Color.FromArgb(255, 0, 0), Green = Color.FromArgb(0, 255, 0),
            Blue = Color.FromArgb(0, 0, 255), Yellow = Color.FromArgb(255, 255, 0), Maroon = Color.FromArgb(128, 0, 0),
            Gray = Color.FromArgb(128, 128, 128);

        /// <summary>
        /// Skins are copied to a "skins" folder under the test output folder.
        /// </summary>
        internal static string Skin(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skins", name);
        }

        /// <summary>Paints the control through its own OnPaint onto a white bitmap.</summary>
        internal static Bitmap Paint(Control control)
        {
            // Clearing to white leaves any area the control doesn't paint white.
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                // OnPaint is protected, so it is called through reflection without a window
                // message.
                Call(control, "OnPaint", typeof(PaintEventArgs), new PaintEventArgs(g, new Rectangle(0, 0, control.Width, control.Height)));
            }
            return bmp;
        }

        internal static void Call(Control control, string method, Type argType, object arg)
        {
            // Looked up by exact parameter type, so an overload cannot be picked. NonPublic covers
            // protected members. An exception thrown inside arrives wrapped in
            // TargetInvocationException.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { argType }, null)
                .Invoke(control, new[] { arg });
        }

        /// <summary>
        /// Exact match including alpha, so a blended edge pixel does not count.
        /// </summary>
        private static bool ColumnHas(Bitmap bmp, int x, Color color)
        {
            for (int y = 0; y < bmp.Height; y++)
                if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) return true;
            return false;
        }

        /// <summary>
        /// The tolerance applies per channel and absorbs rounding; alpha is not compared.
        /// </summary>
        private static void AssertColor(Color expected, Color actual, int tolerance = 2)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, string.Format("expected {0}, got {1}", expected, actual));
        }

        /// <summary>
        /// Each control family loads its skin through SVGSource, paints the bitmap of its state,
        /// and paints another after input.
        /// </summary>
        [Theory]
        [InlineData("button")]
        [InlineData("currencybox")]
        [InlineData("datetimepicker")]
        [InlineData("buttongrid")]
        [InlineData("checkbox")]
        [InlineData("checkedlistbox")]
        [InlineData("radiobutton")]
        [InlineData("radiobuttonlist")]
        [InlineData("groupbox")]
        [InlineData("listbox")]
        [InlineData("captionlistbox")]
        [InlineData("dropdownlist")]
        [InlineData("maskedtextbox")]
        [InlineData("navcontrol")]
        public void ControlPaintsItsStateFromTheSkin(string family)
        {
            using (Form form = new Form())
            {
                // The form is shown first, so its controls have window handles when they load
                // skins and paint.
                form.Show();
                switch (family)
                {
                    case "button":
                        {
                            SvgButton c = new SvgButton();
                            form.Controls.Add(c);
                            c.SVGSource = Skin("button.svg");
                            // The button takes its size from the skin; (20,10) is its centre.
                            Assert.Equal(new Size(40, 20), c.Size);
                            // Skin states: red when normal, green on hover, blue when pressed.
                            AssertColor(Red, Paint(c).GetPixel(20, 10));
                            Call(c, "OnMouseEnter", typeof(EventArgs), EventArgs.Empty);
                            AssertColor(Green, Paint(c).GetPixel(20, 10));
                            Call(c, "OnMouseDown", typeof(MouseEventArgs), new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                            AssertColor(Blue, Paint(c).GetPixel(20, 10));
                            c.Size = new Size(80, 40);
                            // After resizing to 80x40, a point near the corner is still blue, so
                            // the skin is stretched to the new size.
                            AssertColor(Blue, Paint(c).GetPixel(75, 35));
                            c.Enabled = false;
                            // Disabled shows gray even after the pressed state.
                            AssertColor(Gray, Paint(c).GetPixel(40, 20));
                            break;
                        }
                    case "currencybox":
                    case "datetimepicker":
                        {
                            UserControl c = family == "currencybox" ? (UserControl)new SvgCurrencyBox() : new SvgDateTimePicker();
                            form.Controls.Add(c);
                            c.Size = new Size(120, 20);
                            // Both types declare SVGSource, but c is typed as UserControl, so the
                            // property is set through reflection.
                            c.GetType().GetProperty("SVGSource").SetValue(c, Skin("button.svg"), null);
                            SvgButton button = null;
                            // The inner button is the last SvgButton child; the next line needs
                            // one to exist.
                            foreach (Control child in c.Controls) if (child is SvgButton) button = (SvgButton)child;
                            AssertColor(Red, Paint(button).GetPixel(button.Width / 2, button.Height / 2));
                            Call(button, "OnMouseEnter", typeof(EventArgs), EventArgs.Empty);
                            AssertColor(Green, Paint(button).GetPixel(button.Width / 2, button.Height / 2));
                            if (c is SvgDateTimePicker)
                            {
                                // The button opens the month calendar form.
                                button.PerformClick();
                                // The click must leave a visible MonthCaledarForm among the open
                                // forms.
                                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is MonthCaledarForm && f.Visible);
                            }
                            break;
                        }
                    case "buttongrid":
                        {
                            DataGridView grid = new DataGridView();
                            grid.Size = new Size(200, 100);
                            form.Controls.Add(grid);
                            SvgButtonColumn column = new SvgButtonColumn();
                            grid.Columns.Add(column);
                            column.SvgSource = Skin("button.svg");
                            grid.Rows.Add();
                            Bitmap painted = Paint(grid);
                            // The cell is drawn by the grid, so the column 20 pixels into the
                            // first cell is searched for red.
                            Assert.True(ColumnHas(painted, grid.GetCellDisplayRectangle(0, 0, false).X + 20, Red));
                            break;
                        }
                    case "checkbox":
                        {
                            SvgCheckBox c = new SvgCheckBox();
                            form.Controls.Add(c);
                            // The renderer is set before the skin here; the reverse order is
                            // covered by ControlLoadsItsSkinWithoutARendererSetFirst.
                            c.SetRenderer(new GdiRenderer());
                            c.SVGSource = Skin("checkbox.svg");
                            AssertColor(Red, Paint(c).GetPixel(20, 10));
                            c.Checked = true;
                            // Checked is maroon; hovering over a checked box gives (0,128,0).
                            AssertColor(Maroon, Paint(c).GetPixel(20, 10));
                            Call(c, "OnMouseEnter", typeof(EventArgs), EventArgs.Empty);
                            AssertColor(Color.FromArgb(0, 128, 0), Paint(c).GetPixel(20, 10));
                            break;
                        }
                    case "checkedlistbox":
                        {
                            SvgCheckedListBox c = new SvgCheckedListBox();
                            form.Controls.Add(c);
                            c.SVGSource = Skin("checkbox.svg");
                            c.Items.Add("one");
                            c.Items.Add("two");
                            // Each item is an SvgCheckBox of its own and can be painted alone.
                            SvgCheckBox second = c.Items[1];
                            AssertColor(Red, Paint(second).GetPixel(20, 10));
                            c.SetItemChecked(1, true);
                            Assert.True(c.GetItemChecked(1));
                            AssertColor(Maroon, Paint(second).GetPixel(20, 10));
                            break;
                        }
                    case "radiobutton":
                        {
                            SvgRadioButton c = new SvgRadioButton();
                            form.Controls.Add(c);
                            c.SetRenderer(new GdiRenderer());
                            c.SVGSource = Skin("radiobutton.svg");
                            AssertColor(Red, Paint(c).GetPixel(10, 10));
                            c.Checked = true;
                            AssertColor(Maroon, Paint(c).GetPixel(10, 10));
                            break;
                        }
                    case "radiobuttonlist":
                        {
                            SvgRadioButtonList c = new SvgRadioButtonList();
                            form.Controls.Add(c);
                            c.SVGSource = Skin("radiobutton.svg");
                            c.Items.Add("one");
                            c.Items.Add("two");
                            c.SetItemChecked(0, true);
                            // Checking item 1 unchecks item 0, so at most one item stays checked.
                            c.SetItemChecked(1, true);
                            Assert.False(c.GetItemChecked(0));
                            AssertColor(Red, Paint(c.Items[0]).GetPixel(10, 10));
                            AssertColor(Maroon, Paint(c.Items[1]).GetPixel(10, 10));
                            break;
                        }
                    case "groupbox":
                        {
                            SvgGroupBox c = new SvgGroupBox();
                            form.Controls.Add(c);
                            c.SetRenderer(new GdiRenderer());
                            c.SVGSource = Skin("groupbox.svg");
                            Assert.Equal(new Size(100, 60), c.Size);
                            AssertColor(Red, Paint(c).GetPixel(50, 30));
                            // The region follows the skin's shape: the corner is outside and the
                            // centre is inside.
                            Assert.False(c.Region.IsVisible(0, 0));
                            Assert.True(c.Region.IsVisible(50, 30));
                            break;
                        }
                    case "listbox":
                    case "captionlistbox":
                        {
                            Control c;
                            ItemsCollection items;
                            if (family == "listbox")
                            {
                                SvgListBox lb = new SvgListBox();
                                lb.SetRenderer(new GdiRenderer());
                                lb.SVGSource = Skin("listbox.svg");
                                items = lb.Items;
                                c = lb;
                            }
                            else
                            {
                                SvgCaptionListBox clb = new SvgCaptionListBox();
                                clb.SetRenderer(new GdiRenderer());
                                clb.SVGSource = Skin("listbox.svg");
                                items = clb.Items;
                                c = clb;
                                // The caption list box wraps an SvgListBox; painting and selecting
                                // are done on that inner list.
                                foreach (Control child in clb.Controls) if (child is SvgListBox) c = child;
                            }
                            // When c is the inner list, its parent is the control to add.
                            form.Controls.Add(c.Parent ?? c);
                            items.Add("one");
                            items.Add("two");
                            // A point near the top right is green before selection and yellow once
                            // item 0 is selected.
                            AssertColor(Green, Paint(c).GetPixel(c.Width - 10, 3));
                            c.GetType().GetProperty("SelectedIndex").SetValue(c, 0, null);
                            AssertColor(Yellow, Paint(c).GetPixel(c.Width - 10, 3));
                            break;
                        }
                    case "dropdownlist":
                        {
                            SvgDropDownList c = new SvgDropDownList();
                            form.Controls.Add(c);
                            // The skin is loaded from a stream, which is closed once loading
                            // returns.
                            using (System.IO.Stream s = System.IO.File.OpenRead(Skin("dropdown.svg")))
                                c.LoadFromStream(s);
                            c.Size = new Size(100, 20);
                            Bitmap normal = Paint(c);
                            AssertColor(Color.White, normal.GetPixel(50, 10));
                            // The middle is white and the right edge is blue.
                            AssertColor(Blue, normal.GetPixel(c.Width - 3, c.Height / 2));
                            Call(c, "OnEnter", typeof(EventArgs), EventArgs.Empty);
                            // On focus the middle turns (255,255,127); tolerance 3 allows for the
                            // 127 channel.
                            AssertColor(Color.FromArgb(255, 255, 127), Paint(c).GetPixel(50, 10), 3);
                            break;
                        }
                    case "maskedtextbox":
                        {
                            SvgMaskedTextBox c = new SvgMaskedTextBox();
                            form.Controls.Add(c);
                            c.SVGSource = Skin("maskedtextbox.svg");
                            // The size is taken from the skin, 100x24.
                            Assert.Equal(new Size(100, 24), c.Size);
                            AssertColor(Red, Paint(c).GetPixel(2, 12));
                            Call(c, "OnMouseEnter", typeof(EventArgs), EventArgs.Empty);
                            AssertColor(Green, Paint(c).GetPixel(2, 12));
                            c.Enabled = false;
                            AssertColor(Gray, Paint(c).GetPixel(2, 12));
                            break;
                        }
                    case "navcontrol":
                        {
                            SvgNavControl c = new SvgNavControl();
                            form.Controls.Add(c);
                            c.SetRenderer(new GdiRenderer());
                            c.SVGSource = Skin("navcontrol.svg");
                            c.Items.Add("one");
                            // The icon is centred in the item's row.
                            Assert.True(ColumnHas(Paint(c), 5, Red));
                            // The modified state swaps the icon: green appears in that column and
                            // no red is left.
                            c.Items.SetModificationState(0, ItemStates.Modified);
                            Bitmap modified = Paint(c);
                            Assert.True(ColumnHas(modified, 5, Green) && !ColumnHas(modified, 5, Red));
                            break;
                        }
                }
            }
        }

        /// <summary>A second skin of the same size replaces the first one's pictures.</summary>
        [Fact]
        public void ButtonShowsANewSkinLoadedAfterTheFirst()
        {
            string other = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vgbutton-" + Guid.NewGuid().ToString("N") + ".svg");
            // A copy of the skin with red replaced by yellow, at the same size.
            System.IO.File.WriteAllText(other, System.IO.File.ReadAllText(Skin("button.svg")).Replace("#ff0000", "#ffff00"));
            using (Form form = new Form())
            {
                form.Show();
                SvgButton c = new SvgButton();
                form.Controls.Add(c);
                c.SVGSource = Skin("button.svg");
                AssertColor(Red, Paint(c).GetPixel(20, 10));
                c.SVGSource = other;
                AssertColor(Yellow, Paint(c).GetPixel(20, 10));
            }
        }

        /// <summary>A skin set before any renderer (as a designer does) is loaded and painted.</summary>
        [Theory]
        [InlineData("checkbox")]
        [InlineData("radiobutton")]
        [InlineData("groupbox")]
        [InlineData("listbox")]
        public void ControlLoadsItsSkinWithoutARendererSetFirst(string family)
        {
            using (Form form = new Form())
            {
                form.Show();
                Control c;
                switch (family)
                {
                    // The skin is set in the initializer, before any SetRenderer call and before
                    // the control has a parent.
                    case "checkbox": c = new SvgCheckBox { SVGSource = Skin("checkbox.svg") }; break;
                    case "radiobutton": c = new SvgRadioButton { SVGSource = Skin("radiobutton.svg") }; break;
                    case "groupbox": c = new SvgGroupBox { SVGSource = Skin("groupbox.svg") }; break;
                    default: c = new SvgListBox { SVGSource = Skin("listbox.svg") }; break;
                }
                form.Controls.Add(c);
                // The list box skin is green in the middle; the others are red.
                Color expected = family == "listbox" ? Green : Red;
                AssertColor(expected, Paint(c).GetPixel(c.Width / 2, c.Height / 2));
            }
        }

        /// <summary>The lists lay their items out at the skin's size before any resize.</summary>
        [Fact]
        public void CheckedAndRadioListsLayTheirItemsOutAtTheSkinSize()
        {
            using (Form form = new Form())
            {
                form.Show();
                SvgCheckedListBox checks = new SvgCheckedListBox();
                form.Controls.Add(checks);
                checks.SVGSource = Skin("checkbox.svg");
                checks.Items.Add("one");
                // The items are laid out by painting once, so sizes are checked afterwards.
                Paint(checks);
                // 40x20 is the checkbox skin's size; the radio skin is 20x20.
                Assert.Equal(new Size(40, 20), checks.Items[0].Size);

                SvgRadioButtonList radios = new SvgRadioButtonList();
                form.Controls.Add(radios);
                radios.SVGSource = Skin("radiobutton.svg");
                radios.Items.Add("one");
                Paint(radios);
                Assert.Equal(new Size(20, 20), radios.Items[0].Size);
            }
        }
    }
}
