/*
 * Prints a list of drawable pages through a WinForms PrintDocument, either directly or in a print
 * preview window. The pages come from an element's children or from a paged document. Execute
 * first checks that the target print queue looks ready. It then adds the manager to a static
 * queue, so only the head job runs on the UI thread and each finished job starts the next one.
 * BeginPrint turns the page-range text into an enumerator of zero-based page indexes. For the
 * current index, QueryPageSettings picks the paper source and orientation, and PrintPage scales
 * the page into the printable area and advances the enumerator.
 */
using System;
using System.Collections.Generic;
using ALBELOR.Drawing;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Printing;
using ALBELOR.Drawing.GDI;
using ALBELOR.UI.Elements;
using ALBELOR.UI.Manager;

namespace ALBELOR.UI.Client
{
    /// <summary>
    /// Manager to print a <see cref="RUIElement"/> s.
    /// </summary>
    public class ClientPrintManager
    {
        private PrintSettings _PrintSettings;

        private System.Windows.Forms.PrintPreviewDialog _PrintPreview;
        private PrintDocument _PrintDocument;
        /// <summary>
        /// Pages in print order. The range enumerator indexes into this list with zero-based
        /// positions.
        /// </summary>
        private List<IDraw> _Pages;
        /// <summary>
        /// Shared cursor for the three PrintDocument handlers. Current is the index of the page
        /// being set up or printed.
        /// </summary>
        private IEnumerator<int> _PageRange;
        private ClientSession _ClientSession;

        private ClientPrintManager(ClientSession session, PrintSettings printsettings)
        {
            _ClientSession = session;
            _PrintSettings = printsettings;
            _PrintDocument = new PrintDocument();
            _PrintDocument.BeginPrint += PrintDocument_BeginPrint;
            _PrintDocument.PrintPage += PrintDocument_PrintPage;
            _PrintDocument.QueryPageSettings += PrintDocument_QueryPageSettings;
        }

        internal ClientPrintManager(ClientSession clientSession, PrintSettings printsettings, RUIElement print)
            : this(clientSession, printsettings)
        {
            // Each child of the element becomes one page, so the cast requires every child to
            // implement IDraw.
            _Pages = print.Children.Cast<IDraw>().ToList();
        }

        internal ClientPrintManager(ClientSession clientSession, PrintSettings printSettings, IPagedDocument printDocument)
            : this(clientSession, printSettings)
        {
            _Pages = printDocument.Pages.ToList();
        }

        /// <summary>
        /// Yields zero-based page indexes from text such as "1 -3;5". That example yields 0, then 1
        /// and 2 (the dash ends a range started by the previous number), then 4. "- " is collapsed
        /// first, so "2 - 5" becomes "2 -5". Null, empty or unparsable text leaves stop at
        /// int.MaxValue, so the final loop yields every index from 0. The page count in the
        /// handlers ends the printing.
        /// </summary>
        public static IEnumerator<int> GetPages(string rangeinfo)
        {
            if (rangeinfo == null)
                rangeinfo = string.Empty;

            while (true)
            {
                string newrange = rangeinfo.Replace("- ", "-");
                if (newrange.Length == rangeinfo.Length)
                    break;
                rangeinfo = newrange;
            }

            var parts = rangeinfo.Split(';', ',', ' ');
            int stop = int.MaxValue;
            int index = 0;

            foreach (var part in parts)
            {
                int val;
                // A lone dash becomes int.MinValue. Negating it and subtracting one wraps to
                // int.MaxValue in unchecked arithmetic, so "3 -" is open-ended from index 2.
                if (part == "-")
                    val = int.MinValue;
                else if (!int.TryParse(part, out val))
                    continue;

                if (val > 0)
                {
                    // A positive number prints that single page and leaves index just past it, so
                    // a following negative value continues the range from there.
                    index = val - 1;
                    stop = index;
                    while (index <= stop)
                        yield return index++;
                }
                else if (val < 0)
                {
                    stop = -val - 1;
                    while (index <= stop)
                        yield return index++;
                    // Resets so that the final loop yields nothing after a closed range. A zero
                    // value is ignored entirely.
                    index = 0;
                    stop = -1;
                }
            }

            while (index <= stop)
                yield return index++;

            yield break;
        }

        /// <summary>
        /// Runs before each page. It sets the configured paper source if one is found by name, and
        /// the orientation for the page at the current range index.
        /// </summary>
        private void PrintDocument_QueryPageSettings(object sender, QueryPageSettingsEventArgs eventargs)
        {
            var papersource = (PaperSource) null;
            if (papersource == null)
                papersource = GetPaperSourceByName(eventargs.PageSettings.PrinterSettings, _PrintSettings.PaperSourceName);
            if (papersource != null)
                eventargs.PageSettings.PaperSource = papersource;
            var page = CurrentPage;
            if (page != null)
            {
                eventargs.PageSettings.Landscape = IsLandscape(page, eventargs.PageSettings.Landscape);
            }
        }

