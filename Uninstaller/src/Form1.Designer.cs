namespace Uninstaller
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.TxtBxPassword = new System.Windows.Forms.TextBox();
            this.LblAdmin = new System.Windows.Forms.Label();
            this.LblFirst = new System.Windows.Forms.Label();
            this.BtnNext = new System.Windows.Forms.Button();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.LblSecond = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.BtnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // TxtBxPassword
            // 
            this.TxtBxPassword.Location = new System.Drawing.Point(205, 118);
            this.TxtBxPassword.Name = "TxtBxPassword";
            this.TxtBxPassword.Size = new System.Drawing.Size(131, 20);
            this.TxtBxPassword.TabIndex = 0;
            this.TxtBxPassword.UseSystemPasswordChar = true;
            this.TxtBxPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtBxPassword_KeyUp);
            // 
            // LblAdmin
            // 
            this.LblAdmin.AutoSize = true;
            this.LblAdmin.BackColor = System.Drawing.Color.Transparent;
            this.LblAdmin.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblAdmin.Location = new System.Drawing.Point(20, 122);
            this.LblAdmin.Name = "LblAdmin";
            this.LblAdmin.Size = new System.Drawing.Size(179, 16);
            this.LblAdmin.TabIndex = 1;
            this.LblAdmin.Text = "Administrator Password :";
            // 
            // LblFirst
            // 
            this.LblFirst.AutoSize = true;
            this.LblFirst.BackColor = System.Drawing.Color.Transparent;
            this.LblFirst.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblFirst.Location = new System.Drawing.Point(20, 28);
            this.LblFirst.Name = "LblFirst";
            this.LblFirst.Size = new System.Drawing.Size(443, 17);
            this.LblFirst.TabIndex = 4;
            this.LblFirst.Text = "Please enter the administrator's password in oder to continue uninstallation";
            // 
            // BtnNext
            // 
            this.BtnNext.Location = new System.Drawing.Point(295, 168);
            this.BtnNext.Name = "BtnNext";
            this.BtnNext.Size = new System.Drawing.Size(75, 23);
            this.BtnNext.TabIndex = 1;
            this.BtnNext.Text = "Next";
            this.BtnNext.UseVisualStyleBackColor = true;
            this.BtnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(416, 168);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(75, 23);
            this.BtnCancel.TabIndex = 2;
            this.BtnCancel.Text = "Cancel";
            this.BtnCancel.UseVisualStyleBackColor = true;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // LblSecond
            // 
            this.LblSecond.AutoSize = true;
            this.LblSecond.BackColor = System.Drawing.Color.Transparent;
            this.LblSecond.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblSecond.Location = new System.Drawing.Point(20, 57);
            this.LblSecond.Name = "LblSecond";
            this.LblSecond.Size = new System.Drawing.Size(246, 17);
            this.LblSecond.TabIndex = 5;
            this.LblSecond.Text = "Press Next to continue or Cancel to stop";
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new System.Drawing.Point(81, 77);
            this.ProgressBar.Maximum = 10;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(346, 23);
            this.ProgressBar.Step = 5;
            this.ProgressBar.TabIndex = 7;
            this.ProgressBar.Visible = false;
            // 
            // BtnClose
            // 
            this.BtnClose.Location = new System.Drawing.Point(464, 12);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(27, 23);
            this.BtnClose.TabIndex = 6;
            this.BtnClose.Text = "X";
            this.BtnClose.UseVisualStyleBackColor = true;
            this.BtnClose.Visible = false;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(514, 206);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.BtnClose);
            this.Controls.Add(this.LblSecond);
            this.Controls.Add(this.BtnCancel);
            this.Controls.Add(this.BtnNext);
            this.Controls.Add(this.LblFirst);
            this.Controls.Add(this.LblAdmin);
            this.Controls.Add(this.TxtBxPassword);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "USB Pratirodh Single PC Version Uninstall";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox TxtBxPassword;
        private System.Windows.Forms.Label LblAdmin;
        private System.Windows.Forms.Label LblFirst;
        private System.Windows.Forms.Button BtnNext;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Label LblSecond;
        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.Windows.Forms.Button BtnClose;
    }
}
