// Stand-in for the client's icon list (PELDEBEX.Client.Icon, absent): blank placeholder images.
using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Icon
{
    public static class ControlIconList
    {
        public const string Category = "Category";
        public const string Project = "Project";

        private static ImageList s_imageList;

        public static ImageList ImageList
        {
            get
            {
                if (s_imageList == null)
                {
                    var list = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
                    list.Images.Add(Category, new Bitmap(16, 16));
                    list.Images.Add(Project, new Bitmap(16, 16));
                    s_imageList = list;
                }
                return s_imageList;
            }
        }
    }
}
