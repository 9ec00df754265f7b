/*
 * Prints slips on the printers installed in Windows. Print hands the request to the UI thread
 * through the shell service. printImpl then loads the slip URL into a WebBrowser control; once the
 * document completes, it applies the device config to PrinterSettings and runs a PrintDocument.
 * That page either renders the body into a scaled bitmap or calls the browser's own print. The
 * outcome is reported through PrintRequest.InvokeOnFinished, with failure when loading, setup or
 * page drawing throws. ScanDevices fills the device list on start and onStop clears it. The bitmap
 * helpers draw a bitmap as is, in monochrome or in grayscale, and save a copy under the cache
 * path.
 */
using Print.Shared.Config;
using Print.Shared.Log;
using Print.Shared.Network.Models.Slips;
using Print.Shared.Common.Generics;
using Print.Shared.Common.Injection;
using Print.Shared.Common.Imaging;
using Print.UI.Services.Shell;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Print.Shared.Threading;
using System.Threading;
using Print.UI.Core.Utils;
using Print.UI.Services.Remote;
using Print.Shared.OS.IPC.Messages;

namespace Print.UI.Services.PrintDevice
{
  /// <summary>
  /// Implementation of <see cref="IPrintDeviceService"/> which based on .net printing API
  /// </summary>
  public class PrintDeviceServiceImpl : BaseClientService<PrintDeviceServiceImpl>, IPrintDeviceService
  {
    #region Private members
    /// <summary>
    /// Filled by ScanDevices and cleared in onStop; GetPrintDevice reads it.
    /// </summary>
    private readonly List<PrintDevice> mDevices = new List<PrintDevice>();
    #endregion

    #region Private helper methods
    /// <summary>
    /// Creates a WinForms WebBrowser, which needs the UI thread; Print arranges that. Loading is
    /// asynchronous, so all printing happens in the DocumentCompleted handler.
    /// </summary>
    private void printImpl(PrintRequest printRequest)
    {
      Thread thread = Thread.CurrentThread;
      IShellService shellService = CompositionRoot.Get<IShellService>();

      #region Initialize browser in main thread
      WebBrowser browser = new WebBrowser();
      browser.ScrollBarsEnabled = false;
      browser.ScriptErrorsSuppressed = true;
      #endregion
      //ShellService should be created via container!

      #region Try to load page and print it
      try
      {
        #region Register print procedure on navigate complete
        // The finally block disposes the browser after printDocument.Print returns.
        // PrintDocument.Print raises BeginPrint, PrintPage and EndPrint before it returns.
        browser.DocumentCompleted += (s, e) =>
        {
          try
          {
            browser.Stop();
            // A DocumentType of "File" is treated as a failed load and reported as an error.
            if (string.Equals(browser.DocumentType,
              "File", StringComparison.InvariantCultureIgnoreCase))
              throw new InvalidOperationException(
                "Can not load slip properly!, looks like some network issues");

            if (browser.Document == null || browser.Document.Body == null)
              throw new InvalidOperationException(
                "Can not load slip properly!, invalid document has been presented!");

            PrintDevice printerDevice = printRequest.Device;
            PrinterDeviceConfig config = printRequest.Config;
            PrinterSettings printerSettings = printerDevice.ApplyConfig(
              shellService.UIHandle, config);

            printerSettings.PrinterName = printerDevice.Name;

            // PrintableArea is measured in hundredths of an inch, so paper under 5 inches wide, or
            // a slip flagged IsScale, gets a CSS zoom of 4. The PrintPage handler repeats the same
            // test to choose the scaled bitmap path.
            if (printerSettings.DefaultPageSettings.PrintableArea.Width < 500 ||
              printRequest.Slip.IsScale)
              browser.Document.Body.Style = "zoom: 4";

            ulong id = printRequest.Slip.Id;
            bool failed = false;

            // failed is captured by the PrintPage handler and read in EndPrint, so page errors
            // reach InvokeOnFinished.
            PrintDocument printDocument = new PrintDocument();
            printDocument.PrinterSettings = printerSettings;
            printDocument.BeginPrint += (sender, args) =>
              Logger.Instance.Info("Begin print for slip", id);
            printDocument.PrintPage += (sender, args) =>
            {
              try
              {
                Logger.Instance.Info("Begin print page for slip", id);
                if (browser.Document == null || browser.Document.Body == null)
                  throw new InvalidOperationException(
                    "Can not load slip properly!, looks like some network issues");

                // The browser is resized to the full scroll rectangle so the whole document, not
                // just the visible part, is laid out.
                Rectangle totalBrowserRect = browser.Document.Body.ScrollRectangle;
                browser.Width = totalBrowserRect.Right;
                browser.Height = totalBrowserRect.Bottom;
                Logger.Instance.Info("Print page rect", totalBrowserRect);
                //Used for iVo printers which uses zoom css property to fit whole document
                if (printerSettings.DefaultPageSettings.PrintableArea.Width < 500 ||
                    printRequest.Slip.IsScale)
                {
                  drawIVOImageScaled(id, browser, args);
                }
                else
                {
                  Logger.Instance.Info("Print slip originally", id);
                  // The browser prints the page itself; Cancel stops the PrintDocument job so it
                  // adds no empty page.
                  browser.Print();
                  args.Cancel = true;
                }

                // Every slip is printed as a single page.
                args.HasMorePages = false;
              }
              catch (Exception ex)
              {
                failed = true;
                Logger.Instance.Error("Failed to print slip", ex);
              }
            };

            printDocument.EndPrint += (s1, e1) =>
              printRequest.InvokeOnFinished(failed);

            printDocument.Print();
          }
          catch (Exception ex)
          {
            // Errors from the document checks, printer setup or Print report a failure, which sets
            // the slip back to Received.
            printRequest.InvokeOnFinished(true);
            Logger.Instance.Error("Failed to print slip!", ex);
            Logger.Instance.Error("Slip id", printRequest.Slip.Id, "return it back");
          }
          finally
          {
            browser.Dispose();
          }
        };
        #endregion

        //Start navigation to slip
        Logger.Instance.Info("Navigate to slip", printRequest.Slip.Id, printRequest.Slip.Url);
        // Navigate returns at once; the result comes through DocumentCompleted.
        browser.Navigate(printRequest.Slip.Url);
      }
      catch (Exception ex)
      {
        // If navigation throws, the handler will not print, so the browser is disposed and the
        // failure reported here.
        browser.Dispose();
        printRequest.InvokeOnFinished(true);
        Logger.Instance.Error("Failed to print slip!", ex);
        Logger.Instance.Error("Slip id", printRequest.Slip.Id, "return it back");
      }
      #endregion
    }

