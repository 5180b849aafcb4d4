using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Matrox.PowerDesk
{
	/// <summary>
	/// Summary description for FormResults.
	/// </summary>
	internal class FormResults : Form
	{
		private TreeView treeView1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		/// <summary>
		/// The root node is added as is, not copied. A TreeNode can sit in only one tree at a time.
		/// </summary>
		public FormResults(TreeNode root)
		{
			InitializeComponent();

			if( root != null )
			{
				treeView1.Nodes.Add( root );
			}
			else
			{
				// A null root means Result was asked for while stamps were still open.
				treeView1.Nodes.Add( "Not all opened nodes have been closed" );
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.ImageIndex = -1;
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(496, 462);
			this.treeView1.TabIndex = 0;
			// 
			// FormResults
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(496, 462);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.treeView1});
			this.Name = "FormResults";
			this.Text = "Profiling Results";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
