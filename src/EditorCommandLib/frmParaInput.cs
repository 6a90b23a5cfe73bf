/*
 * Modal dialog that asks for one number between a minimum and a maximum given to the constructor.
 * OK stores the value and closes the dialog only when the text parses and lies inside the bounds.
 * Callers read InputNum after ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
	/// <summary>
	/// 参数输入窗口:输入值须在 (最小值, 最大值) 范围内
	/// </summary>
	public class frmParaInput : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button CmdCancel;
		private System.Windows.Forms.Button CmdOK;
		private System.Windows.Forms.TextBox TxtInput;
		public System.Windows.Forms.Label LabelParmName;
		public System.Windows.Forms.Label LabelRange;
		public System.Windows.Forms.Label LabelRemark;
		private double m_MinValue;
		private double m_MaxValue;
		private double m_InputNum;

		#region Windows 窗体设计器代码
		private void InitializeComponent()
		{
			this.CmdCancel = new System.Windows.Forms.Button();
			this.CmdOK = new System.Windows.Forms.Button();
			this.TxtInput = new System.Windows.Forms.TextBox();
			this.LabelParmName = new System.Windows.Forms.Label();
			this.LabelRange = new System.Windows.Forms.Label();
			this.LabelRemark = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.LabelParmName.Location = new System.Drawing.Point(8, 12);
			this.LabelParmName.Size = new System.Drawing.Size(80, 20);
			this.TxtInput.Location = new System.Drawing.Point(90, 9);
			this.TxtInput.Name = "TxtInput";
			this.TxtInput.Size = new System.Drawing.Size(100, 21);
			this.LabelRange.Location = new System.Drawing.Point(90, 34);
			this.LabelRange.Size = new System.Drawing.Size(150, 20);
			this.LabelRemark.Location = new System.Drawing.Point(8, 56);
			this.LabelRemark.Size = new System.Drawing.Size(240, 20);
			this.CmdOK.Location = new System.Drawing.Point(60, 82);
			this.CmdOK.Name = "CmdOK";
			this.CmdOK.Size = new System.Drawing.Size(58, 26);
			this.CmdOK.Text = "确定";
			this.CmdOK.Click += new System.EventHandler(this.CmdOK_Click);
			this.CmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CmdCancel.Location = new System.Drawing.Point(130, 82);
			this.CmdCancel.Name = "CmdCancel";
			this.CmdCancel.Size = new System.Drawing.Size(58, 26);
			this.CmdCancel.Text = "取消";
			this.AcceptButton = this.CmdOK;
			this.CancelButton = this.CmdCancel;
			this.ClientSize = new System.Drawing.Size(250, 116);
			this.Controls.Add(this.LabelParmName);
			this.Controls.Add(this.TxtInput);
			this.Controls.Add(this.LabelRange);
			this.Controls.Add(this.LabelRemark);
			this.Controls.Add(this.CmdOK);
			this.Controls.Add(this.CmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "frmParaInput";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public frmParaInput(double MinValue, double MaxValue)
		{
			InitializeComponent();
			m_MinValue = MinValue;
			m_MaxValue = MaxValue;
		}

		/// <summary>
		/// 输入的参数值
		/// </summary>
		public double InputNum
		{
			get { return m_InputNum; }
		}

		private void CmdOK_Click(object sender, System.EventArgs e)
		{
			double dValue;
			// Both bounds are excluded. With a range of 0 to 10, "0" and "10" are rejected just
			// like "abc", while "9.5" is accepted. Parsing uses the current culture.
			if (!double.TryParse(TxtInput.Text, out dValue) || dValue <= m_MinValue || dValue >= m_MaxValue)
			{
				MessageBox.Show("请输入范围内的数值!", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			m_InputNum = dValue;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}
	}
}
