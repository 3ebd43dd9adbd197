// Example host: does the host client's part for one CQuadAjax tile.
// Start: dotnet run --project example -- example/project.xml example/design.xml
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace hs_client_quad_ajax_example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] _args)
        {
            // The Application is created before any quad call, because the environment's
            // registerForegroundChange hooks Application.Current.
            Application myApp = new Application();
            Canvas myCanvas = new Canvas();
            Window myWindow = new Window { Title = "hs_client_quad_ajax", Width = 540, Height = 360, Content = myCanvas };
            // The environment is one shared static instance, so its main canvas is set here,
            // before the quad runs.
            hs_client_framework.CQuadEnvironment._item.mainCanvas = myCanvas;

            hs_client_framework.IQuadContent myQuad = new hs_client_quad_ajax.CQuadAjax();
            myQuad.init(1, "Ajax");
            // _args[0] is the project file and _args[1] the design file; with fewer arguments this
            // throws before the window opens.
            myQuad.onProjectData(File.ReadAllBytes(_args[0]));
            myQuad.onDesignData(File.ReadAllBytes(_args[1]));
            myQuad.run(myCanvas);
            myQuad.show(0);

            // the strip above the tile: the host's broadcast and its hide and show
            Button myReconnect = new Button { Content = "Reconnect", Margin = new Thickness(8) };
            myReconnect.Click += delegate { myQuad.onBroadcast("0-9", "RECONNECT"); };
            // Starts true because show(0) already ran, and each click alternates between clear and
            // show(0).
            bool isShown = true;
            Button myHideShow = new Button { Content = "Hide/Show", Margin = new Thickness(8) };
            myHideShow.Click += delegate
            {
                if (isShown)
                    myQuad.clear();
                else
                    myQuad.show(0);
                isShown = !isShown;
            };
            StackPanel myStrip = new StackPanel { Orientation = Orientation.Horizontal };
            myStrip.Children.Add(myReconnect);
            myStrip.Children.Add(myHideShow);
            // Added after run, so at equal ZIndex it draws above anything added to the canvas
            // earlier.
            myCanvas.Children.Add(myStrip);

            // Shows the window and blocks until it closes.
            myApp.Run(myWindow);
        }
    }
}
