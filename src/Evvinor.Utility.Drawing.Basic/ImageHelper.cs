using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Evvinor.Utility.Drawing.Basic
{
    /// <summary>
    /// Utilitários para manipulação de imagens
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Redimensiona uma imagem mantendo a proporção
        /// e garantindo que largura e altura não excedam os valores máximos informados
        /// </summary>
        /// <param name="msOriginalImage">Stream que contém a imagem original</param>
        /// <param name="maxWidth">Largura máxima permitida</param>
        /// <param name="maxHeight">Altura máxima permitida</param>
        /// <param name="format">Formato de imagem a ser utilizado</param>
        /// <returns>MemoryStream contendo a imagem ajustada</returns>
        public static MemoryStream EnsureSize(Stream msOriginalImage, int maxWidth, int maxHeight, ImageFormat format)
        {
            msOriginalImage.Position = 0;

            using (var img = Image.FromStream(msOriginalImage))
            {
                // Rewinds so the caller can read the original stream again.
                msOriginalImage.Position = 0;

                int width = img.Width
                   , height = img.Height;

                if (width > maxWidth || height > maxHeight)
                {
                    // Cross-multiplying compares width/maxWidth with height/maxHeight without
                    // division; the long casts keep the products from overflowing int. On a tie
                    // the width branch wins.
                    if ((long)width * maxHeight >= (long)height * maxWidth)
                    {
                        // Integer division truncates, so 1000x600 capped at 500x500 gives
                        // 600*500/1000 = 300, so 500x300. A very thin picture keeps at least 1
                        // pixel, since Bitmap rejects 0.
                        height = Math.Max(1, height * maxWidth / width);
                        width = maxWidth;
                    }
                    else
                    {
                        width = Math.Max(1, width * maxHeight / height);
                        height = maxHeight;
                    }
                }

                // Runs even when no scaling was needed, so the output is always re-encoded in the
                // requested format.
                using (Bitmap newImg = new Bitmap(img, width, height))
                {
                    var ms = new MemoryStream();
                    newImg.Save(ms, format);
                    // Rewinds so the caller reads from the start; the caller owns and disposes the
                    // stream.
                    ms.Position = 0;

                    return ms;
                }
            }
        }
    }
}
