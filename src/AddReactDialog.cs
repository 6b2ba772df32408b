/*
 * Shows a procedure's recipe as a tree of unit procedures and operations and lets the user pick
 * where a new operation goes. The constructor fills the tree by walking BatchML RecipeElement
 * children recursively. Each selection then records the parent node's title, the parent node's key
 * and the selected node's index among its siblings. A caller shows the dialog modally and, when it
 * closes with OK, reads UnitProcedureName, UnitProcedureID and OperationPosition. Selecting a
 * top-level node disables the Add button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace BelneLia.BatchPlus.Xml
{
	/// <summary>
	/// Add Operation Reaction dialog for importing a recipe with choices of insertion location.
	/// </summary>
	public class AddReactDialog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView treeViewRecipe;
        private System.Windows.Forms.Button buttonNoAdd;
        private System.Windows.Forms.Button buttonAdd;
        /// <summary>
        /// These fields are set only by treeViewRecipe_AfterSelect and are read through the
        /// properties after the dialog closes. Until a node is selected they keep their defaults,
        /// which are null strings and 0.
        /// </summary>
        private string m_strUnitProcedureName;
        private string m_strUnitProcedureID;
        private int m_iOperationPosition;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// The direct RecipeElement children of procedureRecipeElement become the top-level tree
        /// nodes, because the null parent passed here puts them at the tree root.
        /// </summary>
        public AddReactDialog(XmlNode procedureRecipeElement)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            FillTreeView(procedureRecipeElement, null);
        }
        public string UnitProcedureName
        {
            get
            {
                return m_strUnitProcedureName;
            }
        }
        public string UnitProcedureID
        {
            get
            {
                return m_strUnitProcedureID;
            }
        }
        public int OperationPosition
        {
            get
            {
                return m_iOperationPosition;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddReactDialog));
            this.treeViewRecipe = new System.Windows.Forms.TreeView();
            this.buttonNoAdd = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // treeViewRecipe
            // 
            this.treeViewRecipe.AccessibleDescription = resources.GetString("treeViewRecipe.AccessibleDescription");
            this.treeViewRecipe.AccessibleName = resources.GetString("treeViewRecipe.AccessibleName");
            this.treeViewRecipe.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("treeViewRecipe.Anchor")));
            this.treeViewRecipe.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("treeViewRecipe.BackgroundImage")));
            this.treeViewRecipe.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("treeViewRecipe.Dock")));
            this.treeViewRecipe.Enabled = ((bool)(resources.GetObject("treeViewRecipe.Enabled")));
            this.treeViewRecipe.Font = ((System.Drawing.Font)(resources.GetObject("treeViewRecipe.Font")));
            this.treeViewRecipe.HideSelection = false;
            this.treeViewRecipe.ImageIndex = ((int)(resources.GetObject("treeViewRecipe.ImageIndex")));
            this.treeViewRecipe.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("treeViewRecipe.ImeMode")));
            this.treeViewRecipe.Indent = ((int)(resources.GetObject("treeViewRecipe.Indent")));
            this.treeViewRecipe.ItemHeight = ((int)(resources.GetObject("treeViewRecipe.ItemHeight")));
            this.treeViewRecipe.Location = ((System.Drawing.Point)(resources.GetObject("treeViewRecipe.Location")));
            this.treeViewRecipe.Name = "treeViewRecipe";
            this.treeViewRecipe.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("treeViewRecipe.RightToLeft")));
            this.treeViewRecipe.SelectedImageIndex = ((int)(resources.GetObject("treeViewRecipe.SelectedImageIndex")));
            this.treeViewRecipe.Size = ((System.Drawing.Size)(resources.GetObject("treeViewRecipe.Size")));
            this.treeViewRecipe.TabIndex = ((int)(resources.GetObject("treeViewRecipe.TabIndex")));
            this.treeViewRecipe.Text = resources.GetString("treeViewRecipe.Text");
            this.treeViewRecipe.Visible = ((bool)(resources.GetObject("treeViewRecipe.Visible")));
            this.treeViewRecipe.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewRecipe_AfterSelect);
            // 
            // buttonNoAdd
            // 
            this.buttonNoAdd.AccessibleDescription = resources.GetString("buttonNoAdd.AccessibleDescription");
            this.buttonNoAdd.AccessibleName = resources.GetString("buttonNoAdd.AccessibleName");
            this.buttonNoAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("buttonNoAdd.Anchor")));
            this.buttonNoAdd.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonNoAdd.BackgroundImage")));
            this.buttonNoAdd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonNoAdd.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("buttonNoAdd.Dock")));
            this.buttonNoAdd.Enabled = ((bool)(resources.GetObject("buttonNoAdd.Enabled")));
            this.buttonNoAdd.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("buttonNoAdd.FlatStyle")));
            this.buttonNoAdd.Font = ((System.Drawing.Font)(resources.GetObject("buttonNoAdd.Font")));
            this.buttonNoAdd.Image = ((System.Drawing.Image)(resources.GetObject("buttonNoAdd.Image")));
            this.buttonNoAdd.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonNoAdd.ImageAlign")));
            this.buttonNoAdd.ImageIndex = ((int)(resources.GetObject("buttonNoAdd.ImageIndex")));
            this.buttonNoAdd.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("buttonNoAdd.ImeMode")));
            this.buttonNoAdd.Location = ((System.Drawing.Point)(resources.GetObject("buttonNoAdd.Location")));
            this.buttonNoAdd.Name = "buttonNoAdd";
            this.buttonNoAdd.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("buttonNoAdd.RightToLeft")));
            this.buttonNoAdd.Size = ((System.Drawing.Size)(resources.GetObject("buttonNoAdd.Size")));
            this.buttonNoAdd.TabIndex = ((int)(resources.GetObject("buttonNoAdd.TabIndex")));
            this.buttonNoAdd.Text = resources.GetString("buttonNoAdd.Text");
            this.buttonNoAdd.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonNoAdd.TextAlign")));
            this.buttonNoAdd.Visible = ((bool)(resources.GetObject("buttonNoAdd.Visible")));
            // 
            // buttonAdd
            // 
            this.buttonAdd.AccessibleDescription = resources.GetString("buttonAdd.AccessibleDescription");
            this.buttonAdd.AccessibleName = resources.GetString("buttonAdd.AccessibleName");
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("buttonAdd.Anchor")));
            this.buttonAdd.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonAdd.BackgroundImage")));
            this.buttonAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAdd.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("buttonAdd.Dock")));
            this.buttonAdd.Enabled = ((bool)(resources.GetObject("buttonAdd.Enabled")));
            this.buttonAdd.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("buttonAdd.FlatStyle")));
            this.buttonAdd.Font = ((System.Drawing.Font)(resources.GetObject("buttonAdd.Font")));
            this.buttonAdd.Image = ((System.Drawing.Image)(resources.GetObject("buttonAdd.Image")));
            this.buttonAdd.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonAdd.ImageAlign")));
            this.buttonAdd.ImageIndex = ((int)(resources.GetObject("buttonAdd.ImageIndex")));
            this.buttonAdd.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("buttonAdd.ImeMode")));
            this.buttonAdd.Location = ((System.Drawing.Point)(resources.GetObject("buttonAdd.Location")));
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("buttonAdd.RightToLeft")));
            this.buttonAdd.Size = ((System.Drawing.Size)(resources.GetObject("buttonAdd.Size")));
            this.buttonAdd.TabIndex = ((int)(resources.GetObject("buttonAdd.TabIndex")));
            this.buttonAdd.Text = resources.GetString("buttonAdd.Text");
            this.buttonAdd.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("buttonAdd.TextAlign")));
            this.buttonAdd.Visible = ((bool)(resources.GetObject("buttonAdd.Visible")));
            // 
            // label1
            // 
            this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
            this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            // 
            // AddReactDialog
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonNoAdd);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.treeViewRecipe);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "AddReactDialog";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.ResumeLayout(false);

		}
		#endregion
        /// <summary>
        /// Adds one tree node per direct BatchML:RecipeElement child of topRecipeElement, placing
        /// it under parentNode or at the root when parentNode is null. It then recurses into each
        /// added element so that nested elements appear as child nodes. A child whose type is
        /// neither UnitProcedure nor Operation, or whose title comes out empty, is skipped together
        /// with its whole subtree.
        /// </summary>
        private void FillTreeView(XmlNode topRecipeElement, TreeNode parentNode)
        {
            // The prefixes are registered again on every recursive call. The queries in this class
            // use only the BatchML prefix.
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(topRecipeElement.OwnerDocument.NameTable);
            nsmgr.AddNamespace("m", "http://www.belnelia.com/Batch Plus/MaterialsDataSet");
            nsmgr.AddNamespace("e", "http://www.belnelia.com/Batch Plus/EquipmentDataSet");
            nsmgr.AddNamespace("s", "http://www.belnelia.com/Batch Plus/StepDataSet");
            nsmgr.AddNamespace("p", "http://www.belnelia.com/Batch Plus/ProjectDataSet");
            nsmgr.AddNamespace("BatchML", "http://www.wbf.org/xml/BatchML-V02");
            if (topRecipeElement != null)
            {
                XmlNodeList recipeOperations = topRecipeElement.SelectNodes("./BatchML:RecipeElement", nsmgr);
                if (recipeOperations != null)
                {
                    for (int i = 0; i < recipeOperations.Count; i++)
                    {
                        string strOperationTitle = "";
                        string strOperationID = "";
                        XmlNode recipeElement = recipeOperations[i];
                        // Determine the title and ID of the recipe element
                        if (GetXMLChildNodeValue(recipeElement, "BatchML:RecipeElementType", nsmgr) == "UnitProcedure")
                        {
                            // For a unit procedure, both values come from direct child elements
                            // named Description and ID, through the UnitProcedure branch of
                            // GetRecipeElementParameterValueString.
                            strOperationTitle = this.GetRecipeElementParameterValueString(recipeElement, "Description", nsmgr);
                            strOperationID = this.GetRecipeElementParameterValueString(recipeElement, "ID", nsmgr);
                            // if unit proc does not have description, use the default description
                            if (strOperationTitle.Length == 0)
                                strOperationTitle = "Unit Procedure";
                        }
                        else if (GetXMLChildNodeValue(recipeElement, "BatchML:RecipeElementType", nsmgr) == "Operation")
                        {
                            // The title is read from a Parameter that is a direct child, whereas
                            // MoleculeName and Amount below are found by a descendant search.
                            // strOperationID stays empty, so operation nodes get an empty key.
                            strOperationTitle = GetXMLChildNodeValue(recipeElement, "BatchML:Parameter[BatchML:ID='OperationTitle']/BatchML:Value/BatchML:ValueString", nsmgr);
                            strOperationID = "";
                            // Check if this is an "Add" operation.  If so, add the name of the material added and amount added.
                            string strMaterialName = this.GetRecipeElementParameterValueString(recipeElement, "MoleculeName", nsmgr);
                            // For example, title "Add" with Amount ValueString "5", UnitOfMeasure
                            // "kg" and MoleculeName "Water" gives "Add (5 kg of Water)". A title
                            // such as "Heat" is left unchanged, as is an Add whose material is
                            // empty or the list placeholder.
                            if (strOperationTitle.StartsWith("Add") && strMaterialName.Length != 0 && strMaterialName != "(Select item from list)")
                            {
                                strOperationTitle = strOperationTitle + " (" + this.GetRecipeElementParameterValueString(recipeElement, "Amount", nsmgr)
                                    + " of " + strMaterialName + ")";
                            }

                        }

                        //  If the recipeElement has a title (Unit Procedure or Operation), add it to the treeview
                        if (strOperationTitle.Length > 0)
                        {
                            // The ID becomes the node's Name, which is its key, and the title
                            // becomes its Text. AfterSelect later reads the parent's key back as
                            // the unit procedure ID.
                            TreeNode childNode;
                            if (parentNode == null)
                            {
                                childNode = this.treeViewRecipe.Nodes.Add
                                    (strOperationID, strOperationTitle);
                            }
                            else
                            {
                                childNode = parentNode.Nodes.Add
                                    (strOperationID, strOperationTitle);
                            }
                            // Recursively call this function on this operation to add its child elements
                            FillTreeView(recipeElement, childNode);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Returns the InnerText of the first node that matches childNodeName relative to node;
        /// InnerText joins all descendant text. It returns an empty string rather than null when
        /// node is null or nothing matches, so callers can compare or test Length without null
        /// checks.
        /// </summary>
        private static string GetXMLChildNodeValue(XmlNode node, string childNodeName, XmlNamespaceManager nsmgr)
        {
            string nodeValue = "";
            if (node != null)
            {
                XmlNode childNode = node.SelectSingleNode("./" + childNodeName, nsmgr);
                if (childNode != null)
                {
                    nodeValue = childNode.InnerText;
                }
            }
            return nodeValue;
        }
        /// <summary>
        /// Resolves a parameter differently by element type. For an Operation it finds a Parameter
        /// whose ID equals parameterName and appends that parameter's unit. For a UnitProcedure it
        /// reads a child element named parameterName directly. For any other type it returns an
        /// empty string.
        /// </summary>
        private string GetRecipeElementParameterValueString(XmlNode recipeElement, string parameterName, XmlNamespaceManager nsmgr)
        {
            string parameterValue = "";
            string strRecipeElementType = GetXMLChildNodeValue(recipeElement, "BatchML:RecipeElementType", nsmgr);
            XmlNode parameterNode = null;
            if (strRecipeElementType == "Operation")
            {
                // ".//" searches all descendants, so the first match in document order wins,
                // even inside a nested element.
                parameterNode = recipeElement.SelectSingleNode
                    (".//BatchML:Parameter[BatchML:ID = '" + parameterName + "']", nsmgr);
   
                if (parameterNode != null)
                {
                    // For example, ValueString "25" with UnitOfMeasure "L" gives "25 L"; with no
                    // unit the result stays "25".
                    parameterValue = GetXMLChildNodeValue(parameterNode, "BatchML:Value/BatchML:ValueString", nsmgr); 
                    string strParameterUnits = GetXMLChildNodeValue(parameterNode, "BatchML:Value/BatchML:UnitOfMeasure", nsmgr);
                    if (strParameterUnits.Length != 0)
                        parameterValue = parameterValue + " " + strParameterUnits;

                }

            }
            else if (strRecipeElementType == "UnitProcedure")
            {
                parameterNode = recipeElement.SelectSingleNode
                    ("./BatchML:" + parameterName, nsmgr);
                if (parameterNode != null)
                    parameterValue = parameterNode.InnerText;

            }
            return parameterValue;
        }
        /// <summary>
        /// Runs after each selection change. When nothing is selected or a root node is selected,
        /// only the name is cleared and Add is disabled, while the ID and position keep their last
        /// values.
        /// </summary>
        private void treeViewRecipe_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode selectedNode = this.treeViewRecipe.SelectedNode;
            // If a node other than the top node is selected, set the Unit Procedure name and
            // enable the add button to allow the operation to be added.
            if (selectedNode != null && selectedNode.Parent != null)
            {
                m_strUnitProcedureName = selectedNode.Parent.Text;
                m_strUnitProcedureID = selectedNode.Parent.Name;
                // Index is the zero-based position among the parent's child nodes; for example, it
                // is 2 when the third operation under a unit procedure is selected.
                m_iOperationPosition = selectedNode.Index;
                this.buttonAdd.Enabled = true;
            }
                // otherwise, disable the add button
            else
            {
                m_strUnitProcedureName = "";
                this.buttonAdd.Enabled = false;
            }
        }
	}
}
