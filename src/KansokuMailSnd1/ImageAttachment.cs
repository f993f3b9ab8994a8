/*
 * Produces an image as a stream together with its media type, for attaching inline to HTML mail.
 * The image comes either from an in-memory Bitmap or from a file whose extension selects the
 * encoding. Reading imageStream has side effects: it sets type and can clear imagePath, so type
 * only means something after imageStream has been read. htmlBody always points at content ID
 * myImage, which the caller has to give the linked resource.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Mail;


namespace KansokuMailSnd1
{
    public class ImageAttachment
    {
        private string _mediaType = null;
        private string _imageFile = null;

        public string imagePath
        {
            get { return _imageFile; }
            set { _imageFile = value; }
        }

        private Bitmap _bmpmain = null;

        public Bitmap bmpmain
        {
            get { return _bmpmain; }
            set { _bmpmain = value; }
        }

        public string type
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }

        public string htmlBody
        {
            get
            {
                return @"<img src=""cid:myImage"">";
            }
        }

        public Stream imageStream
        {
            get
            {
                MemoryStream mStream;
                // The bitmap branch runs only when no path is set; a path wins even if the file is
                // missing, but a missing file clears the path below, so a later read falls back to
                // the bitmap.
                if ((_imageFile == null || _imageFile == "") && _bmpmain != null)
                {
                    _mediaType = "image/bmp";

                    mStream = new MemoryStream();
                    _bmpmain.Save(mStream, ImageFormat.Bmp);
                    mStream.Position = 0;

                    return mStream;
                }
                if (!System.IO.File.Exists(imagePath))
                {
                    _mediaType = null;
                    _imageFile = null;
                    return null;
                }

                // The media type is the lowercased extension without its dot, e.g. "photo.JPG"
                // gives "image/jpg" and is re-encoded as JPEG; an extension outside the switch,
                // such as ".tif", returns null and clears both path and type.
                string ext = System.IO.Path.GetExtension(_imageFile).ToLower();

                _mediaType = "image/" + ext.TrimStart('.');
                mStream = new MemoryStream();

                // FromFile keeps the file locked until the image is disposed, which both exits
                // below do before returning.
                Image img = Bitmap.FromFile(_imageFile);

                switch (ext)
                {
                    case ".bmp":
                        img.Save(mStream, ImageFormat.Bmp);
                        break;
                    case ".gif":
                        img.Save(mStream, ImageFormat.Gif);
                        break;
                    case ".jpg":
                    case ".jpeg":
                        img.Save(mStream, ImageFormat.Jpeg);
                        break;
                    case ".png":
                        img.Save(mStream, ImageFormat.Png);
                        break;
                    case ".tiff":
                        img.Save(mStream, ImageFormat.Tiff);
                        break;
                    default:
                        img.Dispose();
                        mStream.Close();
                        _mediaType = null;
                        _imageFile = null;
                        return null;
                }
                img.Dispose();
                // Rewinds so the reader starts at the first byte; ownership of the stream passes
                // to the caller.
                mStream.Position = 0;

                return mStream;
            }
        }

        public ImageAttachment(string filePath)
        {
            _imageFile = filePath;
        }

    }
}
