namespace ElraLor.LiveSync.Revit.Dialogs;

partial class DialogOptionsLive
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
            this.InsertionPoint = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.CameraSyncOnStart = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // InsertionPoint
            // 
            this.InsertionPoint.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.InsertionPoint.FormattingEnabled = true;
            this.InsertionPoint.Items.AddRange(new object[] {
            "Base Point (project north)",
            "Survey Point (true north)"});
            this.InsertionPoint.Location = new System.Drawing.Point(115, 48);
            this.InsertionPoint.Name = "InsertionPoint";
            this.InsertionPoint.Size = new System.Drawing.Size(170, 21);
            this.InsertionPoint.TabIndex = 2;
            this.toolTip1.SetToolTip(this.InsertionPoint, "Defines insertion point of object in Lumion");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Insertion Point:";
            this.toolTip1.SetToolTip(this.label1, "Defines insertion point of object in Lumion");
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(35, 110);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(95, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(145, 110);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(95, 23);
            this.button2.TabIndex = 5;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new System.Drawing.Point(12, 12);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(212, 20);
            this.label3.TabIndex = 0;
            this.label3.Text = "Lumion LiveSync settings";
            // 
            // CameraSyncOnStart
            // 
            this.CameraSyncOnStart.Location = new System.Drawing.Point(16, 75);
            this.CameraSyncOnStart.Name = "CameraSyncOnStart";
            this.CameraSyncOnStart.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.CameraSyncOnStart.Size = new System.Drawing.Size(200, 20);
            this.CameraSyncOnStart.TabIndex = 3;
            this.CameraSyncOnStart.Text = "Camera sync on start";
            this.toolTip1.SetToolTip(this.CameraSyncOnStart, "Start camera sync on start");
            this.CameraSyncOnStart.UseVisualStyleBackColor = true;
            // 
            // DialogOptionsLive
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(284, 146);
            this.Controls.Add(this.CameraSyncOnStart);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.InsertionPoint);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogOptionsLive";
            this.ShowInTaskbar = false;
            this.Text = "Lumion LiveSync";
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

    public System.Windows.Forms.ComboBox InsertionPoint;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.CheckBox CameraSyncOnStart;
}
