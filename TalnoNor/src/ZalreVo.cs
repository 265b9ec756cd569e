/*
 * Works out which signature capture path is available and runs a signing window on its own STA
 * thread, blocking the caller until an answer exists. ShowForm stops any earlier window thread,
 * then starts a new one that builds a WinForm from the JSON and pumps a dispatcher loop. The
 * caller polls the shared static SigningForm until it holds a signature and is ready to close,
 * then reads its JSONString. It then asks the form's thread to shut down and waits for that thread
 * to stop. Failures yield a JSON object with "Error" in both fields.
 */
using System;
using Newtonsoft.Json;

using wgssSTU;
using System.Diagnostics.Eventing.Reader;

using TalnoNor;
using System.Threading;
using System.Windows.Threading;

namespace TalnoNor
{
    public static class ZalreVo
    {
        public static int FormState;
        /// <summary>
        /// Shared between the calling thread, which polls it, and the window thread, which assigns
        /// it.
        /// </summary>
        private static WinForm SigningForm;
        /// <summary>
        /// Kept across calls so a later ShowForm can stop the previous window's thread.
        /// </summary>
        private static Thread newWindowThread = null;

        public static string DetectDevice()
        {
            UsbDevices usbDevices = new UsbDevices();
            string deviceModel = "";
            // Any connected USB device selects the tablet path; with zero devices the result is
            // {"Device":"Windows_API"}.
            if (usbDevices.Count != 0)
            {
                deviceModel = "Wacom_STU";
            }
            else
            {
                deviceModel = "Windows_API";
            }
            return "{\"Device\":\"" + deviceModel + "\"}";
        }

        public static string ShowForm(String JSON)
        {
            Console.WriteLine("newWindowThread: " + (newWindowThread == null ? "NULL": newWindowThread.ThreadState.ToString()));
            if (newWindowThread != null)
            {
                newWindowThread.Abort();
            }
            Console.WriteLine("IsAlive: " + (newWindowThread == null ? "NULL": newWindowThread.IsAlive.ToString()));
            SigningForm = null;
                newWindowThread = new Thread(() =>
                {
                    try
                    {
                        Console.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString());
                        Console.WriteLine("new WinForm");
                        SigningForm = new WinForm(JSON, System.Windows.Forms.Application.StartupPath);

                        SigningForm.Show();
                        Console.WriteLine("Show");

                        // Keeps this thread alive and pumping messages for the form until its
                        // dispatcher is shut down.
                        Dispatcher.Run();
                    }
                    catch (Exception E)
                    {
                        Console.WriteLine("Exception: " + E.ToString());
                    }
                });
                // WinForms windows need a single-threaded apartment.
                newWindowThread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process running on exit.
                newWindowThread.IsBackground = true;
                newWindowThread.Start();

            // SigningForm was cleared above, so the loop waits until the thread has assigned this
            // call's form and it holds an answer.
            Thread.Sleep(2000);
            while (newWindowThread.IsAlive && (SigningForm == null || SigningForm.SignatureBase64 == null))
            {
                Thread.Sleep(500);
            }
            // The form may still be finishing after the signature appears, so JSONString is read
            // only once it reports ReadyToClose.
            while (!SigningForm.ReadyToClose)
            {
                Thread.Sleep(500);
            }

            if (SigningForm.JSONString.Length > 0)
            { 
                string finalString = SigningForm.JSONString;

                try
                {
                    // Queued onto the form's own thread, so CurrentDispatcher there is the
                    // dispatcher that Dispatcher.Run started.
                    SigningForm.BeginInvoke(new Action(() =>
                    {
                        Dispatcher.CurrentDispatcher.InvokeShutdown();

                        SigningForm.CloseEverything();
                    }));
                    // Interrupt wakes the thread if it is blocked in a wait, and the loop repeats
                    // until the thread is stopped or no longer alive.
                    while (newWindowThread.ThreadState != (ThreadState.Background | ThreadState.Stopped) && newWindowThread.IsAlive)
                    {
                        Console.WriteLine("ThreadState: " + newWindowThread.ThreadState + ", IsAlive: " + newWindowThread.IsAlive);
                        newWindowThread.Interrupt();
                        Thread.Sleep(100);
                    }
                    Console.WriteLine("IsAlive: " + newWindowThread.IsAlive);
                }
                catch (Exception E)
                {
                    Console.WriteLine("Exception: " + E.ToString());
                    // An exception during shutdown discards the form's result and returns the
                    // error object instead.
                    finalString = "{\"SignatureImage\":";
                    finalString += "\"Error\"";
                    finalString += ",\"SignatureData\":";
                    finalString += "\"Error\"";
                    finalString += "}";
                }

                return finalString;
            }
            else
            {
                // An empty JSONString counts as no result and gives the same error shape.
                string finalString = "{\"SignatureImage\":" + "\"Error\"" + ",\"SignatureData\":" + "\"Error\"" + "}";
                Console.WriteLine("Returning Fail!");
                return finalString;
            }
        }
    }
}
