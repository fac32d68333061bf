/*
 * A RichTextBox that raises ScrolledToBottom whenever a vertical scroll, wheel message or key
 * release leaves the view at its end. It also swallows the Ctrl+C and Ctrl+V shortcuts. It prints
 * its whole text page by page through EM_FORMATRANGE. BeginPrint resets the next-character index.
 * Each PrintPage formats from that index to the end, stores where the page stopped, and asks for
 * another page until all text is printed. Afterwards a final EM_FORMATRANGE with a null lParam
 * clears the control's printer formatting cache.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using MELVILIA.Common;
using System.Runtime.InteropServices;

namespace update
{
    public class RTFScrolledBottom : RichTextBox
    {
        private const int WM_VSCROLL = 0x0115; //277
        private const int WM_MOUSEWHEEL = 0x020A;//522

        /// <summary>
        /// Raised from OnKeyUp and WndProc on each check that finds the view at the bottom, so it
        /// can fire repeatedly while the view stays there.
        /// </summary>
        public event EventHandler ScrolledToBottom;

        /// <summary>
        /// Nothing is printed if the dialog is cancelled. Selection and page ranges are disabled,
        /// so the whole text is always printed.
        /// </summary>
        public void Print()
        {
            using (PrintDialog MyPrintDialog = new PrintDialog())
            {

                using (PrintDocument pd = new PrintDocument())
                {
                    pd.PrintPage += new PrintPageEventHandler(this.doc_PrintPage);
                    pd.BeginPrint += new PrintEventHandler(this.doc_BeginPrint);
                    pd.DocumentName = "Друк";

                    MyPrintDialog.Document = pd;
                    MyPrintDialog.UseEXDialog = true;
                    MyPrintDialog.AllowSelection = false;
                    MyPrintDialog.AllowSomePages = false;


                    if (MyPrintDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        try
                        {
                            pd.Print();
                        }
                        finally
                        {
                            // Frees the control's cached format information for the printer.
                            WinApi.SendMessage(Handle, WinApi.EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
                            pd.PrintPage -= new PrintPageEventHandler(this.doc_PrintPage);
                            pd.BeginPrint -= new PrintEventHandler(this.doc_BeginPrint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index of the next character to print. It is shared by BeginPrint and PrintPage and reset
        /// for every print job.
        /// </summary>
        int _CharToPrint;
        /// <summary>
        /// Page bounds come in hundredths of an inch and EM_FORMATRANGE wants twips, so for example
        /// 100 (one inch) × 14.4 = 1440 twips.
        /// </summary>
        const double _Inch = 14.4; //10 twips = 1/144 inch



        private void doc_BeginPrint(object sender, PrintEventArgs e)
        {
            _CharToPrint = 0;
        }




        /// <summary>
        /// For example, with 5000 characters and 1800 fitting on the first page, the index becomes
        /// 1800 and HasMorePages is true. The next page then starts at 1800.
        /// </summary>
        private void doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            _CharToPrint = PrintRange(_CharToPrint, TextLength, e);
            e.HasMorePages = _CharToPrint < TextLength;
        }

        /// <summary>
        /// EM_FORMATRANGE returns the index of the first character that did not fit, which becomes
        /// the next page's start.
        /// </summary>
        private int PrintRange(int charFrom, int charTo, PrintPageEventArgs e)
        {
            WinApi.RECT rc;
            // The margin rectangle is the area text is drawn into. The page rectangle gives the
            // full paper size.
            rc.Top = (int)(e.MarginBounds.Top * _Inch);
            rc.Bottom = (int)(e.MarginBounds.Bottom * _Inch);
            rc.Left = (int)(e.MarginBounds.Left * _Inch);
            rc.Right = (int)(e.MarginBounds.Right * _Inch);
            WinApi.RECT rcPage;
            rcPage.Top = (int)(e.PageBounds.Top * _Inch);
            rcPage.Bottom = (int)(e.PageBounds.Bottom * _Inch);
            rcPage.Left = (int)(e.PageBounds.Left * _Inch);
            rcPage.Right = (int)(e.PageBounds.Right * _Inch);

            // The HDC is released only after the message returns, since the Graphics object cannot
            // be used while its HDC is held.
            IntPtr hdc = e.Graphics.GetHdc();
            WinApi.FORMATRANGE fmtRange;
            fmtRange.chrg.cpMax = charTo; //Indicate character from to character to 
            fmtRange.chrg.cpMin = charFrom;
            fmtRange.hdc = hdc; //Use the same DC for measuring and rendering
            fmtRange.hdcTarget = hdc; //Point at printer hDC
            fmtRange.rc = rc; //Indicate the area on page to print
            fmtRange.rcPage = rcPage; //Indicate size of page


            // A nonzero wParam makes the control render. Zero would only measure.
            IntPtr render = new IntPtr(1);
            IntPtr lparam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
            Marshal.StructureToPtr(fmtRange, lparam, false);
            int retChar = WinApi.SendMessage(Handle, WinApi.EM_FORMATRANGE, render, lparam);
            Marshal.FreeCoTaskMem(lparam);
            e.Graphics.ReleaseHdc(hdc);
            return retChar;
        }

        /// <summary>
        /// Compares the pixel scroll position plus the visible height against the maximum of the
        /// vertical scroll range.
        /// </summary>
        public bool IsAtMaxScroll()
        {
            int min;
            int max;
            WinApi.GetScrollRange(Handle, WinApi.SB_VERT, out min, out max);
            var nPos = new System.Drawing.Point();
            MELVILIA.Common.WinApi.SendMessage(this.Handle, WinApi.EM_GETSCROLLPOS, IntPtr.Zero, ref nPos);
            return nPos.Y + ClientSize.Height >= max;
        }

        protected virtual void OnScrolledToBottom(EventArgs e)
        {
            if (ScrolledToBottom != null)
                ScrolledToBottom(this, e);
        }

        const Keys CopyKey = Keys.C | Keys.Control;
        const Keys PasteKey = Keys.V | Keys.Control;

        /// <summary>
        /// Checking on every key release lets keyboard navigation that reaches the end raise the
        /// event too.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (IsAtMaxScroll())
                OnScrolledToBottom(EventArgs.Empty);
            base.OnKeyUp(e);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so the scroll position read afterwards already reflects
            // this message.
            base.WndProc(ref m);
            // If it's a scrolling message, check after it's processed.
            if (m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL)
            {
                if (IsAtMaxScroll())
                    OnScrolledToBottom(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Returning true marks these exact key combinations as handled, so the control never
        /// copies or pastes through them.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == CopyKey || keyData == PasteKey)
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
