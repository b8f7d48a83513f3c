/*
 * Prints an image file to a named printer a given number of times, rotated 180 degrees and scaled
 * to fit the page inside a 10-unit margin. Main starts one print job per copy, and each job
 * selects its paper size by name prefix and loads the image when the page is rendered. Any failure
 * inside a job writes the message to standard error and exits with code 1.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;


namespace UPSILON_Barcode
{
    class Program
    {
        static void Main(string[] args)
        {
            // Arguments are printer name, image path, copy count and paper-name prefix; a count of
            // zero or less prints nothing.
            for (int i = 0; i < int.Parse(args[2]); i++)
            {
                printBarcode(args);
            }            
        }


        static void printBarcode(string[] param) 
        {

            try
            {
                PrintDocument pd = new PrintDocument();
                // StandardPrintController prints without the progress dialog that PrintDocument
                // shows by default.
                PrintController prtCtr = new StandardPrintController();
                pd.PrintController = prtCtr;

                pd.PrinterSettings.PrinterName = param[0];
                foreach (PaperSize size in pd.PrinterSettings.PaperSizes)
                {


                    // Each match overwrites the previous one, so the last matching size wins; with
                    // no match the printer's default paper stays.
                    if (size.PaperName.StartsWith(param[3]))
                    {
                        pd.DefaultPageSettings.PaperSize = size;
                    }
                }

                pd.DefaultPageSettings.Landscape = false;

                pd.PrintPage += delegate(object sender, PrintPageEventArgs e)
                {
                    Image image = Image.FromFile(param[1]);

                    image.RotateFlip(RotateFlipType.Rotate180FlipNone);

                    float scale = 1f;

                    float margin = 10f;
                    float pageWidth = e.PageBounds.Width - 2 * margin;
                    float pageHeight = e.PageBounds.Height - 2 * margin;

                    // Width-dominant images scale to the usable width only, e.g. a 415-wide image
                    // on an 850-wide page gets scale (850 − 20) / 415 = 2.
                    if (image.Width >= image.Height)
                    {
                        scale = pageWidth / image.Width;
                    }
                    else
                    {
                        // Taller images take the smaller ratio so they fit in both directions.
                        scale = Math.Min(pageHeight / image.Height, pageWidth / image.Width);
                    }

                    float tmpWidth = image.Width * scale;
                    float tmpHeight = image.Height * scale;

                    e.Graphics.DrawImage(image, margin, margin, tmpWidth, tmpHeight);
                };

                pd.Print();    
                
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Environment.Exit(1);
            }
                      
        }

    }
}
