/*
 * Runs a hidden form on its own STA thread that registers a shutdown block reason and keeps
 * end-session messages from their default handling, to hold off a Windows shutdown during setup.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Intel.SELVILIN.Bootstrapper.UX.Views
{
  public class AvoidShutDown : Form
  {
    private const int WM_QUERYENDSESSION = 0x0011;
    private const int WM_ENDSESSION = 0x0016;
    [DllImport("user32.dll")]
    static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);
    [DllImport("user32.dll")]
    static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

    public static void Start()
    {
      Thread t = new Thread(new ParameterizedThreadStart(ThreadFunc));
      t.IsBackground = true;
      // Windows Forms needs an STA thread, and as a background thread it does not keep the process
      // alive.
      t.SetApartmentState(ApartmentState.STA);
      t.Start(null);
    }

    protected override void WndProc(ref Message aMessage)
    {
      Console.WriteLine(aMessage.Msg);
      if (aMessage.Msg == WM_QUERYENDSESSION || aMessage.Msg == WM_ENDSESSION)
      {
        // Returning without the base handler leaves the message result at zero, which Windows
        // reads as a refusal to end the session.
        return;
      }
      base.WndProc(ref aMessage);
    }

    static void ThreadFunc(object Val)
    {
      var f = new AvoidShutDown();
      f.Opacity = 0;
      f.ShowInTaskbar = false;
      ShutdownBlockReasonCreate(f.Handle, "WiGig Installation");
      Application.Run(f);
    }
  }
}
