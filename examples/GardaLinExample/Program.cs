using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using GardaLin;

namespace GardaLinExample
{
    /// <summary>
    /// Plays the file (or URL) named on the command line in a WPF window through GardaLin.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: GardaLinExample <media file or URL>");
                return 1;
            }

            Application application = new Application();
            D3DImage d3dImage = new D3DImage();
            Window window = new Window
            {
                Title = "GardaLin",
                Width = 800,
                Height = 450,
                Background = Brushes.Black,
                Content = new Image { Source = d3dImage, Stretch = Stretch.Uniform }
            };

            AlriTro player = new AlriTro();
            player.texture = d3dImage;
            // The state comes from LibVLC's thread.
            player.StateChangedEventHandlerSink = state =>
                window.Dispatcher.BeginInvoke(new Action(() => window.Title = "GardaLin - state " + state));
            player.show_setZoomMode((int)GardaLinShowVideoZoomMode.Letterbox);

            EventHandler render = (sender, e) =>
            {
                unsafe
                {
                    // The image's pixel rectangle; before the first frame it has none, and the
                    // whole render target is used.
                    tagRECT rect = new tagRECT { right = d3dImage.PixelWidth, bottom = d3dImage.PixelHeight };
                    player.QueueHelper(d3dImage.PixelWidth == 0 ? null : &rect);
                }
            };
            CompositionTarget.Rendering += render;
            window.Closed += (sender, e) =>
            {
                CompositionTarget.Rendering -= render;
                player.Dispose();
            };

            player.show_add(args[0]);
            player.show_play();
            return application.Run(window);
        }
    }
}
