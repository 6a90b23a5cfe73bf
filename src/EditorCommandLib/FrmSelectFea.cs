/*
 * Presents a fixed-size dialog for choosing which of two features should supply attributes, or
 * neither. The constructor stores both features and the map. The Load handler fills the list with
 * three entries and selects the first. Each selection change then copies the list index into the
 * public m_ReturnModel, which is readable once the dialog closes through OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace IXVOTEC.TELVOZO.EditorCommandLib
{
	public class FrmSelectFea : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button CmdCancel;
		private System.Windows.Forms.Button CmdOK;		
		private System.Windows.Forms.ListBox LstSelectFea;
		private IMap m_Map;
		private IFeature m_FeaA;
		private IFeature m_FeaB;
		//0 fea1; 1 fea2;2 none属性
		public int m_ReturnModel;

		#region Dispose
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

		#region Windows 窗体设计器代码

		private void InitializeComponent()
		{
			this.CmdCancel = new System.Windows.Forms.Button();
			this.CmdOK = new System.Windows.Forms.Button();
			this.LstSelectFea = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// CmdCancel
			// 
			this.CmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CmdCancel.Location = new System.Drawing.Point(103, 79);
			this.CmdCancel.Name = "CmdCancel";
			this.CmdCancel.Size = new System.Drawing.Size(58, 22);
			this.CmdCancel.TabIndex = 5;
			this.CmdCancel.Text = "取消";
			// 
			// CmdOK
			// 
			this.CmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.CmdOK.Location = new System.Drawing.Point(37, 79);
			this.CmdOK.Name = "CmdOK";
			this.CmdOK.Size = new System.Drawing.Size(58, 22);
			this.CmdOK.TabIndex = 4;
			this.CmdOK.Text = "确定";
			// 
			// LstSelectFea
			// 
			this.LstSelectFea.ItemHeight = 12;
			this.LstSelectFea.Location = new System.Drawing.Point(1, 3);
			this.LstSelectFea.Name = "LstSelectFea";
			this.LstSelectFea.Size = new System.Drawing.Size(166, 64);
			this.LstSelectFea.TabIndex = 3;
			this.LstSelectFea.SelectedIndexChanged += new System.EventHandler(this.LstSelectFea_SelectedIndexChanged);
			// 
			// FrmSelectFea
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(170, 110);
			this.ControlBox = false;
			this.Controls.Add(this.CmdCancel);
			this.Controls.Add(this.CmdOK);
			this.Controls.Add(this.LstSelectFea);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FrmSelectFea";
			this.Text = "选择需要取得属性的巷道";
			this.Load += new System.EventHandler(this.FrmSelectFea_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region 变量申明
		private System.ComponentModel.IContainer components = null;

		#endregion

		#region 自定义成员
		public FrmSelectFea(ESRI.ArcGIS.Geodatabase.IFeature pFea1,
			ESRI.ArcGIS.Geodatabase.IFeature pFea2,
			ESRI.ArcGIS.Carto.IMap pMap)
		{		
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
			m_Map=pMap;
			m_FeaA=pFea1;
			m_FeaB=pFea2;
		}		


		private void LstSelectFea_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//0 fea1; 1 fea2;2 none属性
			m_ReturnModel=LstSelectFea.SelectedIndex;
		}

		private void FrmSelectFea_Load(object sender, System.EventArgs e)
		{
			InitCtrl();
		}

		#region 自定义函数
		/// <summary>
		/// The order of these Adds defines the m_ReturnModel values, so reordering them changes
		/// what each index means.
		/// </summary>
		private void InitCtrl()
		{
			LstSelectFea.Items.Clear();
			LstSelectFea.Items.Add("巷道A属性信息");
			LstSelectFea.Items.Add("巷道B属性信息");
			LstSelectFea.Items.Add("无属性信息");
			// Assigning index 0 raises SelectedIndexChanged, so m_ReturnModel is 0 even if the
			// user never clicks.
			LstSelectFea.SelectedIndex=0;			
		}
		#endregion
		#endregion
	}
}