        /// <summary>
        /// Matches SourceName exactly with string equality. It returns null when no name is set or
        /// no source matches.
        /// </summary>
        private static PaperSource GetPaperSourceByName(PrinterSettings printersettings, string papersourcename)
        {
            if (papersourcename == null)
                return null;
            Debug.WriteLine("get papersource by name " + papersourcename);
            var sources = printersettings.PaperSources;
            foreach (PaperSource source in sources)
            {
                Debug.WriteLine("  checking " + source.SourceName);
                if (source.SourceName == papersourcename)
                    return source;
            }
            Debug.WriteLine("  no matching source found");
            return null;
        }

        /// <summary>
        /// Converts millimetres to hundredths of an inch with integer division. For example, 10 mm
        /// gives 10000/254 = 39.
        /// </summary>
        public static int MMTo100DpiPoint(int mm)
        {
            return mm * 1000 / 254;
        }

        /// <summary>
        /// Shrinks rect by the page's print margins, which are given in millimetres. Objects that
        /// are neither Page nor RUIElement get rect back unchanged.
        /// </summary>
        public static Rectangle GetPrintRect(Rectangle rect, object page)
        {
            var printMargin = Rail.Zero;
            if (page is Page)
                printMargin = ((Page)page).PrintMargin;
            else if (page is RUIElement)
                printMargin = ((RUIElement)page).PrintMargin;
            else
                return rect;
            printMargin = new Rail(MMTo100DpiPoint(printMargin.Left), MMTo100DpiPoint(printMargin.Top), MMTo100DpiPoint(printMargin.Right), MMTo100DpiPoint(printMargin.Bottom));
            // For a wider-than-tall rect the margins are rotated a quarter turn: bottom becomes
            // left, left becomes top, top becomes right and right becomes bottom.
            if (rect.Width > rect.Height)
                printMargin = new Rail(printMargin.Bottom, printMargin.Left, printMargin.Top, printMargin.Right);
            rect -= printMargin;
            return rect;
        }

        private bool IsLandscape(IDraw page, bool defaultLandscape)
        {
            switch (page.Orientation)
            {
                case Orientations.Landscape:
                    return true;
                case Orientations.Portrait:
                    return false;
                // Compares the printable area's shape, flipped when the default setting is
                // landscape, with the page's shape. It asks for landscape exactly when the two
                // differ. For example, a portrait 800x1050 area and a 1200x800 page give true.
                case Orientations.Auto:
                    var printable = _PrintDocument.PrinterSettings.DefaultPageSettings.Bounds;
                    printable = GetPrintRect(printable, page);
                    var printer = printable.Size;
                    if (defaultLandscape)
                        printer = FlipSize(printer);

                    var printerorientation = GetOrientation(printer);
                    var pageorientation = GetOrientation(page.Rect.Size);
                    var result = printerorientation != pageorientation;
                    return result;
                case Orientations.Printer:
                    return defaultLandscape;
            }
            return defaultLandscape;
        }

        private static Size FlipSize(Size size)
        {
            return new Size(size.Height, size.Width);
        }

        private static Orientations GetOrientation(Size size)
        {
            if (size.Width > size.Height)
                return Orientations.Landscape;
            return Orientations.Portrait;
        }

        private void PrintDocument_BeginPrint(object sender, PrintEventArgs eventargs)
        {
            // MoveNext is called once here so that Current already holds the first index when
            // QueryPageSettings and PrintPage read it.
            _PageRange = GetPages(_PrintSettings.PageRange);
            _PageRange.MoveNext();
            PrintInfo.ApplyPrintSettings(_PrintSettings, _PrintDocument.PrinterSettings, _PrintDocument.DefaultPageSettings);
        }

