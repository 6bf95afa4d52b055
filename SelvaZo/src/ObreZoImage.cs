using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace SelvaZo
{
    /// <summary>
    /// A user's, group's or app's picture: its remote URL and the file it was downloaded to in the
    /// images folder. An empty fileName means it is not downloaded yet.
    /// </summary>
    public class ObreZoImage : DataObject
    {
        public bool isBigger;
        public long id;
        public eObjectType idType;
        public string imgURL;
        public string fileName;

        public ObreZoImage()
            : base("image")
        {
            imgURL = string.Empty;
            fileName = string.Empty;
        }

        public static string ImagesFolder
        {
            get { return AppGeneralInfo.DataFolder() + "images\\"; }
        }

        /// <summary>
        /// Downloads the picture, on a pool thread when async, and records it in the repository,
        /// also when the download fails, so it is tried again later.
        /// </summary>
        public void loadImage(bool async)
        {
            if (async)
                ThreadPool.QueueUserWorkItem(delegate { download(); });
            else
                download();
        }

        private void download()
        {
            try
            {
                string name = id.ToString() + (isBigger ? "_large" : "_square") + ".img";
                fileName = string.Empty;
                if (!string.IsNullOrEmpty(imgURL))
                {
                    Directory.CreateDirectory(ImagesFolder);
                    using (Bitmap bmp = FacebookUtils.downloadBitmap(imgURL, ImagesFolder + name))
                    {
                        if (bmp != null)
                            fileName = name;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Debug(ex);
            }
            FacebookThread.repository.appendImage(this);
        }

        protected internal override void updateDataToXml()
        {
            init();
            setData("id", id.ToString());
            setData("id_type", idType.ToString());
            setData("is_big", isBigger.ToString());
            setData("img_url", imgURL);
            setData("file", fileName);
        }

        protected internal override void updateDataFromXml()
        {
            id = long.Parse(getData("id"));
            Enum.TryParse(getData("id_type"), out idType);
            bool.TryParse(getData("is_big"), out isBigger);
            imgURL = getData("img_url");
            fileName = getData("file");
            ClearXMLData();
        }
    }
}
