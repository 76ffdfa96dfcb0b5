/*
 * A modal form for building one data set: an LD and an LN chosen from combo boxes, a name, and an
 * ordered list of elements picked from a tree of IED data. The form reads each tree node's type
 * from its ImageIndex and its depth from its Level. The caller supplies the existing data set
 * names with SetPresentDSList and the LD/LN pairs with AddLNList, and fills the tree through
 * GetTreeView. It then opens the dialog with AddDataset or EditDataset and, when that returns
 * true, reads the result with GetDatasetConfig. Each element is held twice, as a display name in
 * ElementslistBox and as a TFCDADesc in DSElements at the same index, so every add, move and
 * delete changes both.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CDiese.Actions;

namespace CBMCfg
    {
    public class DSEditor : System.Windows.Forms.Form
        {
        /// <summary>
        /// Full names of the data sets that already exist, each in the form LD/LN$name, which is
        /// the form CheckDSName builds. It stays null until SetPresentDSList runs, and
        /// ValidateControls reads it, so that call must come before AddDataset or EditDataset.
        /// </summary>
        List<string>				DSList;
        /// <summary>
        /// One LN name list per LD, at the same index as that LD in LDcomboBox. The combo box is
        /// not sorted, so AddLNList keeps the two in step by appending to both.
        /// </summary>
        List<List<string>>			LNLists;
        /// <summary>
        /// Element descriptions, each at the same index as its display name in ElementslistBox.
        /// AddDataset or EditDataset replaces the list each time the editor opens.
        /// </summary>
        List<TFCDADesc>				DSElements;

        private IContainer components;
        private Label label9;
        private Label label1;
        private TextBox DSNametextBox;
        private Label label2;
        private TextBox FullDSNametextBox;
        private Label label3;
        private ComboBox LNcomboBox;
        private ComboBox LDcomboBox;
        private TreeView datatreeView;
        private ListBox ElementslistBox;
        private Button OKbutton;
        private Button Cancelbutton;
        private Button upButton;
        private Button delButton;
        private Button downButton;
        private ImageList treeImageList;
        private Label DSElementsCountlabel;
        private Label label8;
        private Button addButton;
        private HelpProvider helpProvider;
        private CDiese.Actions.ActionList actionList;
        private CDiese.Actions.Action addAction;
        private CDiese.Actions.Action upAction;
        private CDiese.Actions.Action downAction;
        private CDiese.Actions.Action deleteAction;

        public DSEditor()
            {
            InitializeComponent();

            // DSList and DSElements stay null here; SetPresentDSList and AddDataset or EditDataset
            // set them.
            LNLists = new List<List<string>>();
            }

        public void SetPresentDSList(List<string> sDSNames)
            { DSList = new List<string>(sDSNames); }

        /// <summary>
        /// Each entry has the form LD/LN and is split at '/'. For example, "LD0/LLN0" adds "LD0" to
        /// LDcomboBox if it is new, and adds "LLN0" to that LD's list. Repeated calls add to what
        /// earlier calls built.
        /// </summary>
        public void AddLNList(List<string> sLNs)
            {
            foreach (string sLN in sLNs)
				{
				string [] lnPath = sLN.Split(new char [] {'/'});
				string sLD = lnPath[0];
				string sLNName = lnPath[1];

				// A new LD gets its combo item and its empty LN list together, so its index in
				// both is LNLists.Count - 1.
				int iLD = LDcomboBox.Items.IndexOf(sLD);

				if (iLD == -1)
					{
					LDcomboBox.Items.Add(sLD);
					LNLists.Add(new List<string>());
					iLD = LNLists.Count - 1;
					}

				LNLists[iLD].Add(sLNName);
				}
            }

        /// <summary>
        /// Starts with an empty element list, so ValidateControls leaves OK disabled until an
        /// element is added and the name passes the check.
        /// </summary>
        public bool AddDataset()
            {
            DSElements = new List<TFCDADesc>();

            ValidateControls();

            return (ShowEditor());
            }

        /// <summary>
        /// Fills the form from an existing data set. Its elements are copied into DSElements and
        /// shown by name, then the LD, the LN and the name are selected in that order.
        /// </summary>
        public bool EditDataset(TDatasetConfig ds)
            {
            DSElements = new List<TFCDADesc>(ds.aElements);
			ElementslistBox.Items.Clear();
			foreach(TFCDADesc spec in DSElements)
				{ ElementslistBox.Items.Add(ICDParser.FCDAToName(spec)); }

			// The LD must be selected before the LN, because its SelectedIndexChanged handler
			// refills LNcomboBox and selects that LD's first LN.
			LDcomboBox.SelectedIndex = LDcomboBox.Items.IndexOf(ds.sLDName);

			// ds.sName holds LN$name, as GetDatasetConfig builds it. The field read up to '$'
			// picks the LN, and what is left in ds.sName is shown as the name. GetDatasetConfig
			// fills an unassigned local of this type, so it is a struct and only this copy of ds
			// changes.
			string lnClass = ICDParser.NextTextField(ref ds.sName, '$');
			LNcomboBox.SelectedIndex = LNcomboBox.Items.IndexOf(lnClass);

			// Setting the text raises TextChanged, which runs the name check and fills the
			// reference box.
			DSNametextBox.Text = ds.sName;

            ValidateControls();

            return (ShowEditor());
            }

        /// <summary>
        /// Falls back to the first LD when none is selected. With no LD added through AddLNList
        /// (an IED without report control blocks) a data set has no place, and it does not open.
        /// </summary>
        public bool ShowEditor()
            {
            if (LDcomboBox.Items.Count == 0)
                { return (false); }
            if (LDcomboBox.SelectedIndex == -1)
                { LDcomboBox.SelectedIndex = 0; }
            // From here on, the user's choice of LN, or of an LD, which refills the LN list,
            // rechecks the name.
            LNcomboBox.SelectedIndexChanged += new EventHandler(DSNametextBox_TextChanged);

            // Returns true only when the dialog closes with OK. OKbutton carries DialogResult.OK
            // and is enabled only while ValidateControls finds the data set valid.
            return (ShowDialog() == DialogResult.OK);
            }

        /// <summary>
        /// Builds the result from the current selections. sName joins LN and name with '$', so LD0,
        /// LLN0 and Meas give LD "LD0" and name "LLN0$Meas". The element list is copied, so later
        /// edits in the form do not change it.
        /// </summary>
        public TDatasetConfig GetDatasetConfig()
            {
            TDatasetConfig ds;

            ds.sLDName = LDcomboBox.Text;
            ds.sName = LNcomboBox.Text + "$" + DSNametextBox.Text;
            ds.aElements = new List<TFCDADesc>(DSElements);
            return (ds);
            }

        /// <summary>
        /// Lets the caller fill the tree. Every node's ImageIndex is read as its node type and its
        /// Level as its depth, so the tree must be filled with both set that way.
        /// </summary>
        public System.Windows.Forms.TreeView GetTreeView()
            { return (datatreeView); }

        /// <summary>
        /// Runs on every LD change, including those made in code by EditDataset and ShowEditor. It
        /// rebuilds the LN list from LNLists and selects the first entry when there is one.
        /// </summary>
        private void LDcomboBox_SelectedIndexChanged(object sender, EventArgs e)
            {
            int iLD = LDcomboBox.SelectedIndex;

			if (iLD != -1)
				{
				LNcomboBox.Items.Clear();
				foreach (string sLNName in LNLists[iLD])
					{ LNcomboBox.Items.Add(sLNName); }

				if (LNcomboBox.Items.Count > 0)
					{ LNcomboBox.SelectedIndex = 0; }
				}
			}

        /// <summary>
        /// Also handles LNcomboBox changes once ShowEditor has subscribed it, because the full name
        /// depends on the LD and LN too. A valid name updates the read-only reference, shown as
        /// LD/LN.name. An invalid one turns the box red and leaves the last reference in place.
        /// </summary>
        private void DSNametextBox_TextChanged(object sender, EventArgs e)
            {
            if (CheckDSName(DSNametextBox.Text))
                {
                FullDSNametextBox.Text = LDcomboBox.Text + "/" + LNcomboBox.Text + "." + DSNametextBox.Text;
                DSNametextBox.BackColor = SystemColors.Window;
                }
            else
                { DSNametextBox.BackColor = Color.Red; }

            ValidateControls();
            }

        /// <summary>
        /// Collects, without duplicates, the allowed FC tags (such as " (ST)") of the DA nodes
        /// below pNode, recursing through nodes whose type ranks below DA. pNode must have at least
        /// one child, because Nodes[0] is read directly. The scan of a level stops at the first
        /// child that ranks above DA.
        /// </summary>
        private void FindFCs(TreeNode pNode, List<string> pList)
            {
            if (pNode != null)
                {
                for (TreeNode node = pNode.Nodes[0]; node != null; node = node.NextNode)
                    {
                    if (node.ImageIndex < (int)ICDDataNodeTypes.eDANode)
                        { FindFCs(node, pList); }
					else if (node.ImageIndex == (int)ICDDataNodeTypes.eDANode)
						{
						string sFC = node.Text;
						// DA text carries its FC as a " (XX)" suffix. The five characters starting
						// at " (" give, for "stVal (ST)", the tag " (ST)".
						sFC = sFC.Substring(sFC.IndexOf(" ("), 5);
						if (IsFCAllowed(sFC))
							{
							if (pList.IndexOf(sFC) == -1)
								{ pList.Add(sFC); }
							}
						}
                    else
                        { break; }
                    }
                }
            }

        /// <summary>
        /// Accepts only DO-level nodes and deeper. It rebuilds the element's display name by
        /// walking up the tree, adds the FC, and appends the element unless that name is already
        /// listed.
        /// </summary>
        private void OnAddActionExecute(object sender, EventArgs e)
            {
            if (datatreeView.SelectedNode == null)
                { return; }
            if (datatreeView.SelectedNode.ImageIndex < (int)ICDDataNodeTypes.eDONode)
                { return; }

			string sName = "";
			string name;
			string sFC = "";
            TreeNode pNode = datatreeView.SelectedNode;

            // Walks up to, but not including, the IED root. For a DA "stVal (ST)" under DO "Mod",
            // LN "LLN0" and LD "LD0", sName ends as "LD0/LLN0.Mod.stVal" and sFC as " (ST)".
            for (; pNode.Level > 0; pNode = pNode.Parent)
				{
                name = pNode.Text;
				// Walking upward, each node with an FC overwrites sFC, so the highest DA on the
				// path supplies it. " [" index suffixes are cut from every name.
				if (name.IndexOf("(") != -1)
					{
					sFC = name.Substring(name.IndexOf(" ("), 5);
					name = name.Substring(0, name.IndexOf(" ("));
					}
				if (name.IndexOf("[") != -1)
					{ name = name.Substring(0, name.IndexOf(" [")); }

				if (sName == "")
					{ sName = name; }
				else
					{
					// Names below the LD are joined with '.', and the LD itself with '/'.
					if (pNode.Level > 1)
						{ sName = name + "." + sName; }	// LN name
					else
						{ sName = name + "/" + sName; }	// LD name
					}
                }
			// No DA on the path means a DO or SDO was selected, so the FC comes from the DA nodes
			// beneath it. If there are several, the user picks one, and cancelling adds nothing.
			if (sFC == "")
				{
				List<string> fcList = new List<string>();
				FindFCs(datatreeView.SelectedNode, fcList);

				switch (fcList.Count)
					{
					case 0:
						break;	// should not be possible

					case 1:
						sName += fcList[0];
						break;

					default:
						FCSelectionForm fcSelect = new FCSelectionForm();
						int nSelected = fcSelect.SelectFC(sName, fcList);

						if (nSelected != -1)
							{ sName += fcList[nSelected]; }
						else
							{ return; }
						break;
					}
				}
			else	// A DA node has been selected
				{ sName += sFC; }

            // The display name, FC included, is the duplicate key. The element goes into the list
            // box and DSElements together so their indexes stay aligned, and the new entry is
            // selected.
            if (ElementslistBox.Items.IndexOf(sName) == -1)
                {
                TFCDADesc fcDesc = GetDSSpecFromTreeNode(datatreeView.SelectedNode, sName);
                DSElements.Add(fcDesc);
                ElementslistBox.Items.Add(sName);
                ElementslistBox.SelectedIndex = ElementslistBox.Items.Count - 1;
                }
            else
                {
                MessageBoxEx.Show(this,
                                "This element is already in the data set",
                                "Dataset editor",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

        /// <summary>
        /// Enables adding only when the selected node lies deeper than the LN, has no indexed
        /// ancestor, and has an MX or ST FC available, and only while the list holds fewer than
        /// ICDParser.MAX_DATASET_ELEMENTS_COUNT elements.
        /// </summary>
        private void OnAddActionUpdate(object sender, EventArgs e)
            {
            ((CDiese.Actions.Action)sender).Enabled = (datatreeView.SelectedNode != null &&
                                                       IsNodeValidForDS(datatreeView.SelectedNode) &&
                                                       IsFCValid(datatreeView.SelectedNode) &&
                                                       ElementslistBox.Items.Count < ICDParser.MAX_DATASET_ELEMENTS_COUNT);
            }

        /// <summary>
        /// Swaps the selected element with the one above it in both the list box and DSElements.
        /// The first element cannot move up.
        /// </summary>
        private void OnUpActionExecute(object sender, EventArgs e)
            {
            int iIndex = ElementslistBox.SelectedIndex;
            if (iIndex > 0)
                {
                object item = ElementslistBox.Items[iIndex];
                ElementslistBox.Items.RemoveAt(iIndex);
                ElementslistBox.Items.Insert(iIndex - 1, item);
                ElementslistBox.SelectedIndex = iIndex - 1;

                TFCDADesc fcDesc = DSElements[iIndex];
                DSElements.RemoveAt(iIndex);
                DSElements.Insert(iIndex - 1, fcDesc);
                }
            }

        private void OnUpActionUpdate(object sender, EventArgs e)
            {
            ((CDiese.Actions.Action)sender).Enabled = ElementslistBox.SelectedIndex > 0;
            }

        /// <summary>
        /// Mirrors the up move. With the last element selected, or no selection, the list is left
        /// unchanged.
        /// </summary>
        private void OnDownActionExecute(object sender, EventArgs e)
            {
            int iIndex = ElementslistBox.SelectedIndex;
            if ((iIndex != -1) && (iIndex < (ElementslistBox.Items.Count - 1)))
                {
                object item = ElementslistBox.Items[iIndex];
                ElementslistBox.Items.RemoveAt(iIndex);
                ElementslistBox.Items.Insert(iIndex + 1, item);
                ElementslistBox.SelectedIndex = iIndex + 1;

                TFCDADesc fcDesc = DSElements[iIndex];
                DSElements.RemoveAt(iIndex);
                DSElements.Insert(iIndex + 1, fcDesc);
                }
            }

        private void OnDownActionUpdate(object sender, EventArgs e)
            {
            ((CDiese.Actions.Action)sender).Enabled = ((ElementslistBox.SelectedIndex != -1) && ((ElementslistBox.Items.Count - 1) > ElementslistBox.SelectedIndex));
            }

        /// <summary>
        /// Removes the selected element from both lists, then selects the one before it, or the new
        /// first one. Deleting index 3 selects 2; deleting index 0 selects the former index 1.
        /// </summary>
        private void OnDeleteActionExecute(object sender, EventArgs e)
            {
            int iIndex = ElementslistBox.SelectedIndex;

            if (iIndex != -1)
                {
                ElementslistBox.Items.RemoveAt(iIndex);
                DSElements.RemoveAt(iIndex);
                }

            if (ElementslistBox.Items.Count > 0)
                { ElementslistBox.SelectedIndex = (iIndex > 0)?(iIndex - 1):0; }
            }

        private void OnDeleteActionUpdate(object sender, EventArgs e)
            {
            ((CDiese.Actions.Action)sender).Enabled = (ElementslistBox.SelectedIndex != -1);
            }

        /// <summary>
        /// Adding and moving set SelectedIndex, which raises this event, so OK and the count label
        /// follow those changes.
        /// </summary>
        private void ElementslistBox_SelectedIndexChanged(object sender, EventArgs e)
            { ValidateControls(); }

        /// <summary>
        /// Builds the element description by walking from pNode up to the root and prepending
        /// names, so deeper names come last. A BDA "i" under BDA "mag" under DA "instMag (MX)"
        /// gives daName "instMag.mag.i" and fc "MX". ICDParser.GetLNParts splits the LN text into
        /// prefix, class and instance.
        /// </summary>
        private TFCDADesc GetDSSpecFromTreeNode(TreeNode pNode, string sName)
            {
            TFCDADesc spec = new TFCDADesc();

            spec.ldInst = "";
            spec.lnInst = "";
            spec.lnClass = "";
            spec.prefix = "";
            spec.fc = "";
            spec.doName = "";
            spec.daName = "";

            // sName ends with the FC chosen in OnAddActionExecute, such as " (ST)", and the two
            // letters after " (" become fc. For a DO selection this is the only source of fc; a DA
            // on the path overrides it.
            spec.fc = sName;
			if (spec.fc.IndexOf("(") != -1)			//Functional constraint is set
                { spec.fc = spec.fc.Substring(spec.fc.IndexOf(" (") + 2, 2); }
			else	// FC for dataset element has not yet been defined
				{ spec.fc = ""; }

            while (pNode != null)
                {
                switch ((ICDDataNodeTypes)pNode.ImageIndex)
                    {
                    case ICDDataNodeTypes.eLDNode:
                        spec.ldInst = pNode.Text;
                        break;

                    case ICDDataNodeTypes.eLNNode:
                        {
                        ICDParser.GetLNParts(pNode.Text, out spec.prefix, out spec.lnClass, out spec.lnInst);
                        }
                        break;

                    case ICDDataNodeTypes.eDONode:
                    case ICDDataNodeTypes.eSDONode:
                        {
                        string doName = pNode.Text;

						if (doName.IndexOf("[") != -1)
							{ doName = doName.Substring(0, doName.IndexOf(" [")); }

                        if (spec.doName == "")
                            { spec.doName = doName; }
                        else
                            { spec.doName = doName + "." + spec.doName; }
                        }
                        break;

                    case ICDDataNodeTypes.eDANode:
                        {
                        string daName = pNode.Text;

						// Uses the same " (XX)" suffix rule, and also strips the FC from the DA
						// name.
						if (daName.IndexOf("(") != -1)			//Functional constraint is set
							{
							spec.fc = daName.Substring(daName.IndexOf(" (") + 2, 2);
							daName = daName.Substring(0, daName.IndexOf(" ("));
							}

						if (daName.IndexOf("[") != -1)
							{ daName = daName.Substring(0, daName.IndexOf(" [")); }

                        if (spec.daName == "")
                            { spec.daName = daName; }
                        else
                            { spec.daName = daName + "." + spec.daName; }
                        }
                        break;

                    case ICDDataNodeTypes.eBDANode:
                        if (spec.daName == "")
                            { spec.daName = pNode.Text; }
                        else
                            { spec.daName = pNode.Text + "." + spec.daName; }
                        break;

					case ICDDataNodeTypes.eIEDNode:
						break;
                    }
                pNode = pNode.Parent;
                }
            return (spec);
            }

        /// <summary>
        /// Works in the reverse direction from GetDSSpecFromTreeNode. It descends from the IED root
        /// through the LD whose text equals ldInst, then the LN whose text equals prefix + lnClass
        /// + lnInst, then the DO names split at '.'. It returns null as soon as a level has no
        /// match.
        /// </summary>
        private TreeNode GetTreeNodeFromDSSpec(TFCDADesc sFCDA)
            {
            string lnID = sFCDA.prefix + sFCDA.lnClass + sFCDA.lnInst;
            TreeNode pNode = null;
            TreeNode pIEDNode;

			if (datatreeView.Nodes.Count > 0)
				{ pIEDNode = datatreeView.Nodes[0]; }
			else
				{ pIEDNode = null; }

            if (pIEDNode != null)
                {
                pNode = pIEDNode.FirstNode;
                while (pNode != null)
                    {
                    if (pNode.Text == sFCDA.ldInst)					//Search for the LD node
                        {
                        pNode = pNode.FirstNode;
                        while (pNode != null)
                            {
                            if (pNode.Text == lnID)					//Search for the LN node
                                {
                                pNode = pNode.FirstNode;
                                string doEntry = sFCDA.doName;
                                string doName = ICDParser.NextTextField(ref doEntry, '.');
                                while (pNode != null && doName != "")
                                    {
                                    if (pNode.Text == doName)		//Search for a DO node
                                        {
                                        doName = ICDParser.NextTextField(ref doEntry, '.');
                                        if (doName == "")
                                            {
                                            pNode = pNode.FirstNode;
                                            // With a DA path, the DA and BDA names are followed
                                            // down one level per name. With no DA path, the result
                                            // is the first node under the DO whose FC letters
                                            // equal fc.
                                            if (sFCDA.daName != "")
                                                {
                                                string daEntry = sFCDA.daName;
                                                string daName = ICDParser.NextTextField(ref daEntry, '.');
                                                while (pNode != null && daName != "")
                                                    {
													string nodeName;

                                                    // DA nodes are compared by the text before their
                                                    // first space, which drops the FC suffix; BDA nodes
                                                    // are compared by their full text.
                                                    if (pNode.ImageIndex == (int)ICDDataNodeTypes.eDANode)
														{
														string daPart = pNode.Text;
														nodeName = ICDParser.NextTextField(ref daPart, ' ');
                                                        daPart = daPart.Substring(1, 2);
														}
													else
														{ nodeName = pNode.Text; }

                                                    if (nodeName == daName)	//Search for a DA node
                                                        {
                                                        daName = ICDParser.NextTextField(ref daEntry, '.');
                                                        if (daName == "")
                                                            { break; }
                                                        else
                                                            { pNode = pNode.FirstNode; }
                                                        }
                                                    else
                                                        { pNode = pNode.NextNode; }
                                                    }
                                                }
											else
												{
												while (pNode != null)
													{
													string daPart = pNode.Text;
													ICDParser.NextTextField(ref daPart, ' ');
													daPart = daPart.Substring(1, 2);
													if (sFCDA.fc == daPart)
														{ break; }
                                                    pNode = pNode.NextNode;
													}
												}
                                            break;
                                            }
                                        else
                                            { pNode = pNode.FirstNode; }
                                        }
                                    else
                                        { pNode = pNode.NextNode; }
                                    }
                                break;
                                }
                            else
                                { pNode = pNode.NextNode; }
                            }
                        break;
                        }
                    else
                        { pNode = pNode.NextNode; }
                    }
                }
            return (pNode);
            }

        private void datatreeView_AfterSelect(object sender, TreeViewEventArgs e)
            { ValidateControls(); }

        /// <summary>
        /// OK needs at least one element and a name that passes CheckDSName. With 3 elements, the
        /// label shows "(3/max)", where max is ICDParser.MAX_DATASET_ELEMENTS_COUNT.
        /// </summary>
        private void ValidateControls()
            {
            bool bValid = ((ElementslistBox.Items.Count > 0) && CheckDSName(DSNametextBox.Text));

            OKbutton.Enabled = bValid;
            DSElementsCountlabel.Text = "(" + ElementslistBox.Items.Count.ToString() + "/" + ICDParser.MAX_DATASET_ELEMENTS_COUNT.ToString() + ")";
            }

        /// <summary>
        /// Accepts only nodes deeper than the LN level. If any ancestor between the node and the LN
        /// has "[" in its text, the node is rejected. An indexed node itself is still accepted.
        /// </summary>
        private bool IsNodeValidForDS(TreeNode pNode)
            {
            if (pNode.Level <= (int)ICDDataNodeLevels.eLNLevel)
				{ return (false); }

			for (pNode = pNode.Parent; pNode.Level > (int)ICDDataNodeLevels.eLNLevel; pNode = pNode.Parent)
				{
				if (pNode.Text.IndexOf("[") != -1)
					{ return (false); }
				}
			return (true);
            }

        /// <summary>
        /// A DO or SDO is valid when an allowed FC exists among the DA nodes below it. A DA is
        /// valid when its own FC is allowed, and a BDA when the nearest DA above it has an allowed
        /// FC. Any other node type is not valid.
        /// </summary>
        private bool IsFCValid(TreeNode pNode)
            {
            bool bValid = false;

            switch ((ICDDataNodeTypes)pNode.ImageIndex)
                {
                case ICDDataNodeTypes.eDONode:
                case ICDDataNodeTypes.eSDONode:
					List<string> fcList = new List<string>();
					// Reads SelectedNode rather than pNode; the only caller passes SelectedNode,
					// so both refer to the same node.
					FindFCs(datatreeView.SelectedNode, fcList);

                    if (fcList.Count > 0)
                        { bValid = true; }

                    break;

                case ICDDataNodeTypes.eDANode:
                    {
                    string fclass = pNode.Text;
                    fclass = fclass.Substring(fclass.IndexOf(" ("), 5);
                    if (IsFCAllowed(fclass))
                        { bValid = true; }
                    }
                    break;

                case ICDDataNodeTypes.eBDANode:
                    TreeNode pParent;
                    for (pParent = pNode.Parent; pParent != null; pParent = pParent.Parent)
                        {
                        if (pParent.ImageIndex == (int)ICDDataNodeTypes.eDANode)
                            {
                            string fclass = pParent.Text;
                            fclass = fclass.Substring(fclass.IndexOf(" ("), 5);
                            if (!IsFCAllowed(fclass))
                                { break; }
                            bValid = true;
                            break;
                            }
                        }
                    break;

                default:
                    break;
                }

            return (bValid);
            }

        /// <summary>
        /// Matches by substring, so " (MX)" and " (ST)" pass while, for example, " (CF)" does not.
        /// </summary>
        private bool IsFCAllowed(string sFC)
            {
            bool bAllowed = false;

            if (sFC.IndexOf("MX") != -1 || sFC.IndexOf("ST") != -1)
                { bAllowed = true; }

            return (bAllowed);
            }

        /// <summary>
        /// First rejects a name already used under the current LD and LN. With LD "LD0", LN "LLN0"
        /// and name "Meas", it looks for "LD0/LLN0$Meas" in DSList. Otherwise the name's own syntax
        /// is left to ICDParser.CheckDSName.
        /// </summary>
        private bool CheckDSName(string sName)
            {
            if (DSList.IndexOf(LDcomboBox.Text + "/" + LNcomboBox.Text + "$" + sName) != -1)
                { return (false); }

            return (ICDParser.CheckDSName(sName));
            }

        /// <summary>
        /// Disposes the designer container, which owns the image list and the actions.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                { components.Dispose(); }
            base.Dispose(disposing);
            }

        /// <summary>
        /// Lays out the form. The tree images are keyed in order from IED to BDA, and the rest of
        /// the form reads node image indexes as ICDDataNodeTypes values. OK and Cancel close the
        /// dialog with their DialogResult. The add and arrow buttons are bound to the actions whose
        /// Execute and Update handlers appear above.
        /// </summary>
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSEditor));
            this.label9 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.DSNametextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.FullDSNametextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.LNcomboBox = new System.Windows.Forms.ComboBox();
            this.LDcomboBox = new System.Windows.Forms.ComboBox();
            this.datatreeView = new System.Windows.Forms.TreeView();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.ElementslistBox = new System.Windows.Forms.ListBox();
            this.OKbutton = new System.Windows.Forms.Button();
            this.Cancelbutton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.upButton = new System.Windows.Forms.Button();
            this.delButton = new System.Windows.Forms.Button();
            this.downButton = new System.Windows.Forms.Button();
            this.DSElementsCountlabel = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.actionList = new CDiese.Actions.ActionList(this.components);
            this.addAction = new CDiese.Actions.Action(this.components);
            this.upAction = new CDiese.Actions.Action(this.components);
            this.deleteAction = new CDiese.Actions.Action(this.components);
            this.downAction = new CDiese.Actions.Action(this.components);
            this.SuspendLayout();
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(22, 25);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(76, 13);
            this.label9.TabIndex = 13;
            this.label9.Text = "Logical device";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 53);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Logical node";
            // 
            // DSNametextBox
            // 
            this.DSNametextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.DSNametextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.DSNametextBox.Location = new System.Drawing.Point(141, 78);
            this.DSNametextBox.MaxLength = 32000;
            this.DSNametextBox.Name = "DSNametextBox";
            this.DSNametextBox.Size = new System.Drawing.Size(216, 20);
            this.DSNametextBox.TabIndex = 4;
            this.DSNametextBox.TextChanged += new System.EventHandler(this.DSNametextBox_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 81);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Dataset name";
            // 
            // FullDSNametextBox
            // 
            this.FullDSNametextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.FullDSNametextBox.Location = new System.Drawing.Point(141, 104);
            this.FullDSNametextBox.Name = "FullDSNametextBox";
            this.FullDSNametextBox.ReadOnly = true;
            this.FullDSNametextBox.Size = new System.Drawing.Size(216, 20);
            this.FullDSNametextBox.TabIndex = 19;
            this.FullDSNametextBox.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(22, 107);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(92, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Dataset reference";
            // 
            // LNcomboBox
            // 
            this.LNcomboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LNcomboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LNcomboBox.FormattingEnabled = true;
            this.LNcomboBox.Location = new System.Drawing.Point(141, 50);
            this.LNcomboBox.Name = "LNcomboBox";
            this.LNcomboBox.Size = new System.Drawing.Size(216, 21);
            this.LNcomboBox.TabIndex = 3;
            // 
            // LDcomboBox
            // 
            this.LDcomboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LDcomboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LDcomboBox.FormattingEnabled = true;
            this.LDcomboBox.Location = new System.Drawing.Point(141, 22);
            this.LDcomboBox.Name = "LDcomboBox";
            this.LDcomboBox.Size = new System.Drawing.Size(216, 21);
            this.LDcomboBox.TabIndex = 2;
            this.LDcomboBox.SelectedIndexChanged += new System.EventHandler(this.LDcomboBox_SelectedIndexChanged);
            // 
            // datatreeView
            // 
            this.datatreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.datatreeView.ImageIndex = 0;
            this.datatreeView.ImageList = this.treeImageList;
            this.datatreeView.Location = new System.Drawing.Point(25, 144);
            this.datatreeView.Name = "datatreeView";
            this.datatreeView.SelectedImageIndex = 0;
            this.datatreeView.Size = new System.Drawing.Size(214, 227);
            this.datatreeView.TabIndex = 5;
            this.datatreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.datatreeView_AfterSelect);
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "ied.png");
            this.treeImageList.Images.SetKeyName(1, "ld.png");
            this.treeImageList.Images.SetKeyName(2, "ln.png");
            this.treeImageList.Images.SetKeyName(3, "do.png");
            this.treeImageList.Images.SetKeyName(4, "sdo.png");
            this.treeImageList.Images.SetKeyName(5, "da.png");
            this.treeImageList.Images.SetKeyName(6, "bda.png");
            // 
            // ElementslistBox
            // 
            this.ElementslistBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ElementslistBox.FormattingEnabled = true;
            this.ElementslistBox.Location = new System.Drawing.Point(288, 146);
            this.ElementslistBox.Name = "ElementslistBox";
            this.ElementslistBox.Size = new System.Drawing.Size(202, 225);
            this.ElementslistBox.TabIndex = 7;
            this.ElementslistBox.SelectedIndexChanged += new System.EventHandler(this.ElementslistBox_SelectedIndexChanged);
            // 
            // OKbutton
            // 
            this.OKbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.OKbutton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKbutton.Location = new System.Drawing.Point(27, 384);
            this.OKbutton.Name = "OKbutton";
            this.OKbutton.Size = new System.Drawing.Size(75, 23);
            this.OKbutton.TabIndex = 0;
            this.OKbutton.Text = "OK";
            this.OKbutton.UseVisualStyleBackColor = true;
            // 
            // Cancelbutton
            // 
            this.Cancelbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.Cancelbutton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancelbutton.Location = new System.Drawing.Point(453, 384);
            this.Cancelbutton.Name = "Cancelbutton";
            this.Cancelbutton.Size = new System.Drawing.Size(75, 23);
            this.Cancelbutton.TabIndex = 1;
            this.Cancelbutton.Text = "Cancel";
            this.Cancelbutton.UseVisualStyleBackColor = true;
            // 
            // addButton
            // 
            this.actionList.SetAction(this.addButton, this.addAction);
            this.addButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addButton.Image = ((System.Drawing.Image)(resources.GetObject("addButton.Image")));
            this.addButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.addButton.Location = new System.Drawing.Point(245, 222);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(32, 32);
            this.addButton.TabIndex = 6;
            this.addButton.UseVisualStyleBackColor = true;
            // 
            // upButton
            // 
            this.actionList.SetAction(this.upButton, this.upAction);
            this.upButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.upButton.Image = ((System.Drawing.Image)(resources.GetObject("upButton.Image")));
            this.upButton.Location = new System.Drawing.Point(496, 160);
            this.upButton.Name = "upButton";
            this.upButton.Size = new System.Drawing.Size(32, 32);
            this.upButton.TabIndex = 8;
            this.upButton.UseVisualStyleBackColor = true;
            // 
            // delButton
            // 
            this.actionList.SetAction(this.delButton, this.deleteAction);
            this.delButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.delButton.Image = ((System.Drawing.Image)(resources.GetObject("delButton.Image")));
            this.delButton.Location = new System.Drawing.Point(496, 250);
            this.delButton.Name = "delButton";
            this.delButton.Size = new System.Drawing.Size(32, 32);
            this.delButton.TabIndex = 10;
            this.delButton.UseVisualStyleBackColor = true;
            // 
            // downButton
            // 
            this.actionList.SetAction(this.downButton, this.downAction);
            this.downButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.downButton.Image = ((System.Drawing.Image)(resources.GetObject("downButton.Image")));
            this.downButton.Location = new System.Drawing.Point(496, 198);
            this.downButton.Name = "downButton";
            this.downButton.Size = new System.Drawing.Size(32, 32);
            this.downButton.TabIndex = 9;
            this.downButton.UseVisualStyleBackColor = true;
            // 
            // DSElementsCountlabel
            // 
            this.DSElementsCountlabel.AutoSize = true;
            this.DSElementsCountlabel.Location = new System.Drawing.Point(382, 127);
            this.DSElementsCountlabel.Name = "DSElementsCountlabel";
            this.DSElementsCountlabel.Size = new System.Drawing.Size(42, 13);
            this.DSElementsCountlabel.TabIndex = 31;
            this.DSElementsCountlabel.Text = "(0/100)";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(285, 127);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(89, 13);
            this.label8.TabIndex = 30;
            this.label8.Text = "Dataset elements";
            // 
            // helpProvider
            // 
            this.helpProvider.HelpNamespace = "IEC61850Configurator.chm";
            // 
            // actionList
            // 
            this.actionList.Actions.AddRange(new CDiese.Actions.Action[] {
            this.addAction,
            this.upAction,
            this.downAction,
            this.deleteAction});
            this.actionList.ImageList = null;
            this.actionList.ShowTextOnToolBar = false;
            this.actionList.Tag = null;
            // 
            // addAction
            // 
            this.addAction.Checked = false;
            this.addAction.Enabled = true;
            this.addAction.Hint = "Add element to data set";
            this.addAction.Shortcut = System.Windows.Forms.Shortcut.None;
            this.addAction.Tag = null;
            this.addAction.Text = "";
            this.addAction.Visible = true;
            this.addAction.Execute += new System.EventHandler(this.OnAddActionExecute);
            this.addAction.Update += new System.EventHandler(this.OnAddActionUpdate);
            // 
            // upAction
            // 
            this.upAction.Checked = false;
            this.upAction.Enabled = true;
            this.upAction.Hint = "Move element up on the list";
            this.upAction.Shortcut = System.Windows.Forms.Shortcut.None;
            this.upAction.Tag = null;
            this.upAction.Text = "";
            this.upAction.Visible = true;
            this.upAction.Execute += new System.EventHandler(this.OnUpActionExecute);
            this.upAction.Update += new System.EventHandler(this.OnUpActionUpdate);
            // 
            // deleteAction
            // 
            this.deleteAction.Checked = false;
            this.deleteAction.Enabled = true;
            this.deleteAction.Hint = "Delete element from data set";
            this.deleteAction.Shortcut = System.Windows.Forms.Shortcut.None;
            this.deleteAction.Tag = null;
            this.deleteAction.Text = "";
            this.deleteAction.Visible = true;
            this.deleteAction.Execute += new System.EventHandler(this.OnDeleteActionExecute);
            this.deleteAction.Update += new System.EventHandler(this.OnDeleteActionUpdate);
            // 
            // downAction
            // 
            this.downAction.Checked = false;
            this.downAction.Enabled = true;
            this.downAction.Hint = "Move element down on the list";
            this.downAction.Shortcut = System.Windows.Forms.Shortcut.None;
            this.downAction.Tag = null;
            this.downAction.Text = "";
            this.downAction.Visible = true;
            this.downAction.Execute += new System.EventHandler(this.OnDownActionExecute);
            this.downAction.Update += new System.EventHandler(this.OnDownActionUpdate);
            // 
            // DSEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 419);
            this.Controls.Add(this.DSElementsCountlabel);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.downButton);
            this.Controls.Add(this.delButton);
            this.Controls.Add(this.upButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.Cancelbutton);
            this.Controls.Add(this.OKbutton);
            this.Controls.Add(this.ElementslistBox);
            this.Controls.Add(this.datatreeView);
            this.Controls.Add(this.LDcomboBox);
            this.Controls.Add(this.LNcomboBox);
            this.Controls.Add(this.FullDSNametextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.DSNametextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label9);
            this.helpProvider.SetHelpKeyword(this, "dset_configuration.htm#editor");
            this.helpProvider.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DSEditor";
            this.helpProvider.SetShowHelp(this, true);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dataset editor";
            this.ResumeLayout(false);
            this.PerformLayout();

            }
        }
    }
