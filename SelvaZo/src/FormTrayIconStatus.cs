/*
 * A borderless, topmost popup near the tray that shows status text and group progress from a
 * background data fetch. The constructor sizes and places it above the taskbar of the screen under
 * the cursor and marks it closed. The Load handler clears that flag and pulls progress once, and
 * later calls to update keep copying the shared results' text and counters into the controls.
 * Three status texts that stay for more than 3 seconds hide the form through the close handler,
 * which also sets IsClosed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace SelvaZo
{
	public class FormTrayIconStatus : System.Windows.Forms.Form
	{
		private ComponentResourceManager resourceManager;
		private Image loaderImage;
		/// <summary>
		/// DateTime.MinValue means no auto-hide timer is running; any other value is the UTC time a
		/// matching text first appeared.
		/// </summary>
		private DateTime autoHideStart;
		private IContainer components;
		private System.Windows.Forms.RichTextBox txtStatus;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lblAddInfo;
		private System.Windows.Forms.Panel topBanner;
		private System.Windows.Forms.PictureBox topBannerLeft;
		private System.Windows.Forms.PictureBox cpLogo;
		private System.Windows.Forms.PictureBox pbLoader;
		/// <summary>
		/// True from construction until Load runs, and again after the close button or an
		/// auto-hide; only the Load handler sets it back to false.
		/// </summary>
		private bool isClosed;
		public FormTrayIconStatus()
		{
			// Must run first: the placement below reads the form size set here, and the following
			// lines use the controls created here.
			this.InitializeComponent();
			this.loaderImage = global::SelvaZo.Properties.Resources.loader_circle;
			this.resourceManager = new ComponentResourceManager(typeof(global::SelvaZo.FormTrayIconStatus));
			this.txtStatus.Text = "Gathering data from " + global::SelvaZo.Properties.Resources.ProductNameUI + '.';
			this.progressBar.Visible = false;
			this.pbLoader.Visible = false;
			Screen screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
			int taskbarHeight = screen.Bounds.Height - screen.WorkingArea.Height;
			// Docks the form's bottom-right corner just above the taskbar. With 1080 px bounds and
			// a 1040 px working area, the taskbar is 40 px and the bottom edge sits 40 px above
			// the screen's bottom.
			this.SetBounds(screen.Bounds.X + screen.Bounds.Width - base.Width, screen.Bounds.Y + screen.Bounds.Height - base.Height - taskbarHeight, base.Width, base.Height);
			// Stays marked closed until the Load handler runs.
			this.IsClosed = true;
			this.autoHideStart = DateTime.MinValue;
		}
		public bool IsClosed
		{
			get
			{
				return this.isClosed;
			}
			set
			{
				this.isClosed = value;
			}
		}
		public void hideExitButton()
		{
			this.btnClose.Visible = false;
		}
		public void showExitButton()
		{
			this.btnClose.Visible = true;
		}
		public void setNewPosition(Point location)
		{
			Screen screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
			// Moves the form only when the point lies above the working area's bottom. The form
			// is placed left of the point by its own width, the icon width and 3 px, and centred
			// vertically on it.
			if (location.Y <= screen.WorkingArea.Bottom)
			{
				base.Left = location.X - base.Width - global::SelvaZo.Properties.Resources.product_icon.Width - 3;
				base.Top = location.Y - base.Height / 2;
			}
		}
		/// <summary>
		/// The right edge goes to location.X and the bottom to the working area's bottom;
		/// location.Y is not read.
		/// </summary>
		public void updateLocation(Point location)
		{
			base.Left = location.X - base.Width;
			Screen screen = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position);
			int taskbarHeight = screen.Bounds.Height - screen.WorkingArea.Height;
			int workingAreaBottom = screen.WorkingArea.Top + screen.WorkingArea.Height;
			base.Top = workingAreaBottom - base.Height;
			// Zero means the working area fills the screen, so no taskbar height is available. The
			// form is raised one caption-plus-border row, plus one row per such height between the
			// cursor and the bottom. With 27 px rows and the cursor 54 px above the bottom, that
			// is 3 rows, or 81 px.
			if (taskbarHeight == 0)
			{
				int rowHeight = System.Windows.Forms.SystemInformation.CaptionHeight + System.Windows.Forms.SystemInformation.FrameBorderSize.Height;
				int rows = 1;
				if (System.Windows.Forms.Cursor.Position.Y < workingAreaBottom)
				{
					rows = 1 + (workingAreaBottom - System.Windows.Forms.Cursor.Position.Y) / rowHeight;
				}
				base.Top -= rows * rowHeight;
			}
		}
		/// <summary>
		/// Text and progress come from one getProgress call; a null text keeps whatever text is
		/// already shown.
		/// </summary>
		public void update()
		{
			FacebookResults.ProgressInfo progressInfo;
			string text;
			FacebookThread.facebookResults.getProgress(out text, out progressInfo);
			if (text != null)
			{
				this.txtStatus.Text = text;
			}
			bool isAutoHideText = false;
			// Stays on any of these texts for more than 3 seconds hide the popup. The first tick
			// only records the start time.
			if (text != null && (text == "Logging in." || text == "Retrieving news and profile data." || text.StartsWith("Finished with errors.")))
			{
				if (this.autoHideStart == DateTime.MinValue)
				{
					this.autoHideStart = DateTime.UtcNow;
				}
				else if (DateTime.UtcNow.Subtract(this.autoHideStart).TotalSeconds > 3.0)
				{
					this.btnClose_Click(null, null);
					this.autoHideStart = DateTime.MinValue;
				}
				isAutoHideText = true;
			}
			else
			{
				// Any other text restarts the auto-hide timer.
				this.autoHideStart = DateTime.MinValue;
			}
			// The loader picture is hidden once counters exist or an auto-hide text is showing,
			// and no code in this class shows it again.
			if (progressInfo != null || isAutoHideText)
			{
				this.pbLoader.Visible = false;
			}
			// The group line and bar appear only while it is above zero and channelId is below downloads.
			if (progressInfo != null && progressInfo.progress > 0 && progressInfo.channelId < progressInfo.downloads)
			{
				// The label's text is set in every case, but the label is shown only when
				// currentDownload is non-empty. With progress 3 and downloads 10 it reads
				// "Analyzing group 3 of 10 (name)...".
				this.lblAddInfo.Visible = !string.IsNullOrEmpty(progressInfo.currentDownload);
				this.lblAddInfo.Text = "Analyzing group " + progressInfo.progress.ToString() + " of " + progressInfo.downloads.ToString() + " (" + progressInfo.currentDownload + ")...";
				this.progressBar.Style = ProgressBarStyle.Continuous;
				// Maximum is set before Value because ProgressBar rejects a Value above its
				// current Maximum.
				this.progressBar.Maximum = progressInfo.downloads;
				this.progressBar.Value = progressInfo.progress;
				this.progressBar.Visible = true;
				return;
			}
			// Null counters, zero progress or channelId at or above downloads hide both the label
			// and the bar.
			this.lblAddInfo.Visible = false;
			this.progressBar.Visible = false;
		}
		/// <summary>
		/// The flag is cleared before the first update, so an update that triggers an auto-hide can
		/// set it back to true.
		/// </summary>
		private void FormTrayIconStatus_Load(object sender, EventArgs e)
		{
			this.IsClosed = false;
			this.update();
		}
		/// <summary>
		/// Also called by update with null arguments. It only hides the form and does not dispose
		/// it, so the same instance can be shown again.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			base.Hide();
			this.IsClosed = true;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds a 272 by 142 borderless, topmost form that is hidden from the taskbar. Manual
		/// start position keeps the constructor's SetBounds placement, and the Click and Load
		/// handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(global::SelvaZo.FormTrayIconStatus));
			this.txtStatus = new System.Windows.Forms.RichTextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lblAddInfo = new System.Windows.Forms.Label();
			this.topBanner = new System.Windows.Forms.Panel();
			this.cpLogo = new System.Windows.Forms.PictureBox();
			this.topBannerLeft = new System.Windows.Forms.PictureBox();
			this.pbLoader = new System.Windows.Forms.PictureBox();
			this.topBanner.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.cpLogo).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.topBannerLeft).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.pbLoader).BeginInit();
			base.SuspendLayout();
			this.txtStatus.BackColor = System.Drawing.SystemColors.Window;
			this.txtStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtStatus.Cursor = System.Windows.Forms.Cursors.Default;
			this.txtStatus.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.txtStatus.Location = new System.Drawing.Point(12, 41);
			this.txtStatus.Name = "_txtStatus";
			this.txtStatus.ReadOnly = true;
			this.txtStatus.Size = new System.Drawing.Size(248, 62);
			this.txtStatus.TabIndex = 0;
			this.txtStatus.TabStop = false;
			this.txtStatus.Text = "";
			this.btnClose.BackColor = System.Drawing.Color.Transparent;
			this.btnClose.Font = new System.Drawing.Font("Tahoma", 6f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btnClose.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnClose.Location = new System.Drawing.Point(254, 4);
			this.btnClose.Name = "_btnClose";
			this.btnClose.Size = new System.Drawing.Size(16, 16);
			this.btnClose.TabIndex = 5;
			this.btnClose.Text = "x";
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.progressBar.Location = new System.Drawing.Point(13, 119);
			this.progressBar.Name = "_progressBar";
			this.progressBar.Size = new System.Drawing.Size(248, 15);
			this.progressBar.Step = 1;
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar.TabIndex = 6;
			this.lblAddInfo.AutoSize = true;
			this.lblAddInfo.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lblAddInfo.Location = new System.Drawing.Point(16, 103);
			this.lblAddInfo.Name = "_lblAddInfo";
			this.lblAddInfo.Size = new System.Drawing.Size(35, 13);
			this.lblAddInfo.TabIndex = 7;
			this.lblAddInfo.Text = "label1";
			this.topBanner.BackColor = System.Drawing.Color.Transparent;
			this.topBanner.BackgroundImage = global::SelvaZo.Properties.Resources.topbanner_midgrad;
			this.topBanner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.topBanner.Controls.Add(this.cpLogo);
			this.topBanner.Controls.Add(this.topBannerLeft);
			this.topBanner.Location = new System.Drawing.Point(1, 1);
			this.topBanner.Margin = new System.Windows.Forms.Padding(0);
			this.topBanner.Name = "topBanner";
			this.topBanner.Size = new System.Drawing.Size(270, 28);
			this.topBanner.TabIndex = 8;
			this.cpLogo.BackgroundImage = global::SelvaZo.Properties.Resources.topbanner_CP_logo;
			this.cpLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.cpLogo.Location = new System.Drawing.Point(157, -6);
			this.cpLogo.Name = "cpLogo";
			this.cpLogo.Size = new System.Drawing.Size(98, 35);
			this.cpLogo.TabIndex = 1;
			this.cpLogo.TabStop = false;
			this.topBannerLeft.BackgroundImage = global::SelvaZo.Properties.Resources.topbanner_left;
			this.topBannerLeft.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.topBannerLeft.Location = new System.Drawing.Point(0, -3);
			this.topBannerLeft.Name = "topBannerLeft";
			this.topBannerLeft.Size = new System.Drawing.Size(127, 32);
			this.topBannerLeft.TabIndex = 0;
			this.topBannerLeft.TabStop = false;
			this.pbLoader.Image = global::SelvaZo.Properties.Resources.loader_circle;
			this.pbLoader.Location = new System.Drawing.Point(12, 42);
			this.pbLoader.Name = "pbLoader";
			this.pbLoader.Size = new System.Drawing.Size(32, 32);
			this.pbLoader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbLoader.TabIndex = 9;
			this.pbLoader.TabStop = false;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = global::SelvaZo.Properties.Resources.status_background;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			base.ClientSize = new System.Drawing.Size(272, 142);
			base.ControlBox = false;
			base.Controls.Add(this.pbLoader);
			base.Controls.Add(this.progressBar);
			base.Controls.Add(this.lblAddInfo);
			base.Controls.Add(this.btnClose);
			base.Controls.Add(this.txtStatus);
			base.Controls.Add(this.topBanner);
			base.Cursor = System.Windows.Forms.Cursors.Default;
			this.DoubleBuffered = true;
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "FormTrayIconStatus";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "FormTrayIconStatus";
			base.TopMost = true;
			base.Load += new System.EventHandler(this.FormTrayIconStatus_Load);
			this.topBanner.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.cpLogo).EndInit();
			((System.ComponentModel.ISupportInitialize)this.topBannerLeft).EndInit();
			((System.ComponentModel.ISupportInitialize)this.pbLoader).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
