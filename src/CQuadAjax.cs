using System;
using System.IO;

using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

using System.Xml;
using System.Xml.XPath;

using System.Timers;
using System.Windows.Threading;



namespace hs_client_quad_ajax
{
    public class CQuadAjax : hs_client_framework.IQuadContent
    {
        //
        // quad common -- things you may need in your program
        private string myTitel;
        private int myId;
        public int _id
        {
            get { return myId; }
            set { myId = value; }
        }

        public string _title
        {
            get { return myTitel; }
            set { myTitel = value; }
        }

        // init is called first, it receives the quad id
        // and the titel of the quad
        public void init(int _id, string _titel)
        {
            myTitel = _titel;
            myId = _id;
        }

        // the 0-9 client will broadcast some interesting internal
        // information
        // in: _msg == the broadcast root
        // in: _value == the value of the broadcast
        public void onBroadcast(string _msg, string _value)
        {
            // Only the "0-9" root is handled, and of it only "RECONNECT". The result is reported
            // on the "1-100" broadcast.
            if (_msg == "0-9")
                switch (_value)
                {
                    case "RECONNECT":
                        try
                        {
                            // Rebuilt here, not through reConnectWebBrowser, which only logs
                            // its errors, so that a failure reaches the catch below.
                            stopWebBrowser();
                            runWebBrowser(host);
                            hs_client_framework.CQuadEnvironment._item.sendBroadcast("1-100", "0-9: reconnected");
                        }
                        catch
                        {
                            hs_client_framework.CQuadEnvironment._item.sendBroadcast("1-100", "0-9: exception");
                        }
                        break;
                    default:
                        break;
                }
        }

        // Project -> Setup / Edit -> SOME_QUAD_TYPE
        // the plugin can receive boolean values
        // from the given checkboxes in this dialog
        public void onSetConfigState(bool _state)
        {
        }

        // Will be called when the run method
        // should break up
        public void onAbortAction()
        {
        }

        // you can stop plugin thread's that are running
        // for very long time or have to wait for sth.
        public void onHaltPlugin()
        {
        }

