/*
 * Downloads an image over HTTP and stores the original plus a downscaled JPEG copy under a folder
 * built from the application base directory and the ids passed in. It also offers helpers for
 * cropping, resizing, Base64 conversion and size-bounded recompression. ImgSave drives the main
 * path: it downloads and saves the image, then picks a target size of at most 960 on a side.
 * SizeImageWithOldPercent then crops the centre to that aspect ratio through CutImage and scales
 * it, and the result is encoded at quality 90 with the encoder from GetEncoderInfo. CompressImage
 * works on its own: it centres a file on a 960 by 960 canvas and calls itself with quality lowered
 * by 10 while the output exceeds the size limit.
 */
using System.Drawing.Imaging;
using System;
using System.Drawing;
using System.IO;

namespace LibTools
{
    public static class ImageDownload
    {
        /// <summary>
        /// Returns null for an empty url, a failed or non-OK response, or a failed resize;
        /// otherwise it returns the compressed copy read back from disk. DtId, equipmentID and
        /// UserId become nested folder names, and UserId also appears in both file names.
        /// </summary>
        public static System.Drawing.Image ImgSave(string url,String UserId,int DtId,int equipmentID)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            System.Net.WebRequest webRequest;         
            webRequest = System.Net.WebRequest.Create(url);
            System.Net.HttpWebResponse response;
            try
            {
                response = (System.Net.HttpWebResponse)webRequest.GetResponse();//若路径有", '时，会抛出异常，所以使用try，catch
            }
            catch (System.Net.WebException ex)
            {
                // An HTTP error status throws WebException, and its Response is kept so the status
                // check below can reject and close it; failures with no response at all leave
                // response null and take the same path.
                response = (System.Net.HttpWebResponse)ex.Response;
            }
            // StatusCode.ToString() yields the enum name, so only HttpStatusCode.OK (200) reaches
            // the save path.
            if (response != null && response.StatusCode.ToString() == "OK")
            {
                // The image is decoded straight from the response stream, which GDI+ needs open
                // while the image is used, so response is closed only after the resize below.
                System.Drawing.Image img = System.Drawing.Image.FromStream(response.GetResponseStream());
                string basePath = System.AppDomain.CurrentDomain.BaseDirectory;

                // The folder is base/<fixed segment>/DtId/equipmentID/UserId/; parentPath is the
                // same path without the UserId level and serves only the containment check below.
                string myPath = string.Format(basePath + "{0}/{1}/{2}/{3}/", "8138567247", DtId, equipmentID, UserId);
                // The GUID prefix gives each call its own file name, so repeated downloads for the
                // same user do not overwrite each other.
                string name = string.Format("{0}.JPG", Guid.NewGuid() + "-" + UserId);//文件名
                string parentPath = string.Format(basePath + "{0}/{1}/{2}/", "8138567247", DtId, equipmentID);
                // Rejects a UserId that resolves outside the equipment folder, for example one
                // containing "..", or that adds directory parts to the file name; in either case
                // nothing is written.
                if (!IsUnderFolder(parentPath, myPath) || Path.GetFileName(name) != name)
                {
                    throw new ArgumentException("Invalid user id.", "UserId");
                }
                if (!Directory.Exists(myPath))
                {
                    Directory.CreateDirectory(myPath);
                }
                // The original is saved first at its downloaded size; the compressed copy goes
                // beside it with a Com_ prefix.
                img.Save(myPath + name);

                // ww and hh are the target size; flag marks the branches where width is at least
                // height, and those results are later rotated by 90 degrees.
                int ww = 0; int hh = 0; int flag = 0;

                var old = new Size(img.Width, img.Height);
                // Example: 2000x1500 is wider, so ww=960, hh=1500*960/2000=720 and flag=1.
                // 1200x3000 is taller, so hh=960, ww=1200*960/3000=384 and flag stays 0. Images
                // within 960x960 keep their size.
                if (old.Width > 960 || old.Height > 960)
                {
                    //如果图片宽度大于高度  以宽度为准
                    if (old.Width * 960 > old.Height * 960)
                    {
                        ww = 960;
                        hh = old.Height * 960 / old.Width;
                        flag = 1;
                    }
                    //如果图片宽度小于高度  以高度为准
                    if (old.Width * 960 < old.Height * 960)
                    {
                        hh = 960;
                        ww = old.Width * 960 / old.Height;
                    }
                    //如果图片高度宽度相同  宽高都取960
                    if (old.Width * 960 == old.Height  *  960)
                    {
                        ww = 960;
                        hh = 960;
                        flag = 1;
                    }
                    //需要保证最终图片的宽高至少有一方不大于960
                    if (hh > 960)
                    {
                        var bf = hh;
                        hh = 960;
                        ww = ww * 960 / bf;
                    }
                    if (ww > 960)
                    {
                        var cf = ww;
                        ww = 960;
                        hh = hh * 960 / cf;
                    }

                }
                else
                {
                    //保持图片大小不动  不进行压缩
                    ww = old.Width;
                    hh = old.Height;
                }
                // ww and hh are already in the original's proportion, so the crop inside trims
                // little or nothing; for 2000x1500 to 960x720 the ratio is exactly 1 and nothing
                // is cropped.
                System.Drawing.Bitmap hbmp = SizeImageWithOldPercent(img, ww, hh);
                // The decoded image and the response are released here, after their last use; a
                // null bitmap then ends the call with null.
                img.Dispose();
                response.Close();
                if (hbmp == null)
                {
                    return null;
                }
                // Rotation swaps the sides, so a 960x720 result is saved as 720x960.
                if (flag == 1)
                {
                    hbmp.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                }
                System.Drawing.Imaging.ImageCodecInfo myImageCodecInfo;
                System.Drawing.Imaging.Encoder myEncoder;
                System.Drawing.Imaging.EncoderParameter myEncoderParameter;
                System.Drawing.Imaging.EncoderParameters myEncoderParameters;
                // GetEncoderInfo returns null if no encoder with MIME type image/jpeg is
                // registered.
                myImageCodecInfo = GetEncoderInfo("image/jpeg");
                myEncoder = System.Drawing.Imaging.Encoder.Quality;
                // The parameterless EncoderParameters has exactly one slot, which Param[0] fills
                // with Quality 90 on the 0 to 100 scale.
                myEncoderParameters = new System.Drawing.Imaging.EncoderParameters();
                long[] hhh = new long[1];
                hhh[0] = 90;
                myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, hhh);
                myEncoderParameters.Param[0] = myEncoderParameter;
                hbmp.Save(myPath + "Com_" + name, myImageCodecInfo, myEncoderParameters);//区分文件大小和宽高值  并进行压缩
                hbmp.Dispose();
                //创建完成后保存到指定路径
                return System.Drawing.Image.FromFile(myPath + "Com_" + name);
            }
            else
            {
                if (response != null)
                {
                    response.Close();
                }
                return null;
            }
        }


        /// <summary>
        /// Resolves both paths to absolute form, ends each with a separator and checks that path
        /// begins with folder, ignoring case. The trailing separator stops a sibling such as
        /// .../12/ from matching .../1/, and a path equal to folder counts as under it.
        /// </summary>
        private static bool IsUnderFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                full += Path.DirectorySeparatorChar;
            }
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取指定MimeType的ImageCodecInfo
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
        /// <summary>
        ///  按原图纵横比例进行裁剪
        /// </summary>
        /// <param name="srcImage">原图Image对象</param>
        /// <param name="iWidth">缩略图宽</param>
        /// <param name="iHeight">缩略图高</param>
      
        /// <returns>缩略图Bitmap对象</returns>
        public static  Bitmap SizeImageWithOldPercent(Image srcImage, int iWidth, int iHeight)
        {
            try
            {
                int w = srcImage.Width;
                int h = srcImage.Height;
                int startX = 0;//开始截取的X坐标
                int startY = 0;//开始截取的Y坐标
                double lessen_ratio = 1; //缩小比例 

                // lessen_ratio is the target aspect divided by the source aspect. Above 1 the crop
                // width becomes Width/ratio; below 1 the crop height becomes Height*ratio; at
                // exactly 1 the whole image is used. Example: source 1000x1000, target 200x100
                // gives ratio 2 and a crop 500 wide, full height.
                lessen_ratio = ((double)iWidth / iHeight) * ((double)srcImage.Height / srcImage.Width);
                if (lessen_ratio > 1)
                {
                    // Math.Round rounds halves to even, so 2.5 becomes 2 before parsing.
                    w = int.Parse(Math.Round((srcImage.Width / lessen_ratio)).ToString());
                }
                else if (lessen_ratio < 1)
                {
                    h = int.Parse(Math.Round(srcImage.Height * lessen_ratio).ToString());
                }
                // Only one of startX or startY is set, centring the crop on the trimmed axis;
                // trimming 1000 to 500 wide gives startX=250.
                if (!(w == srcImage.Width))//如果按设置的宽度截取，以高度进行缩小，则开始截取的Y座标=0
                {
                    startX = Math.Abs(int.Parse(Math.Round(((double)srcImage.Width - w) / 2).ToString()));
                }
                else if (h != srcImage.Height)//如果按设置的高度截取，以宽度进行缩小，则开始截取的X座标=0
                {
                    startY = Math.Abs(int.Parse(Math.Round(((double)srcImage.Height - h) / 2).ToString()));
                }

                // A null from CutImage makes DrawImage throw, and the catch turns that into null.
                // A zero target side also ends in null this way.
                Bitmap cutImg = CutImage(srcImage, startX, startY, w, h);//传原图截图 得到的bitmap是截出来的区域

                //生成缩略图
                Bitmap bitmapOfCompressed = new Bitmap(iWidth, iHeight);//空白的画笔
                Graphics myGraphic = Graphics.FromImage(bitmapOfCompressed);//获取图像创建的画笔bitmapOfCompressed的大小由高和宽控制  

                myGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;

                myGraphic.DrawImage(cutImg, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(0, 0, cutImg.Width, cutImg.Height), GraphicsUnit.Pixel);
                myGraphic.Dispose();
                cutImg.Dispose();

                return bitmapOfCompressed;
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// 裁剪图像
        /// </summary>
        /// <param name="b">原始Bitmap</param>
        /// <param name="StartX">开始坐标X</param>
        /// <param name="StartY">开始坐标Y</param>
        /// <param name="iWidth">宽度</param>
        /// <param name="iHeight">高度</param>
        /// <returns>裁剪后的Bitmap</returns>
        public static Bitmap CutImage(Image b,int StartX, int StartY, int iWidth, int iHeight)
        {
            if (b == null)
            {
                return null;
            }
            int w = b.Width;
            int h = b.Height;
            if (StartX >= w || StartY >= h)
            {
                return null;
            }

            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }
            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }

            try
            {
                Bitmap bmpOut = new Bitmap(iWidth, iHeight); //建立一个输出对象
                Graphics g = Graphics.FromImage(bmpOut);//在这个对象上创建图像
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);//这个是关键
                g.Dispose();

                return bmpOut;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// 检查图片是否有效
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static System.Drawing.Image CheckImg(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            System.Net.WebRequest webRequest;
            webRequest = System.Net.WebRequest.Create(url);
            System.Net.HttpWebResponse response;
            try
            {
                response = (System.Net.HttpWebResponse)webRequest.GetResponse();//若路径有", '时，会抛出异常，所以使用try，catch
            }
            catch (System.Net.WebException ex)
            {
                response = (System.Net.HttpWebResponse)ex.Response;
            }
            if (response != null && response.StatusCode.ToString() == "OK")
            {
                MemoryStream ms = new MemoryStream();
                response.GetResponseStream().CopyTo(ms);
                response.Close();
                // Rewinds after CopyTo; otherwise FromStream would start reading at the end.
                ms.Position = 0;
                return System.Drawing.Image.FromStream(ms);
            }
            else
            {
                if (response != null)
                {
                    response.Close();
                }
                return null;
            }
           
        }
        /// <summary>
        /// 图片转成为base64字符串
        /// </summary>
        /// <param name="bmp"></param>
        public static string ImgToBase64String(System.Drawing.Image bmp) //使用 Base64 編碼將資料編碼為字串
        {
            byte[] arr = convertByte(bmp);
            return Convert.ToBase64String(arr); //預設採用 Base64FormattingOptions.None。
        }
        private static byte[] convertByte(System.Drawing.Image img)
        {
            MemoryStream ms = new MemoryStream();
            img.Save(ms, img.RawFormat); //使用原始影像格式
            byte[] imagedata = ms.ToArray();
            ms.Close();
            return imagedata;
        }

        /// <summary>
        /// flag is the JPEG quality, size the limit in KB, and sfsc enables a plain copy when the
        /// source is already under the limit. Otherwise the image is fitted inside 960x960, centred
        /// on a 960x960 canvas and saved as JPEG. Errors while saving return false; errors reading
        /// the source propagate.
        /// </summary>
        public static bool CompressImage(String sFile, String dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
          
              
                FileInfo firstFileInfo = new FileInfo(sFile);

                // 如果是满足要求的图片则直接保存
                if (sfsc && firstFileInfo.Length < size * 1024)
                {
                    // FileInfo.CopyTo without overwrite throws if dFile already exists.
                    firstFileInfo.CopyTo(dFile);
                    return true;
                }

                System.Drawing.Image iSource = System.Drawing.Image.FromFile(sFile);
                ImageFormat tFormat = iSource.RawFormat;

            int maxHeight = 960; int maxWidth = 960;
            int ww = 0; int hh = 0;

            var old = new Size(iSource.Width, iSource.Height);

            // Example: 1920x1080 gives ww=960, hh=960*1080/1920=540, drawn at y offset
            // (960-540)/2=210. A square takes the second branch and fills 960x960.
            if (old.Width > maxWidth || old.Height > maxHeight)
            {
                //如果图片宽度大于高度  以宽度为准
                if (old.Width * maxHeight > old.Height * maxWidth)
                {
                    ww = maxWidth;
                    hh = maxWidth * old.Height / old.Width;
                }
                //如果图片宽度不大于高度  以高度为准
                if (old.Width * maxHeight <= old.Height * maxWidth)
                {
                    hh = maxHeight;
                    ww = old.Width * maxHeight / old.Height;
                }
            

            }
            else
            {
                //保持图片大小不动  不进行压缩
                ww = old.Width;
                hh = old.Height;
        
            }


            // The canvas is 960x960 whatever ww and hh are, so small images are centred with
            // WhiteSmoke borders rather than enlarged.
            Bitmap ob = new System.Drawing.Bitmap(maxWidth, maxHeight);

            Graphics g = Graphics.FromImage(ob);

            g.Clear(Color.WhiteSmoke);

            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            //conversion原来的分辨率
            g.DrawImage(iSource, new Rectangle((maxWidth - ww) / 2, (maxHeight - hh) / 2, ww, hh), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);

                g.Dispose();       

                //以下代码为保存图片时，设置压缩质量
                EncoderParameters ep1 = new EncoderParameters();
                long[] qy1 = new long[1];
                qy1[0] = flag;//设置压缩的比例1-100
                EncoderParameter eParam1 = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy1);
                ep1.Param[0] = eParam1;

                try
                {
                    ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo jpegICIinfo1 = null;
                    for (int x = 0; x < arrayICI.Length; x++)
                    {
                        // The JPEG encoder is found by FormatDescription; without it the canvas is
                        // saved in the source's RawFormat, with no quality setting and no size
                        // retry.
                        if (arrayICI[x].FormatDescription.Equals("JPEG"))
                        {
                            jpegICIinfo1 = arrayICI[x];
                            break;
                        }
                    }
                    if (jpegICIinfo1 != null)
                    {
                        ob.Save(dFile, jpegICIinfo1, ep1);//dFile是压缩后的新路径
                        FileInfo fi = new FileInfo(dFile);
                        if (fi.Length > 1024 * size)
                        {
                            flag = flag - 10;
                            // The retry reopens sFile, skips the copy shortcut and rewrites dFile
                            // at quality 10 lower; finally still disposes this call's image and
                            // canvas after the inner call returns.
                            return CompressImage(sFile, dFile, flag, size, false);
                        }
                    }
                    else
                    {
                        ob.Save(dFile, tFormat);
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    iSource.Dispose();
                    ob.Dispose();
                }
            }
        }
}
