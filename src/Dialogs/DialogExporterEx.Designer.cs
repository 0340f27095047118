namespace ElraLor.LiveSync.Revit.Dialogs;

partial class DialogExporterEx
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
        if ( disposing && ( components != null ) )
        {
            components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.label3 = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.FilePath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.InsertionPoint = new System.Windows.Forms.ComboBox();
            this.ExportNodes = new System.Windows.Forms.CheckBox();
            this.ExportLights = new System.Windows.Forms.CheckBox();
            this.ExportFaces = new System.Windows.Forms.CheckBox();
            this.ExportEdges = new System.Windows.Forms.CheckBox();
            this.SkipInteriorDetails = new System.Windows.Forms.CheckBox();
            this.CollectTextures = new System.Windows.Forms.CheckBox();
            this.EmbedTextures = new System.Windows.Forms.CheckBox();
            this.StrictMode = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new System.Drawing.Point(12, 12);
            this.label3.Name = "label3";
            this.label3.TabIndex = 0;
            this.label3.Text = "COLLADA export";
            // 
            // labelFile
            // 
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(13, 52);
            this.labelFile.Name = "labelFile";
            this.labelFile.TabIndex = 1;
            this.labelFile.Text = "File:";
            // 
            // FilePath
            // 
            this.FilePath.Location = new System.Drawing.Point(115, 48);
            this.FilePath.Name = "FilePath";
            this.FilePath.Size = new System.Drawing.Size(250, 20);
            this.FilePath.TabIndex = 2;
            this.toolTip1.SetToolTip(this.FilePath, "The COLLADA file to write");
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(371, 46);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 80);
            this.label1.Name = "label1";
            this.label1.TabIndex = 4;
            this.label1.Text = "Insertion Point:";
            this.toolTip1.SetToolTip(this.label1, "Defines insertion point of the model");
            // 
            // InsertionPoint
            // 
            this.InsertionPoint.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.InsertionPoint.FormattingEnabled = true;
            this.InsertionPoint.Items.AddRange(new object[] {
            "Base Point (project north)",
            "Survey Point (true north)"});
            this.InsertionPoint.Location = new System.Drawing.Point(115, 76);
            this.InsertionPoint.Name = "InsertionPoint";
            this.InsertionPoint.Size = new System.Drawing.Size(170, 21);
            this.InsertionPoint.TabIndex = 5;
            this.toolTip1.SetToolTip(this.InsertionPoint, "Defines insertion point of the model");
            // 
            // ExportNodes
            // 
            this.ExportNodes.Location = new System.Drawing.Point(16, 106);
            this.ExportNodes.Name = "ExportNodes";
            this.ExportNodes.Size = new System.Drawing.Size(300, 20);
            this.ExportNodes.TabIndex = 6;
            this.ExportNodes.Text = "Export nodes";
            this.ExportNodes.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.ExportNodes, "Export one node per element");
            // 
            // ExportLights
            // 
            this.ExportLights.Location = new System.Drawing.Point(16, 129);
            this.ExportLights.Name = "ExportLights";
            this.ExportLights.Size = new System.Drawing.Size(300, 20);
            this.ExportLights.TabIndex = 7;
            this.ExportLights.Text = "Export lights";
            this.ExportLights.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.ExportLights, "Export the lights of the model");
            // 
            // ExportFaces
            // 
            this.ExportFaces.Location = new System.Drawing.Point(16, 152);
            this.ExportFaces.Name = "ExportFaces";
            this.ExportFaces.Size = new System.Drawing.Size(300, 20);
            this.ExportFaces.TabIndex = 8;
            this.ExportFaces.Text = "Export faces and meshes";
            this.ExportFaces.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.ExportFaces, "Export meshes and faces from the model");
            // 
            // ExportEdges
            // 
            this.ExportEdges.Location = new System.Drawing.Point(16, 175);
            this.ExportEdges.Name = "ExportEdges";
            this.ExportEdges.Size = new System.Drawing.Size(300, 20);
            this.ExportEdges.TabIndex = 9;
            this.ExportEdges.Text = "Export edges";
            this.ExportEdges.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.ExportEdges, "Export edges from the model");
            // 
            // SkipInteriorDetails
            // 
            this.SkipInteriorDetails.Location = new System.Drawing.Point(16, 198);
            this.SkipInteriorDetails.Name = "SkipInteriorDetails";
            this.SkipInteriorDetails.Size = new System.Drawing.Size(300, 20);
            this.SkipInteriorDetails.TabIndex = 10;
            this.SkipInteriorDetails.Text = "Skip interior details";
            this.SkipInteriorDetails.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.SkipInteriorDetails, "Leave out small interior elements");
            // 
            // CollectTextures
            // 
            this.CollectTextures.Location = new System.Drawing.Point(16, 221);
            this.CollectTextures.Name = "CollectTextures";
            this.CollectTextures.Size = new System.Drawing.Size(300, 20);
            this.CollectTextures.TabIndex = 11;
            this.CollectTextures.Text = "Collect textures beside the file";
            this.CollectTextures.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.CollectTextures, "Copy the texture images next to the .dae file");
            // 
            // EmbedTextures
            // 
            this.EmbedTextures.Location = new System.Drawing.Point(16, 244);
            this.EmbedTextures.Name = "EmbedTextures";
            this.EmbedTextures.Size = new System.Drawing.Size(300, 20);
            this.EmbedTextures.TabIndex = 12;
            this.EmbedTextures.Text = "Embed textures in the file";
            this.EmbedTextures.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.EmbedTextures, "Store the texture images inside the .dae file");
            // 
            // StrictMode
            // 
            this.StrictMode.Location = new System.Drawing.Point(16, 267);
            this.StrictMode.Name = "StrictMode";
            this.StrictMode.Size = new System.Drawing.Size(300, 20);
            this.StrictMode.TabIndex = 13;
            this.StrictMode.Text = "Strict COLLADA";
            this.StrictMode.UseVisualStyleBackColor = true;
            this.toolTip1.SetToolTip(this.StrictMode, "Write strictly standard COLLADA");
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(240, 302);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(95, 23);
            this.buttonOK.TabIndex = 14;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(351, 302);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(95, 23);
            this.button2.TabIndex = 15;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // DialogExporterEx
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(460, 338);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.StrictMode);
            this.Controls.Add(this.EmbedTextures);
            this.Controls.Add(this.CollectTextures);
            this.Controls.Add(this.SkipInteriorDetails);
            this.Controls.Add(this.ExportEdges);
            this.Controls.Add(this.ExportFaces);
            this.Controls.Add(this.ExportLights);
            this.Controls.Add(this.ExportNodes);
            this.Controls.Add(this.InsertionPoint);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.FilePath);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogExporterEx";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "COLLADA export";
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label labelFile;
    public System.Windows.Forms.TextBox FilePath;
    private System.Windows.Forms.Button buttonBrowse;
    private System.Windows.Forms.Label label1;
    public System.Windows.Forms.ComboBox InsertionPoint;
    public System.Windows.Forms.CheckBox ExportNodes;
    public System.Windows.Forms.CheckBox ExportLights;
    public System.Windows.Forms.CheckBox ExportFaces;
    public System.Windows.Forms.CheckBox ExportEdges;
    public System.Windows.Forms.CheckBox SkipInteriorDetails;
    public System.Windows.Forms.CheckBox CollectTextures;
    public System.Windows.Forms.CheckBox EmbedTextures;
    public System.Windows.Forms.CheckBox StrictMode;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.ToolTip toolTip1;
}
