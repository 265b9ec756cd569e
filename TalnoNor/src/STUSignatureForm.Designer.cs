namespace TalnoNor
{
    partial class STUSignatureForm
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.SignPanel = new System.Windows.Forms.PictureBox();
            this.ConfirmButton = new System.Windows.Forms.Button();
            this.CancelSignButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.SignPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // DescriptionLabel
            // 
            this.DescriptionLabel.Location = new System.Drawing.Point(12, 9);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(640, 24);
            this.DescriptionLabel.TabIndex = 0;
            // 
            // SignPanel
            // 
            this.SignPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.SignPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SignPanel.Location = new System.Drawing.Point(12, 36);
            this.SignPanel.Name = "SignPanel";
            this.SignPanel.Size = new System.Drawing.Size(640, 384);
            this.SignPanel.TabIndex = 1;
            this.SignPanel.TabStop = false;
            // 
            // ConfirmButton
            // 
            this.ConfirmButton.Location = new System.Drawing.Point(486, 430);
            this.ConfirmButton.Name = "ConfirmButton";
            this.ConfirmButton.Size = new System.Drawing.Size(80, 30);
            this.ConfirmButton.TabIndex = 2;
            this.ConfirmButton.Text = "確認";
            this.ConfirmButton.Click += new System.EventHandler(this.ConfirmButton_Click);
            // 
            // CancelSignButton
            // 
            this.CancelSignButton.Location = new System.Drawing.Point(572, 430);
            this.CancelSignButton.Name = "CancelSignButton";
            this.CancelSignButton.Size = new System.Drawing.Size(80, 30);
            this.CancelSignButton.TabIndex = 3;
            this.CancelSignButton.Text = "取消";
            this.CancelSignButton.Click += new System.EventHandler(this.CancelSignButton_Click);
            // 
            // STUSignatureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(664, 472);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.SignPanel);
            this.Controls.Add(this.ConfirmButton);
            this.Controls.Add(this.CancelSignButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "STUSignatureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "STUSignatureForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.STUSignatureForm_FormClosed);
            this.Shown += new System.EventHandler(this.STUSignatureForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.SignPanel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label DescriptionLabel;
        private System.Windows.Forms.PictureBox SignPanel;
        private System.Windows.Forms.Button ConfirmButton;
        private System.Windows.Forms.Button CancelSignButton;
    }
}
