using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share AppCfg, the registry and one X display: they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OvenCommander.Tests
{
    static class TestOven
    {
        /// <summary>
        /// Points OVEN_STUB_FILE at a new memory file holding aMemory, or at nothing for null.
        /// </summary>
        public static void use(string aMemory)
        {
            string path = null;
            if (aMemory != null)
            {
                path = Path.GetTempFileName();
                File.WriteAllText(path, aMemory);
            }
            Environment.SetEnvironmentVariable("OVEN_STUB_FILE", path);
        }

        /// <summary>
        /// Pumps the window messages, which carry the oven's replies, until aDone holds.
        /// </summary>
        public static void pumpUntil(Func<bool> aDone)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!aDone() && watch.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(aDone());
        }

        public static AppCfg cfg()
        {
            if (AppCfg.instance() == null)
                AppCfg.init();
            return AppCfg.instance();
        }

        /// <summary>
        /// A mouse move over a control, as the window system reports it.
        /// </summary>
        public static void mouseMove(Control aControl, MouseButtons aButton, double aX, double aY)
        {
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(aControl, new object[] { new MouseEventArgs(aButton, 0, (int)aX, (int)aY, 0) });
        }

        /// <summary>
        /// Presses the left button at one pixel, drags to another and lets go.
        /// </summary>
        public static void drag(Control aControl, double aFromX, double aFromY, double aToX, double aToY)
        {
            mouseMove(aControl, MouseButtons.Left, aFromX, aFromY);
            mouseMove(aControl, MouseButtons.Left, aToX, aToY);
            mouseMove(aControl, MouseButtons.None, aToX, aToY);
        }
    }
}