    /// <summary>
    /// Writes "&lt;id&gt;_orig.png" in the cache path; a failed save is only logged.
    /// </summary>
    private void saveSlipBitmap(Bitmap bitmap, ulong id)
    {
      try
      {
        string filePath = Path.Combine(StaticConfig.CachePath, id.ToString() + "_orig.png");
        bitmap.Save(filePath, ImageFormat.Png);
      }
      catch (Exception ex)
      {
        Logger.Instance.Warn("Failed to save original bitmap for slip with id", id, ex);
      }
    }

    /// <summary>
    /// For example, a 300x1000 scroll rectangle sets the browser to 600x2000, scales it by 2 and
    /// captures a 1200x4000 bitmap. On a page 280 wide, that bitmap is drawn 280 by 4000*280/1200 ≈
    /// 933 units, keeping its aspect ratio.
    /// </summary>
    private void drawIVOImageScaled(ulong id, WebBrowser browser, PrintPageEventArgs e)
    {
      //Preparing of original slip image
      Rectangle totalBrowserRect = browser.Document.Body.ScrollRectangle;
      browser.Width = totalBrowserRect.Width * 2;
      browser.Height = totalBrowserRect.Height * 2;
      browser.Scale(new SizeF(2, 2));

      Rectangle rectangle = new Rectangle(new Point(0, 0),
        new Size(totalBrowserRect.Width * 4, totalBrowserRect.Height * 4));

      Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height);
      browser.DrawToBitmap(bitmap, rectangle);
      Logger.Instance.Info("Draw and print scaled slip version", id);
      // The 4x bitmap is saved for inspection only when ForceDebug is set.
      if (StaticConfig.ForceDebug)
        saveSlipBitmap(bitmap, id);
      //Resized image drawing
      using (Graphics g = e.Graphics)
      {
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        float resWidth = g.VisibleClipBounds.Width;
        float resHeight = rectangle.Height * resWidth / rectangle.Width;
        g.DrawImage(bitmap, 0, 0, resWidth, resHeight);
      }
      bitmap.Dispose();
    }

    /// <summary>
    /// drawDefault and the two helpers below save a PNG copy first, then draw unscaled at the page
    /// origin. A save error throws before anything is drawn.
    /// </summary>
    private void drawDefault(Graphics graphics, Bitmap bitmap, string resultFilePath)
    {
      bitmap.Save(resultFilePath, ImageFormat.Png);
      graphics.DrawImage(bitmap, 0, 0);
    }

    private void drawMonochrome(Graphics graphics, Bitmap bitmap, string resultFilePath)
    {
      using (Bitmap result = bitmap.ToMonochrome())
      {
        result.Save(resultFilePath, ImageFormat.Png);
        graphics.DrawImage(result, 0, 0);
      }
    }

    private void drawGrayscale(Graphics graphics, Bitmap bitmap, string resultFilePath)
    {
      using (Bitmap result = bitmap.ToGrayscale())
      {
        result.Save(resultFilePath, ImageFormat.Png);
        graphics.DrawImage(result, 0, 0);
      }
    }