        private IDraw CurrentPage
        {
            get
            {
                if (_Pages == null || _PageRange.Current >= _Pages.Count)
                    return null;
                return _Pages[_PageRange.Current];
            }
        }

        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs pageargs)
        {
            // An index beyond the page list cancels the job instead of printing a blank page.
            if (_Pages == null || _PageRange.Current >= _Pages.Count)
            {
                pageargs.Cancel = true;
                return;
            }
            var graphics = pageargs.Graphics;
            var matrix = graphics.Transform;
            var pagebounds = pageargs.PageBounds;
            var page = CurrentPage;

            var printrect = GetPrintRect(pagebounds, page);

            //Aus der Dokumentation von PageSettings.HardMargin:
            //  Die harten Ränder werden unabhängig vom Ausrichtungsmodus in der Seitenausrichtung angezeigt.
            //  Beispielsweise wird der Seitenrand nach oben angezeigt, wenn die Seite zusätzlich auf 90 Grad zur Seite gedreht wird.
            var hardmarginx = pageargs.PageSettings.HardMarginX;
            var hardmarginy = pageargs.PageSettings.HardMarginY;
            //printingocntroller.Ispreview=false => drucker
            //Aus der Dokumentation von Graphics.Transform(hier printdialog.PrintPreviewDialog.Document.PrintController.IsPreview)
            //  beim Druckvorgang befindet sich der Ursprung der Graphics-Koordinaten in der linken oberen Ecke des druckbaren Bereichs der Seite.
            //Das klappt nicht genau auf allen Drucken, varoau weiter unten de handmargins als offset angebracht werden.
            if (!_PrintDocument.PrintController.IsPreview)
            {
                // On a real printer the Graphics origin sits at the printable-area corner. The
                // hard margins are therefore subtracted to express printrect in those coordinates,
                // and the configured page margin is then removed as well.
                printrect.Offset((int)-hardmarginx, (int)-hardmarginy);
                printrect -= _PrintSettings.PageMargin;
            }
            graphics.Clip = new Region(printrect);
            graphics.TranslateTransform(printrect.Left, printrect.Top);
            var pagerect = page.Rect;
            Debug.WriteLine("printpage #" + _PageRange.Current + " pagerect:" + pagerect + " to printer with 100 dpi pagebounds:" + pagebounds + " pagemargin:" + pageargs.MarginBounds + " hardmargin:" + hardmarginx + "/" + hardmarginy + " printmargin:" + _PrintSettings.PageMargin + " => printrect:" + printrect);
            // A zero page dimension is raised to 1 so the scale factors below never divide by
            // zero.
            if (pagerect.Width == 0)
                pagerect.Width = 1;
            if (pagerect.Height == 0)
                pagerect.Height = 1;
            var wf = (float)printrect.Width / pagerect.Width;
            var hf = (float)printrect.Height / pagerect.Height;
            // The smaller factor keeps the aspect ratio and fits the whole page. For example,
            // printrect 800x1000 and page 400x800 give wf 2, hf 1.25 and f 1.25.
            var f = Math.Min(wf, hf);
            graphics.ScaleTransform(f, f);
            if (_PrintSettings.Rotate)
            {
                // Translating by -Right/-Bottom before the 180° turn maps the page's bottom-right
                // corner to the origin and its top-left corner to (width, height), so the
                // upside-down page fills the same box.
                graphics.RotateTransform(180);
                graphics.TranslateTransform(-pagerect.Right, -pagerect.Bottom);
            }
            else
            {
                graphics.TranslateTransform(-pagerect.Left, -pagerect.Top);
            }

            //re-use our draw context and disable smoothing modes etc
            using (var dc = new DrawContext(graphics, GDIMode.Plus, _PrintSettings.AntiAlias))
            {
                dc.LazyImageLoading = false;
                dc.IgnoreFontDpi = true;
                page.Draw(dc);
            }

            // Restores the transform saved at the start, so the scale and rotation do not carry
            // over.
            graphics.Transform = matrix;

            pageargs.HasMorePages = false;
            // More pages follow only if the range yields another index and that index is inside
            // the page list.
            if (_PageRange.MoveNext())
                pageargs.HasMorePages = _PageRange.Current < _Pages.Count;
        }

        /// <summary>
        /// Shared by all instances. Its head is the job currently printing, and the others wait
        /// behind it.
        /// </summary>
        private static Queue<ClientPrintManager> PrintManagerQueue = new Queue<ClientPrintManager>();

        public void Execute()
        {
            PrintNextQueueItemAsynchronous(this);
        }

        /// <summary>
        /// With an argument, it enqueues the job and starts it only if it is now the only entry. If
        /// the printer is not ready, the job is dropped and never queued. Without an argument, it
        /// dequeues the finished head job and starts the next one if any remains.
        /// </summary>
        private static void PrintNextQueueItemAsynchronous(ClientPrintManager printManager = null)
        {
            lock (PrintManagerQueue) //ok, lets try
            {
                var dequeue = printManager == null;
                if (dequeue)
                    PrintManagerQueue.Dequeue();
                else
                {
                    if (!printManager.PrinterReady)
                        return;
                    PrintManagerQueue.Enqueue(printManager);
                }
                var count = PrintManagerQueue.Count;
                var peek = dequeue ? count > 0 : count == 1;
                if (peek)
                {
                    printManager = PrintManagerQueue.Peek();
                    printManager.PrintAsynchronousOnUIThread();
                }
            }
        }

        private void PrintAsynchronousOnUIThread()
        {
            _ClientSession.InvokeAsynchronousOnUIThread(() =>
            {
                PrintInternal();
                // Runs after PrintInternal returns. For a preview this is as soon as the preview
                // has been scheduled, so the next job does not wait for the preview window.
                PrintNextQueueItemAsynchronous();
            }, true);
        }