        // the design data contains XML written by method "onWriteDesignData"
        // from class CQuadAddContentDialog
        // The "Create XML file" a "QUAD" dialog writes this data an other
        // plugins read this data.
        public void onDesignData(byte[] _data)
        {
            XmlReader r = XmlReader.Create(new MemoryStream(_data));

            r.MoveToContent();

            // An empty root element leaves the default geometry in place.
            if (!r.IsEmptyElement)
            {
                string myName = r.Name;
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.EndElement && r.Name == myName)
                        break;

                    if (r.NodeType == XmlNodeType.Element)
                        switch (r.Name)
                        {
                            case "display":
                                {
                                    // A missing or unparsable attribute sets the field to 0, not
                                    // to its default.
                                    int mytmp = 0;
                                    int.TryParse(r.GetAttribute("left"), out mytmp);
                                    myDisplay_Left = mytmp;
                                    int.TryParse(r.GetAttribute("top"), out mytmp);
                                    myDisplay_Top = mytmp;
                                    int.TryParse(r.GetAttribute("height"), out mytmp);
                                    myDisplay_Height = mytmp;
                                    int.TryParse(r.GetAttribute("width"), out mytmp);
                                    myDisplay_Width = mytmp;
                                    break;
                                }
                        }
                }
            }
        }

        // the project data contains XML written by method "onWriteProjectData"
        // from class CQuadAddContentDialog
        // The "Create XML file" a "QUAD" dialog writes this data an other
        // plugins read this data.
        public void onProjectData(byte[] _data)
        {
            // Errors in the project XML are logged and leave the remaining settings at their
            // defaults.
            try
            {
                XmlReader r = XmlReader.Create(new MemoryStream(_data));

                r.MoveToContent();

                if (!r.IsEmptyElement)
                {
                    string myName = r.Name;
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.EndElement && r.Name == myName)
                            break;

                        if (r.NodeType == XmlNodeType.Element)
                            switch (r.Name)
                            {
                                case "settings":
                                    {
                                        myStartURL = r.GetAttribute("starturl");

                                        int mytmp = 0;
                                        int.TryParse(r.GetAttribute("scrollbars"), out mytmp);
                                        scrollbars = (mytmp == 0) ? false : true;
                                        int.TryParse(r.GetAttribute("refreshonshow"), out mytmp);
                                        refreshOnShow = (mytmp == 0) ? false : true;

                                        int.TryParse(r.GetAttribute("reconnect"), out mytmp);
                                        // Any value outside 30..720, including a missing or
                                        // unparsable attribute (TryParse gives 0), falls back to
                                        // 720 minutes.
                                        if (mytmp < 30 || mytmp > 720)
                                            mytmp = 720;
                                        myReconnectInterval = mytmp;
                                        break;
                                    }
                            }
                    }
                }
            }
            catch (Exception e)
            {
                hs_client_framework.CLog.logError(e.ToString());
            }
        }

        // the user def data contains XML written by method "onWriteUserDefData"
        // from class CQuadAddContentDialog
        // The "Create XML file" a "QUAD" dialog writes this data an other
        // plugins read this data.
        public void onUserDefData(byte[] _data)
        {
        }
        //
        // quad common -- things you may need in your program
        //


        private int myReconnectInterval = 720;

        private int myDisplay_Left;
        private int myDisplay_Top = 40;
        private int myDisplay_Width = 507;
        private int myDisplay_Height = 273;

        // the main WPF canvas for the content
        private Canvas myDisplay;
        private Canvas myBrowserCanvas;

        private WindowsFormsHost host;
        private System.Windows.Forms.WebBrowser webBrowser;

        private string myStartURL;
        private bool refreshOnShow;
        private bool scrollbars;

        private bool isFront = true;
        private bool isVisible;

        private System.Timers.Timer reconnectTimer;

        private void runWebBrowser(WindowsFormsHost _host)
        {
            // The browser is created only once and reused. reConnectWebBrowser disposes it and
            // sets the field to null first, so that a new instance is built.
            if (webBrowser == null)
            {
                webBrowser = new System.Windows.Forms.WebBrowser();
                webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
                // With refreshOnShow the real page is only loaded when the tile is shown, and the
                // browser starts on about:blank. Without it the start address is loaded once,
                // here, and kept across show and hide.
                if (refreshOnShow == false)
                {
                    if (myStartURL != null)
                    {
                        // An address that Uri cannot parse is ignored and the browser stays empty
                        // instead of failing the whole setup.
                        try { webBrowser.Url = new System.Uri(myStartURL); }
                        catch { }
                    }
                }
                else
                {
                    if (myStartURL != null)
                    {
                        try { webBrowser.Url = new System.Uri("about:blank"); }
                        catch { }
                    }
                }
                // The flag is inverted: "scrollbars" set to 1 turns the browser's scroll bars off.
                webBrowser.ScrollBarsEnabled = !scrollbars;
                _host.Child = webBrowser;
            }

            // The page is shown only while the tile is both shown and in the foreground. Otherwise
            // the canvas keeps whatever visibility it already has.
            if (isVisible == true && isFront == true)
                showWebBrowser();
        }

        /// <summary>
        /// Detach the browser from the host before disposing it, so the host never holds a disposed
        /// control. If the browser does not exist yet, this throws, and the caller logs or reports
        /// the error.
        /// </summary>
        private void stopWebBrowser()
        {
            host.Child = null;
            webBrowser.Dispose();
            webBrowser = null;
        }

        private void showWebBrowser()
        {
            try
            {
                // Setting isVisible here also covers the foreground path, which reaches this
                // method through runWebBrowser.
                isVisible = true;                
                if (refreshOnShow == true)
                {
                    if (myStartURL != null)
                    {
                        try { webBrowser.Url = new System.Uri(myStartURL); }
                        catch { }
                    }
                }
                myBrowserCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception _e)
            {
                hs_client_framework.CLog.logError(_e.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the browser from scratch. Called by the timer, whose rebuild runs on the
        /// dispatcher thread, so errors are logged here and not thrown.
        /// </summary>
        private void reConnectWebBrowser()
        {
            try 
            {
                stopWebBrowser();

                runWebBrowser(host);
            }
            catch(Exception e)
            {
                hs_client_framework.CLog.logError("BROWSER: " + e.ToString());
            }
        }

        /// <summary>
        /// Called once with the tile's canvas. The project and design data must already have been
        /// read, because position, size, start address and timer interval are taken from the fields
        /// at this point.
        /// </summary>
        public void run(Canvas _display)
        {
            try
            {
                hs_client_framework.CQuadEnvironment._item.registerForegroundChange
                    (new hs_client_framework.CQuadEnvironment.DelegateOnForegroundChanged(foregroundChanged));

                myDisplay = _display;
                myBrowserCanvas = new Canvas();
                myBrowserCanvas.SetValue(Canvas.TopProperty, (double)myDisplay_Top);
                myBrowserCanvas.SetValue(Canvas.LeftProperty, (double)myDisplay_Left);
                myBrowserCanvas.SetValue(Canvas.WidthProperty, (double)myDisplay_Width);
                myBrowserCanvas.SetValue(Canvas.HeightProperty, (double)myDisplay_Height);
                myDisplay.Children.Add(myBrowserCanvas);
                // Clips the hosted browser to the tile rectangle.
                myBrowserCanvas.ClipToBounds = true;
                // Starts collapsed. It only becomes visible through show or foregroundChanged once
                // the tile is both visible and in front.
                myBrowserCanvas.Visibility = System.Windows.Visibility.Collapsed;

                host = new WindowsFormsHost();
                myBrowserCanvas.Children.Add(host);
                // Copies the size set through Canvas.WidthProperty/HeightProperty above, so the
                // host fills the tile.
                host.Width = myBrowserCanvas.Width;
                host.Height = myBrowserCanvas.Height;
                host.Visibility = System.Windows.Visibility.Visible;

                runWebBrowser(host);

                // Interval is in minutes: 720 gives 60 * 1000 * 720 = 43,200,000 ms (12 hours), 30
                // gives 1,800,000 ms. The clamp in onProjectData keeps the product well inside int
                // range.
                reconnectTimer = new System.Timers.Timer(60 * 1000 * myReconnectInterval);
                reconnectTimer.AutoReset = true;
                reconnectTimer.Elapsed += new ElapsedEventHandler(onReconnectTimer);
                reconnectTimer.Start();
            }
            catch (Exception _e)
            {
                hs_client_framework.CLog.logError(_e.ToString());
            }
        }

        /// <summary>
        /// _pos is not used. Showing always goes through runWebBrowser, which also rebuilds a
        /// browser that is missing.
        /// </summary>
        public void show(int _pos)
        {
            isVisible = true;
            runWebBrowser(host);
        }

        public void clear()
        {
            try
            {
                isVisible = false;
                if (myBrowserCanvas != null)
                {
                    myBrowserCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    // Blanking the page on hide pairs with reloading the start address in
                    // showWebBrowser, so every show starts the page fresh.
                    if (refreshOnShow == true)
                    {
                        if (myStartURL != null)
                        {
                            try { webBrowser.Url = new System.Uri("about:blank"); }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                hs_client_framework.CLog.logError(_e.ToString());
            }
        }

        public void foregroundChanged(bool _isFront)
        {
            try
            {
                isFront = _isFront;
                // Foreground changes only matter while the tile is shown. isFront is still
                // recorded so a later show respects it.
                if (myBrowserCanvas != null && isVisible == true)
                {
                    if (_isFront == true)
                    {
                        myBrowserCanvas.Visibility = System.Windows.Visibility.Visible;
                        runWebBrowser(host);
                    }
                    else
                    {
                        myBrowserCanvas.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception _e)
            {
                hs_client_framework.CLog.logError(_e.ToString());
            }
        }

        private delegate void dlgOnReconnect();
        /// <summary>
        /// Timers.Timer raises Elapsed on a thread-pool thread, so the browser rebuild is
        /// marshalled onto the main canvas dispatcher, where the WPF and WinForms controls live.
        /// Invoke blocks the timer thread until the rebuild has run.
        /// </summary>
        private void onReconnectTimer(object source, ElapsedEventArgs e)
        {
            hs_client_framework.CQuadEnvironment._item.mainCanvas.Dispatcher.Invoke(DispatcherPriority.Normal, 
                new dlgOnReconnect(reConnectWebBrowser));
        }
    }
}