    /// <summary>
    /// Saves to "&lt;id&gt;_&lt;PrintType&gt;" in the cache path, for example "42_Monochrome",
    /// without a file extension. A PrintType other than the three handled draws nothing and still
    /// returns true; any exception returns false.
    /// </summary>
    private bool drawPrintImage(Graphics graphics, Bitmap bitmap, bool scaled, PrintType printType,
      ulong id)
    {
      bool result = false;
      try
      {
        //Prepare image for drawing
        string resultFilePath = Path.Combine(StaticConfig.CachePath,
          id.ToString() + "_" + printType.ToString());
        switch (printType)
        {
          case PrintType.Default:
            drawDefault(graphics, bitmap, resultFilePath);
            break;
          case PrintType.Monochrome:
            drawMonochrome(graphics, bitmap, resultFilePath);
            break;
          case PrintType.Grayscale:
            drawGrayscale(graphics, bitmap, resultFilePath);
            break;
        }
        result = true;
      }
      catch (Exception ex)
      {
        result = false;
        Logger.Instance.Error("Failed to draw image on print device", ex);
      }

      return result;
    }

    /// <summary>
    /// Prints an already rendered bitmap with the request's device settings. The window handle is
    /// passed to ApplyConfig, and a false result from drawPrintImage is reported as failure at
    /// EndPrint.
    /// </summary>
    private void printDocument(IntPtr handle, PrintRequest request, Bitmap bitmap)
    {
      PrintDevice printerDevice = request.Device;
      PrinterDeviceConfig config = request.Config;
      PrinterSettings printerSettings = printerDevice.ApplyConfig(handle, config);

      bool failed = false;
      PrintDocument printDocument = new PrintDocument();
      printDocument.PrinterSettings = printerSettings;
      printDocument.BeginPrint += (s, e) =>
        Logger.Instance.Info("Begin print of page for slip", request.Slip.Id, "with size", bitmap.Size,
        "scale", request.Slip.IsScale, "type", request.PrintType);
      printDocument.PrintPage += (s, e) =>
        {
          Logger.Instance.Info("Prepare for draw of page for slip", request.Slip.Id, "with size", bitmap.Size,
              "scale", request.Slip.IsScale, "type", request.PrintType);
          bool drawn = drawPrintImage(e.Graphics, bitmap, bitmap.Width < 500 || request.Slip.IsScale,
            request.PrintType, request.Slip.Id);
          if (!drawn)
          {
            failed = true;
            Logger.Instance.Warn("Print procedure has been failed!");
          }
        };
      printDocument.EndPrint += (s, e) =>
        {
          Logger.Instance.Info("End print of page for slip", request.Slip.Id, "with size", bitmap.Size,
              "scale", request.Slip.IsScale, "type", request.PrintType);
          request.InvokeOnFinished(failed);
        };

      printDocument.Print();
    }
    #endregion

    #region Public implementation
    /// <summary>
    /// Looks for an exact, case-sensitive match on Id and otherwise returns the first scanned
    /// device. It returns null only when the list is empty, for example before onStart or after
    /// onStop.
    /// </summary>
    public PrintDevice GetPrintDevice(string id)
    {
      Logger.Instance.Info("Request for print device with id", id);
      if (!mDevices.Any())
      {
        Logger.Instance.Info("Device list is empty!");
        return null;
      }

      PrintDevice result = mDevices.FirstOrDefault(p => string.Equals(p.Id, id));
      if (result != null)
      {
        Logger.Instance.Info("Device has been detected", result.Name);
        return result;
      }

      Logger.Instance.Info("Device not found, return first available");
      return mDevices.First();
    }

    public IEnumerable<PrintDevice> Devices { get { return mDevices; } }
    /// <summary>
    /// Clearing first makes a rescan replace the list instead of adding duplicates; it holds one
    /// device per installed printer name.
    /// </summary>
    public void ScanDevices()
    {
      Logger.Instance.Info("Prepare for scan devices");
      mDevices.Clear();

      PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;

      foreach (string item in printers)
      {
        PrintDevice device = new PrintDevice(item);
        mDevices.Add(device);

        Logger.Instance.Info("Detected printer", device.Name, "id", device.Id);
      }

      Logger.Instance.Info("End of scan devices");
    }
    #endregion

    #region Service lifecycle
    protected override void onStart()
    {
      base.onStart();

      ScanDevices();
    }

    protected override void onStop()
    {
      base.onStop();

      mDevices.Clear();
    }
    #endregion

    /// <summary>
    /// Returns at once; printImpl runs later on the UI thread through ThreadExecutor and the shell
    /// service's UI handle.
    /// </summary>
    public void Print(PrintRequest printRequest)
    {
      Logger.Instance.Info("Received print request for slip with id",
        printRequest.Slip, "on device", printRequest.Device.Name);

      ThreadExecutor.ExecuteOnUIThread(() =>
      {
        //First try, simple and native
        CompositionRoot.Get<IShellService>().ExecOnUIHandle(() =>
        {
          printImpl(printRequest);
        });
      });
    }
  }
}
