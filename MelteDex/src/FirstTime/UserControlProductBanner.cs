using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelteDex.FirstTime
{
    /// <summary>
    /// The product's top banner: product name on the left, company logo on the right, and, when
    /// asked for, the banner's close box, which closes the hosting form. The parameterless
    /// constructor is the one the sign-in dialog creates (FacebookThread.SetBanner).
    /// </summary>
    public class UserControlProductBanner : UserControl
    {
        public UserControlProductBanner()
            : this(false)
        {
        }

        public UserControlProductBanner(bool showClose)
        {
            this.Name = "UserControlProductBanner";
            this.Size = new Size(583, 53);
            this.Dock = DockStyle.Fill;
            this.BackgroundImage = SelvaZo.Properties.Resources.topbanner_midgrad;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            this.Controls.Add(picture(SelvaZo.Properties.Resources.topbanner_CP_logo, ImageLayout.Zoom, 150, DockStyle.Right));
            this.Controls.Add(picture(SelvaZo.Properties.Resources.topbanner_left, ImageLayout.Stretch, 230, DockStyle.Left));

            if (showClose)
            {
                PictureBox close = picture(SelvaZo.Properties.Resources.topbanner_close_btn, ImageLayout.Center, 30, DockStyle.Right);
                close.Cursor = Cursors.Hand;
                close.Click += delegate(object sender, EventArgs e) { FindForm().Close(); };
                this.Controls.Add(close);
            }
        }

        private static PictureBox picture(Image image, ImageLayout layout, int width, DockStyle dock)
        {
            PictureBox box = new PictureBox();
            box.BackgroundImage = image;
            box.BackgroundImageLayout = layout;
            box.Size = new Size(width, 53);
            box.Dock = dock;
            box.BackColor = Color.Transparent;
            return box;
        }
    }
}
