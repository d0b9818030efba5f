// Stand-in for the ImageResizer package, which is not served here: only the members that
// RecordsController calls. It resizes the posted image with System.Drawing and saves it as a JPEG.
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;

namespace ImageResizer
{
    public class Instructions
    {
        public NameValueCollection Values { get; private set; }

        public Instructions(string queryString)
        {
            Values = HttpUtility.ParseQueryString(queryString);
        }

        public int Get(string key, int fallback)
        {
            int value;
            return int.TryParse(Values[key], out value) ? value : fallback;
        }
    }

    public class ImageJob
    {
        public HttpPostedFileBase Source { get; private set; }
        public string Destination { get; private set; }
        public Instructions Instructions { get; private set; }

        public ImageJob(HttpPostedFileBase source, string virtualDestPath, Instructions instructions)
        {
            Source = source;
            Destination = virtualDestPath;
            Instructions = instructions;
        }
    }

    public class ImageBuilder
    {
        public static readonly ImageBuilder Current = new ImageBuilder();

        /// <summary>
        /// Reads only width, height and quality and ignores other instructions; a missing side
        /// keeps the source size and the image is stretched, whereas ImageResizer keeps the aspect
        /// ratio and by default never enlarges.
        /// </summary>
        public void Build(ImageJob job)
        {
            using (Image source = Image.FromStream(job.Source.InputStream))
            using (var target = new Bitmap(job.Instructions.Get("width", source.Width), job.Instructions.Get("height", source.Height)))
            {
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.DrawImage(source, 0, 0, target.Width, target.Height);
                }
                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)job.Instructions.Get("quality", 90));
                target.Save(HttpContext.Current.Server.MapPath(job.Destination), jpeg, parameters);
            }
        }
    }
}
