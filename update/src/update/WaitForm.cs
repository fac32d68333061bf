/*
 * Shows a borderless modal form with a wait control until a given process exits, then closes it. A
 * worker thread blocks on the process and clears a volatile flag. A 200 ms UI timer polls that
 * flag, stops itself, hides the wait control and closes the form. That returns ShowDialog and lets
 * ShowWaitForm dispose the timer and the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using IWin32Window = System.Windows.Forms.IWin32Window;
using Bitmap = System.Drawing.Bitmap;
using Timer = System.Windows.Forms.Timer;

namespace update
{
// форма для ожидания окончания процесса и закрытие себя
  public partial class WaitForm : Form, IMainForm
  {
    private Timer _RefreshStateTimer;
    private UCWait _UCWait = null;
    /// <summary>
    /// The flag is set on the worker thread and read by the timer on the UI thread, hence volatile.
    /// </summary>
    private volatile bool _NeedToWaitMore;

    private WaitForm()
    {
      InitializeComponent();
      _NeedToWaitMore= true;
      _RefreshStateTimer= new Timer();
      _RefreshStateTimer.Tick+= new EventHandler( _RefreshTimer_Tick );
      _RefreshStateTimer.Interval= 200;
      this.Icon = Utils.Is1C(UpdGlobals.ZvitDir) ? Properties.Resources._1CZVIT : Properties.Resources.new_soti;
    }

    void _RefreshTimer_Tick( object sender, EventArgs e )
    {
      if (!_NeedToWaitMore)
      {
        _RefreshStateTimer.Stop();
        UCWait.HideWait( _UCWait, this );
        Close();
      }
    }

    public static void ShowWaitForm( string waitCaption, object waitParam)
    {
      WaitForm f= new WaitForm();
      f._UCWait= (UCWait)UCWait.ShowWait( waitCaption, f);
      f._RefreshStateTimer.Start();
      // If the process exits before ShowDialog starts, the flag is already false and the first
      // tick closes the form.
      Thread thr= new Thread( new ParameterizedThreadStart( f.WaitThProc ) );
      thr.Start( waitParam );

      f.ShowDialog();
      f._RefreshStateTimer.Dispose();
      f.Dispose();
    }

   private void WaitThProc( object waitParam )
    {
      // A non-Process argument leaves the flag true, so the form does not close on its own.
      Process p= waitParam as Process;
      if( p != null )
      {
        p.WaitForExit();
        _NeedToWaitMore= false;
      }
    }

    #region Члены IMainForm
    public void DisableMenu(){}
    public void EnableMenu(){}
    public Form MainForm
    {
      get{ return this; }
    }
    public void RemoveWaitControl( UCWait uc )
    {
      foreach( Control c in this.Controls )
      {
        if( c == uc )
          this.Controls.Remove( c );
      }
    }
    #endregion
  }
}
