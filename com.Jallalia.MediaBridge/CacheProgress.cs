/*
 * Shows a progress window while the media library is being cached. It has a picture banner, a
 * progress bar and a status line, uses a wait cursor and has no control box. Callers set Min, Max
 * and StepSize, then call Increment and set Message as the work goes on.
 */
using System.Data.OleDb;
using System.Drawing;



using ADOX;
using System.Windows.Forms;



namespace com.Jallalia.MediaBridge
{
	public class CacheProgress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;

		public CacheProgress()
		{
			InitializeComponent();
		}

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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CacheProgress));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(402, 50);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(9, 56);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(384, 23);
			this.progressBar1.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 23);
			this.label1.TabIndex = 2;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CacheProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 128);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.pictureBox1);
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "CacheProgress";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Caching Media Library For Faster Navigation";
			this.ResumeLayout(false);

		}

		#endregion

		public int Min
		{
			get
			{
				return progressBar1.Minimum;  
			}

			set
			{
				progressBar1.Minimum = value;
			}
		}

		public int Max
		{
			get
			{
				return progressBar1.Maximum;
			}

			set
			{
				progressBar1.Maximum = value;
			}
		}

		public string Message
		{
			get
			{
				return label1.Text;
			}

			set
			{
				// Update repaints the label at once, so the new text appears even while the caller
				// keeps the UI thread busy and no window messages are pumped.
				label1.Text = value;
				label1.Update();
			}
		}

		public int StepSize
		{
			get
			{
				return progressBar1.Step;
			}

			set
			{
				progressBar1.Step = value;
			}
		}

		public void Increment(int val)
		{
			// Adds val directly rather than StepSize. Update forces the repaint for the same
			// reason as in Message.
			progressBar1.Increment(val);
			progressBar1.Update();
		}
	}
}