        private void PrintInternal()
        {
            // The preview is scheduled on the UI thread, and the preview dialog drives the
            // PrintDocument itself instead of Print being called here.
            if (_PrintSettings.ShowPreview)
            {
                _ClientSession.InvokeAsynchronousOnUIThread(ShowPrintPreview, false);
                return;
            }
            try
            {
                _PrintDocument.Print();
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                if (win32Exception.ErrorCode == 0) //Wenn der Vorgang über die PrintPreview abgebrochen wird
                    Debug.WriteLine("printinternal: ignoring " + win32Exception.ToString());
                else
                    Debug.WriteLine("printinternal: error " + win32Exception.ToString());

            }
            catch (Exception ex)
            {
                Debug.WriteLine("internal print problem: " + ex.ToString());
            }
        }

        private void ShowPrintPreview()
        {
            _PrintPreview = new System.Windows.Forms.PrintPreviewDialog
            {
                UseAntiAlias = true,
                Document = _PrintDocument
            };
            _PrintPreview.Show();
            // Gives the preview the same bounds as the application window.
            _PrintPreview.Bounds = _ClientSession.AppWindow.Bounds;
            _PrintPreview.Activate();
            _PrintPreview.BringToFront();
        }

        /// <summary>
        /// Returns false only when the queue status has a bad flag, the job count reaches MaxJobs,
        /// or any job has a bad status. Missing settings, MaxJobs of zero or less, an unknown queue
        /// or any exception all count as ready.
        /// </summary>
        public bool PrinterReady
        {
            get
            {
                try
                {
                    if (_PrintSettings == null)
                        return true;
                    var maxjobs = _PrintSettings.MaxJobs;
                    if (!(maxjobs > 0))
                        return true;

                    var printserver = new LocalPrintServer();

                    var printername = _PrintSettings.Printer.Name;
                    // An empty printer name uses the local default print queue.
                    var queue = string.IsNullOrEmpty(printername)
                                    ? printserver.DefaultPrintQueue
                                    : printserver.GetPrintQueue(printername);
                    if (queue == null)
                    {
                        Debug.WriteLine("error finding queue for printer [" + printername + "]");
                        return true;
                    }

                    var queuestate = queue.QueueStatus;
                    // http://msdn.microsoft.com/de-de/library/system.printing.printqueue.queuestatus%28v=vs.90%29.aspx
                    //The value that indicates the status of the print queue. This member can be a bitwise OR combination of one or more PrintQueueStatus enumeration members.
                    const PrintQueueStatus printqueuestatus_badmask
                        = PrintQueueStatus.Error
                        | PrintQueueStatus.PaperJam
                        | PrintQueueStatus.PaperOut
                        | PrintQueueStatus.PaperProblem
                        | PrintQueueStatus.Offline
                        | PrintQueueStatus.OutputBinFull
                        | PrintQueueStatus.NotAvailable
                        | PrintQueueStatus.NoToner
                        | PrintQueueStatus.OutOfMemory
                        | PrintQueueStatus.DoorOpen;
                    // Any one flag from the mask is enough to treat the queue as not ready.
                    if ((queuestate & printqueuestatus_badmask) > 0)
                    {
                        Debug.WriteLine("printer queue " + queue.Name + " not ready with state " + queuestate);
                        return false;
                    }

                    var jobs = queue.GetPrintJobInfoCollection();
                    var jobcount = jobs.Count();
                    if (maxjobs >= 0 && jobcount >= maxjobs)
                    {
                        Debug.WriteLine("printer queue " + queue.Name + " with state " + queuestate + " has " + jobcount + " entries > max count " + maxjobs);
                        return false;
                    }

                    foreach (var job in jobs)
                    {
                        var jobstate = job.JobStatus;
                        //http://msdn.microsoft.com/en-us/library/system.printing.printjobstatus.aspx
                        const PrintJobStatus printjobstatus_badmask
                            = PrintJobStatus.Paused
                            | PrintJobStatus.Error
                            | PrintJobStatus.Offline
                            | PrintJobStatus.PaperOut
                            | PrintJobStatus.Blocked
                            | PrintJobStatus.UserIntervention
                            | PrintJobStatus.Retained;
                        if ((jobstate & printjobstatus_badmask) > 0)
                        {
                            Debug.WriteLine("printer queue " + queue.Name + " with state " + queuestate + " not ready because of job " + job.PositionInPrintQueue + ":" + jobstate);
                            return false;
                        }

                    }
                    Debug.WriteLine("printer queue " + queue.Name + " ready with state " + queuestate + " and " + jobcount + " entries");

                }
                catch (Exception e)
                {
                    Debug.WriteLine("error checking printer state: " + e);
                }
                return true;
            }
        }

    }
}
