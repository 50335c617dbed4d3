/*
 * Tests the export view models: ticking between a drawing and its layouts, copying a drawing
 * without its sheets, the layout tree's parent and child queries, and a save and load of the
 * settings. The helper builds every drawing used here, with one model-space child followed by
 * sheets, and links them to the drawing before the tests flip check states. The settings test
 * writes into Settings.Default, the same object a new settings view model reads from.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.AeccExportToDwgDgn.Properties;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Xunit;

namespace AeccExportToDwgDgn.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// The first child is always model space, then one sheet per flag; Drawing(true, false)
        /// gives three children.
        /// </summary>
        private static ExportTreeViewItem Drawing(params bool[] sheetsTicked)
        {
            ExportTreeViewItem drawing = new ExportTreeViewItem(@"C:\d\site.dwg", "site", @"C:\d");
            drawing.Children.Add(new ExportTreeViewItem("Model", "Model", @"C:\d"));
            foreach (bool ticked in sheetsTicked)
            {
                drawing.Children.Add(new ExportTreeViewItem("Sheet", "Sheet", @"C:\d") { IsModelSpace = false, IsChecked = ticked });
            }
            // Runs after every child is added, so the sheets also get the drawing as parent before
            // any ticking below.
            drawing.SetParentForChildren();
            return drawing;
        }

        [Fact]
        public void TickingFollowsBetweenDrawingAndLayouts()
        {
            ExportTreeViewItem drawing = Drawing(true);
            drawing.IsChecked = false;
            Assert.All(drawing.Children, layout => Assert.False(layout.IsChecked));
            drawing.IsChecked = true;
            Assert.All(drawing.Children, layout => Assert.True(layout.IsChecked));

            // Children[1] is the sheet; unticking it while model space stays ticked leaves the
            // drawing mixed, reported as null.
            drawing.Children[1].IsChecked = false;
            Assert.Null(drawing.IsChecked);
            drawing.Children[1].IsChecked = true;
            Assert.True(drawing.IsChecked);
        }

        [Fact]
        public void CopyWithoutSheetsTakesTheModelSpaceState()
        {
            // The false argument leaves the sheet out; it was unticked, so the copy's ticked state
            // comes only from model space.
            ExportTreeViewItem copy = new ExportTreeViewItem(Drawing(false), false);

            Assert.True(copy.IsChecked);
            Assert.Equal(new[] { "Model" }, copy.Children.Select(c => c.OriginalName));
        }

        [Fact]
        public void LayoutTreeShowsDrawingsThenTheirLayouts()
        {
            ExportTreeViewItem drawing = Drawing(true);
            ExportLayoutsViewModel tree = new ExportLayoutsViewModel { ExportLayouts = new List<ExportTreeViewItem> { drawing } };

            // A null parent asks for the top level, which is the list of drawings.
            Assert.Equal(new[] { drawing }, tree.GetChildren(null).Cast<ExportTreeViewItem>());
            Assert.True(tree.HasChildren(drawing));
            Assert.Equal(drawing.Children, tree.GetChildren(drawing).Cast<ExportTreeViewItem>());
            Assert.False(tree.HasChildren(drawing.Children[1]));
        }

        [Fact]
        public void SettingsDialogLoadsWhatItSaved()
        {
            ExportSettingsViewModel saved = new ExportSettingsViewModel
            {
                SelectedDgnVersion = ViewModelEnum.DgnVersion.V7,
                SelectedDwgVersion = ViewModelEnum.DwgVersion.AutoCAD2004,
                SeedFile = "/seeds/seed2d.dgn",
                SelectedDgnMappingSetup = "Roads",
                RemapColorBookToIndexChecked = true,
                SelectedDgnAutoCADColorBook = ViewModelEnum.AcadColorBookRemapOption.UseRgbColor,
            };
            saved.SaveSettings(Settings.Default);

            // Nothing is copied from saved, so matching values must come from what was written to
            // Settings.Default.
            ExportSettingsViewModel loaded = new ExportSettingsViewModel();

            Assert.Equal(ViewModelEnum.DgnVersion.V7, loaded.SelectedDgnVersion);
            Assert.Equal(ViewModelEnum.DwgVersion.AutoCAD2004, loaded.SelectedDwgVersion);
            Assert.Equal("/seeds/seed2d.dgn", loaded.SeedFile);
            Assert.Equal("Roads", loaded.SelectedDgnMappingSetup);
            Assert.True(loaded.RemapColorBookToIndexChecked);
            Assert.Equal(ViewModelEnum.AcadColorBookRemapOption.UseRgbColor, loaded.SelectedDgnAutoCADColorBook);
        }
    }
}
