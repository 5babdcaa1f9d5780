/*
 * Draws an Image as a nine-slice or three-slice picture. NineGrid gives fixed border insets, and
 * the border pieces keep their source size along the inset direction while the middle pieces
 * stretch to fill the control. OnRender hands every pass to DrawNineImage. That method reloads the
 * bitmap from Source, cuts it into pieces with CroppedBitmap and draws each piece into the
 * matching target rectangle. When Source is null, the control is smaller than the insets, or the
 * insets fit no supported pattern, it falls back to the normal Image rendering.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelneTro.DeviceManagerTool
{
    public class NineImage : System.Windows.Controls.Image
    {
        #region
        /// <summary>
        /// 用纯矩形绘制图片
        /// </summary>
        [System.ComponentModel.Category("Common Properties")]
        public static readonly DependencyProperty NineGridProperty =
            DependencyProperty.Register("NineGrid", typeof(Thickness),
            typeof(NineImage), new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Left, Top, Right and Bottom serve both as pixel widths in the source bitmap and as sizes
        /// in the control. They are truncated to int when drawing, so 10.7 acts as 10.
        /// </summary>
        [System.ComponentModel.Category("Common Properties")]
        public Thickness NineGrid
        {
            get
            {
                return (Thickness)GetValue(NineGridProperty);
            }
            set
            {
                SetValue(NineGridProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Replaces Image's own drawing, because base.OnRender is only reached through the fallback
        /// paths in DrawNineImage. AffectsRender on NineGrid makes any change to it start a new
        /// pass.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            DrawNineImage(dc);
        }

        private void DrawNineImage(DrawingContext dc)
        {
            try
            {
                if (Source == null)
                {
                    base.OnRender(dc);
                }
                else
                {
                    // Falls back when the insets alone exceed the control, e.g. Top 20 plus Bottom
                    // 20 with ActualHeight 30. In that case the stretched middle would get a
                    // negative size.
                    if (this.ActualHeight < (NineGrid.Bottom + NineGrid.Top) || this.ActualWidth < (NineGrid.Left + NineGrid.Right))
                    {
                        base.OnRender(dc);
                        return;
                    }

                    // Decodes the image again on each render from the string form of Source as a
                    // URI. Its PixelWidth and PixelHeight, not Source's display size, drive all
                    // crop rectangles.
                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(Source.ToString());
                    BitmapSource bitmapsource = bmp;
                    bmp.EndInit();

                    int dx = (int)NineGrid.Left; int dy = (int)NineGrid.Top;
                    int dwidth = (int)NineGrid.Right; int dheight = (int)NineGrid.Bottom;
                    double width = this.ActualWidth - dx - dwidth;  //控件自身的总宽度
                    double height = this.ActualHeight - dy - dheight;//控件自身的总高度
                    // Worked example: insets of 10 on every side, a 40x40 image and a 100x60
                    // control give width 80, height 40, nwidth 20 and nheight 20. The centre crop
                    // (10,10,20,20) is then drawn into (10,10,80,40).
                    int nwidth = bitmapsource.PixelWidth - dx - dwidth; //为了方便和图片宽度区别，统一为N
                    int nheight = bitmapsource.PixelHeight - dy - dheight;

                    // Left and Right only: draws three full-height columns. The outer columns keep
                    // their source width, the middle one stretches to width, and all three stretch
                    // to ActualHeight.
                    if (dx > 0 && dwidth > 0 && dy == 0 && dheight == 0)   //表示纵着截冼图片 3份
                    {
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, 0, dx, bitmapsource.PixelHeight)), new Rect(0, 0, dx, this.ActualHeight));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx, 0, nwidth, bitmapsource.PixelHeight)), new Rect(dx, 0, width, this.ActualHeight));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx + nwidth, 0, dwidth, bitmapsource.PixelHeight)), new Rect(dx + width, 0, dwidth, this.ActualHeight));
                    }
                    else if (dy > 0 && dheight > 0 && dx == 0 & dwidth == 0)  //表示横着截冼图片 3份
                    {
                        // Top and Bottom only: draws three full-width rows. The outer rows keep
                        // their source height, the middle row stretches to height, and all three
                        // stretch to ActualWidth.
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, 0, bitmapsource.PixelWidth, dy)), new Rect(0, 0, this.ActualWidth, dy));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, dy, bitmapsource.PixelWidth, nheight)), new Rect(0, dy, this.ActualWidth, height));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, dy + nheight, bitmapsource.PixelWidth, dheight)), new Rect(0, dy + height, this.ActualWidth, dheight));
                    }
                    else if (dy > 0 && dheight > 0 && dx > 0 & dwidth > 0)   //正常九份截冼图片
                    {
                        // All four insets set: draws three rows of three cells. The corners keep
                        // their source size, edge cells stretch along their edge, and the centre
                        // stretches both ways.
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, 0, dx, dy)), new Rect(0, 0, dx, dy));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx, 0, nwidth, dy)), new Rect(dx, 0, width, dy));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx + nwidth, 0, dwidth, dy)), new Rect(dx + width, 0, dwidth, dy));

                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, dy, dx, nheight)), new Rect(0, dy, dx, height));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx, dy, nwidth, nheight)), new Rect(dx, dy, width, height));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx + nwidth, dy, dwidth, nheight)), new Rect(dx + width, dy, dwidth, height));

                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(0, dy + nheight, dx, dheight)), new Rect(0, dy + height, dx, dheight));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx, dy + nheight, nwidth, dheight)), new Rect(dx, dy + height, width, dheight));
                        dc.DrawImage(new CroppedBitmap(bitmapsource, new Int32Rect(dx + nwidth, dy + nheight, dwidth, dheight)), new Rect(dx + width, dy + height, dwidth, dheight));
                    }
                    else
                    {
                        // Any other mix, such as only Left set or the all-zero default, leaves the
                        // normal Image rendering.
                        base.OnRender(dc);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from loading, cropping or drawing end this pass here without being
                // rethrown.
                ex.ToString();
            }
        }
    }
}
