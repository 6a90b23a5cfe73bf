/*
 * Small tool window with an X and a Y text box, which callers fill and read as doubles through
 * CoorX and CoorY.
 */
using System;
using System.Windows.Forms;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
	/// <summary>
	/// 坐标输入窗口:绘制弧线时输入弧线上一点的坐标
	/// </summary>
	public class frmPointCoor : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Button OKBUTTON;
		private System.Windows.Forms.Label LblX;
		private System.Windows.Forms.Label LblY;
		private System.Windows.Forms.TextBox TxtX;
		private System.Windows.Forms.TextBox TxtY;

		#region Windows 窗体设计器代码
		private void InitializeComponent()
		{
			this.OKBUTTON = new System.Windows.Forms.Button();
			this.LblX = new System.Windows.Forms.Label();
			this.LblY = new System.Windows.Forms.Label();
			this.TxtX = new System.Windows.Forms.TextBox();
			this.TxtY = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.LblX.Location = new System.Drawing.Point(8, 12);
			this.LblX.Size = new System.Drawing.Size(30, 20);
			this.LblX.Text = "X:";
			this.TxtX.Location = new System.Drawing.Point(40, 9);
			this.TxtX.Name = "TxtX";
			this.TxtX.Size = new System.Drawing.Size(120, 21);
			this.LblY.Location = new System.Drawing.Point(8, 39);
			this.LblY.Size = new System.Drawing.Size(30, 20);
			this.LblY.Text = "Y:";
			this.TxtY.Location = new System.Drawing.Point(40, 36);
			this.TxtY.Name = "TxtY";
			this.TxtY.Size = new System.Drawing.Size(120, 21);
			this.OKBUTTON.Location = new System.Drawing.Point(56, 66);
			this.OKBUTTON.Name = "OKBUTTON";
			this.OKBUTTON.Size = new System.Drawing.Size(66, 26);
			this.OKBUTTON.Text = "确定";
			this.ClientSize = new System.Drawing.Size(170, 100);
			this.Controls.Add(this.LblX);
			this.Controls.Add(this.TxtX);
			this.Controls.Add(this.LblY);
			this.Controls.Add(this.TxtY);
			this.Controls.Add(this.OKBUTTON);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "frmPointCoor";
			this.ShowInTaskbar = false;
			this.Text = "点坐标";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public frmPointCoor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// X坐标,输入无法识别时为0
		/// </summary>
		public double CoorX
		{
			get { return ParseCoor(TxtX.Text); }
			// The text keeps three decimals, so a value read back is rounded. Setting 1.23456
			// shows "1.235", and the getter then returns 1.235.
			set { TxtX.Text = value.ToString("0.000"); }
		}

		/// <summary>
		/// Y坐标,输入无法识别时为0
		/// </summary>
		public double CoorY
		{
			get { return ParseCoor(TxtY.Text); }
			set { TxtY.Text = value.ToString("0.000"); }
		}

		private static double ParseCoor(string strValue)
		{
			double dValue;
			return double.TryParse(strValue, out dValue) ? dValue : 0;
		}
	}
}
