/*
 * Turns a System.Drawing.Image into an OLE IPictureDisp by subclassing AxHost to reach its
 * protected static converter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PDFCourier
{
    public sealed class ConvertImage : AxHost
    {
        private ConvertImage() : base(null) { } 

        public static stdole.IPictureDisp Convert(Image image)
        {
            return (stdole.IPictureDisp)
                GetIPictureDispFromPicture(image);
        }
    }
}
