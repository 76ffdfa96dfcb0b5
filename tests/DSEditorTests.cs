using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CBMCfg.Tests
{
    public class DSEditorTests
    {
        /// <summary>
        /// Walks the tree one '/'-separated node text per level. Single throws when a level has no
        /// node or several nodes with that text, so each step of a path must be unique among its
        /// siblings. Texts of attributes carry their FC, as in "stVal (ST)".
        /// </summary>
        static TreeNode Node(Form editor, string path)
        {
            TreeNodeCollection nodes = Gui.Find<TreeView>(editor, "datatreeView").Nodes;
            TreeNode node = null;
            foreach (string text in path.Split('/'))
            {
                node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        static void Select(Form editor, string path) => Gui.Find<TreeView>(editor, "datatreeView").SelectedNode = Node(editor, path);

        static string[] Listed(Form editor) => Gui.Find<ListBox>(editor, "ElementslistBox").Items.Cast<string>().ToArray();

        [Fact]
        public void AddDatasetInTheEditor()
        {
            Gui.Run(() =>
            {
                var model = new ICDParser("sample.icd", "CBM");
                Form editor = null;
                // These steps act on the editor that AddDataset opens, so they are given before
                // that call, and Gui.Check runs after it returns. Adding Mix1, a data object, asks
                // for an FC first; picking "(MX)" gives the element "LD0/GGIO1.Mix1 (MX)".
                Gui.Steps(
                    () => { editor = Gui.Top; Select(editor, "CBM1/LD0/GGIO1/Ind1/stVal (ST)"); },
                    () => Gui.Click(editor, "addButton"),
                    () => Select(editor, "CBM1/LD0/GGIO1/Mix1"),
                    () => Gui.Click(editor, "addButton"),
                    () => { Form fc = Gui.Top; Gui.Find<ListBox>(fc, "FClistBox").SelectedItem = "(MX)"; Gui.Click(fc, "OKbutton"); },
                    () => Gui.Find<TextBox>(editor, "DSNametextBox").Text = "NewDS",
                    () => Gui.Click(editor, "OKbutton"));
                int idx = model.AddDataset();
                Gui.Check();

                // The sample already holds Events and Measures at 0 and 1, so the new data set
                // lands at 2.
                Assert.Equal(2, idx);
                var reloaded = new ICDParser();
                reloaded.FromString(model.SaveToString(), "CBM");
                // The stored name is LD/LN$name, and the LN stays at its default LLN0.
                Assert.Equal("LD0/LLN0$NewDS", reloaded.GetDSName(2));
                Assert.Equal(new[] { "LD0/GGIO1.Ind1.stVal (ST)", "LD0/GGIO1.Mix1 (MX)" }, reloaded.GetDataset(2).aElements.Select(ICDParser.FCDAToName));

                // SRV2 has no report control block, so no LN can hold a data set.
                Assert.Equal(-1, new ICDParser("sample.icd", "TIMESRV").AddDataset());
            });
        }

        static bool AddEnabled(Form editor) => Gui.Find<Button>(editor, "addButton").Enabled;

        static bool OKEnabled(Form editor) => Gui.Find<Button>(editor, "OKbutton").Enabled;

        [Fact]
        public void EditDatasetKeepsOKAndDropsCancel()
        {
            Gui.Run(() =>
            {
                var model = new ICDParser("sample.icd", "CBM");
                string[] shown = null;
                string name = null, ld = null, ln = null;
                Form editor = null;
                Gui.Steps(
                    () =>
                    {
                        editor = Gui.Top;
                        shown = Listed(editor);
                        name = Gui.Find<TextBox>(editor, "DSNametextBox").Text;
                        ld = Gui.Find<ComboBox>(editor, "LDcomboBox").Text;
                        ln = Gui.Find<ComboBox>(editor, "LNcomboBox").Text;
                        Gui.Find<ListBox>(editor, "ElementslistBox").SelectedIndex = 0;
                    },
                    () => Gui.Click(editor, "delButton"),
                    () => Gui.Find<TextBox>(editor, "DSNametextBox").Text = "Changes",
                    () => Gui.Click(editor, "OKbutton"));
                bool kept = model.EditDataset(0);
                Gui.Check();

                // The editor opens with the elements in file order and with the name, LD and LN of
                // the data set being edited.
                Assert.Equal(new[] { "LD0/GGIO1.Ind1.stVal (ST)", "LD0/GGIO1.Ind2.stVal (ST)" }, shown);
                Assert.Equal(("Events", "LD0", "LLN0"), (name, ld, ln));
                Assert.True(kept);
                Assert.Equal("LD0/LLN0$Changes", model.GetDSName(0));
                Assert.Equal(new[] { "Ind2" }, model.GetDataset(0).aElements.Select(e => e.doName));

                Gui.Steps(
                    () => { editor = Gui.Top; Gui.Find<ListBox>(editor, "ElementslistBox").SelectedIndex = 0; },
                    () => Gui.Click(editor, "delButton"),
                    () => Gui.Click(editor, "Cancelbutton"));
                // Cancel makes EditDataset return false. Removing the single element of Measures
                // is not kept.
                bool dropped = !model.EditDataset(1);
                Gui.Check();

                Assert.True(dropped);
                Assert.Equal("LD0/LLN0$Measures", model.GetDSName(1));
                Assert.Single(model.GetDataset(1).aElements);
            });
        }

        [Fact]
        public void AddIsEnabledOnlyBelowTheLNWithStatusOrMeasuredValues()
        {
            Gui.Run(() =>
            {
                var enabled = new System.Collections.Generic.List<bool>();
                Form editor = null;
                var steps = new System.Collections.Generic.List<System.Action> { () => editor = Gui.Top };
                // Add is off on the LN node and on a CF attribute. It is on for a data object and
                // for a part below an MX attribute.
                foreach (string node in new[] { "CBM1/LD0/GGIO1", "CBM1/LD0/GGIO1/Mix1/ctlModel (CF)", "CBM1/LD0/GGIO1/Ind1", "CBM1/LD0/GGIO1/Mix1/mag (MX)/f" })
                {
                    steps.Add(() => Select(editor, node));
                    steps.Add(() => enabled.Add(AddEnabled(editor)));
                }
                steps.Add(() => Gui.Click(editor, "Cancelbutton"));
                Gui.Steps(steps.ToArray());
                int idx = new ICDParser("sample.icd", "CBM").AddDataset();
                Gui.Check();

                // Cancel makes AddDataset return -1.
                Assert.Equal(-1, idx);
                Assert.Equal(new[] { false, false, true, true }, enabled);
            });
        }

        [Fact]
        public void AddRefusesATwinAndACancelledFC()
        {
            Gui.Run(() =>
            {
                Form editor = null;
                (string, Form) box = (null, null);
                string[] shown = null;
                // Adding the same element twice brings up a box titled "Dataset editor" owned by
                // the editor. Cancelling the FC choice for Mix1 adds nothing, so only one element
                // is listed.
                Gui.Steps(
                    () => { editor = Gui.Top; Select(editor, "CBM1/LD0/GGIO1/Ind1/stVal (ST)"); },
                    () => Gui.Click(editor, "addButton"),
                    () => Gui.Click(editor, "addButton"),
                    () => { box = (Gui.Top.Text, Gui.Top.Owner); Gui.Top.Close(); },
                    () => Select(editor, "CBM1/LD0/GGIO1/Mix1"),
                    () => Gui.Click(editor, "addButton"),
                    () => Gui.Click(Gui.Top, "Cancelbutton"),
                    () => { shown = Listed(editor); Gui.Click(editor, "Cancelbutton"); });
                new ICDParser("sample.icd", "CBM").AddDataset();
                Gui.Check();

                Assert.Equal(("Dataset editor", editor), box);
                Assert.Equal(new[] { "LD0/GGIO1.Ind1.stVal (ST)" }, shown);
            });
        }

        [Fact]
        public void MovesAndDeletesKeepTheElementsInTheOrderShown()
        {
            Gui.Run(() =>
            {
                var model = new ICDParser("sample.icd", "CBM");
                Form editor = null;
                string[] shown = null;
                var steps = new System.Collections.Generic.List<System.Action> { () => editor = Gui.Top };
                // After each add the new element is selected. Up moves Mix1.mag above Ind1.q.
                // Selecting 0 and pressing down swaps Ind1.stVal and Ind2, and the selection
                // follows the moved item. Delete then removes Ind1.stVal at index 1, leaving Ind2,
                // Mix1.mag, Ind1.q.
                foreach (string node in new[] { "Ind1/stVal (ST)", "Ind2/stVal (ST)", "Ind1/q (ST)", "Mix1/mag (MX)" })
                {
                    steps.Add(() => Select(editor, "CBM1/LD0/GGIO1/" + node));
                    steps.Add(() => Gui.Click(editor, "addButton"));
                }
                steps.AddRange(new System.Action[]
                {
                    () => Gui.Click(editor, "upButton"),
                    () => Gui.Find<ListBox>(editor, "ElementslistBox").SelectedIndex = 0,
                    () => Gui.Click(editor, "downButton"),
                    () => Gui.Click(editor, "delButton"),
                    () => Gui.Find<TextBox>(editor, "DSNametextBox").Text = "Moved",
                    () => { shown = Listed(editor); Gui.Click(editor, "OKbutton"); },
                });
                Gui.Steps(steps.ToArray());
                int idx = model.AddDataset();
                Gui.Check();

                Assert.Equal(new[] { "LD0/GGIO1.Ind2.stVal (ST)", "LD0/GGIO1.Mix1.mag (MX)", "LD0/GGIO1.Ind1.q (ST)" }, shown);
                Assert.Equal(shown, model.GetDataset(idx).aElements.Select(ICDParser.FCDAToName));
            });
        }

        [Fact]
        public void OKWaitsForAnElementAndAValidFreeName()
        {
            Gui.Run(() =>
            {
                Form editor = null;
                TextBox name = null;
                var seen = new System.Collections.Generic.List<(string, bool, bool, string, string)>();
                // Records the name, whether OK is enabled, whether the name box is red, the
                // element count label and the full name box.
                System.Action look = () => seen.Add((name.Text, OKEnabled(editor), name.BackColor == System.Drawing.Color.Red, Gui.Find<Label>(editor, "DSElementsCountlabel").Text, Gui.Find<TextBox>(editor, "FullDSNametextBox").Text));
                Gui.Steps(
                    () => { editor = Gui.Top; name = Gui.Find<TextBox>(editor, "DSNametextBox"); name.Text = "Fresh"; look(); },
                    () => Select(editor, "CBM1/LD0/GGIO1/Ind1/stVal (ST)"),
                    () => { Gui.Click(editor, "addButton"); look(); },
                    () => { name.Text = ""; look(); },
                    () => { name.Text = "1st"; look(); },
                    () => { name.Text = "Events"; look(); },
                    () => { Gui.Find<ComboBox>(editor, "LNcomboBox").Text = "GGIO1"; look(); },
                    () => { Gui.Find<ComboBox>(editor, "LNcomboBox").Text = "LLN0"; look(); Gui.Click(editor, "Cancelbutton"); });
                new ICDParser("sample.icd", "CBM").AddDataset();
                Gui.Check();

                // OK needs at least one element and a valid name that is free in the chosen LN. An
                // empty name, a name starting with a digit, or "Events" under LLN0 turn the box
                // red. While the name is invalid the full name keeps its last valid value.
                // "Events" is free under GGIO1 and taken again under LLN0. The count label shows
                // the limit of 100.
                Assert.Equal(new[]
                {
                    ("Fresh", false, false, "(0/100)", "LD0/LLN0.Fresh"),
                    ("Fresh", true, false, "(1/100)", "LD0/LLN0.Fresh"),
                    ("", false, true, "(1/100)", "LD0/LLN0.Fresh"),
                    ("1st", false, true, "(1/100)", "LD0/LLN0.Fresh"),
                    ("Events", false, true, "(1/100)", "LD0/LLN0.Fresh"),
                    ("Events", true, false, "(1/100)", "LD0/GGIO1.Events"),
                    ("Events", false, true, "(1/100)", "LD0/GGIO1.Events"),
                }, seen);
            });
        }
    }
}
